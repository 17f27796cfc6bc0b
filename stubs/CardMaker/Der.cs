// Stand-in tool (card maker for the virtual chip): small BER-TLV writer.
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace CardMaker
{
    public static class Der
    {
        /// <summary>Tag (one or two bytes), minimal length, then the parts one after another.</summary>
        public static byte[] T(int tag, params byte[][] parts)
        {
            var value = parts.SelectMany(p => p).ToArray();
            return Asn1.Utils.AddTag(tag > 0xFF ? new[] { (byte)(tag >> 8), (byte)tag } : new[] { (byte)tag }, value);
        }

        public static byte[] S(string text) => Encoding.UTF8.GetBytes(text ?? "");

        public static byte[] Int(int v) => v < 0x80 ? new[] { (byte)v } : new[] { (byte)(v >> 8), (byte)v };

        /// <summary>OID contents from dotted text (arcs below 128 past the first two, as all used here).</summary>
        public static byte[] Oid(string dotted)
        {
            var arcs = dotted.Split('.').Select(long.Parse).ToArray();
            var r = new List<byte> { (byte)(arcs[0] * 40 + arcs[1]) };
            foreach (var a in arcs.Skip(2))
            {
                var b = new List<byte> { (byte)(a & 0x7F) };
                for (long v = a >> 7; v > 0; v >>= 7) b.Insert(0, (byte)(0x80 | (v & 0x7F)));
                r.AddRange(b);
            }
            return T(0x06, r.ToArray());
        }
    }
}
