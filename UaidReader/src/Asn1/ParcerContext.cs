namespace Asn1
{
    using System;
    using System.Linq;
    using System.Reflection;
    using Asn1.Abstraction;
    using Asn1.Attributes;

    /// <summary>
    /// BER decoder driven by the Asn1NoteAttribute on a class and on its properties.
    /// The class attribute of T names the outer element; its contents are matched element by
    /// element to the attributed properties (public or not, in declaration order) by class and tag
    /// number; the constructed bit is not compared. Elements no property claims are skipped. In
    /// order (the default) an element goes to the first unfilled matching property at or after the
    /// one filled last, so same-tag optional properties fill one after another; with
    /// ApplicationAttribute.OutOfOrder it goes to the first unfilled matching property anywhere.
    /// A Constructed property whose type is not byte[] is decoded the same way from its element's
    /// contents (an IAsn1CustomObject is handed those contents); any other property takes the
    /// attribute's Convert. Parce returns null when the outer element is not the expected one, a
    /// non-optional property stays unfilled, a length runs past its enclosing element, a header
    /// cannot be read, a Convert fails or anything throws.
    /// </summary>
    public class ParcerContext : IParcerContext
    {
        private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        public T Parce<T>(byte[] buffer) where T : new()
        {
            try
            {
                var note = typeof(T).GetCustomAttribute<Asn1NoteAttribute>(true);
                int offset = 0, length, tag, @class;
                if (buffer == null || note == null
                    || !Next(buffer, ref offset, buffer.Length, out length, out tag, out @class)
                    || tag != note.Tag || @class != (int)note.Class)
                {
                    return default(T);
                }

                object result = new T();
                return Fill(result, IsOutOfOrder(note, typeof(T)), buffer, offset, length) ? (T)result : default(T);
            }
            catch (Exception)
            {
                return default(T);
            }
        }

        /// <summary>
        /// Reads the header at offset; on success offset points at the contents, which must end
        /// within end.
        /// </summary>
        private static bool Next(byte[] buffer, ref int offset, int end, out int length, out int tag, out int @class)
        {
            length = tag = @class = 0;
            return Utils.GetObject(buffer, ref offset, ref length, ref tag, ref @class)
                && length >= 0 && offset + length <= end;
        }

        private static bool IsOutOfOrder(Asn1NoteAttribute note, Type type)
        {
            return (note as ApplicationAttribute)?.OutOfOrder == true
                || (type.GetCustomAttribute<Asn1NoteAttribute>(true) as ApplicationAttribute)?.OutOfOrder == true;
        }

        private bool Fill(object target, bool outOfOrder, byte[] buffer, int offset, int length)
        {
            var custom = target as IAsn1CustomObject;
            if (custom != null)
            {
                custom.Parce(this, buffer, offset, length);
                return true;
            }

            var props = target.GetType().GetProperties(Members)
                .Select(p => new { Info = p, Note = p.GetCustomAttribute<Asn1NoteAttribute>(true) })
                .Where(p => p.Note != null)
                .OrderBy(p => p.Info.MetadataToken)
                .ToArray();
            var filled = new bool[props.Length];
            int next = 0, end = offset + length;
            while (offset < end)
            {
                int len, tag, @class;
                if (!Next(buffer, ref offset, end, out len, out tag, out @class))
                {
                    return false;
                }

                var i = outOfOrder ? 0 : next;
                while (i < props.Length && (filled[i] || props[i].Note.Tag != tag || (int)props[i].Note.Class != @class))
                {
                    i++;
                }

                if (i < props.Length)
                {
                    if (!Assign(target, props[i].Info, props[i].Note, buffer, offset, len))
                    {
                        return false;
                    }

                    filled[i] = true;
                    next = i + 1;
                }

                offset += len;
            }

            return !props.Where((p, i) => !filled[i] && !p.Note.Optional).Any();
        }

        private bool Assign(object target, PropertyInfo property, Asn1NoteAttribute note, byte[] buffer, int offset, int length)
        {
            object value;
            var type = property.PropertyType;
            if (note.Constructed && type != typeof(byte[]))
            {
                value = Activator.CreateInstance(type, true);
                if (!Fill(value, IsOutOfOrder(note, type), buffer, offset, length))
                {
                    return false;
                }
            }
            else if (!note.Convert(buffer, offset, length, type, out value))
            {
                return false;
            }

            property.SetValue(target, value);
            return true;
        }
    }
}
