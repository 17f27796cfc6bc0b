/*
 * Tests that MRZStringFast reads machine-readable zones of TD3 passports and TD1 ID cards. It must
 * check their check digits, report document type and optional data, and yield BAC key material
 * from number, birth date and expiry. It must also fail the check when one digit is changed, and
 * reject unknown prefixes at construction.
 */
using System;
using UaidReader.Common;
using UaidReader.Core.Extentions;
using UaidReader.Implementation;
using UaidReader.OCRB.Detectors;
using Xunit;

namespace UaidReader.Tests.Webcam
{
    public class MRZStringFastTests
    {
        static readonly string[] Td3 =
        {
            "P<UKRSHEVCHENKO<<TARAS<<<<<<<<<<<<<<<<<<<<<<",
            "FE123456<8UKR9001011M30010191990010100011050",
        };

        static readonly string[] Td1 =
        {
            "IDUKR0001234565<1990010100011<",
            "9001011F3001019UKR<<<<<<<<<<<1",
            "SHEVCHENKO<<OLENA<<<<<<<<<<<<<",
        };

        static string[] Zone(string name) => name == "TD3" ? Td3 : name == "TD1" ? Td1 : new[] { Td1[0], "9001011F3001019UKRAB<<<<<<<<<4", Td1[2] };

        /// <summary>
        /// The OCR lines joined as WebCameraWindow joins them, checked, then handed to BAC as
        /// LoginView does.
        /// </summary>
        [Theory]
        [InlineData("TD3", DocumentType.P, "FE123456<8", "199001010001105")]
        [InlineData("TD1", DocumentType.ID, "0001234565", "<1990010100011<")]
        [InlineData("TD1 with line 2 data", DocumentType.ID, "0001234565", "<1990010100011<")]
        public void ReadsZoneIntoBacKey(string name, DocumentType type, string number, string optional)
        {
            // The lines are joined with no separator, 88 characters for TD3 and 90 for TD1.
            var mrz = new MRZStringFast(StringExtensions.JoinEx("", Zone(name)));

            Assert.True(mrz.Check());
            Assert.Equal(type, mrz.DocType);
            Assert.Equal(optional, mrz.Optional);
            var key = new BacKeyMaterial(mrz.Number, mrz.BirthDate, mrz.ExpiryDate);
            // Each field keeps its check digit. For TD1: number 0001234565, birth 9001011, expiry
            // 3001019.
            Assert.Equal(number + "9001011" + "3001019", key.MrzInformation);
        }

        /// <summary>
        /// One changed digit, in a field with its own check digit or in data only the composite
        /// check digit covers, fails the check.
        /// </summary>
        [Theory]
        [InlineData("TD3", 47)]
        [InlineData("TD3", 58)]
        [InlineData("TD3", 66)]
        [InlineData("TD3", 74)]
        [InlineData("TD1", 20)]
        public void ChangedDigitFailsCheck(string name, int position)
        {
            var chars = string.Concat(Zone(name)).ToCharArray();
            chars[position] = (char)('0' + (chars[position] - '0' + 1) % 10);

            Assert.False(new MRZStringFast(new string(chars)).Check());
        }

        [Theory]
        [InlineData("I<UKR0001234565<1990010100011<9001011F3001019UKR<<<<<<<<<<<1")]
        [InlineData("V<UKRSHEVCHENKO<<TARAS<<<<<<<<<<<<<<<<<<<<<<FE123456<8UKR9001011M30010191990010100011050")]
        public void UnknownPrefixIsRefused(string zone)
        {
            // The lengths fit the formats, so only the prefix causes the exception, thrown before
            // Check is ever called.
            Assert.Throws<ArgumentException>(() => new MRZStringFast(zone));
        }
    }
}
