/*
 * Models dated, signed entries of marital status and registration place, plus collections used for
 * serialization. DateValue holds Date, Value and Signature without marking them as data members.
 * The serializer therefore sees only what Marriage and Registration expose: Value as value first,
 * then Date formatted by ToFormat as date. The collection classes set the XML item names.
 */
using System;
using System.Runtime.Serialization;
using UaidReader.Abstraction;
using UaidReader.Core.Common;

namespace UaidReader.Model
{
    using UaidReader.Common;
    using UaidReader.Core.Extentions;

    [DataContract(Namespace = "")]
    public class DateValue
    {
        public DateTime? Date { get; set; }
        public virtual string Value { get; set; }
        public ISignatureInformation Signature { get; set; }
    }

    [DataContract(Namespace = "")]
    public class Marriage : DateValue
    {
        /// <summary>
        /// The setter discards what it is given, so a deserialized entry keeps Date null;
        /// EmitDefaultValue = false leaves out a null string.
        /// </summary>
        [Core.Serialization.Description(Text = "Дата внесення змін сімейного стану")]
        [DataMember(Name = "date", EmitDefaultValue = false, Order = 2)]
        private string DateString
        {
            get { return Date.ToFormat(); }
            set { }
        }
        /// <summary>
        /// Value is written first (Order 1), although it is declared after the date.
        /// </summary>
        [Core.Serialization.Description(Text = "Сімейний стан")]
        [DataMember(Name = "value", EmitDefaultValue = false, Order = 1)]
        private string ValueString
        {
            get { return Value; }
            set { }
        }
    }

    [DataContract(Namespace = "")]
    public class Registration : DateValue
    {
        [Core.Serialization.Description(Text = "Дата внесення змін місця реєстрації")]
        [DataMember(Name = "date", EmitDefaultValue = false, Order = 2)]
        private string DateString
        {
            get { return Date.ToFormat(); }
            set { }
        }
        [Core.Serialization.Description(Text = "Місце реєстрації")]
        [DataMember(Name = "value", EmitDefaultValue = false, Order = 1)]
        private string ValueString
        {
            get { return Value; }
            set { }
        }
    }

    [CollectionDataContract(ItemName = "status", Namespace = "")]
    public class Marriages : System.Collections.ObjectModel.Collection<Marriage>
    {
    }

    [CollectionDataContract(ItemName = "reg", Namespace = "")]
    public class Registrations : System.Collections.ObjectModel.Collection<Registration>
    {
    }

    [CollectionDataContract(ItemName = "Fingerprint", Namespace = "")]
    public class Fingerprints : System.Collections.ObjectModel.Collection<byte[]>
    {
    }
}
