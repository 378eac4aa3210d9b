/*
 * Wraps a phone number as text and formats it from its digits. Stripped reduces the input to
 * digits and maps letters by the telephone keypad. ProperFormat lays out eleven or fewer digits as
 * N-NNN-NNN-NNNN and longer numbers in an international form. The IFormattable ToString picks raw
 * text, digits, the full layout or its short tail by code, and ToProper, ToNoDash and ToShort only
 * pass a code to it. Equality and hashing use the digits alone.
 */
using System;

namespace GMTray
{
    public class PhoneNumber : IFormattable
    {
        string _rawNumber;

        public PhoneNumber(object number)
        {
            // Upper-casing lets Stripped compare letters with upper-case groups only;
            // Convert.ToString turns null into an empty string, which formats as 1-000-000-0000.
            _rawNumber = Convert.ToString(number).ToUpper();
        }

        private bool isUS()
        {
            return isUS(Stripped());
        }

        private bool isUS(string sTest)
        {
            return (sTest.Length == 10 || sTest.Length == 11 || sTest.Length==7);
        }

        /// <summary>
        /// Fewer than ten digits are left-padded with zeros, so 5551234 becomes 0005551234 and then
        /// 1-000-555-1234. Ten digits get a leading 1, so 5551234567 gives 1-555-123-4567. Eleven
        /// digits keep their own first digit, so 25551234567 gives 2-555-123-4567. Twelve or more
        /// go to the international branch.
        /// </summary>
        private string ProperFormat()
        {
            string Test = Stripped();
            string tempNumber = Test;

            bool bUS = true;

            if (Test.Length < 10)
            {
                Test = new string('0', 10 - Test.Length) + Test;
            }
            else
                bUS = isUS();

            if (bUS)
            {
                if (Test.Length == 11)
                {
                    // if it's 11, then we take the 1 off for now.. .we'll put it back later
                    tempNumber = Test.Substring(0, 1);
                    Test = Test.Substring(1);
                }
                else
                {
                    tempNumber = "1";
                }

                tempNumber += "-";

                int nCount = -1;

                foreach (char c in Test.ToCharArray())
                {
                    nCount += 1;
                    tempNumber += c;

                    if (nCount == 2 || nCount == 5)
                        tempNumber += "-";
                    else if (nCount == 9)
                        break; // we are done here
                }
            }
            else
            {
                // International layout: + and then every digit, with ( after the second, ) after
                // the third and a space after the seventh, so 441234567890 gives +44(1)2345 67890.
                tempNumber = "+";

                int nCount = -1;
                foreach (char c in Test.ToCharArray())
                {
                    nCount += 1;
                    tempNumber += c;

                    if (nCount == 1)
                        tempNumber += "(";
                    if (nCount == 2)
                        tempNumber += ")";
                    if (nCount == 6)
                    {
                        tempNumber += " ";
                    }
                }
            }

            return tempNumber;
        }

        /// <summary>
        /// Returns a naked string with no formatting (just the numbers)
        /// </summary>
        /// <returns></returns>
        public string Stripped()
        {
            // Keeps 0-9 (codes 48 to 57), turns letters into keypad digits and drops everything
            // else, so 1-800-FLOWERS gives 18003569377.
            string tempNumber = string.Empty;

            foreach (char c in _rawNumber.ToCharArray())
            {
                if (c > 47 && c < 58)
                {
                    tempNumber += c;
                }
                else if ("ABC".IndexOf(c) != -1)
                    tempNumber += "2";
                else if ("DEF".IndexOf(c) != -1)
                    tempNumber += "3";
                else if ("GHI".IndexOf(c) != -1)
                    tempNumber += "4";
                else if ("JKL".IndexOf(c) != -1)
                    tempNumber += "5";
                else if ("MNO".IndexOf(c) != -1)
                    tempNumber += "6";
                else if ("PQRS".IndexOf(c) != -1)
                    tempNumber += "7";
                else if ("TUV".IndexOf(c) != -1)
                    tempNumber += "8";
                else if ("WXYZ".IndexOf(c) != -1)
                    tempNumber += "9";
            }

            return tempNumber;
        }


        public string ToProper()
        {
            return ToString("D", null);
        }

        public string ToNoDash()
        {
            return ToString("ND", null);
        }
        
        public string ToShort()
        {
            return ToString("S", null);
        }

        /// <summary>
        /// Defaults raw formatting
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return ToString("G", null);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            PhoneNumber s = obj as PhoneNumber;

            if (s == null) return false;

            // Equal when the digits match, so (555) 123-4567 equals 555.123.4567.
            return Stripped().Equals(s.Stripped());
        }

        public override int GetHashCode()
        {
            // The hash uses the digits, as Equals does.
            return Stripped().GetHashCode();
        }

        #region IFormattable

        /*****************************
         * Formats:
         * 
         * G - Raw
         * D - Dash format
         * ND - No Dash format
         * S - Short
         * */

        public string ToString(string format, IFormatProvider formatProvider)
        {
            // A provider that returns an ICustomFormatter for this type takes over formatting
            // completely; otherwise the codes below apply, case-insensitively, and D or any
            // unknown code falls through to ProperFormat.
            if (formatProvider != null)
            {
                ICustomFormatter formatter = formatProvider.GetFormat(GetType()) as ICustomFormatter;
                if (formatter != null)
                    return formatter.Format(format, this, formatProvider);
            }

            if (format == null)
                format = "G";

            switch (format.ToUpper())
            {
                case "ND":
                    return Stripped();
                case "G":
                    return _rawNumber;
                case "S":
                    // Removes the six-character 1-NNN- prefix, so 1-555-123-4567 becomes 123-4567;
                    // every layout has at least 14 characters, so the substring never runs short.
                    return ProperFormat().Substring(6);
            }

            // Defaults ProperFormat
            return ProperFormat();
        }

        #endregion
    }


}
