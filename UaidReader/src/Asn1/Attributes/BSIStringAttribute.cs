/*
 * Attribute types that bind a property to one ASN.1 element and convert its content bytes
 * according to the property's type. Each Convert compares TypeInfo for an exact match and handles
 * the types it knows. For anything else it defers to its parent, ending at Asn1NoteAttribute,
 * which accepts only byte[]. The BSI classes take a tag number and switch the class to Application
 * while keeping the parent's conversion; BSIDateBCD and BSIDateCV add DateTime parsing, and
 * SequenceAttribute only marks a constructed universal sequence.
 */
using System;
using System.Text;
using UaidReader;
using UaidReader.Core.Extentions;
using UaidReader.Extensions;

namespace Asn1.Attributes
{
    /// <summary>
    /// Application-class bit string; Convert is inherited, so a BitArray property gets the reversed
    /// bit order built by BitStringAttribute.
    /// </summary>
    public class BSIBitStringAttribute : BitStringAttribute
    {
        public BSIBitStringAttribute(int Tag)
        {
            Class = Asn1Class.Application;
            this.Tag = Tag;
        }
    }

    /// <summary>
    /// Application-class octet string: string properties decode as UTF-8, and byte[] properties get
    /// the raw bytes through the base.
    /// </summary>
    public class BSIStringAttribute : OctetStringAttribute
    {
        public BSIStringAttribute(int Tag)
        {
            Class = Asn1Class.Application;
            this.Tag = Tag;
        }
    }

    public class BSIDateBCDAttribute : OctetStringAttribute
    {
        public BSIDateBCDAttribute(int Tag)
        {
            Class = Asn1Class.Application;
            this.Tag = Tag;
        }

        public override bool Convert(byte[] buffer, int offset, int length, Type TypeInfo, out object value)
        {
            // The content is read as digit text in yyyyMMdd order, and DateTime.MinValue is passed
            // as the fallback for the non-nullable target.
            if (TypeInfo == typeof(DateTime))
            {      // BSI TR-03110.2 C.2.1.5 2010-03-30
                var str = Encoding.UTF8.GetString(buffer, offset, length);
                value = UaidReader.Core.Extentions.DateExtensions.ToDateTimeOrDefault(str, "yyyyMMdd", DateTime.MinValue);
                return true;
            }
            else if (TypeInfo == typeof(DateTime?))
            {    // BSI TR-03110.2 C.2.1.5 2010-03-30
                // The nullable target uses ToDateTime with the same format and has no MinValue
                // fallback.
                var str = Encoding.UTF8.GetString(buffer, offset, length);
                value = str.ToDateTime("yyyyMMdd");
                return true;
            }
            return base.Convert(buffer, offset, length, TypeInfo, out value);
        }
    }

    public class BSIDateCVAttribute : OctetStringAttribute
    {
        public BSIDateCVAttribute(int Tag)
        {
            Class = Asn1Class.Application;
            this.Tag = Tag;
        }

        public override bool Convert(byte[] buffer, int offset, int length, Type TypeInfo, out object value)
        {
            // BSI TR-03110.2 C.2.2 2009-12-07
            // CertificatePeriod ::= SEQUENCE {
            //        effectiveDate [37]  CertEffectiveDate
            //        expirationDate [36] CertExpirationDate
            // }

            if (TypeInfo == typeof(DateTime))
            {
                // Each of six bytes from offset holds one decimal digit, whatever length says.
                // They are read in pairs as YY, MM and DD, with the year counted from 2000; for
                // example, digit bytes 00 03 give month 3. Digits that form no valid date make the
                // DateTime constructor throw ArgumentOutOfRangeException.
                value = new DateTime(
                    2000 + buffer[offset] * 10 + buffer[offset + 1],
                    buffer[offset + 2] * 10 + buffer[offset + 3],
                    buffer[offset + 4] * 10 + buffer[offset + 5]
                    );
                return true;
            }

            return base.Convert(buffer, offset, length, TypeInfo, out value);
        }
    }

    public class BSIIntegerAttribute : IntegerAttribute
    {
        public BSIIntegerAttribute(int Tag)
        {
            Class = Asn1Class.Application;
            this.Tag = Tag;
        }
    }

    public class IntegerAttribute : Asn1NoteAttribute
    {
        public IntegerAttribute()
        {
            Tag = IntegerTag;
        }

        public override bool Convert(byte[] buffer, int offset, int length, Type TypeInfo, out object value)
        {
            if (TypeInfo == typeof(byte[]))
            {  // Для совместиомости.
                return base.Convert(buffer, offset, length, TypeInfo, out value);
            }
            // The bytes are accumulated big-endian and unsigned into a long: content 01 00 gives
            // 256, a single FF gives 255, and empty content gives 0.
            var val = 0L;
            for (var i = 0; i < length; i++)
            {
                val <<= 8;
                val |= buffer[offset + i];
            }

            // ChangeType converts to the property's type, such as int for CVInfo.Version, and
            // throws OverflowException when the value does not fit.
            value = System.Convert.ChangeType(val, TypeInfo);
            return true;
        }
    }

    public class BitStringAttribute : Asn1NoteAttribute
    {
        public BitStringAttribute()
        {
            Tag = BitStringTag;
        }

