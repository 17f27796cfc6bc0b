// Stand-in tool (card maker for the virtual chip): small PNG pictures drawn in code, so that no
// image file is committed.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

namespace CardMaker
{
    public static class Png
    {
        static readonly uint[] Crc = Enumerable.Range(0, 256).Select(n =>
        {
            uint c = (uint)n;
            for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
            return c;
        }).ToArray();

        /// <summary>A width x height RGB picture: a gradient with a disc, varied by seed.</summary>
        public static byte[] Make(int width, int height, int seed)
        {
            var raw = new MemoryStream();
            for (int y = 0; y < height; y++)
            {
                raw.WriteByte(0);
                for (int x = 0; x < width; x++)
                {
                    int dx = x - width / 2, dy = y - height / 2;
                    bool disc = dx * dx + dy * dy < width * width / 9;
                    raw.WriteByte((byte)(disc ? 230 : (x * 255 / width + seed * 40) % 256));
                    raw.WriteByte((byte)(disc ? 190 : (y * 255 / height + seed * 70) % 256));
                    raw.WriteByte((byte)(disc ? 150 : (seed * 90) % 256));
                }
            }
            var z = new MemoryStream();
            using (var zs = new ZLibStream(z, CompressionLevel.Optimal, true)) raw.WriteTo(zs);
            var png = new MemoryStream();
            png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A });
            Chunk(png, "IHDR", Be(width).Concat(Be(height)).Concat(new byte[] { 8, 2, 0, 0, 0 }).ToArray());
            Chunk(png, "IDAT", z.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static byte[] Be(int v) => new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v };

        static void Chunk(Stream s, string type, byte[] data)
        {
            var td = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
            uint c = 0xFFFFFFFF;
            foreach (var b in td) c = Crc[(c ^ b) & 0xFF] ^ (c >> 8);
            s.Write(Be(data.Length));
            s.Write(td);
            s.Write(Be((int)(c ^ 0xFFFFFFFF)));
        }
    }
}
