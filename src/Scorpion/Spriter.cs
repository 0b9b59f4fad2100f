/*
 * Reads a bracketed key=value animation export in two passes. The first pass creates a GameImage
 * for each "[frame ...]" section, sets its handle and collision box, loads its image and gives it
 * a numeric ID, reusing the ID of an earlier frame whose image file has the same MD5 hash. The
 * second pass creates a GameAnimation for each "[char .../anim ...]" section, registers its name
 * as a constant, and fills frame IDs, boxes and delays from GameImage.Frames. File.ReadLines is
 * enumerated twice, so the file is read from disk again for the second pass.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Scorpion.Export;

namespace Scorpion
{
    public class Spriter
    {
        public static void Parse(string path)
        {
            IEnumerable<string> scon = File.ReadLines(Program.ImportFolder + path);
            GameImage currentFrame = null;
            // True only while lines belong to a "[frame ...]" section; any other header ends it.
            bool inFrame = false;

            foreach (string line in scon)
            {
                if (string.IsNullOrWhiteSpace(line))
                {
                    continue;
                }

                if (line.StartsWith("["))
                {
                    if (line.StartsWith("[frame"))
                    {
                        // "[frame walk1]" gives the key path + "walk1".
                        string accessPath = path + line.Replace("]", "").Replace("[frame ", "").Trim();
                        currentFrame = GameImage.FromFrame(accessPath);
                        inFrame = true;
                    }
                    else
                    {
                        inFrame = false;
                    }
                }
                else
                {
                    if (!inFrame)
                    {
                        continue;
                    }

                    // Every key line in a frame section needs an "=", or this indexing throws;
                    // int.Parse below accepts the spaces around the value.
                    string value = line.Split('=')[1];

                    // Flip lines share this prefix, so they are excluded.
                    if (line.StartsWith("sprite 0 x") && !line.Contains("flip"))
                    {
                        currentFrame.HandleX = int.Parse(value);
                    }
                    else if (line.StartsWith("sprite 0 y") && !line.Contains("flip"))
                    {
                        currentFrame.HandleY = int.Parse(value);
                    }
                    else if (line.StartsWith("colrect"))
                    {
                        string[] boxComponents = line.Split(' ');
                        // The key is taken from the last space-separated word, so "colrect 0
                        // width=16" gives "width"; unknown keys are ignored.
                        boxComponents = boxComponents[boxComponents.Length - 1].Split('=');
                        switch (boxComponents[0].Trim().ToLower())
                        {
                            case "height":
                                currentFrame.Box.Height = int.Parse(value);
                                break;
                            case "width":
                                currentFrame.Box.Width = int.Parse(value);
                                break;
                            case "x":
                                currentFrame.Box.X = int.Parse(value);
                                break;
                            case "y":
                                currentFrame.Box.Y = int.Parse(value);
                                break;
                        }
                    }
                    else if (line.StartsWith("sprite 0 image"))
                    {
                        try
                        {
                            // The value is appended directly to the directory name, with no
                            // separator added between them; it starts with its own separator,
                            // written as a backslash.
                            string accessPath = Path.GetDirectoryName(Program.ImportFolder + path) + value.Replace('\\', '/');
                            currentFrame.Image = new Bitmap(accessPath);
                            byte[] hash;

                            using (var md5 = MD5.Create())
                            using (var stream = File.OpenRead(accessPath))
                            {
                                hash = md5.ComputeHash(stream);
                            }

                            StringBuilder sb = new StringBuilder();
                            for (int i = 0; i < hash.Length; i++)
                            {
                                // Each byte becomes two uppercase hex digits, 32 characters in
                                // all.
                                sb.Append(hash[i].ToString("X2"));
                            }
                            
                            string simpleMD5 = sb.ToString();

                            // Frames whose image files hash the same share one image entry and ID.
                            if (GameImage.UniqueFrames.ContainsKey(simpleMD5))
                            {
                                currentFrame.NumericID = GameImage.UniqueFrames[simpleMD5].NumericID;
                            }
                            else
                            {
                                // The new ID is the index the frame gets in Images.
                                currentFrame.NumericID = OutputProject.Instance.Images.Count;
                                OutputProject.Instance.Images.Add(currentFrame);
                                GameImage.UniqueFrames.Add(simpleMD5, currentFrame);
                            }
                        }
                        catch (Exception ex)
                        {
                            throw new Exception("Unable to open animation frame: " + Path.GetDirectoryName(path) + value, ex);
                        }
                    }
                }
            }

            GameAnimation currentAnimation = null;
            // Reused for the animation pass, where it marks lines inside an animation section.
            inFrame = false;

            foreach (string line in scon)
            {
                if (line.StartsWith("["))
                {
                    if (line.StartsWith("[char ") && line.Contains("/anim "))
                    {
                        // "[char hero/anim walk]" gives animation "walk".
                        string[] charAnimName = line.Split('/');
                        string animName = charAnimName[1].Replace("anim ", "").Replace("]", "").Trim().ToLower();
                        currentAnimation = new GameAnimation(animName, false);
                        OutputProject.Instance.AddConstant(animName, currentAnimation.NumericID, "animation");
                        inFrame = true;
                    }
                    else
                    {
                        inFrame = false;
                    }
                }
                else
                {
                    if (!inFrame)
                    {
                        continue;
                    }

                    if (line.StartsWith("frame "))
                    {
                        string[] frameData = line.Split('=');
                        // "frame 3 = walk1" and "frame 3 duration = 8" both give frame 3.
                        int animationFrame = int.Parse(frameData[0].Replace("frame ", "").Replace("duration", "").Trim());
                        if (!line.Contains("duration"))
                        {
                            // Key for the GameImage.Frames lookup: path plus the lowercased frame
                            // name.
                            string accessPath = path + frameData[1].Trim().ToLower();
                            currentAnimation.AnimFrames[animationFrame] = GameImage.Frames[accessPath].NumericID;
                            currentAnimation.AnimBox[animationFrame] = GameImage.Frames[accessPath].Box;
                        }
                        else
                        {
                            // Integer halving, so a duration of 5 becomes 2.
                            currentAnimation.AnimDelays[animationFrame] = int.Parse(frameData[1]) / 2;
                        }
                    }
                }
            }
        }
    }
}