        // Смещение в первом байте не поддерживается.
        public override bool Convert(byte[] buffer, int offset, int length, Type TypeInfo, out object value)
        {
            // The BitArray is built from every content byte, including the first, and its bool
            // order is then reversed. Index 0 is therefore the most significant bit of the last
            // byte, with indices running back toward the first byte; for content 00 03, indices 6
            // and 7 are set.
            if (TypeInfo == typeof(System.Collections.BitArray))
            {
                var bits = new System.Collections.BitArray(buffer.TakeArray(offset, length)).ToArray<bool>();
                Array.Reverse(bits);
                value = new System.Collections.BitArray(bits);
                return true;
            }

            // The first content byte is dropped, leaving length - 1 bytes from offset + 1; empty
            // content skips this branch and goes to the base.
            if (TypeInfo == typeof(byte[]) && length > 0)
            {  // Для совместиомости.
                // Смещение в первом байте не поддерживается.
                value = buffer.TakeArray(offset + 1, length - 1);
                return true;
            }

            return base.Convert(buffer, offset, length, TypeInfo, out value);
        }
    }


    public class ObjectIdAttribute : Asn1NoteAttribute
    {
        public ObjectIdAttribute()
        {
            Tag = ObjectIdentifierTag;
        }

        // BSI: Значения всех атрибутов кодируются в том числе и перечисляемые типы, но не как их номер, а в виде массива байт.
        // Согласно BSI-TR 03110 и частично ICAO-TR_LDS_PKI_Protocols_1.21
        // Пример: 06 07 04 00 7F 00 07 03 01 02 02 id-PACE-DH-GM-3DES-CBC-CBC
        public override bool Convert(byte[] buffer, int pOffset, int length, Type TypeInfo, out object value)
        {
            if (TypeInfo == typeof(int[]))
            {     // Для совместиомости.
                var res = new System.Collections.Generic.List<int>();
                // Arcs are decoded until length bytes are used, so the example content 04 00 7F 00
                // 07 03 01 02 02 gives 0, 4, 0, 127, 0, 7, 3, 1, 2, 2.
                for (var offset = pOffset; (offset - pOffset) < length;)
                {
                    int val = 0;
                    // Each arc is base-128, high bit set on all but its last byte: 86 48 gives 840.
                    do
                    {
                        // If an arc's last byte still has its high bit set, the arc runs past the
                        // content and the whole conversion fails with a null value.
                        if (offset - pOffset >= length)
                        {
                            value = null;
                            return false;
                        }
                        val = (val << 7) | (buffer[offset] & 0x7F);
                    } while ((buffer[offset++] & 0x80) != 0);
                    // The first encoded value packs the first two arcs as 40*X+Y (X is at most 2).
                    // For example, 04 gives 0.4, and 2B gives 1.3.
                    if (res.Count == 0)
                    {
                        // Values of 80 and above all go under arc 2, so 88 37 (1079) gives arcs 2
                        // and 999.
                        var first = Math.Min(val / 40, 2);
                        res.Add(first);
                        val -= (40 * first);
                    }
                    res.Add(val);
                }

                value = res.ToArray();
                return true;
            }

            return base.Convert(buffer, pOffset, length, TypeInfo, out value);
        }
    }

    /// <summary>
    /// Universal UTF8String: string targets decode as UTF-8, and other types go to the base.
    /// </summary>
    public class UTF8StringAttribute : Asn1NoteAttribute
    {
        public UTF8StringAttribute()
        {
            Tag = Utf8Tag;
        }

        public override bool Convert(byte[] buffer, int offset, int length, Type TypeInfo, out object value)
        {
            if (TypeInfo == typeof(string))
            {
                value = Encoding.UTF8.GetString(buffer, offset, length);
                return true;
            }

            return base.Convert(buffer, offset, length, TypeInfo, out value);
        }
    }

    /// <summary>
    /// Uses the octet string tag (4) and decodes string targets as UTF-8, the same as
    /// OctetStringAttribute.
    /// </summary>
    public class PrintStringAttribute : Asn1NoteAttribute
    {
        public PrintStringAttribute()
        {
            Tag = OctetStringTag;
        }

        public override bool Convert(byte[] buffer, int offset, int length, Type TypeInfo, out object value)
        {
            if (TypeInfo == typeof(string))
            {
                value = Encoding.UTF8.GetString(buffer, offset, length);
                return true;
            }

            return base.Convert(buffer, offset, length, TypeInfo, out value);
        }
    }

    public class OctetStringAttribute : Asn1NoteAttribute
    {
        public OctetStringAttribute()
        {
            Tag = OctetStringTag;
        }

        public override bool Convert(byte[] buffer, int offset, int length, Type TypeInfo, out object value)
        {
            if (TypeInfo == typeof(string))
            {
                value = Encoding.UTF8.GetString(buffer, offset, length);
                return true;
            }

            return base.Convert(buffer, offset, length, TypeInfo, out value);
        }
    }

    /// <summary>
    /// Universal PrintableString (tag 19), decoded as UTF-8 text for string targets.
    /// </summary>
    public class PrintableStringAttribute : Asn1NoteAttribute
    {
        public PrintableStringAttribute()
        {
            Tag = PrintableStringTag;
        }

        public override bool Convert(byte[] buffer, int offset, int length, Type TypeInfo, out object value)
        {
            if (TypeInfo == typeof(string))
            {
                value = Encoding.UTF8.GetString(buffer, offset, length);
                return true;
            }

            return base.Convert(buffer, offset, length, TypeInfo, out value);
        }
    }

    public class SequenceAttribute : Asn1NoteAttribute
    {
        public SequenceAttribute()
        {
            Tag = SequenceTag;
            // Marks the element as holding nested elements; with no Convert override, only byte[]
            // targets convert directly.
            Constructed = true;
        }
    }
}
