using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

namespace IFF
{
	/// <summary>
	/// Loads a FORM file of type ILBM or PBM into an 8bpp indexed Bitmap, using its BMHD, CMAP and
	/// BODY chunks and skipping all others.
	/// </summary>
	public class ILBM
	{
		// IFF Identifiers
		private static byte[] FORM_ID = new byte[] { (byte)'F', (byte)'O', (byte)'R', (byte)'M' };
		private static byte[] PBM_ID = new byte[] { (byte)'P', (byte)'B', (byte)'M', (byte)' ' };
		private static byte[] ILBM_ID = new byte[] { (byte)'I', (byte)'L', (byte)'B', (byte)'M' };
		private static byte[] BMHD_ID = new byte[] { (byte)'B', (byte)'M', (byte)'H', (byte)'D' };
		private static byte[] BODY_ID = new byte[] { (byte)'B', (byte)'O', (byte)'D', (byte)'Y' };
		private static byte[] CMAP_ID = new byte[] { (byte)'C', (byte)'M', (byte)'A', (byte)'P' };
		private static byte[] CRGN_ID = new byte[] { (byte)'C', (byte)'R', (byte)'G', (byte)'N' };

		// IFF Header struct
		protected internal class ILBMdata
		{
			private int Width, Height, BitsPerPixel;
			private bool IsCompressed;
			private Mask MaskType;
			// Set for a PBM file, whose body holds a byte a pixel instead of bitplanes.
			internal bool IsChunky;
			private readonly uint[] palette = new uint[256];
			internal byte[] colormap;

			//Decompress a combo run-length encoded byte array
			private byte[] Decompress(BinaryReader r, int size, byte[] body)
			{
				// Sized to the expected unpacked length; runs that overrun it throw from
				// Array.Copy or the indexer.
				byte[] buffer = new byte[size];
				int inOffset = 0;
				int outOffset = 0;
				while (inOffset < body.Length)
				{
					int cmd = body[inOffset++];
					// 0..127 copies cmd+1 literal bytes, e.g. 2 copies the next 3 bytes.
					if (cmd <= 127)
					{
						cmd++;
						Array.Copy(body, inOffset, buffer, outOffset, cmd);
						inOffset += cmd;
						outOffset += cmd;
					}
					else if (cmd > 128)
					{
						// 129..255 repeats the next byte 257-cmd times, e.g. 254 gives 3
						// copies; 128 consumes only itself.
						cmd = 257 - cmd;
						byte repeated = body[inOffset++];
						for (int i = 0; i < cmd; i++)
						{
							buffer[outOffset++] = repeated;
						}
					}
				}

				return buffer;
			}

			//Read Bitmap Header Chunk
			internal void ReadBMHD(BinaryReader r, int size)
			{
				Width = Read16(r);
				Height = Read16(r);
				// Skips the 4-byte x/y position to reach plane count, masking and compression; the
				// rest of the chunk is skipped by the caller's seek.
				r.BaseStream.Seek(4, System.IO.SeekOrigin.Current);
				BitsPerPixel = r.ReadByte();
				MaskType = (Mask)r.ReadByte();
				IsCompressed = r.ReadByte() != 0;
			}

			//Read Body Chunk
			internal Bitmap ReadBody(BinaryReader br, int size)
			{

				// cmap
				if (colormap != null)
				{
					// Each entry is three bytes R,G,B; a trailing partial triple is ignored.
					for (int i = 0; 3 * i + 3 <= colormap.Length; i++)
					{
						uint red = colormap[3 * i];
						uint green = colormap[3 * i + 1];
						uint blue = colormap[3 * i + 2];
						palette[i] = 0xff000000 | (red << 16) | (green << 8) | blue;
					}
				}

				// Width, Height and the palette come from earlier chunks, so BMHD and CMAP must
				// come before BODY in the file.
				Bitmap b = new Bitmap(Width, Height, PixelFormat.Format8bppIndexed);
				ColorPalette pal = b.Palette;
				for (int colorIndex = 0; colorIndex < 256; colorIndex++)
				{
					pal.Entries[colorIndex] = Color.FromArgb((int)palette[colorIndex]);
					// Entries never filled from CMAP are still 0 with alpha 0, and are shown as
					// opaque black.
					if (pal.Entries[colorIndex].A == 0)
					{
						pal.Entries[colorIndex] = Color.Black;
					}
				}
				b.Palette = pal;

				byte[] body = br.ReadBytes(size);
				try
				{
					DecodeBody(br, body, b);
				}
				catch
				{
					// A body that cannot be decoded gives no bitmap, so this one is released.
					b.Dispose();
					throw;
				}

				return b;
			}

