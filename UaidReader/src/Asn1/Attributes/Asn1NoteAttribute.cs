/*
 * Base attribute that ties a class, struct or property to one ASN.1 element. It records the tag
 * class (Universal unless a subclass or constructor sets another), the tag number, and the
 * constructed and optional flags. Subclasses set the tag and override Convert, which turns an
 * element's content bytes into the CLR type of the marked member and reports whether it could. The
 * constants are universal tag numbers that subclasses assign to Tag.
 */
using System;
using UaidReader.Extensions;

namespace Asn1.Attributes
{
    /// <summary>
    /// Inherited = true lets a derived class carry its base's mark, and AllowMultiple = false keeps
    /// one mark per target.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Class | AttributeTargets.Struct,
                Inherited = true, AllowMultiple = false)]
    public class Asn1NoteAttribute : Attribute
    {
        public Asn1Class Class { get; set; }
        public int Tag { get; set; }
        public bool Constructed { get; set; }
        public bool Optional { get; set; }

        public const int BooleanTag = 0x01;
        public const int IntegerTag = 0x02;
        public const int BitStringTag = 0x03;
        public const int OctetStringTag = 0x04;
        public const int NullTag = 0x05;
        public const int ObjectIdentifierTag = 0x06;
        public const int ObjectDescriptorTag = 0x07;
        public const int InstanceOfTag = 0x08;
        public const int RealTag = 0x09;
        public const int EnumeratedTag = 0x0A;
        public const int Utf8Tag = 0xC;
        public const int SequenceTag = 0x10;
        public const int SetTag = 0x11;
        public const int NumericStringTag = 0x12;
        public const int PrintableStringTag = 0x13;
        public const int TeletexStringTag = 0x14;
        public const int VideotexStringTag = 0x15;
        public const int IA5StringTag = 0x16;
        public const int UTCTimeTag = 0x17;
        public const int GeneralizedTimeTag = 0x18;
        public const int GraphicStringTag = 0x19;
        public const int VisibleStringTag = 0x1A;
        public const int GeneralStringTag = 0x1B;
        public const int UniversalStringTag = 0x1C;
        public const int CharacterStringTag = 0x1D;
        public const int BMPStringTag = 0x1E;

        public Asn1NoteAttribute()
        {
            Class = Asn1Class.Universal;
        }

        // Конвертирует буфер в данные имеющие тип ASN.1
        // buffer - буфер данных
        // offset - смещение в буфере
        // length - длина элемента значения
        // TypeInfo - ожидаемый тип после конвертации
        // value  - значение приведенное ожидаемому типу
        // Результат true - успех.
        public virtual bool Convert(byte[] buffer, int offset, int length, Type TypeInfo, out object value)
        {
            // Only an exact type match counts here; the base conversion copies the content bytes
            // for byte[] targets, and overrides fall back to it for types they do not handle.
            if (TypeInfo == typeof(byte[]))
            {
                value = buffer.TakeArray(offset, length);
                return true;
            }

            // Any other target type gives a null value and false.
            value = null;
            return false;
        }
    }
}
