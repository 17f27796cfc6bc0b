/*
 * Declares the structures of the elementary files as classes whose attributes describe their tags
 * for the Asn1 parser, plus the short file identifiers in SFI. Most classes are plain
 * attribute-mapped fields. Several instead route a decoded string or byte array through a property
 * setter that splits it into public properties, so those getters return only placeholders.
 * DataGroup14, DataGroup13 and SecurityObjectDocument implement IAsn1CustomObject and handle their
 * bytes in Parce. DataGroup14 walks its elements and folds the recognised ones into version and
 * algorithm fields, while the other two keep the raw content. EfCom turns its tag list into SFI
 * numbers.
 */
using Asn1;
using Asn1.Abstraction;
using Asn1.Attributes;
using System;
using System.Linq;
using System.Collections.Generic;
using UaidReader.Core.Extentions;
using UaidReader.Extensions;
using static Asn1.Utils;

namespace UaidReader.ElementaryFiles
{
    /// <summary>
    /// Public key element of a security info item: Parameters is held as the raw bytes of a
    /// non-constructed sequence, and Data is the key as a bit string.
    /// </summary>
    public class BSI_ECPublicKey
    {
        [Sequence(Constructed = false)]
        public byte[] Parameters { get; set; }
        [BitString]
        public byte[] Data { get; set; }
    }
    /// <summary>
    /// One element of the DataGroup14 set: an object identifier followed by optional version,
    /// parameter and public key fields. DataGroup14 compares OID against the static arrays below to
    /// decide which of its fields the item fills.
    /// </summary>
    [Sequence]
    public class SecurityInfoItem
    {
        #region OID
        /// <summary>
        /// Значения консантны в PKI
        /// </summary>
        public static int[] bsiPK_DH                           = { 0x00, 0x04, 0x00, 0x7F, 0x00, 0x07, 0x02, 0x02, 0x01, 0x01 };
        /// <summary>
        /// Each array is compared element by element with SequenceEqual, so the length and every
        /// value must match; a longer OID that shares a prefix does not match.
        /// </summary>
        public static int[] bsiPK_ECDH                         = { 0x00, 0x04, 0x00, 0x7F, 0x00, 0x07, 0x02, 0x02, 0x01, 0x02 };
        public static int[] bsiAT                              = { 0x00, 0x04, 0x00, 0x7F, 0x00, 0x07, 0x02, 0x02, 0x02 };
        public static int[] bsiCA_DH_3DES_CBC_CBC              = { 0x00, 0x04, 0x00, 0x7F, 0x00, 0x07, 0x02, 0x02, 0x03, 0x01, 0x01 };
        public static int[] bsiCA_ECDH_3DES_CBC_CBC            = { 0x00, 0x04, 0x00, 0x7F, 0x00, 0x07, 0x02, 0x02, 0x03, 0x02, 0x01 };
        public static int[] bsiCA_ECDH_AES_CBC_CMAC_128        = { 0x00, 0x04, 0x00, 0x7F, 0x00, 0x07, 0x02, 0x02, 0x03, 0x02, 0x02 };
        public static int[] bsiPACE_ECDH_GM_3DES_CBC_CBC       = { 0x00, 0x04, 0x00, 0x7F, 0x00, 0x07, 0x02, 0x02, 0x04, 0x02, 0x01 };
        public static int[] bsiPACE_ECDH_GM_AES_CBC_CMAC_128   = { 0x00, 0x04, 0x00, 0x7F, 0x00, 0x07, 0x02, 0x02, 0x04, 0x02, 0x02 };
        #endregion
        [ObjectId]
        public int[] OID { get; set; }
        [Integer(Optional = true)]
        public int Version { get; set; }
        [Integer(Optional = true)]
        public int Param { get; set; }
        [Sequence(Optional = true)]
        public BSI_ECPublicKey Public { get; set; }
    }
    /// <summary>
    /// Security Infos
    /// https://www.bsi.bund.de/SharedDocs/Downloads/EN/BSI/EID/TR03110_v_2_05_Final.html
    /// </summary>
    [Application(14, Constructed = true)]
    class DataGroup14 : IAsn1CustomObject
    {
        /// <summary>
        /// AT version
        /// </summary>
        public int AT_Version { get; protected set; }
        /// <summary>
        /// CA version
        /// </summary>
        public int CA_Version { get; protected set; }
        /// <summary>
        /// CA key info
        /// </summary>
        public KeyInfo CA_KeyInfo { get; protected set; }
        /// <summary>
        /// CA parameter ID
        /// </summary>
        public AlgInfo CA_Alg { get; protected set; }
        /// <summary>
        /// CA key bits count
        /// </summary>
        public int CA_KeyBits { get; protected set; }

