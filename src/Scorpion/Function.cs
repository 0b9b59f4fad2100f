/*
 * Static extension helpers that write values into byte lists in big-endian order and turn palette
 * images into bit-plane streams for export. Number writers (words, longs, fixed point) feed larger
 * records such as boxes, compare ops, math ops and animation blocks. Each image encoder builds a
 * colour-to-index table with GetPaletteDict and maps every pixel to an index with GetColorIndex.
 * It spreads the index bits over GetDepth planes per pixel row, flips the bits inside each byte,
 * and appends the packed bytes. Several helpers read OutputProject.Instance, so that singleton
 * must be filled before they are called.
 */
using Scorpion.Export;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace Scorpion
{
  static class Function
  {
    /// <summary>
    /// The input is trimmed and lowercased before Enum.Parse, so only enum members with
    /// all-lowercase names can match. Any failure, including a null string (Trim throws inside the
    /// try), is rethrown as a plain Exception naming the short type name, e.g. "Unknown Direction:
    /// Up".
    /// </summary>
    public static T ToEnum<T>(this string value)
    {
      try
      {
        return (T)Enum.Parse(typeof(T), value.Trim().ToLower());
      }
      catch (Exception)
      {
        throw new Exception("Unknown " + typeof(T).ToString().Split('.').Last() + ": " + value);
      }
    }

    #region ToArray<string> from Split

    /// <summary>
    /// Every character of splitvar is its own delimiter rather than the whole string, so
    /// "a,b;c".Split(",;") gives a, b and c; empty entries are kept.
    /// </summary>
    internal static string[] Split(this string s, string splitvar)
    {
      return s.Split(splitvar.ToCharArray());
    }

    #endregion ToArray<string> from Split

    #region Bytes To Word

    /// <summary>
    /// Joins two bytes high byte first: v1 = 0x12 and v2 = 0x34 give 0x1234 (4660).
    /// </summary>
    internal static int BytesToWord(byte v1, byte v2)
    {
      return v1 << 8 | v2;
    }

    #endregion Bytes To Word

    #region Checks Path Valid

    /// <summary>
    /// True for null or empty text, for any invalid path character anywhere, or for an invalid
    /// file-name character in the last path segment.
    /// </summary>
    public static bool IsInvalidPath(this string path)
    {
      return string.IsNullOrEmpty(path) || path.IndexOfAny(Path.GetInvalidPathChars()) >= 0 || Path.GetFileName(path).IndexOfAny(Path.GetInvalidFileNameChars()) >= 0;
    }

    #endregion Checks Path Valid
    
    #region Checks if value

    /// <summary>
    /// Named constants are checked before numeric parsing, using the trimmed, lowercased text as
    /// the key. On a false return outVar holds that normalized name and outConst is 0, because the
    /// failed TryParse sets it to 0.
    /// </summary>
    internal static bool ParseValueIsConst(string value, out short outConst, out string outVar)
    {
      value = value.Trim().ToLower();
      if (OutputProject.Instance.VM_Constants.ContainsKey(value))
      {
        outVar = null;
        outConst = OutputProject.Instance.VM_Constants[value].Value;
        return true;
      }
      else
      {
        if (short.TryParse(value, out outConst))
        {
          outVar = null;
          return true;
        }
        else
        {
          outVar = value;
          return false;
        }
      }
    }

    #region Parse const Values

    /// <summary>
    /// "true" becomes -1, with all bits set. Anything TryParse rejects, including "false", other
    /// words and numbers outside the short range, becomes 0.
    /// </summary>
    internal static short ParseValue(string value)
    {
      value = value.Trim().ToLower();
      short returnValue = 0;
      switch (value)
      {
        case "true":
          returnValue = -1;
          break;

        default:
          short.TryParse(value, out returnValue);
          break;
      }
      return returnValue;
    }

    #endregion Parse value consts

    #endregion Checks if value

    #region Write Floating point

    /// <summary>
    /// Writes a 16.16 fixed-point long: 1.5 * 65536 = 98304 = 0x00018000, giving bytes 00 01 80 00.
    /// The cast truncates toward zero, and negative values come out as two's complement.
    /// </summary>
    public static void AddQuick(this List<byte> byteList, double value)
    {
      int num = (int)(value * 65536.0);
      byteList.AddRange(new byte[4]
      {
        (byte) (num >> 24),
        (byte) (num >> 16),
        (byte) (num >> 8),
        (byte) num
      });
    }

    /// <summary>
    /// Writes 8.8 fixed point in two bytes: 1.5 * 256 = 384 = 0x0180, giving 01 80. Bits above the
    /// low 16 are dropped.
    /// </summary>
    public static void AddHalfQuick(this List<byte> byteList, double value)
    {
      int num = (int)(value * 256.0);
      byteList.AddRange(new byte[2]
      {
        (byte) (num >> 8),
        (byte) num
      });
    }

    #endregion Write Floating point

    #region Writes Bytes By order

    /// <summary>
    /// Four bytes, most significant first.
    /// </summary>
    public static void AddLong(this List<byte> byteList, int value)
    {
      byteList.AddRange(new byte[4]
      {
        (byte) (value >> 24),
        (byte) (value >> 16),
        (byte) (value >> 8),
        (byte) value
      });
    }

    /// <summary>
    /// Only the low 16 bits are kept, high byte first: 0x1234 gives 12 34.
    /// </summary>
    public static void AddWord(this List<byte> byteList, int value)
    {
      byteList.AddRange(new byte[2]
      {
        (byte) (value >> 8),
        (byte) value
      });
    }

    /// <summary>
    /// Each animation name is turned into its numeric ID and written as a 4-byte long, so the
    /// output is 4 bytes per entry.
    /// </summary>
    public static void AddAnimSet(this List<byte> bytelist, string[] animSet)
    {
      for (int i = 0; i < animSet.Length; i++)
      {
        bytelist.AddLong(GameAnimation.GetAnimationNumericID(animSet[i]));
      }
    }

    /// <summary>
    /// A zero width marks the box as unset, and the whole default box replaces it. Each field is
    /// cut to one byte and written as width, height, X, Y.
    /// </summary>
    public static void AddBox(this List<byte> byteList, Box value, Box defaultValue)
    {
      if (value.Width == 0)
      {
        value = defaultValue;
      }
      byteList.AddByte(value.Width);
      byteList.AddByte(value.Height);
      byteList.AddByte(value.X);
      byteList.AddByte(value.Y);
    }

    /// <summary>
    /// Keeps only the low 8 bits: 300 is written as 44.
    /// </summary>
    public static void AddByte(this List<byte> byteList, int value)
    {
      byteList.Add((byte)value);
    }

    public static void AddByte(this List<byte> byteList, bool value)
    {
      if(value)
        byteList.Add(255);
      else
        byteList.Add(0);
    }

    /// <summary>
    /// Layout: a 2-byte compare code, then two math-op lists, each with its own count prefix.
    /// </summary>
    public static void AddCompareOp(this List<byte> byteList, CompareOp compareOp)
    {
      byteList.AddWord(compareOp.CompareCode);
      byteList.AddMathOps(compareOp.MathOps1);
      byteList.AddMathOps(compareOp.MathOps2);
    }

    /// <summary>
    /// A count word comes first, then per op a 2-byte code and a 2-byte operand. A non-empty
    /// variable name wins over the constant and is written as its numeric variable ID.
    /// </summary>
    public static void AddMathOps(this List<byte> byteList, List<MathOp> mathops)
    {
      byteList.AddWord(mathops.Count);
      foreach (var op in mathops)
      {
        byteList.AddWord(op.MATHCODE);
        if(!string.IsNullOrEmpty(op.VariableValue))
          byteList.AddWord(VM_Variable.TryGetNumericID(op.VariableValue));
        else
          byteList.AddWord(op.ConstantValue);
      }
    }

    #endregion Writes Bytes By order
    
    #region BitArrays

    /// <summary>
    /// Count / 8 drops any leftover bits. The encoders in this class size their arrays as multiples
    /// of 8, so nothing is lost there. BitArray.CopyTo packs each group of 8 bits with the first
    /// one as the least significant bit of the byte.
    /// </summary>
    public static void AddBitArray(this List<byte> byteList, BitArray value)
    {
      byte[] array = new byte[value.Count / 8];
      value.CopyTo(array, 0);
      byteList.AddRange(array);
    }

    /// <summary>
    /// Mirrors the bits inside each group of 8, reading from a copy because the same array is
    /// written. After CopyTo, the first bit of each group then lands in the byte's most significant
    /// bit: a group 1,0,0,0,0,0,0,0 becomes 0x80.
    /// </summary>
    public static void ReverseBitOrder(this BitArray bitArray)
    {
      var tempBitArray = new BitArray(bitArray);
      for (int i = 0; i < tempBitArray.Length / 8; i++)
      {
        for (int j = 0; j < 8; j++)
        {
          bitArray[i * 8 + j] = tempBitArray[i * 8 + (7 - j)];
        }
      }
    }

    #endregion BitArrays

    #region SNES Tiles GFX Interleaved GET

    /// <summary>
    /// Encodes one 16x16 tile, counted left to right and then top to bottom across the sheet. On a
    /// 64-pixel-wide sheet there are 4 tiles per row, so index 5 starts at (16,16). Two arrays of
    /// 32 * depth bytes are appended: the colour planes, then a mask where each opaque pixel sets
    /// its bit in every plane. Pixels that are not fully opaque leave both arrays at zero.
    /// </summary>
    public static void AddTileInterleavedMask(this List<byte> bytes, int index, List<Color> palette, Bitmap bitmap)
    {
      Dictionary<Color, int> paletteDict = palette.GetPaletteDict();

      int paletteDepth = palette.GetDepth();
      BitArray bitArrayBasic = new BitArray(256 * paletteDepth);
      BitArray bitArrayMask = new BitArray(256 * paletteDepth);
      int k = 0;
      // A sheet narrower than 16 pixels gives 0 tiles per row, and the modulo below then throws
      // DivideByZeroException.
      int indexesOnWidth_SpriteSheet = bitmap.Width / 16;
      int indexOffsetX = (index % indexesOnWidth_SpriteSheet) * 16;
      int indexOffsetY = (index / indexesOnWidth_SpriteSheet) * 16;
      for (int y = 0; y < 16; y++)
      {
        for (int paletteLayer = 0; paletteLayer < paletteDepth; paletteLayer++)
        {
          for (int x = 0; x < 16; x++)
          {
            Color bitColor = bitmap.GetPixel(indexOffsetX + x, indexOffsetY + y);
            if (bitColor.A == 255)
            {
              int colorIndex = paletteDict.GetColorIndex(bitColor);
              // k runs through row y, then plane, then x. Each row therefore holds depth planes of
              // 16 bits, and plane n carries bit n of the colour index.
              if ((colorIndex & (1 << (paletteLayer))) > 0)
                bitArrayBasic[k] = true;
              for (int i = 0; i < paletteDepth; i++)
              {
                // Is value Mask 1bit Image
                int newBitIndex = (x + (i * 16)) + (y * 16 * paletteDepth);
                // newBitIndex follows the same layout as k, row start y*16*depth plus plane offset
                // i*16, so every mask row repeats one opaque/transparent plane depth times.
                bitArrayMask[newBitIndex] = true;
              }
            }
            k++;
          }
        }
      }
      bitArrayBasic.ReverseBitOrder();
      bytes.AddBitArray(bitArrayBasic);
      bitArrayMask.ReverseBitOrder();
      bytes.AddBitArray(bitArrayMask);
    }

    #region Image Interleaved Encoder

    /// <summary>
    /// Whole-image version of the masked tile encoder. The width is rounded up to a multiple of 16,
    /// e.g. 20 becomes 32. Padding columns stay zero in both arrays, and each row holds depth
    /// planes of that padded width.
    /// </summary>
    public static void AddImageInterleavedMask(this List<byte> bytes, List<Color> palette, Bitmap bitmap)
    {
      Dictionary<Color, int> paletteDict = palette.GetPaletteDict();

      int width = (int)Math.Ceiling((bitmap.Width / 16f)) * 16;
      int height = bitmap.Height;
      int paletteDepth = palette.GetDepth();
      int k = 0;

      BitArray bitArrayBasic = new BitArray((width * height) * paletteDepth);
      BitArray bitArrayMask = new BitArray((width * height) * paletteDepth);

      for (int y = 0; y < height; y++)
      {
        for (int paletteLayer = 0; paletteLayer < paletteDepth; paletteLayer++)
        {
          for (int x = 0; x < width; x++)
          {
            if (x < bitmap.Width)
            {
              Color bitColor = bitmap.GetPixel(x, y);
              if (bitColor.A == 255)
              {
                int colorIndex = paletteDict.GetColorIndex(bitColor);
                if ((colorIndex & (1 << (paletteLayer))) > 0)
                  bitArrayBasic[k] = true;
                for (int i = 0; i < paletteDepth; i++)
                {
                  // Is value Mask 1bit Image
                  int newBitIndex = (x + (i * width)) + (y * width * paletteDepth);
                  bitArrayMask[newBitIndex] = true;
                }
              }
            }

            k++;
          }
        }
      }
      bitArrayBasic.ReverseBitOrder();
      bytes.AddBitArray(bitArrayBasic);
      bitArrayMask.ReverseBitOrder();
      bytes.AddBitArray(bitArrayMask);
    }

    /// <summary>
    /// A count word, then 4 bytes per colour: R, G, B and a zero where alpha is dropped.
    /// </summary>
    public static void AddPalette(this List<byte> outputData, List<Color> palette)
    {
      outputData.AddWord(palette.Count);
      foreach (var color in palette)
      {
        outputData.Add(color.R);
        outputData.Add(color.G);
        outputData.Add(color.B);
        outputData.Add(0);
      }
    }

    /// <summary>
    /// Unmasked whole-image encoder using the same padded row-and-plane layout. Non-opaque pixels
    /// still become index 0, because GetColorIndex returns 0 for them.
    /// </summary>
    public static void AddImageInterleaved(this List<byte> bytes, List<Color> palette, Bitmap bitmap)
    {
      Dictionary<Color, int> paletteDict = palette.GetPaletteDict();
      int width = (int)Math.Ceiling((bitmap.Width / 16f)) * 16;
      int height = bitmap.Height;
      int paletteDepth = palette.GetDepth();
      int k = 0;

      BitArray bitArray = new BitArray((width * height) * paletteDepth);
      // 8bpp indexed images use their stored index bytes directly and skip the colour lookup. Only
      // the low depth bits of each index reach the planes.
      if (bitmap.PixelFormat == PixelFormat.Format8bppIndexed)
      {
        // Each locked row takes Stride bytes, row padding included, so the index is read as
        // x + y*Stride.
        BitmapData bmpData = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height),
                                            ImageLockMode.ReadOnly, bitmap.PixelFormat);
        byte[] bitmapIndexes = new byte[bmpData.Stride * bitmap.Height];
        Marshal.Copy(bmpData.Scan0, bitmapIndexes, 0, bitmapIndexes.Length);
        bitmap.UnlockBits(bmpData);
        for (int y = 0; y < height; y++)
        {
          for (int paletteLayer = 0; paletteLayer < paletteDepth; paletteLayer++)
          {
            for (int x = 0; x < width; x++)
            {
              if (x < bitmap.Width)
              {
                byte colorIndex = bitmapIndexes[x + (y * bmpData.Stride)];
                if ((colorIndex & (1 << (paletteLayer))) > 0)
                  bitArray[k] = true;
              }
              k++;
            }
          }
        }
      }
      else
      {
        for (int y = 0; y < height; y++)
        {
          for (int paletteLayer = 0; paletteLayer < paletteDepth; paletteLayer++)
          {
            for (int x = 0; x < width; x++)
            {
              if (x < bitmap.Width)
              {
                Color bitColor = bitmap.GetPixel(x, y);
                int colorIndex = paletteDict.GetColorIndex(bitColor);
                if ((colorIndex & (1 << (paletteLayer))) > 0)
                  bitArray[k] = true;
              }
              k++;
            }
          }
        }
      }
      bitArray.ReverseBitOrder();
      bytes.AddBitArray(bitArray);
    }

    /// <summary>
    /// Unmasked single-tile encoder with the same tile addressing and row-and-plane layout as
    /// AddTileInterleavedMask. It appends 32 * depth bytes.
    /// </summary>
    public static void AddTileInterleave(this List<byte> bytes, int index, List<Color> palette, Bitmap bitmap)
    {
      Dictionary<Color, int> paletteDict = palette.GetPaletteDict();

      int paletteDepth = palette.GetDepth();
      BitArray bitArray = new BitArray(256 * paletteDepth);
      int k = 0;
      int indexesOnWidth_SpriteSheet = bitmap.Width / 16;
      int indexOffsetX = (index % indexesOnWidth_SpriteSheet) * 16;
      int indexOffsetY = (index / indexesOnWidth_SpriteSheet) * 16;
      for (int y = 0; y < 16; y++)
      {
        for (int paletteLayer = 0; paletteLayer < paletteDepth; paletteLayer++)
        {
          for (int x = 0; x < 16; x++)
          {
            Color bitColor = bitmap.GetPixel(indexOffsetX + x, indexOffsetY + y);
            int colorIndex = paletteDict.GetColorIndex(bitColor);
            if ((colorIndex & (1 << (paletteLayer))) > 0)
              bitArray[k] = true;
            k++;
          }
        }
      }
      bitArray.ReverseBitOrder();
      bytes.AddBitArray(bitArray);
    }

    #endregion Image Interleaved Encoder

    #endregion SNES Tiles GFX Interleaved GET

    #region Animation
    
    /// <summary>
    /// Writes a fixed 256-byte animation record: the frame count, the random flag, frames as longs,
    /// delays in frame-wait units, boxes, the variable ID or 0, the first raw delay, a zero byte,
    /// and the end-trigger offset or 0. If the fields already pass 256 bytes, nothing is padded or
    /// cut.
    /// </summary>
    public static void AddAnimation(this List<byte> bytes, GameAnimation anim)
    {
      int startLength = bytes.Count;
      bytes.AddByte(anim.TotalFrames);
      bytes.AddByte(anim.AnimRandom);
      foreach(int frame in anim.AnimFrames)
      {
        bytes.AddLong(frame);
      }
      foreach (int delay in anim.AnimDelays)
      {
        // Integer division: a delay of 50 with FrameWait 16 is stored as 3. A FrameWait of 0
        // throws.
        bytes.AddByte(delay / OutputProject.Instance.FrameWait);
      }
      foreach (var box in anim.AnimBox)
      {
        // The box is also passed as the default, so a zero-width box is written unchanged.
        bytes.AddBox(box, box);
      }
      if(!string.IsNullOrEmpty(anim.AnimVariable))
        bytes.AddWord(VM_Variable.TryGetNumericID(anim.AnimVariable));
      else
        bytes.AddWord(0);
      // This raw first delay is not divided by FrameWait, and an empty delay list throws here.
      bytes.AddByte(anim.AnimDelays[0]);
      bytes.AddByte(0);
      if (anim.ID != null && OutputProject.Instance.AnimationEndTriggers.ContainsKey(anim.ID))
      {
        int triggerOffset = VM_Knot.TryGetOffsetSafe(OutputProject.Instance.AnimationEndTriggers[anim.ID]);
        bytes.AddLong(triggerOffset);
      }
      else
      {
        bytes.AddLong(0);
      }

      while (bytes.Count < startLength + 256)
      {
        bytes.Add(0);
      }
    }

    #endregion

    #region image palette

    /// <summary>
    /// A bitmap with no palette entries leaves any existing colours in place and appends black.
    /// Otherwise the list is refilled with at most 64 entries. Trailing pure-black entries are then
    /// trimmed, ignoring alpha; if every entry is black the list empties and Last throws.
    /// </summary>
    public static void SetPalette(this List<Color> palette, Bitmap bitmap)
    {
      if (bitmap.Palette.Entries.Length == 0)
      {
        Console.WriteLine("WARNING - unable to process palette. Assuming blank, but likely to be a non-indexed PNG");
        palette.Add(Color.Black);
      }
      else
      {
        palette.Clear();
        int pLen = Math.Min(bitmap.Palette.Entries.Length, 64);
        for (int i = 0; i < pLen; i++)
        {
          palette.Add(bitmap.Palette.Entries[i]);
        }
        while (palette.Last().R == 0 && palette.Last().G == 0 && palette.Last().B == 0)
        {
          palette.RemoveAt(palette.Count - 1);
        }
      }
    }

    /// <summary>
    /// Sorts darkest first by HSL brightness. List.Sort is not stable, so colours of equal
    /// brightness can swap.
    /// </summary>
    public static void OrderPalette(this List<Color> palette)
    {
      palette.Sort((a, b) => a.GetBrightness().CompareTo(b.GetBrightness()));
    }

    /// <summary>
    /// Returns the bits needed to index up to the last non-black entry, at least 1. If the last
    /// non-black colour is at index 5, depth is 6, and 2^3 = 8 &gt;= 6 gives 3. Black entries never
    /// raise the depth, and an empty palette gives 1.
    /// </summary>
    public static int GetDepth(this List<Color> palette)
    {
      int depth = 0;
      for (int i = 0; i < palette.Count; i++)
        if (palette[i].R > 0 || palette[i].G > 0 || palette[i].B > 0)
          depth = i + 1;

      int minDepth = 1;
      // find the minimum palette depth
      while (Math.Pow(2, minDepth) < depth)
        minDepth++;

      return minDepth;
    }

    #endregion image palette

    #region Get Sub Image

    /// <summary>
    /// Copies the region one pixel at a time into a new bitmap of the default 32bpp ARGB format.
    /// The region must lie inside the source, or GetPixel throws.
    /// </summary>
    public static Bitmap GetSubBitmap(this Bitmap source, int x, int y, int width, int height)
    {
      Bitmap bmp = new Bitmap(width, height);
      for (int hOut = 0; hOut < width; hOut++)
      {
        for (int vOut = 0; vOut < height; vOut++)
        {
          bmp.SetPixel(hOut, vOut, source.GetPixel(x + hOut, y + vOut));
        }
      }

      return bmp;
    }

    #endregion Get Sub Image

    #region Convert Palette Image

    /// <summary>
    /// Builds a 16x16 8bpp preview where pixel i, row-major, shows palette entry i forced to
    /// opaque. Unused entries are black, and more than 256 colours overrun the entry array. A
    /// 16-pixel 8bpp row has a stride of 16, so the 256-byte copy fills the image exactly.
    /// </summary>
    public static Image GetPaletteImage(this List<Color> PaletteList)
    {
      // destination bitmap
      Bitmap dest = new Bitmap(16, 16, PixelFormat.Format8bppIndexed);
      ColorPalette pal = dest.Palette;
      byte[] data = new byte[256];

      for (int i = 0; i < PaletteList.Count; i++)
      {
        pal.Entries[i] = Color.FromArgb(255, PaletteList[i]);
        data[i] = (byte)i;
      }
      for (int i = PaletteList.Count; i < 256; i++)
        pal.Entries[i] = Color.Black;

      // apply palette to destination bitmap
      dest.Palette = pal;

      // get destination bitmap data
      BitmapData destData = dest.LockBits(new Rectangle(0, 0, dest.Width, dest.Height), ImageLockMode.ReadWrite, dest.PixelFormat);

      // copy from byte array to bitmap data including color palette data
      Marshal.Copy(data, 0, destData.Scan0, data.Length);

      // unlock bitmap data
      dest.UnlockBits(destData);
      return dest;
    }

    /// <summary>
    /// For duplicate colours, the first, lowest index wins.
    /// </summary>
    public static Dictionary<Color, int> GetPaletteDict(this List<Color> palette)
    {
      var paletteDict = new Dictionary<Color, int>();
      int i = 0;
      while (i < palette.Count)
      {
        if (!paletteDict.ContainsKey(palette[i]))
          paletteDict.Add(palette[i], i);
        i++;
      }
      return paletteDict;
    }

    /// <summary>
    /// Any pixel that is not fully opaque maps to 0. An exact match uses the table, and an empty
    /// table also yields 0.
    /// </summary>
    public static int GetColorIndex(this Dictionary<Color, int> paletteDict, Color color)
    {
      if (color.A < 255)
        return 0;
      if (paletteDict.ContainsKey(color))
      {
        return paletteDict[color];
      }
      else
      {
        int closestIndex = 0;
        double closestDistance = double.MaxValue;
        foreach (var dictEntry in paletteDict)
        {
          // Weighted squared RGB distance, with luma weights applied before squaring: (10,0,0)
          // against black gives (10*0.3)^2 = 9. Ties keep the first entry met.
          double colorDiff = Math.Pow((color.R - dictEntry.Key.R) * .3, 2.0) + Math.Pow((color.G - dictEntry.Key.G) * .59, 2.0) + Math.Pow((color.B - dictEntry.Key.B) * .11, 2.0);
          if (colorDiff < closestDistance)
          {
            closestDistance = colorDiff;
            closestIndex = dictEntry.Value;
          }
        }
        return closestIndex;
      }
    }

    #endregion Convert Palette Image
  }
}
