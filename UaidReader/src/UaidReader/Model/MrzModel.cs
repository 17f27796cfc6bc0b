/*
 * Turns machine-readable zone text into typed fields. MrzModel strips line breaks and then takes
 * fields in order from one StringReader through MRZReader.Read with fixed widths, so each later
 * field depends on the widths before it. A document code of P< selects a layout with names right
 * after the Government field, while ID, TT, TP and AC use a layout with names last. DocumentNumber
 * and DocumentDate keep each field's check character and rebuild the field text through ToString
 * and their implicit string conversions.
 */
using System;
using System.IO;
using System.Linq;

namespace UaidReader.Model
{
    using UaidReader.Common;
    using UaidReader.Core.Extentions;
    using UaidReader.Core.Common;

    /// <summary>
    /// Docs: http://www.icao.int/publications/Documents/9303_p3_cons_en.pdf
    /// 
    /// Украинские документы ICAO TD3:
    /// https://www.consilium.europa.eu/register/ru/content/out/?typ=ENTRY&i=ADS%2016110%202011%20INIT
    /// https://www.consilium.europa.eu/register/ru/content/out/?typ=ENTRY&i=ADS%2010764%202010%20INIT
    /// </summary>
    public class DocumentNumber
    {
        public string Series { get; protected set; }
        public string Number { get; protected set; }
        public string Value
        {
            get { return string.Format("{0}{1}", Series, Number); }
        }
        public char Crc { get; protected set; }

        /// <param name="strNumber">
        /// some document number fields may be completed by filler characters.
        /// as part of the rules the following conventions should be applied.
        /// fields of the emrtd may be padded when the field is shorter than its maximum length.
        /// the pad character « < » should be used.
        /// some optional fields may be lefy blank.The next field should start immediately after
        /// the last entered character, without the use of a filler character.
        /// </param>
        public DocumentNumber(string strNumber)
        {
            // The last character becomes the check character, a leading two-letter prefix becomes
            // Series, and the rest without '<' padding becomes Number, so "AB123456<3" gives AB,
            // 123456 and 3.
            if (string.IsNullOrEmpty(strNumber)) { throw new ArgumentNullException("strNumber"); }

            Crc = strNumber.ToCharArray().Last();
            var first = 0;
            if (char.IsLetter(strNumber, 0) && char.IsLetter(strNumber, 1))
            {
                Series = strNumber.Substring(0, 2);
                first = 2;
            }

            Number = strNumber.Substring(first, strNumber.Length - first - 1).TrimEnd('<');
        }

        public override string ToString()
        {
            // Pads Series plus Number to nine characters with '<' and appends the check character,
            // so the example above rebuilds AB123456<3.
            return string.Format("{0}{1}", Value.PadRight(9, '<'), Crc);
        }

        /// <summary>
        /// The ten-character field with its check digit, as BacKeyMaterial takes it.
        /// </summary>
        public static implicit operator string(DocumentNumber self) => self?.ToString();
    }

    public class DocumentDate
    {
        public DateTime Date
        {
            // Two-digit years use the parser's century rule; a date that must lie in the past
            // (a birth date) and falls after today is moved back a century. Unparseable text
            // gives DateTime.MinValue.
            get
            {
                var date = Value.ToDateTimeOrDefault("yyMMdd", DateTime.MinValue);
                return Past && date > DateTime.Today ? date.AddYears(-100) : date;
            }
        }

        /// <summary>
        /// MrzModel sets this only for birth dates, so only those are moved back a century and
        /// expiry dates keep future years.
        /// </summary>
        private readonly bool Past;

        public string Value  { get; protected set; }
        public char Crc { get; protected set; }

        public DocumentDate(string strDate, bool past = false)
        {
            Past = past;
            if (string.IsNullOrEmpty(strDate)) { throw new ArgumentNullException("strDate"); }
            // Exactly seven characters are required: six in yyMMdd order, then the check
            // character.
            if (strDate.Length != 7) { throw new ArgumentException("Wrong strDate string."); }

            Crc = strDate.ToCharArray().Last();
            Value = strDate.Substring(0, 6);
        }

        public static implicit operator DateTime(DocumentDate self)
        {
            return self.Date;
        }

        public override string ToString()
        {
            return string.Format("{0}{1}", Value, Crc);
        }

        /// <summary>
        /// Gives back the seven-character field, or null for a null object.
        /// </summary>
        public static implicit operator string(DocumentDate self) => self?.ToString();
    }

    public class MrzModel
    {
        private readonly string FullMrz;

