/*
 * Wraps a Social Security number as text and formats it from its digits. Stripped keeps only the
 * digits, and ProperFormat lays out exactly nine of them as NNN-NN-NNNN. The IFormattable ToString
 * picks raw text, digits, the full layout, the last four digits or a masked form by code. Equality
 * and hashing use the digits alone.
 */
using System;

namespace GMTray
{
    public class SSN : IFormattable
    {
        string _rawNumber;

        public SSN(object number)
        {
            _rawNumber = Convert.ToString(number);
        }

		private string ProperFormat()
		{
			string tempNumber = string.Empty;
			string raw = Stripped();

			// Short input is left-padded with zeros, so 12345 becomes 000012345 and then
			// 000-01-2345; the break below cuts off digits after the ninth.
			if (raw.Length < 9)
			{
				raw = new string('0', 9 - raw.Length) + raw;
			}

			int nCount = -1;

			foreach (char c in raw.ToCharArray())
			{
				nCount += 1;
				tempNumber += c;

				if (nCount == 2 || nCount == 4)
					tempNumber += "-";
				else if ( nCount == 8 )
					break; // we are done here
			}
			return tempNumber;
		}

		/// <summary>
		/// Returns a naked string with no formatting (just the numbers)
		/// </summary>
		/// <returns></returns>
		public string Stripped()
		{
			string tempNumber = string.Empty;
			
			// Only 0-9 are kept; unlike PhoneNumber, letters are dropped, not mapped.
			foreach(char c in _rawNumber.ToCharArray())
			{
                if (c > 47 && c < 58)
                {
                    tempNumber += c;
                }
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

		public string LastFour()
		{
			return ToString("L", null);
		}
        
        public string ToSecure()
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
			
			SSN s = obj as SSN;

			if ( s == null ) return false;

			return Stripped().Equals(s.Stripped());
		}

		public override int GetHashCode()
		{
			// The hash uses the stripped digits, as Equals does.
			return Stripped().GetHashCode();
		}

		#region IFormattable

		/*****************************
		 * Formats:
		 * 
		 * G - Raw
		 * D - Dash format
		 * ND - No Dash format
		 * L - Last four
         * S - Secure
		 * */

		public string ToString(string format, IFormatProvider formatProvider)
		{
			if (formatProvider != null)
			{
				ICustomFormatter formatter = formatProvider.GetFormat(GetType()) as ICustomFormatter;
				if (formatter != null)
					return formatter.Format(format, this, formatProvider);
			}

			if ( format == null )
				format = "G";

            switch (format.ToUpper())
            {
                case "ND":
                    return Stripped();
                case "L":
                    {
                        string l = Stripped();

                        // Last four digits without padding: 123456789 gives 6789, while 12 gives
                        // 12.
                        if (l.Length > 4)
                        {
                            l = l.Substring(l.Length - 4);
                        }

                        return l;
                    }
                case "G":
                    return _rawNumber;
                case "S":
                    // ProperFormat always returns eleven characters, so Substring(7) is its last
                    // four and 123-45-6789 becomes ***-**-6789.
                    return "***-**-" + ProperFormat().Substring(7);
            }

			// Defaults ProperFormat
			return ProperFormat();
		}

		#endregion
    }
}