        /// <summary>
        /// PACE version
        /// </summary>
        public int PACE_Version { get; protected set; }
        /// <summary>
        /// PACE parameter ID
        /// </summary>
        public AlgInfo PACE_Alg { get; protected set; }
        /// <summary>
        /// PACE key bits count
        /// </summary>
        public int PACE_KeyBits { get; protected set; }
        public BSI_ECPublicKey Public { get; set; }

        /// <summary>
        /// Checks the item's OID against the known arrays in turn; the first match decides, and an
        /// unknown OID changes nothing. Fields are overwritten, so if several items match the same
        /// group, the last one read stays. item.OID must be non-null, since SequenceEqual throws on
        /// a null source.
        /// </summary>
        private void __parceItem(SecurityInfoItem item)
        {
            if (item.OID.SequenceEqual(SecurityInfoItem.bsiAT))
            {
                AT_Version = item.Version;
            }
            else if (item.OID.SequenceEqual(SecurityInfoItem.bsiCA_DH_3DES_CBC_CBC))
            {
                CA_Version = item.Version;
                CA_KeyInfo = KeyInfo.DH;
                CA_Alg = AlgInfo.TripleDES;
                // This is the only entry with 64 key bits; both ECDH entries for CA below set 128.
                CA_KeyBits = 64;
            }
            else if (item.OID.SequenceEqual(SecurityInfoItem.bsiCA_ECDH_3DES_CBC_CBC))
            {
                CA_Version = item.Version;
                CA_KeyInfo = KeyInfo.ECDH;
                CA_Alg = AlgInfo.TripleDES;
                CA_KeyBits = 128;
            }
            else if (item.OID.SequenceEqual(SecurityInfoItem.bsiCA_ECDH_AES_CBC_CMAC_128))
            {
                CA_Version = item.Version;
                CA_KeyInfo = KeyInfo.ECDH;
                CA_Alg = AlgInfo.AES;
                CA_KeyBits = 128;
            }
            else if (item.OID.SequenceEqual(SecurityInfoItem.bsiPACE_ECDH_GM_3DES_CBC_CBC))
            {
                // The PACE entries set version, algorithm and key bits but leave CA_KeyInfo and
                // any key info untouched.
                PACE_Version = item.Version;
                PACE_Alg = AlgInfo.TripleDES;
                PACE_KeyBits = 128;
            }
            else if (item.OID.SequenceEqual(SecurityInfoItem.bsiPACE_ECDH_GM_AES_CBC_CMAC_128))
            {
                PACE_Version = item.Version;
                PACE_Alg = AlgInfo.AES;
                PACE_KeyBits = 128;
            }
            else if (item.OID.SequenceEqual(SecurityInfoItem.bsiPK_DH))
            {
                // Both public key identifiers write the same Public field, so whichever item comes
                // later wins.
                Public = item.Public;
            }
            else if (item.OID.SequenceEqual(SecurityInfoItem.bsiPK_ECDH))
            {
                Public = item.Public;
            }
        }

