/*
 * Each test makes one instance in a using block. The constructor builds the folder from the test's
 * output directory, Write and Png put project inputs in it, Run starts the compiler there as often
 * as needed, and Dispose deletes it. Dir is the only state these members share, and every relative
 * path they take is resolved against it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

namespace Scorpion.Tests
{
    /// <summary>
    /// A fresh working folder laid out as the build lays the compiler's, and a way to start the
    /// compiler there as a user does: one process a run, answers on standard input.
    /// </summary>
    public sealed class CompilerRun : IDisposable
    {
        /// <summary>
        /// A GUID in "N" form, 32 hex digits with no hyphens, gives each instance its own folder,
        /// so tests running side by side do not share files.
        /// </summary>
        public string Dir { get; } = Path.Combine(Path.GetTempPath(), "scorpion-" + Guid.NewGuid().ToString("N"));

        public CompilerRun()
        {
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            Directory.CreateDirectory(Path.Combine(Dir, "template"));
            // File.Copy throws if any of these files is missing from the test output folder, which
            // fails the test before the compiler runs.
            foreach (string f in new[] { "ScorpionCompiler.exe", "Newtonsoft.Json.dll", "StandardLibrary.ink", "game.exe", "game.exe.info" })
                File.Copy(Path.Combine(bin, f), Path.Combine(Dir, f));
            // Only the top-level files of template are copied, not its subfolders.
            foreach (string f in Directory.GetFiles(Path.Combine(bin, "template")))
                File.Copy(f, Path.Combine(Dir, "template", Path.GetFileName(f)));
        }

        public string FullPath(string relative) => Path.Combine(Dir, relative);

        public void Write(string relative, string text)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FullPath(relative)));
            // Line endings are normalized to LF, so files have the same bytes whatever line
            // endings the test strings carry.
            File.WriteAllText(FullPath(relative), text.Replace("\r\n", "\n"));
        }

        public string Run(string input, params string[] args)
        {
            // Arguments are joined with spaces and not quoted, so an argument containing a space
            // reaches the compiler as two. Standard error is not redirected and does not appear in
            // the returned text.
            var start = new ProcessStartInfo("mono", "ScorpionCompiler.exe " + string.Join(" ", args))
            {
                WorkingDirectory = Dir,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            using (var p = Process.Start(start))
            {
                p.StandardInput.Write(input);
                // Closing standard input after the answers means a prompt that reads past them
                // gets end of stream instead of waiting forever.
                p.StandardInput.Close();
                // Output is read to the end before WaitForExit, so a full output pipe cannot block
                // the compiler while the test waits for it to exit.
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return output;
            }
        }

        /// <summary>
        /// Writes an 8-bit indexed PNG. The palette is padded with black to 64 entries, since the
        /// compiler takes the first 64 that the image reports.
        /// </summary>
        public void Png(string relative, int width, int height, IList<Color> palette, Func<int, int, int> index)
        {
            using (var bm = new Bitmap(width, height, PixelFormat.Format8bppIndexed))
            {
                ColorPalette pal = bm.Palette;
                // Every palette entry past the given colours is set to black, across the whole
                // 8-bit palette.
                for (int i = 0; i < pal.Entries.Length; i++)
                    pal.Entries[i] = i < palette.Count ? palette[i] : Color.Black;
                bm.Palette = pal;
                BitmapData data = bm.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, bm.PixelFormat);
                // The buffer is Stride bytes, the width rounded up to a multiple of 4 (18 gives
                // 20). Bytes past the width are never written and stay 0, and an index above 255
                // keeps only its low byte.
                var row = new byte[data.Stride];
                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < width; x++)
                        row[x] = (byte)index(x, y);
                    Marshal.Copy(row, 0, data.Scan0 + y * data.Stride, row.Length);
                }
                bm.UnlockBits(data);
                Directory.CreateDirectory(Path.GetDirectoryName(FullPath(relative)));
                bm.Save(FullPath(relative), ImageFormat.Png);
            }
        }

        public void Dispose()
        {
            // Only an IOException, such as a file still in use, is ignored; other exceptions still
            // fail the test.
            try { Directory.Delete(Dir, true); } catch (IOException) { }
        }
    }
}
