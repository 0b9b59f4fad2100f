/*
 * Builds small IFF FORM files in a temporary file and checks that ILBM.Load turns them into
 * bitmaps with the right colours. Load writes a BMHD header, an odd-length ANNO chunk, a
 * four-colour CMAP and the BODY, so the reader has to skip ANNO's pad byte to find the colour map.
 * The test covers an interleaved bit-plane image with a mask plane and a PBM image of one byte per
 * pixel.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using IFF;
using Xunit;

namespace Scorpion.Tests
{
    public class IlbmTests
    {
        /// <summary>
        /// One colour for each index the bodies use, each a distinct value so a wrong index shows.
        /// </summary>
        static readonly Color[] Colours = { Color.FromArgb(10, 0, 0), Color.FromArgb(0, 20, 0), Color.FromArgb(0, 0, 30), Color.FromArgb(40, 40, 40) };

        /// <summary>
        /// IFF lengths and header fields are big-endian, most significant byte first.
        /// </summary>
        static byte[] BigEndian(int v) => new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v };

        /// <summary>A chunk with its pad byte when its length is odd.</summary>
        static IEnumerable<byte> Chunk(string id, byte[] data) =>
            Encoding.ASCII.GetBytes(id).Concat(BigEndian(data.Length)).Concat(data).Concat(new byte[data.Length % 2]);

        /// <summary>Loads a FORM with an odd-length annotation chunk before the colour map and body.</summary>
        static Bitmap Load(string type, int width, int height, int planes, int masking, byte[] body)
        {
            // BMHD is 20 bytes. Width and height are 16-bit words at bytes 0 and 2, the plane
            // count is at 8 and masking at 9. Only the low bytes are set, so sizes stay under 256,
            // and compression at byte 10 stays 0, which means an uncompressed body.
            var bmhd = new byte[20];
            bmhd[1] = (byte)width;
            bmhd[3] = (byte)height;
            bmhd[8] = (byte)planes;
            bmhd[9] = (byte)masking;
            byte[] cmap = Colours.SelectMany(c => new[] { c.R, c.G, c.B }).ToArray();
            // Chunks follow the four-byte form type, and ANNO holds 3 bytes, so it gets a pad
            // byte.
            byte[] form = Encoding.ASCII.GetBytes(type).Concat(Chunk("BMHD", bmhd)).Concat(Chunk("ANNO", new byte[] { 65, 66, 67 }))
                .Concat(Chunk("CMAP", cmap)).Concat(Chunk("BODY", body)).ToArray();
            string path = Path.GetTempFileName();
            // The FORM length covers the type and every chunk, but not the 8-byte FORM header
            // itself.
            File.WriteAllBytes(path, Encoding.ASCII.GetBytes("FORM").Concat(BigEndian(form.Length)).Concat(form).ToArray());
            // Deleted in finally, whether Load returns or throws.
            try { return ILBM.Load(path); }
            finally { File.Delete(path); }
        }

        [Fact]
        public void LoadsPaddedMaskedPlanesAndChunkyPixels()
        {
            // 10 pixels wide, 2 planes and a mask plane a row, each plane row padded to a 16-bit word.
            Func<int, int, int> index = (x, y) => (x + y) % 4;
            var body = new List<byte>();
            for (int y = 0; y < 2; y++)
                for (int plane = 0; plane < 3; plane++)
                {
                    int word = 0;
                    for (int x = 0; x < 10; x++)
                        if (plane == 2 || (index(x, y) >> plane & 1) == 1)
                            word |= 0x8000 >> x;
                    body.Add((byte)(word >> 8));
                    body.Add((byte)word);
                }
            // Masking 1 puts the mask plane after the colour planes in each row; the expected
            // colours show it is not read as a third colour bit.
            using (Bitmap bm = Load("ILBM", 10, 2, 2, 1, body.ToArray()))
                for (int y = 0; y < 2; y++)
                    for (int x = 0; x < 10; x++)
                        Assert.Equal(Colours[index(x, y)].ToArgb(), bm.GetPixel(x, y).ToArgb());

            // PBM: a byte a pixel, each row padded to an even length.
            using (Bitmap bm = Load("PBM ", 3, 2, 8, 0, new byte[] { 1, 2, 3, 0, 3, 2, 1, 0 }))
                Assert.Equal(new[] { 1, 2, 3, 3, 2, 1 }.Select(i => Colours[i].ToArgb()), Enumerable.Range(0, 6).Select(i => bm.GetPixel(i % 3, i / 3).ToArgb()));
        }
    }
}