        public void Parce(IParcerContext ctx, byte[] buffer, int Offset, int __len)
        {
            // __end is fixed from the starting offset and length before Offset moves, so it marks
            // the end of the bytes handed in.
            int length = 0, tag = 0, @class = 0, __end = Offset + __len;
            // This first call moves Offset past one header, so the loop begins at the first
            // element inside it.
            GetObject(buffer, ref Offset, ref length, ref tag, ref @class);

            // The loop runs until Offset reaches the end of the contents it was handed.
            while (Offset < __end)
            {
                // A copy of Offset is advanced over the element's header, so Offset still marks
                // the element's first byte. Example: an element at 10 with a two-byte header and
                // length 18 gives __offSzLn=12, a 20-byte slice from 10, and a next Offset of 30.
                int __offSzLn = Offset;
                GetObject(buffer, ref __offSzLn, ref length, ref tag, ref @class);
                // The slice includes the element's own header, so ctx.Parce sees a whole element;
                // a null result is skipped.
                SecurityInfoItem item = ctx.Parce<SecurityInfoItem>(buffer.TakeArray(Offset, __offSzLn - Offset + length));
                if (item != null) __parceItem(item);
                Offset = __offSzLn + length;
            }
        }
    }
    /// <summary>
    /// Contains one image and header of image information
    /// </summary>
    [Application(3, Constructed = true)]
    public class DataGroup3
    {
        /// <summary>
        /// Images is declared under application tag 97 inside this group.
        /// </summary>
        [Application(97, Constructed = true)]
        public ImageList Images { get; set; }
    }
    /// <summary>
    /// A count followed by up to four optional images, each a BSIString with tag 0x43 kept as raw
    /// bytes. DataGroup5 below has the same shape with tag 0x40.
    /// </summary>
    [Application(7, Constructed = true)]
    public class DataGroup7
    {
        [Integer]
        public int Count { get; set; }
        [BSIString(0x43, Optional = true)]
        public byte[] Image0 { get; set; }
        [BSIString(0x43, Optional = true)]
        public byte[] Image1 { get; set; }
        [BSIString(0x43, Optional = true)]
        public byte[] Image2 { get; set; }
        [BSIString(0x43, Optional = true)]
        public byte[] Image3 { get; set; }
    }
    [Application(5, Constructed = true)]
    public class DataGroup5
    {
        [Integer]
        public int Count { get; set; }
        [BSIString(0x40, Optional = true)]
        public byte[] Image0 { get; set; }
        [BSIString(0x40, Optional = true)]
        public byte[] Image1 { get; set; }
        [BSIString(0x40, Optional = true)]
        public byte[] Image2 { get; set; }
        [BSIString(0x40, Optional = true)]
        public byte[] Image3 { get; set; }
    }
    /// <summary>
    /// One biometric template: a private header under context tag 1 that nothing outside reads, and
    /// the template data under application tag 0x2E as raw bytes.
    /// </summary>
    public class TemplateBIO
    {
        /// <summary>
        /// Header
        /// </summary>
        [Context(1)]
        private byte[] Head { get; set; }
        /// <summary>
        /// Таблица 8: Биометрические данные в соответствии со стандартом CBEFF
        /// доступны как «биометрическое групповое шаблоны 2» в стреме на дополнение 2 к документу 9303-10 ИКАО
        /// как он начинается с биометрического шаблона
        /// </summary>
        [Application(0x2E)]
        public byte[] Data { get; set; }
    }
    /// <summary>
    /// Count comes first, then up to four templates under application tag 0x60. Slots beyond the
    /// templates present stay null.
    /// </summary>
    public class ImageList
    {
        /// <summary>
        /// Отдаёт, сколько шаблонов содержится в объекте
        /// </summary>
        [Integer]
        public int Count { get; set; }
        [Application(0x60, Constructed = true, Optional = true)]
        public TemplateBIO Image0 { get; set; }
        [Application(0x60, Constructed = true, Optional = true)]
        public TemplateBIO Image1 { get; set; }
        [Application(0x60, Constructed = true, Optional = true)]
        public TemplateBIO Image2 { get; set; }
        [Application(0x60, Constructed = true, Optional = true)]
        public TemplateBIO Image3 { get; set; }
    }
    /// <summary>
    /// The image list sits under application tag 0x61; DataGroup3 declares the same tag written as
    /// decimal 97.
    /// </summary>
    [Application(0x15, Constructed = true)]
    public class DataGroup2
    {
        [Application(0x61, Constructed = true)]
        public ImageList Images { get; set; }
    }
    /// <summary>
    /// Common
    /// Хранит информацию о документе, его верисии и контуре 
    /// </summary>
    [Application(0, Constructed = true)]
    public class EfCom
    {
        /// <summary>
        /// Version and OSVersion are private and are not used anywhere else in this class.
        /// </summary>
        [BSIString(0x01)]
        private string Version { get; set; }
        [BSIString(0x36)]
        private string OSVersion { get; set; }
        /// <summary>
        /// Null until the tag list element is decoded, and filled only by the __fileIds setter
        /// below.
        /// </summary>
        public List<int> FileIds { get; protected set; }
        [BSIString(0x1C)]
        private byte[] __fileIds
        {
            get { return null; }
            set
            {
                FileIds = new List<int>();
                foreach (byte _item in value)
                {
                    switch (_item)
                    {
                        // These tags are passed over explicitly and, like any byte not listed, add
                        // nothing to FileIds.
                        case 0x62:
                        case 0x64:
                        case 0x66:
                        case 0x68:
                        case 0x69:
                        case 0x6A:
                            break;
                        case 0x61:
                            FileIds.Add(SFI.DataGroup1);
                            break;
                        case 0x75:
                            FileIds.Add(SFI.DataGroup2);
                            break;
                        case 0x63:
                            FileIds.Add(SFI.DataGroup3);
                            break;
                        case 0x65:
                            FileIds.Add(SFI.DataGroup5);
                            break;
                        case 0x67:
                            FileIds.Add(SFI.DataGroup7);
                            break;
                        case 0x6B:
                            FileIds.Add(SFI.DataGroup11);
                            break;
                        case 0x6C:
                            FileIds.Add(SFI.DataGroup12);
                            break;
                        case 0x6D:
                            FileIds.Add(SFI.DataGroup13);
                            break;
                        default:
                            break;
                    }
                }
            }
        }
    }
    /// <summary>
    /// DataGroup1
    /// Хранит MRZ информацию
    /// </summary>
    [Application(1, Constructed = true)]
    public class DataGroup1
    {
        /// <summary>
        /// [89 + 89] MRZ
        /// </summary>
        [BSIString(0x1f)]
        public string Mrz { set; get; }
    }
    /// <summary>
    /// Необзательный элемент
    /// </summary>
    public class OtherNames
    {
        /// <summary>
        /// A count and up to three optional names, each a BSIString with tag 0x0F.
        /// </summary>
        [Integer]
        public int Count { get; set; }
        [BSIString(0x0F, Optional = true)]
        public string Str0 { get; set; }
        [BSIString(0x0F, Optional = true)]
        public string Str1 { get; set; }
        [BSIString(0x0F, Optional = true)]
        public string Str2 { get; set; }
    }
    /// <summary>
    /// Marked OutOfOrder. Each string element lands in a setter that splits it into native and
    /// English parts, and the getters of those helper properties return empty strings.
    /// </summary>
    [Application(0x0B, Constructed = true, OutOfOrder = true)]
    public class DataGroup11
    {
        #region FirstLastNames
        /// <summary>
        /// The four name properties stay null unless the names element holds a non-blank part.
        /// </summary>
        public string FirstNameNative { get; protected set; }
        public string LastNameNative { get; protected set; }

