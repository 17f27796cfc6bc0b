/*
 * MrzModel is built from MRZ text and its fields, dates and check digits are compared with the
 * ICAO specimens. MRZHash is checked both on a whole string (Calc) and in pieces (Update, then
 * Final). DocumentNumber and the rejected inputs are tested on their own.
 */
using System;
using UaidReader.Common;
using UaidReader.Core;
using UaidReader.Model;
using Xunit;

namespace UaidReader.Tests.Decoder
{
    public class MrzTests
    {
        // ICAO 9303 specimens (part 4 TD3, part 5 TD1 with the program's "ID" document code).
        const string Td3 = "P<UTOERIKSSON<<ANNA<MARIA<<<<<<<<<<<<<<<<<<<\r\nL898902C36UTO7408122F1204159ZE184226B<<<<<10";
        /// <summary>
        /// Td3 separates its lines with CRLF and Td1 with LF, so both separators reach the parser;
        /// the expected ToString removes either.
        /// </summary>
        const string Td1 = "IDUTOD231458907<<<<<<<<<<<<<<<\n7408122F1204159UTO<<<<<<<<<<<6\nERIKSSON<<ANNA<MARIA<<<<<<<<<<";

        [Theory]
        [InlineData(Td3, DocumentType.P, "L898902C3", '6')]
        [InlineData(Td1, DocumentType.ID, "D23145890", '7')]
        public void SpecimenFieldsAndTheirCheckDigits(string text, DocumentType type, string number, char crc)
        {
            var mrz = new MrzModel(text);
            Assert.Equal(type, mrz.DocType);
            Assert.Equal("UTO", mrz.Government);
            Assert.Equal("UTO", mrz.Nationality);
            Assert.Equal(new[] { "ERIKSSON", "ANNA", "MARIA" }, new[] { mrz.LastName, mrz.FirstName, mrz.MiddleName });
            Assert.Equal(SexType.Female, mrz.Sex);
            // Two-digit years resolve to 1974 and 2012 here. Under the ICAO 7-3-1 weighting the
            // birth date 740812 gives 7·7+4·3+0·1+8·7+1·3+2·1 = 122, so its check digit is 2, the
            // character after the date.
            Assert.Equal(new DateTime(1974, 8, 12), (DateTime)mrz.BirthDate);
            Assert.Equal(new DateTime(2012, 4, 15), (DateTime)mrz.ExpiryDate);
            Assert.Equal(number, mrz.Number.Value);
            Assert.Equal(crc, mrz.Number.Crc);
            Assert.Equal(mrz.Number.Crc, MRZHash.Calc(mrz.Number.Value));
            Assert.Equal(mrz.BirthDate.Crc, MRZHash.Calc(mrz.BirthDate.Value));
            Assert.Equal(mrz.ExpiryDate.Crc, MRZHash.Calc(mrz.ExpiryDate.Value));
            Assert.Equal(text.Replace("\r\n", "").Replace("\n", ""), mrz.ToString());
        }

        [Fact]
        public void BirthDateIsNeverInTheFuture()
        {
            // Only the year digits change: 45 becomes 1945 rather than 2045, because a birth date
            // cannot lie ahead.
            Assert.Equal(new DateTime(1945, 8, 12), (DateTime)new MrzModel(Td3.Replace("7408122", "4508122")).BirthDate);
        }

        [Theory]
        [InlineData('1', "ZE184226B<<<<<")]
        [InlineData('0', "")]
        [InlineData('6', "D231458907<<<<<<<<<<<<<<<", "7408122", "1204159", "<<<<<<<<<<<")]
        public void CheckDigitWeighsAcrossPiecesAndFillers(char expected, params string[] pieces)
        {
            // The weights run on across pieces, so hashing the pieces in turn matches hashing
            // their concatenation. No pieces at all gives '0', and the TD1 pieces give its
            // composite digit 6, the last character of its second line.
            var hash = new MRZHash();
            foreach (var piece in pieces)
            {
                hash.Update(piece);
            }

            Assert.Equal(expected, hash.Final());
        }

        [Theory]
        [InlineData("l898902c3")]
        public void CheckDigitRejectsCharactersOutsideTheMrzSet(string text)
        {
            // Lowercase letters fall outside the MRZ character set. Assert.Throws needs exactly
            // System.Exception here, not a subclass.
            Assert.Throws<Exception>(() => MRZHash.Calc(text));
        }

        [Theory]
        [InlineData('M', SexType.Male)]
        [InlineData('<', SexType.Unknown)]
        public void SexCodes(char code, SexType sex)
        {
            // Index 64 is the sex field of the joined TD3: the 44 characters of line one, then 9
            // for the number, 1 check digit, 3 for nationality, 6 for the birth date and 1 check
            // digit on line two.
            var text = Td3.Replace("\r\n", "");
            Assert.Equal(sex, new MrzModel(text.Substring(0, 64) + code + text.Substring(65)).Sex);
        }

        [Fact]
        public void DocumentNumberSplitsSeriesAndFiller()
        {
            // The ten characters split into series FE, number 123456, a '<' filler and check digit
            // 8. That digit is taken over the first nine characters that ToString gives back.
            var number = new DocumentNumber("FE123456<8");
            Assert.Equal("FE", number.Series);
            Assert.Equal("123456", number.Number);
            Assert.Equal(number.Crc, MRZHash.Calc(number.ToString().Substring(0, 9)));
        }

        [Theory]
        [InlineData(null, typeof(ArgumentNullException))]
        [InlineData("I<UTOD231458907<<<<<<<<<<<<<<<7408122F1204159UTO<<<<<<<<<<<6ERIKSSON<<ANNA<MARIA<<<<<<<<<<", typeof(ArgumentException))]
        public void UnsupportedMrzIsRejected(string text, Type error)
        {
            // Null is refused with ArgumentNullException. A TD1-length text whose document code is
            // "I<" rather than "ID" is refused with ArgumentException.
            Assert.Throws(error, () => new MrzModel(text));
        }
    }
}