			public void DecodeBody(BinaryReader br, byte[] body, Bitmap bm)
			{
				//Get the number of bytes / row
				// Each plane row is padded to a whole 16-bit word, and a masked image stores a mask
				// plane row after the colour planes of each row. A PBM row is a byte a pixel,
				// padded to an even length.
				int planeRowBytes = ((Width + 15) / 16) * 2;
				int planes = BitsPerPixel + ((MaskType == Mask.Masked) ? 1 : 0);
				int bytesPerRow = IsChunky ? Width + Width % 2 : planeRowBytes * planes;

				//Uncompress bitmap, buffer is filled for width of image
				byte[] buffer = (IsCompressed) ? Decompress(br, bytesPerRow * Height, body) : body;

				byte[] indexes = new byte[Width * Height];

				if (IsChunky)
				{
					for (int i = 0; i < Height; i++)
					{
						Array.Copy(buffer, i * bytesPerRow, indexes, i * Width, Width);
					}
				}
				else
				{
					//Get bitarray from bitmap
					BitArray b = new BitArray(buffer);
					// BitArray indexes each byte least-significant bit first, but the loop below reads
					// b in order as leftmost pixel first.
					Scorpion.Function.ReverseBitOrder(b);

					BitArray[] bits = new BitArray[BitsPerPixel];

					int c = 0;
					// Interleaved planes: each row holds BitsPerPixel plane rows of Width bits, and
					// plane j sets bit j of each pixel's palette index.
					for (int i = 0; i < Height; i++)
					{
						for (int j = 0; j < BitsPerPixel; j++)
						{
							for (int k = 0; k < Width; k++)
							{
								if (b[c])
								{
									indexes[k + i * Width] = (byte)(indexes[k + i * Width] | (1 << j));
								}
								c++;
							}
							// Skips the padding bits at the end of the plane row.
							c += planeRowBytes * 8 - Width;
						}
						// Skips the mask plane row, if any.
						c += (planes - BitsPerPixel) * planeRowBytes * 8;
					}
				}


				BitmapData bmData = bm.LockBits(new Rectangle(0, 0, Width, Height), ImageLockMode.WriteOnly, bm.PixelFormat);
				// Copied a row at a time, since each locked row is padded to the stride.
				for (int i = 0; i < Height; i++)
				{
					Marshal.Copy(indexes, i * Width, bmData.Scan0 + i * bmData.Stride, Width);
				}
				bm.UnlockBits(bmData);
			}

			private unsafe void ReadPixels(BinaryReader br, byte[] body, Bitmap bm)
			{
				//Get the number of bytes / row
				int bytesPerRow = ((Width + 7) / 8) * BitsPerPixel;
				if (bytesPerRow % 2 != 0) bytesPerRow++;

				//Uncompress bitmap, buffer is filled for width of image
				byte[] buffer = (IsCompressed) ? Decompress(br, bytesPerRow * Height, body) : body;

				int col = 0, itemRow = 0;


				BitmapData bmData = bm.LockBits(new Rectangle(0, 0, Width, Height), ImageLockMode.WriteOnly, bm.PixelFormat);
				try
				{
					byte* pPixel = (byte*)bmData.Scan0.ToPointer();

					//Get rows of pixels
					for (int i = 0; i < Height; i++)
					{
						col = 0;
						itemRow = i * bytesPerRow * ((MaskType == Mask.Masked) ? 2 : 1);

						if (BitsPerPixel == 8)
						{
							Marshal.Copy(buffer, itemRow, bmData.Scan0 + i * bmData.Stride, Width);
						}
						else
						{
							//Get columns = pixels
							for (int j = 0; j < Width; j++)
							{
								//Combine two bits in 16 bit short, shift left by col, move to a 16 bit adjust, calculate value by shifting right
								int part = (short)((buffer[itemRow + j / BitsPerPixel] << 8) + buffer[itemRow + j / BitsPerPixel + 1]);
								part <<= col;
								part &= 0xffff;
								part >>= (16 - BitsPerPixel);

								//Ready for next X Adjustment
								col += BitsPerPixel;
								col %= 8;

								pPixel[i * bmData.Stride + j] = (byte)part;
							}
						}
					}
				}
				finally
				{
					bm.UnlockBits(bmData);
				}
			}
		}
		public enum Mask
		{
			None = 0,
			Masked = 1,
			Transparent = 2,
			Lasso = 3
		}

		public static Bitmap Load(string filename)
		{
			Bitmap retVal = null;
			using (FileStream inFile = new FileStream(filename, FileMode.Open, FileAccess.Read))
			using (BinaryReader br = new BinaryReader(inFile))
			{
				ILBMdata data = new ILBMdata();

				byte[] id = br.ReadBytes(4);
				if (CheckID(id, FORM_ID))
				{
					// Skips the FORM length; the loop ends on the stream length instead.
					br.BaseStream.Seek(4, System.IO.SeekOrigin.Current);
					byte[] type = br.ReadBytes(4);
					if (CheckID(type, PBM_ID) || CheckID(type, ILBM_ID))
					{
						data.IsChunky = CheckID(type, PBM_ID);
						//Look for the BMHD Chunk
						while (br.BaseStream.Position < br.BaseStream.Length - 1)
						{
							id = br.ReadBytes(4);
							int size = Read32(br);
							long pos = br.BaseStream.Position;
							if (CheckID(id, BMHD_ID))
							{
								data.ReadBMHD(br, size);
							}
							else if (CheckID(id, BODY_ID))
							{
								retVal = data.ReadBody(br, size);
							}
							else if (CheckID(id, CMAP_ID))
							{
								data.colormap = br.ReadBytes(size);
							}
							// Always resumes at the end of the chunk and its pad byte, if the
							// length is odd, however much the handler read.
							br.BaseStream.Seek(pos + size + size % 2, System.IO.SeekOrigin.Begin);
						}
					}
				}
			}

			// Null when the file is not FORM/ILBM/PBM or has no BODY chunk.
			return retVal;
		}

		private static int Read32(BinaryReader r)
		{
			byte[] buffer = r.ReadBytes(4);
			// IFF numbers are big-endian.
			return (((((buffer[0] << 8) + buffer[1]) << 8) + buffer[2]) << 8) + buffer[3];
		}

		private static int Read16(BinaryReader r)
		{
			byte[] buffer = r.ReadBytes(2);
			return ((buffer[0] << 8) + buffer[1]);
		}

		/// <summary>
		/// Compares only the first four bytes; a shorter id from a truncated read throws.
		/// </summary>
		private static bool CheckID(byte[] id1, byte[] id2)
		{
			bool retVal = true;
			for (int i = 0; i < 4; i++)
			{
				if (id1[i] != id2[i])
				{
					retVal = false;
					break;
				}
			}

			return retVal;
		}
	}
}