        public string FirstNameEng { get; protected set; }
        public string LastNameEng { get; protected set; }
        /// <summary>
        /// FirstLastNames
        /// Имя и Фамилия [ First name + Last name ] 
        /// </summary>
        [BSIString(0x0E)]
        private string __firstLastNames
        {
            get { return string.Empty; }
            set
            {
                // Divide first splits the value at "<<" into a native part and an English part.
                // Each non-blank part is split again at "<", with the first piece taken as the
                // last name and the second as the first name. A blank part leaves its two
                // properties unchanged.
                string _namesv, _namesn;

                value.Divide("<<", out _namesv, out _namesn);
                if (!string.IsNullOrWhiteSpace(_namesv))
                {
                    string _lname, _fname;

                    _namesv.Divide("<", out _lname, out _fname);
                    FirstNameNative = _fname;
                    LastNameNative = _lname;
                }
                if (!string.IsNullOrWhiteSpace(_namesn))
                {
                    string _lname, _fname;

                    _namesn.Divide("<", out _lname, out _fname);
                    FirstNameEng = _fname;
                    LastNameEng = _lname;
                }
            }
        }
        #endregion
        /// <summary>        
        /// Optional Other Names
        /// ICAO name 1 + ICAO name 2 + ICAO name 3 + ICAO name 4
        /// </summary>
        [Context(0, Constructed = true, Optional = true)]
        public OtherNames Others { get; set; }
        [BSIString(0x10)]
        public string RegistryNumber { get; set; }
        #region PalaceOfBirth
        public string PalaceOfBirthNative { get; protected set; }
        public string PalaceOfBirthEng { get; protected set; }
        /// <summary>
        /// Palace Of Birth
        /// Место рождения
        /// </summary>
        [BSIString(0x11)]
        public string __palaceOfBirth
        {
            get { return string.Empty; }
            set
            {
                string _palV, _palN;

                value.Divide("/", out _palV, out _palN);
                // In both parts '<' is replaced by a space; the null-conditional keeps a missing
                // part null instead of throwing.
                PalaceOfBirthNative = _palV?.Replace('<', ' ');
                PalaceOfBirthEng = _palN?.Replace('<', ' ');
            }
        }
        #endregion
        #region Birthdate
        public DateTime BirthDay { get; protected set; }

