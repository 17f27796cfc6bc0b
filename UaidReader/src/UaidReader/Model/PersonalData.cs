/*
 * Data-contract models for identity documents, from a common core of names, number, dates and
 * signatures up to the image-bearing and detailed ID, TT, TP, AC and passport types. Values that
 * are not plain strings, such as dates, sex and image buffers, reach the serializer through
 * private string properties whose getters build text and whose setters discard input, so reading
 * these members back does not restore the typed values. Each member name "fN" carries the same
 * number as its Order. Image path strings are built from Number plus the suffix in the matching
 * ImageDataMember NameFormat, so Number should be set before serializing.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using UaidReader.Abstraction;
using UaidReader.Common;
using UaidReader.Core.Extentions;
using UaidReader.Core.Model;
using UaidReader.Core.Serialization;

namespace UaidReader.Model
{
    /// <summary>
    /// Common core shared by every document type; it carries no contract Name, so each concrete
    /// subclass supplies its own short root name (P, AC, TT, TP, ID).
    /// </summary>
    [DataContract(Namespace = "")]
    public class PersonalData : IDocument, ISODInfo, IDSTUInfo
    {
        public DocumentType Type { get; set; }

        [Description(Text="Країна видачі документа")]
        [DataMember(Name="f20", EmitDefaultValue=false, Order=20)]
        public string Government { get; set; }

        [Description(Text="Номер документа")]
        [DataMember(Name="f16", EmitDefaultValue=false, Order=16)]
        public string Number { get; set; }


        [Description(Text = "Ім’я (транслітероване латиницею)")]
        [DataMember(Name = "f5", Order = 5, EmitDefaultValue = false)]
        public string FirstNameEng { get; set; }

        [Description(Text = "Прізвище (транслітероване латиницею)")]
        [DataMember(Name = "f4", Order = 4, EmitDefaultValue = false)]
        public string LastNameEng { get; set; }

        /// <summary>
        /// Not marked as a data member, so it reaches the output only as text through BirthString.
        /// </summary>
        public DateTime Birth { get; set; }

        [Description(Text="Дата народження")]
        [DataMember(Name="f7", EmitDefaultValue=false, Order=7)]
        private string BirthString
        {
            // The empty setter below lets the private property act as a read-write data member
            // while any incoming value is dropped; Birth is never set from deserialized text.
            get { return Birth.ToFormat(); }
            set { }
        }


        public SexType Sex { get; set; }

        [Description(Text="Стать")]
        [DataMember(Name="f6", EmitDefaultValue=false, Order=6)]
        private string SexString
        {
            get 
            { 
                // Any SexType other than Female or Male yields an empty string, not null, so with
                // EmitDefaultValue=false the member is still written, as an empty value.
                return Sex == SexType.Female ? "жіноча" : 
                       Sex == SexType.Male   ? "чоловіча" : ""; 
            }
            set { }
        }

        [Description(Text="Громадянство")]
        [DataMember(Name="f9", EmitDefaultValue=false, Order=9)]
        public string Nationality { get; set; }

        public DateTime Expiry { get; set; }

        [Description(Text="Строк дії документа")]
        [DataMember(Name="f18", EmitDefaultValue=false, Order=18)]
        private string ExpiryString
        {
            get { return Expiry.ToFormat(); }
            set { }
        }

        [Description(Text = "Номер ЄДДР")]
        [DataMember(Name = "f14", Order = 14, EmitDefaultValue = false)]
        public string RegistryNumber { get; set; }

        public DateTime DateOfIssue { get; set; }

        [Description(Text="Дата видачі документа")]
        [DataMember(Name="f17", EmitDefaultValue=false, Order=17)]
        private string DateOfIssueString
        {
            get { return DateOfIssue.ToFormat(); }
            set { }
        }

        /// <summary>
        /// Kept on the object for callers but not marked for serialization.
        /// </summary>
        public string MRZ { get; set; }

        /// <summary>
        /// The two explicit implementations are separate auto-properties, so a signature stored
        /// through IDSTUInfo is not visible through ISODInfo and vice versa.
        /// </summary>
        ISignatureInformation IDSTUInfo.Signature { get; set; }
        ISignatureInformation ISODInfo.Signature { get; set; }
    }

    /// <summary>
    /// Adds raw image buffers; each buffer is marked for separate output by ImageDataMember, and a
    /// companion string member records the file name it is written under.
    /// </summary>
    [DataContract(Namespace = "")]
    public class PersonalImages : PersonalData, IFacialImage, IFingerprintImage, IDisplayedSignature
    {
        [ImageDataMember(NameFormat = "{0}_facial.jpg")]
        public byte[] FacialImageBuffer { get; set; }

        [Description(Text = "Шлях до фотографії")]
        [DataMember(Name = "f26", Order = 26, EmitDefaultValue = false)]
        private string FacialImagePathString
        {
            get
            {
                // Returning null when there is no image makes EmitDefaultValue=false skip the path
                // member entirely.
                if (this.FacialImageBuffer == null)
                    return null;

                // For Number "AB123" this gives "AB123_facial.jpg"; a null Number gives
                // "_facial.jpg".
                return string.Format("{0}_facial.jpg", this.Number);
            }
            set { }
        }

        [ImageDataMember(NameFormat = "{0}_sign.jpg")]
        public byte[] SignBuffer { get; set; }

        [Description(Text = "Шлях до зразку підпису")]
        [DataMember(Name = "f12", Order = 12, EmitDefaultValue = false)]
        private string SignPathString
        {
            get
            {
                if (this.SignBuffer == null)
                    return null;

                return string.Format("{0}_sign.jpg", this.Number);
            }
            set { }
        }

        public Fingerprints FingerprintsImage { get; set; }
    }

    /// <summary>
    /// Passport adds only a displayed portrait on top of the images; it has no native-language name
    /// or registration fields.
    /// </summary>
    [DataContract(Name="P", Namespace = "")]
    public class Passport : PersonalImages, IDisplayedPortrait
    {
        [ImageDataMember(NameFormat = "{0}_photo.jpg")]
        public byte[] PhotoBuffer { get; set; }

        [Description(Text = "Шлях до фотографії")]
        [DataMember(Name = "f13", Order = 13, EmitDefaultValue = false)]
        private string PhotoPathString
        {
            get
            {
                if (this.PhotoBuffer == null)
                    return null;

                return string.Format("{0}_photo.jpg", this.Number);
            }
            set { }
        }
    }


    /// <summary>
    /// Native-language names plus paired native/English text fields; each pair is kept as two
    /// public properties and serialized as one string joined with "/".
    /// </summary>
    [DataContract(Namespace = "")]
    public class PersonalDetails : PersonalImages, IPersonalDetails, IDocumentDetails
    {
        [Description(Text="Ім’я (українською мовою)")]
        [DataMember(Name="f2", EmitDefaultValue=false, Order=2)]
        public string FirstNameNative { get; set; }

        [Description(Text="Прізвище (українською мовою)")]
        [DataMember(Name="f1", EmitDefaultValue=false, Order=1)]
        public string LastNameNative { get; set; }

        [Description(Text="По батькові (українською мовою)")]
        [DataMember(Name="f3", EmitDefaultValue=false, Order=3)]
        public string MiddleNameNative { get; set; }

        public string PalaceOfBirth { get; set; }
        public string PalaceOfBirthEng { get; set; }

        [Description(Text="Місце народження")]
        [DataMember(Name="f8", EmitDefaultValue=false, Order=8)]
        private string PalaceOfBirthString
        {
            // Native text comes first and English second, so for the pair ("Kyiv", "KYIV") the
            // joined value starts with "Kyiv".
            get { return StringExtensions.JoinEx("/", new string[]{ PalaceOfBirth, PalaceOfBirthEng }); }
            set { }
        }

        public string PlaceOfIssue { get; set; }
        public string PlaceOfIssueEng { get; set; }

        [Description(Text="Місце видачі")]
        [DataMember(Name="f21", EmitDefaultValue=false, Order=21)]
        private string PlaceOfIssueString
        {
            get { return StringExtensions.JoinEx("/", new string[]{ PlaceOfIssue, PlaceOfIssueEng }); }
            set { }
        }

        public string Profession { get; set; }
        public string ProfessionEng { get; set; }

        [Description(Text="Професія")]
        [DataMember(Name="f24", EmitDefaultValue=false, Order=24)]
        private string ProfessionString
        {
            get { return StringExtensions.JoinEx("/", new string[]{ Profession, ProfessionEng }); }
            set { }
        }

        public string Position { get; set; }
        public string PositionEng { get; set; }

        [Description(Text="Посада")]
        [DataMember(Name="f25", EmitDefaultValue=false, Order=25)]
        private string PositionString
        {
            get { return StringExtensions.JoinEx("/", new string[]{ Position, PositionEng }); }
            set { }
        }

        public string Authority { get; set; }
        public string AuthorityEng { get; set; }

        [Description(Text="Орган видачі документа")]
        [DataMember(Name="f19", EmitDefaultValue=false, Order=19)]
        private string AuthorityString
        {
            get { return StringExtensions.JoinEx("/", new string[]{ Authority, AuthorityEng }); }
            set { }
        }

        [Description(Text="Підстава видачи")]
        [DataMember(Name="f22", EmitDefaultValue=false, Order=22)]
        public string BasisOfIssue { get; set; }

        public string PlaceOfWork { get; set; }
        public string PlaceOfWorkEng { get; set; }

        [Description(Text="Місце роботи")]
        [DataMember(Name="f23", EmitDefaultValue=false, Order=23)]
        private string PlaceOfWorkString
        {
            get { return StringExtensions.JoinEx("/", new string[]{ PlaceOfWork, PlaceOfWorkEng }); }
            set { }
        }
    }

    /// <summary>
    /// Extends the detailed record with an image of the issuing official's signature, written as
    /// "{Number}_authoritysign.jpg" under member f27.
    /// </summary>
    [DataContract(Name="AC", Namespace = "")]
    public class ACDocument : PersonalDetails, IAuthoritySignature
    {
        [ImageDataMember(NameFormat="{0}_authoritysign.jpg")]
        public byte[] AuthoritySignBuffer { get; set; }

        [Description(Text="Шлях до зразку підпису посадової особи")]
        [DataMember(Name="f27", EmitDefaultValue=false, Order=27)]
        private string AuthoritySignPathString
        {
            get
            {
                if (this.AuthoritySignBuffer == null)
                    return null;

                return string.Format("{0}_authoritysign.jpg", this.Number);
            }
            set { }
        }
    }

    /// <summary>
    /// Adds a portrait and a list of registration places to the detailed record; TP and ID inherit
    /// both.
    /// </summary>
    [DataContract(Name="TT", Namespace = "")]
    public class TTDocument : PersonalDetails, IDisplayedPortrait, IRegistrationPlaces
    {
        /// <summary>
        /// Declared separately from Passport.PhotoBuffer because TTDocument does not derive from
        /// Passport; both use member f13 and the same "_photo.jpg" suffix.
        /// </summary>
        [ImageDataMember(NameFormat="{0}_photo.jpg")]
        public byte[] PhotoBuffer { get; set; }

        [Description(Text="Шлях до фотографії")]
        [DataMember(Name="f13", EmitDefaultValue=false, Order=13)]
        private string PhotoPathString
        {
            get
            {
                if (this.PhotoBuffer == null)
                    return null;

                return string.Format("{0}_photo.jpg", this.Number);
            }
            set { }
        }

        /// <summary>
        /// Serialized as a nested list rather than as a flattened string.
        /// </summary>
        [DataMember(Name="f10", EmitDefaultValue=false, Order=10)]
        public Registrations RegistrationPlaces { get; set; }

        public DateValue LastRegistrationPlace  
        {
            get
            {
                // A null list yields default(DateValue) instead of throwing; the list is oldest
                // first (MrtdContext reverses the chip's order), so the latest is the last element.
                Registrations registrationPlaces = this.RegistrationPlaces;
                return (registrationPlaces != null) ? registrationPlaces.LastOrDefault(): default(DateValue);
            }
        }
    }

    /// <summary>
    /// Adds no members; it differs from TTDocument only by its contract Name "TP".
    /// </summary>
    [DataContract(Name="TP", Namespace = "")]
    public class TPDocument : TTDocument
    {
    }

    /// <summary>
    /// Extends TTDocument with the tax registration number and the marriage records.
    /// </summary>
    [DataContract(Name="ID", Namespace = "")]
    public class IDDocument : TTDocument, IRegistrationTax, IMarriages
    {
        public RegistrationTaxModel RegistrationTax { get; set; }

        [Description(Text="РНОКПП")]
        [DataMember(Name="f15", EmitDefaultValue=false, Order=15)]
        private string RegistrationTaxString
        {
            get 
            {
                // Never returns null, so member f15 is always written: one fixed word when no tax
                // model is present, another when the model is marked rejected, and otherwise the
                // model's own ToString text.
                return (RegistrationTax != null) ? 
                        ((RegistrationTax.IsRejected) ? "Відмова" :
                          RegistrationTax.ToString())
                       : 
                       "Відсутній"; 
            }
            set { }
        }


        /// <summary>
        /// Like RegistrationPlaces, emitted as a nested list, and omitted when null.
        /// </summary>
        [DataMember(Name="f11", EmitDefaultValue=false, Order=11)]
        public Marriages Marriages { get; set; }

        public DateValue LastMarriage  
        {
            get
            {
                Marriages marriages = this.Marriages;
                // A null list gives default(DateValue); the list is oldest first, so the last
                // entry is the latest marriage.
                return (marriages != null) ? marriages.LastOrDefault(): default(DateValue);
            }
        }
    }
}
