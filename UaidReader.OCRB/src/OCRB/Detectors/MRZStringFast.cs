/*
 * Parses a machine-readable zone into typed fields and verifies its check digits. The constructor
 * joins the text into one character stream and reads it as fixed-width fields. The first two
 * characters choose between a passport layout of two 44-character lines and another layout of
 * 30-character lines. Check recomputes each field's digit and the composite digit from the stored
 * fields.
 */
using UaidReader.Common;
using UaidReader.Core;
using UaidReader.Core.Common;
using UaidReader.Model;
using System;
using System.Linq;

namespace UaidReader.OCRB.Detectors
{
    /// <summary>
    /// Класс MRZString хранит информацию зоны машиного чтения
    /// </summary>
    public class MRZStringFast
    {
        /// <summary>
        /// Вид документа
        /// </summary>
        public DocumentType DocType { get; private set; }

        /// <summary>
        /// Число документа
        /// </summary>
        public DocumentNumber Number { get; private set; }

        /// <summary>
        /// Дата рождения
        /// </summary>
        public DocumentDate BirthDate { get; private set; }

        /// <summary>
        /// Дата активности
        /// </summary>
        public DocumentDate ExpiryDate { get; private set; }

        /// <summary>
        /// Доп. информация
        /// </summary>
        public string Optional { get; private set; }

        /// <summary>
        /// Доп. информация второй строки (кроме паспорта)
        /// </summary>
        private string Optional2 { get; set; }

        /// <summary>
        /// Контрольная сумма
        /// </summary>
        public char Crc { get; protected set; }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="value">строка из зоны машиного печтения</param>
        public MRZStringFast(string value)
        {
            // Line breaks are removed rather than replaced, so the lines join end to end and field
            // offsets run straight across line boundaries. A null value throws on Trim.
            using (var reader = new System.IO.StringReader(value.Trim().Replace("\r\n", "").Replace("\n", ""))) 
            {               
                // Any prefix outside these five cases rejects the string with ArgumentException.
                switch (MRZReader.Read(reader, 2))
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

                // Read and discarded for every type, so the next field starts at offset 5.
                MRZReader.Read(reader, 3);

                if (DocType == DocumentType.P)
                {
                    // For a passport, 2 + 3 + 39 = 44 ends the first line, so the document number
                    // opens the second line.
                    MRZReader.Read(reader, 39);

                    Number = new DocumentNumber(MRZReader.Read(reader, 10));
                    MRZReader.Read(reader, 3);
                    BirthDate = new DocumentDate(MRZReader.Read(reader, 7));
                    MRZReader.Read(reader, 1);
                    ExpiryDate = new DocumentDate(MRZReader.Read(reader, 7));
                    // The second line totals 10 + 3 + 7 + 1 + 7 + 15 + 1 = 44 characters.
                    Optional = MRZReader.Read(reader, 15);
                    // LastOrDefault yields '\0' instead of throwing if the read returns an empty
                    // string.
                    Crc = MRZReader.Read(reader, 1).LastOrDefault();
                }
                else
                {
                    // For other types, 5 + 10 + 15 = 30 ends the first line, so the birth date
                    // opens the second line.
                    Number = new DocumentNumber(MRZReader.Read(reader, 10));
                    Optional = MRZReader.Read(reader, 15);
                    BirthDate = new DocumentDate(MRZReader.Read(reader, 7));
                    MRZReader.Read(reader, 1);
                    ExpiryDate = new DocumentDate(MRZReader.Read(reader, 7));

                    MRZReader.Read(reader, 3);
                    // 7 + 1 + 7 + 3 + 11 = 29, so the composite digit is the 30th character of the
                    // second line.
                    Optional2 = MRZReader.Read(reader, 11);

                    // The overall check digit is the character that follows the nationality and
                    // the second line's optional data.
                    Crc = MRZReader.Read(reader, 1).LastOrDefault();
                }
            }
        }

        /// <summary>
        /// Корректность чтения мрз 
        /// </summary>
        /// <returns></returns>
        public bool Check()
        {
            // Each field's own check digit is tested first, and any mismatch returns false before
            // the composite is computed.
            if (MRZHash.Calc(Number.Value) != Number.Crc) return false;
            if (MRZHash.Calc(BirthDate.Value) != BirthDate.Crc) return false;
            if (MRZHash.Calc(ExpiryDate.Value) != ExpiryDate.Crc) return false;

            if (DocType == DocumentType.P)
            {
                // Fields are fed in their order on the passport's second line, leaving out the
                // characters that were skipped.
                var hash = new MRZHash();

                hash.Update(this.Number.ToString());
                hash.Update(this.BirthDate.ToString());
                hash.Update(this.ExpiryDate.ToString());
                hash.Update(this.Optional);

                return hash.Final(null) == Crc;
            }
            else
            {
                // The composite spans both lines: first the number and Optional, then the dates
                // and Optional2, in reading order.
                var hash = new MRZHash();

                hash.Update(this.Number.ToString());
                hash.Update(this.Optional);
                hash.Update(this.BirthDate.ToString());
                hash.Update(this.ExpiryDate.ToString());
                hash.Update(this.Optional2);

                return hash.Final(null) == Crc;
            }
        }
    }
}