        /// <summary>
        /// Birthday
        /// День рождения
        /// </summary>
        [BSIString(0x2B)]
        private string __birthDay
        {
            get { return string.Empty; }
            set
            {
                // Parsed with the yyyyMMdd format, with DateTime.MinValue passed as the helper's
                // fallback value.
                BirthDay = value.ToDateTimeOrDefault("yyyyMMdd", DateTime.MinValue);
            }
        }
        #endregion
        #region Profession
        public string ProfessionNative { get; protected set; }
        public string ProfessionEng { get; protected set; }

        /// <summary>
        /// Profession
        /// Профессия
        /// </summary>
        [BSIString(0x13)]
        private string Profession
        {
            get { return string.Empty; }
            set
            {
                string _proV, _proN;

                // Split at "/" as the place of birth is: the first part is native, the second
                // English, and '<' becomes a space.
                value.Divide("/", out _proV, out _proN);
                ProfessionNative = _proV?.Replace('<', ' ');
                ProfessionEng = _proN?.Replace('<', ' ');
            }
        }
        #endregion
        #region Position
        public string PositionNative { get; protected set; }
        public string PositionEng { get; protected set; }

        /// <summary>
        /// Position
        /// Должность
        /// </summary>    
        [BSIString(0x14)]
        private string Position
        {
            get { return string.Empty; }
            set
            {
                string _proV, _proN;

                // Handled the same way as Profession.
                value.Divide("/", out _proV, out _proN);
                PositionNative = _proV?.Replace('<', ' ');
                PositionEng = _proN?.Replace('<', ' ');
            }
        }
        #endregion
    }
    /// <summary>
    /// Marked OutOfOrder. As in DataGroup11, string elements land in setters that fill the public
    /// properties.
    /// </summary>
    [Application(0x0C, Constructed = true, OutOfOrder = true)]
    public class DataGroup12
    {
        #region Authority
        public string Authority { get; protected set; }
        public string AuthorityEng { get; protected set; }
        public string PlaceOfIssue { get; protected set; }
        public string PlaceOfIssueEng { get; protected set; }

