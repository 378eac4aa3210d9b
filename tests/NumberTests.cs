/*
 * Checks how PhoneNumber and SSN turn raw text into formatted strings through ToString with a
 * format code and a null provider, and that both compare by their digits alone.
 */
using System.Collections.Generic;
using Xunit;

namespace GMTray.Tests
{
    public class NumberTests
    {
        /// <summary>
        /// In the D rows, seven digits get zeros for the area code plus a leading 1, ten digits get
        /// the leading 1, eleven digits keep their own first digit, and the 44 number takes an
        /// international layout; ND maps letters to keypad digits, and S keeps the last seven.
        /// </summary>
        [Theory]
        [InlineData("(555) 123-4567", "G", "(555) 123-4567")]
        [InlineData("5551234", "D", "1-000-555-1234")]
        [InlineData("(555) 123-4567", "D", "1-555-123-4567")]
        [InlineData("25551234567", "D", "2-555-123-4567")]
        [InlineData("441234567890", "D", "+44(1)2345 67890")]
        [InlineData("1-800-flowers", "ND", "18003569377")]
        [InlineData("5551234567", "S", "123-4567")]
        public void PhoneNumberFormats(string sRaw, string sFormat, string sExpected)
        {
            Assert.Equal(sExpected, new PhoneNumber(sRaw).ToString(sFormat, null));
        }

        /// <summary>
        /// For SSN, D pads short input with leading zeros and keeps the first nine digits of longer
        /// input; L gives the last four digits or all of a shorter input.
        /// </summary>
        [Theory]
        [InlineData("123 45 6789", "G", "123 45 6789")]
        [InlineData("12345", "D", "000-01-2345")]
        [InlineData("1234567890", "D", "123-45-6789")]
        [InlineData("123-45-6789", "ND", "123456789")]
        [InlineData("123-45-6789", "L", "6789")]
        [InlineData("123", "L", "123")]
        [InlineData("123-45-6789", "S", "***-**-6789")]
        public void SSNFormats(string sRaw, string sFormat, string sExpected)
        {
            Assert.Equal(sExpected, new SSN(sRaw).ToString(sFormat, null));
        }

        /// <summary>
        /// Letters and punctuation don't affect equality, a plain string or null never equals
        /// either type, and equal values hash alike, which the HashSet lookups rely on.
        /// </summary>
        [Fact]
        public void EqualityComparesTheDigits()
        {
            Assert.Equal(new PhoneNumber("1-800-FLOWERS"), new PhoneNumber("18003569377"));
            Assert.NotEqual(new PhoneNumber("5551234"), new PhoneNumber("5551235"));
            Assert.False(new PhoneNumber("5551234").Equals("5551234"));
            Assert.Equal(new SSN("123-45-6789"), new SSN("123456789"));
            Assert.False(new SSN("123456789").Equals(null));
            Assert.Contains(new PhoneNumber("18003569377"), new HashSet<PhoneNumber> { new PhoneNumber("1-800-FLOWERS") });
            Assert.Contains(new SSN("123456789"), new HashSet<SSN> { new SSN("123-45-6789") });
        }
    }
}