        public DocumentNumber Number { get; protected set; }
        public DocumentType DocType { get; private set; }
        public string Government { get; private set; }
        public string Nationality { get; private set; }
        public SexType Sex { get; private set; }
        public DocumentDate BirthDate { get; private set; }
        public DocumentDate ExpiryDate { get; private set; }
        public string FirstName { get; private set; }
        public string LastName { get; private set; }
        public string MiddleName { get; private set; }
        public string Optional { get; private set; }

        public MrzModel(string mrzString)
        {
            if (string.IsNullOrEmpty(mrzString)) { throw new ArgumentNullException("mrzString"); }
            // The text is trimmed, and "\r\n" is removed before "\n" so a Windows line end goes as
            // a pair; the fields then run together as one string.
            FullMrz = mrzString.Trim().Replace("\r\n", "").Replace("\n", "");

            string[] names;
            using (var textReader = new StringReader(FullMrz))
            {
                // The first two characters pick the document type; only the five listed codes are
                // accepted, and any other throws ArgumentException before anything more is read.
                var type = MRZReader.Read(textReader, 2);
                switch (type)
                {
                    case "P<":
                        DocType = DocumentType.P;
                        break;
                    case "ID":
                        DocType = DocumentType.ID;
                        break;
                    case "TT":
                        DocType = DocumentType.TT;
                        break;
                    case "TP":
                        DocType = DocumentType.TP;
                        break;
                    case "AC":
                        DocType = DocumentType.AC;
                        break;
                    default:
                        throw new ArgumentException("Bad MRZ string.");
                }

                Government = MRZReader.Read(textReader, 3);

                if (DocType == DocumentType.P)
                {
                    // In the passport layout, 2 + 3 + 39 characters make the first 44. The names
                    // are split on every '<' with empty parts dropped, so AAA<<BBB<CCC gives last
                    // name AAA, first BBB and middle CCC, and any fourth part is ignored.
                    names = MRZReader.Read(textReader, 39)?
                           .Split(new[] { '<' }, StringSplitOptions.RemoveEmptyEntries);

                    if (names != null && names.Length != 0)
                    {
                        LastName = names[0];
                        if (names.Length > 1)
                        {
                            FirstName = names[1];
                            if (names.Length > 2)
                            {
                                MiddleName = names[2];
                            }
                        }
                    }

                    // The next fields are the number with its check character (10), nationality
                    // (3), birth date (7), sex (1), expiry (7) and 15 optional characters;
                    // anything after those is not read.
                    Number = new DocumentNumber(MRZReader.Read(textReader, 10));

                    Nationality = MRZReader.Read(textReader, 3);
                    BirthDate = new DocumentDate(MRZReader.Read(textReader, 7), true);

                    type = MRZReader.Read(textReader, 1);
                    // Only M and F are recognised; '<' or any other character gives Unknown.
                    switch (type)
                    {
                        case "M":
                            Sex = SexType.Male;
                            break;
                        case "F":
                            Sex = SexType.Female;
                            break;
                        default:
                            Sex = SexType.Unknown;
                            break;
                    }
                    ExpiryDate = new DocumentDate(MRZReader.Read(textReader, 7));
                    Optional = MRZReader.Read(textReader, 15);
                    // Returning here keeps the passport read from continuing into the other layout
                    // below.
                    return;
                }

                // The other layout uses two 30-character lines: type, Government, number and 15
                // skipped characters, then birth date, sex, expiry, nationality and 12 skipped
                // characters.
                Number = new DocumentNumber(MRZReader.Read(textReader, 10));
                MRZReader.Read(textReader, 15);

                BirthDate = new DocumentDate(MRZReader.Read(textReader, 7), true);

                type = MRZReader.Read(textReader, 1);
                switch (type)
                {
                    case "M":
                        Sex = SexType.Male;
                        break;
                    case "F":
                        Sex = SexType.Female;
                        break;
                    default:
                        Sex = SexType.Unknown;
                        break;
                }

                ExpiryDate = new DocumentDate(MRZReader.Read(textReader, 7));

                Nationality = MRZReader.Read(textReader, 3);
                // These 12 characters are discarded, and Optional stays null for these document
                // types.
                MRZReader.Read(textReader, 12);

                // With line breaks removed, ReadLine returns all the remaining text, and the names
                // in it are split as in the passport case; a null result leaves the names unset.
                names = textReader.ReadLine()?
                       .Split(new[] { '<' }, StringSplitOptions.RemoveEmptyEntries);
                if (names != null && names.Length != 0)
                {
                    LastName = names[0];
                    if (names.Length > 1)
                    {
                        FirstName = names[1];
                        if (names.Length > 2)
                        {
                            MiddleName = names[2];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the trimmed text without line breaks, not the original input.
        /// </summary>
        public override string ToString()
        {
            return FullMrz;
        }
    }
}