        /// <summary>
        /// Authority
        /// полномочия [ Authority + Place of issue ]
        /// </summary>
        [BSIString(0x19)]
        public string __authority
        {
            get { return string.Empty; }
            set
            {
                string _authV, _authN;

                // The value splits at "<<" into an authority part and a place-of-issue part. Each
                // non-blank part splits again at "/" into native and English text. Unlike the
                // DataGroup11 fields, '<' is not replaced here.
                value.Divide("<<", out _authV, out _authN);
                if (!string.IsNullOrWhiteSpace(_authV))
                {
                    string _n1, _n2;

                    _authV.Divide("/", out _n1, out _n2);
                    Authority = _n1;
                    AuthorityEng = _n2;
                }

                if (!string.IsNullOrWhiteSpace(_authN))
                {
                    string _n1, _n2;

                    _authN.Divide("/", out _n1, out _n2);
                    PlaceOfIssue = _n1;
                    PlaceOfIssueEng = _n2;
                }
            }
        }
        #endregion
        #region DateOfIssue
        public DateTime DateOfIssue { get; protected set; }
        /// <summary>
        /// DateOfIssue
        /// Дата выдачи
        /// </summary>
        [BSIString(0x26)]
        private string __dateOfIssue
        {
            get { return string.Empty; }
            set
            {
                // Uses the same yyyyMMdd format and MinValue fallback as BirthDay.
                DateOfIssue = value.ToDateTimeOrDefault("yyyyMMdd", DateTime.MinValue);
            }
        }
        #endregion
        /// <summary>
        /// Основание выдачи
        /// </summary>
        [BSIString(0x1B)]
        public string BasisOfIssue { get; set; }
    }

    /// <summary>
    /// An optional key identifier under context tag 0, kept as raw bytes; it stays null when
    /// absent.
    /// </summary>
    public class AuthorityKeyIdentifier
    {
        [Context(0, Optional = true)]
        public byte[] KeyIdentifier { get; set; }
    }
    /// <summary>
    /// Notation text, an optional date declared as BSIDateBCD under tag 0x26, and a required
    /// authority key identifier sequence.
    /// </summary>
    public class RegistrationNotation
    {
        [OctetString]
        public string Text { get; set; }
        [BSIDateBCD(0x26, Optional = true)]
        public DateTime? DateOfChange { get; set; }
        [Sequence]
        public AuthorityKeyIdentifier AuthorityKeyId { get; set; }
    }

    /// <summary>
    /// A signed notation made of the notation sequence, the signature algorithm kept as raw bytes,
    /// and an optional signature bit string. DataGroup33 uses the same layout under tag 33.
    /// </summary>
    [Application(32, Constructed = true)]
    public class DataGroup32
    {
        [Sequence]
        public RegistrationNotation Notation { get; set; }
        [Sequence(Constructed = false)]
        public byte[] SigAlg { get; set; }
        [BitString(Optional = true)]
        public byte[] Signature { get; set; }
    }
    [Application(33, Constructed = true)]
    class DataGroup33
    {
        [Sequence]
        public RegistrationNotation Notation { get; set; }
        [Sequence(Constructed = false)]
        public byte[] SigAlg { get; set; }
        [BitString(Optional = true)]
        public byte[] Signature { get; set; }
    }
    /// <summary>
    /// Document number as a printable string, followed by an optional date under tag 0x26.
    /// </summary>
    public class IdentificationRenoncement
    {
        [PrintString]
        public string DocNumber { get; set; }
        [BSIDateBCD(0x26, Optional = true)]
        public DateTime? Date { get; set; }
    }
    /// <summary>
    /// Three optional context-tagged fields (tags 1, 2 and 3) followed by a required authority key
    /// identifier sequence.
    /// </summary>
    public class IdentificationNotation
    {
        [PrintString(Class = Asn1Class.Context, Tag = 0x01, Optional = true)]
        public string Number { get; set; }
        [Sequence(Class = Asn1Class.Context, Tag = 0x02, Optional = true)]
        public IdentificationRenoncement Renoncement { get; set; }
        [UTF8String(Class = Asn1Class.Context, Tag = 0x03, Optional = true)]
        public string Message { get; set; }
        [Sequence]
        public AuthorityKeyIdentifier AuthorityKeyId { get; set; }
    }

    /// <summary>
    /// Same signed layout as DataGroup32, but it carries an IdentificationNotation.
    /// </summary>
    [Application(34, Constructed = true)]
    class DataGroup34
    {
        [Sequence]
        public IdentificationNotation Notation { get; set; }
        [Sequence(Constructed = false)]
        public byte[] SigAlg { get; set; }
        [BitString(Optional = true)]
        public byte[] Signature { get; set; }
    }
    /// <summary>
    /// Short File Identification
    /// https://www.bsi.bund.de/SharedDocs/Downloads/EN/BSI/EID/TR03110_v_2_05_Final.html
    /// </summary>
    public static class SFI
    {
        /// <summary>
        /// Document Type, Issuing State or Organisation, Document Number, Date of Birth, Sex,
        /// Expiry Date, Nationality , Name of Holder 
        /// </summary>
        public static int DataGroup1 = 0x01;
        /// <summary>
        /// Image of Facial Image 
        /// </summary>
        public static int DataGroup2 = 0x02;
        /// <summary>
        /// Image of Finger Print(s) 
        /// </summary>
        public static int DataGroup3 = 0x03;
        /// <summary>
        /// Image of Portrait 
        /// </summary>
        public static int DataGroup5 = 0x05;
        /// <summary>
        /// Image of Signature or Usual Mark    
        /// </summary>
        public static int DataGroup7 = 0x07;
        /// <summary>
        /// Additional Personal Detail(s) 
        /// </summary>
        public static int DataGroup11 = 0x0b;
        /// <summary>
        /// Additional Document Detail(s) 
        /// </summary>
        public static int DataGroup12 = 0x0c;
        /// <summary>
        /// EfCom's mapping only ever produces DataGroup1, 2, 3, 5, 7, 11, 12 and 13. DataGroup14,
        /// DataGroup32 to 34 and the EF entries never come from it.
        /// </summary>
        public static int DataGroup13 = 0x0d;
        public static int DataGroup14 = 0x0e;
        public static int DataGroup32 = 0x20;
        public static int DataGroup33 = 0x21;
        public static int DataGroup34 = 0x22;
        public static int EF_COM = 0x1e;
        public static int EF_CVCA = 0x1c;
        public static int EF_SOD = 0x1d;
    }
    /// <summary>
    /// Parce copies length bytes from offset into CMS without decoding them; SecurityObjectDocument
    /// below does the same.
    /// </summary>
    [Application(0x0D, Constructed = true)]
    class DataGroup13 : IAsn1CustomObject
    {
        public byte[] CMS { get; protected set; }
        public void Parce(IParcerContext ctx, byte[] buffer, int offset, int length)
        {
            // TakeArray copies, so CMS does not share the parser's buffer.
            CMS = buffer.TakeArray(offset, length);
        }
    }
    [Application(0x17, Constructed = true)]
    class SecurityObjectDocument : IAsn1CustomObject
    {
        public byte[] CMS { get; protected set; }
        public void Parce(IParcerContext ctx, byte[] buffer, int offset, int length)
        {
            CMS = buffer.TakeArray(offset, length);
        }
    }
}
