/*
 * Works out the byte offset each statement of an ink-style script takes in the VM program by
 * building a VM command object per statement and adding its Length to the static vmOffset. Knots,
 * choices and if blocks record offsets taken from vmOffset, so the order of lines fixes every jump
 * target. Includes, constants and variables are registered elsewhere and add no bytes. Choices and
 * dialogue are also checked against the talkpad layout settings. vmOffset and IfStack are static,
 * so offsets carry on across calls, and an if left open in one script stays on the stack.
 */
using Newtonsoft.Json;
using Scorpion.Export;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Scorpion
{
	public class Ink
	{
		/// <summary>
		/// Open if commands, innermost last; each "}" pops the top one.
		/// </summary>
		public static List<VM_Command_If> IfStack = new List<VM_Command_If>();
		/// <summary>
		/// Running byte offset of the next command. Nothing here resets it, so a later script
		/// continues from where the previous one ended.
		/// </summary>
		public static int vmOffset = 0;

		public static void Parse(string filename)
		{
			string[] lines = File.ReadAllLines(filename);

			// Space for a leading no-op is counted before any line of the script.
			vmOffset += new VM_Command_Simple(VM_Command.OPCODE_NOP).Length;

			foreach (string line in lines)
			{
				try
				{
					string parsedLine = line.Trim();
					// Each "//" becomes a newline and only the first piece is kept, so anything
					// after a comment marker is ignored.
					parsedLine = Function.Split(parsedLine.Replace("//", "\n"), "\n")[0];

					//INCLUDE
					if (parsedLine.ToLower().StartsWith("include "))
					{
						// Only the path, lowercased and under the import folder, is registered;
						// the included script is not read here.
						parsedLine = parsedLine.Substring(8).ToLower();
						Program.InkScripts.Add(Program.ImportFolder + parsedLine);
						continue;
					}

					// CONST
					if (parsedLine.ToLower().StartsWith("const "))
					{
						parsedLine = parsedLine.Substring(6).ToLower();
						string[] constantData = Function.Split(parsedLine, "=");

						DataTable dt = new DataTable();
						// DataTable.Compute evaluates the right side as an expression, so "4*8"
						// gives 32. The result must box an int for the first cast, and the short
						// cast wraps large values, so 70000 becomes 4464.
						short numVal = (short)(int)dt.Compute(constantData[1].Trim(), "");
						OutputProject.Instance.AddConstant(constantData[0].Trim(), numVal, "Constant declaration in ink script");
						continue;
					}

					//VAR
					if (parsedLine.ToLower().StartsWith("var "))
					{
						parsedLine = parsedLine.Substring(4);
						// Without "=", the variable starts at 0.
						string[] variableData = parsedLine.Trim().ToLower().Split('=');
						string variableName = variableData[0];
						int variableValue = 0;
						if (variableData.Length > 1)
						{
							variableValue = Function.ParseValue(variableData[1]);
						}

						new VM_Variable(variableName, variableValue);
						continue;
					}

					// == Knot ==
					if (parsedLine.StartsWith("=="))
					{
						while (parsedLine.StartsWith("=")) parsedLine = parsedLine.Substring(1);
						while (parsedLine.EndsWith("=")) parsedLine = parsedLine.Substring(0, parsedLine.Length - 1);
						// "== intro ==" becomes "intro".
						parsedLine = parsedLine.Trim().ToLower();

						// A knot emits no bytes; it only names the current offset.
						new VM_Knot(parsedLine, vmOffset);
						continue;
					}

					// -> Divert
					if (parsedLine.StartsWith("->"))
					{
						parsedLine = parsedLine.Substring(2).Trim().ToLower();
						vmOffset = ParseDivert(vmOffset, parsedLine);
						continue;
					}

					// { IF }
					if (parsedLine.StartsWith("{"))
					{
						if (!parsedLine.EndsWith(":"))
						{
							throw new Exception("If statement missing closing colon");
						}

						// Drops the "{", the trailing ":" and every space, so "{ x > 1:" gives
						// "x>1".
						parsedLine = parsedLine.Substring(1, parsedLine.Length - 2).Replace(" ", "");
						VM_Command_If newIf = new VM_Command_If(parsedLine);
						// The jump target of this if is filled in later, when its "}" is reached.
						vmOffset += newIf.Length;
						IfStack.Add(newIf);
						continue;
					}

					// { } IF END
					if (parsedLine == "}")
					{
						// The jump target is the offset of the no-op that follows. An
						// unmatched "}" makes Last() throw on the empty stack.
						VM_Command_If closedIf = IfStack.Last();
						closedIf.DestinationOffset = vmOffset;
						IfStack.RemoveAt(IfStack.Count - 1);

						vmOffset += new VM_Command_Simple(VM_Command.OPCODE_NOP).Length;
						continue;
					}

					// ~ SET
					if (parsedLine.StartsWith("~"))
					{
						// A line without "=" fails on setData[1] and is reported through the catch
						// below.
						string[] setData = parsedLine.Substring(1).Split('=');

						setData[0] = setData[0].Trim().ToLower();
						setData[1] = setData[1].Trim().ToLower();

						vmOffset += new VM_Command_Set(setData[0], setData[1]).Length;
						continue;
					}

					// Empty Line
					if (parsedLine.Length == 0)
					{
						continue;
					}

					// Choice
					int textLimitOffset = 0;
					// A choice falls through to the dialogue code below, which renders its text
					// after the divert, with textLimitOffset lowering the width allowed.
					if (parsedLine.StartsWith("+"))
					{

						textLimitOffset = OutputProject.Instance.Talkpad_ChoiceOffset;

						parsedLine = parsedLine.Substring(1).Trim();
						string condition = "true";

						if (parsedLine.Contains("{") && parsedLine.Contains("}"))
						{
							string[] conditionStart = Function.Split(parsedLine, "{");
							string[] conditionEnd = Function.Split(conditionStart[1], "}");
							condition = conditionEnd[0].Trim();
							// "+ {seen} Go -> park" gives condition "seen" and text "Go -> park".
							parsedLine = (conditionStart[0] + conditionEnd[1]).Trim();
						}

						VM_Command_Choice vmCommandChoice = new VM_Command_Choice(condition);
						vmOffset += vmCommandChoice.Length;

						// Splits at the first "->"; the first piece is the text and the rest is
						// the divert, which may itself be a tunnel ("knot ->") or a bare "->".
						string[] choiceData = parsedLine.Split(new[] { "->" }, 2, StringSplitOptions.None);
						
						parsedLine = choiceData[0];
						// A choice without "->" fails here, since the split yields only one piece.
						string choiceDivert = choiceData[1];

						// DivertOffset is where the choice's divert starts, right after the choice
						// command; CharacterOffset is where its text starts, after the divert.
						vmCommandChoice.DivertOffset = vmOffset;
						vmOffset = ParseDivert(vmOffset, choiceDivert);

						vmCommandChoice.CharacterOffset = vmOffset;
					}

					// Dialogue
					if (OutputProject.Instance.TalkpadPalette.Count == 0)
					{
						throw new Exception("Can't render dialogue without talkpad configured: " + parsedLine);
					}

					if (OutputProject.Instance.Talkpad_TextMaxLines == 0)
					{
						throw new Exception("Missing project setting: Talkpad_TextMaxLines");
					}

					if (OutputProject.Instance.Talkpad_TextMaxWidth == 0)
					{
						throw new Exception("Missing project setting: Talkpad_TextMaxWidth");
					}

					if (OutputProject.Instance.Talkpad_TextYSpacing == 0)
					{
						throw new Exception("Missing project setting: Talkpad_TextYSpacing");
					}

					if (!OutputProject.Instance.Talkpad_FontLoaded)
					{
						throw new Exception("Missing project setting: Talkpad_Font");
					}

					string dialogueString = parsedLine;
					string characterCode = null;
					// "bob: Hi" names character "bob" and leaves "Hi"; a prefix with a space, such
					// as "The end: now", is narrative and the line is kept whole.
					if (parsedLine.Contains(":"))
					{
						string[] dialogueData = parsedLine.Split(':');
						if (!dialogueData[0].Contains(" ")) //space indicates narrative
						{
							characterCode = dialogueData[0].ToLower().Trim();
							parsedLine = parsedLine.Substring(dialogueData[0].Length + 1).Trim();
						}
					}

					int characterNumericID = 0;
					if (!String.IsNullOrEmpty(characterCode))
					{
						if (!OutputProject.Instance.VM_Portrait.ContainsKey(characterCode))
						{
							// Tried in this order, so a .gif is taken over a .png of the same
							// name.
							string[] extensions = { ".gif", ".png" };
							bool imageFound = false;
							foreach (string extension in extensions)
							{
								string portraitPath = Program.ImportFolder + OutputProject.Instance.Talkpad_PortraitRoot + "/" + characterCode + extension;

								if (
										!Function.IsInvalidPath(portraitPath) &&
										File.Exists(portraitPath)
									)
								{
									characterNumericID = new VM_Portrait(characterCode, (Bitmap)Image.FromFile(portraitPath)).NumericID;
									imageFound = true;
									break;
								}
							}

							if (!imageFound)
							{
								// With no portrait file the prefix is not treated as a character,
								// so the whole line, colon included, is shown and the ID stays 0.
								parsedLine = dialogueString;
							}
						}
						else
						{
							characterNumericID = OutputProject.Instance.VM_Portrait[characterCode].NumericID;
						}
					}

					List<byte> characterCodes = new List<byte>();

					string lineAsRendered = "";
					string lineParsed = "";
					int lineParsedSize = 0;
					int lineNumber = 1;

					while (parsedLine.Length > 0)
					{
						// Tags are matched case-insensitively, while the text keeps its case.
						string lowerCaseParsedLine = parsedLine.ToLower();

						if (lowerCaseParsedLine.StartsWith("<br>"))
						{
							parsedLine = parsedLine.Substring(4);
							characterCodes.Add(VM_Command.CODE_LINEBREAK);
							lineParsed = "";
							lineParsedSize = 0;
							lineNumber++;

							if (lineNumber > OutputProject.Instance.Talkpad_TextMaxLines)
							{
								throw new Exception("Too many lines for dialogue: " + lineAsRendered);
							}
						}
						else if (lowerCaseParsedLine.StartsWith("<1>"))
						{
							parsedLine = parsedLine.Substring(3);
							characterCodes.Add(VM_Command.CODE_WAIT1);
						}
						else if (lowerCaseParsedLine.StartsWith("<2>"))
						{
							parsedLine = parsedLine.Substring(3);
							characterCodes.Add(VM_Command.CODE_WAIT2);
						}
						else if (lowerCaseParsedLine.StartsWith("<3>"))
						{
							parsedLine = parsedLine.Substring(3);
							characterCodes.Add(VM_Command.CODE_WAIT3);
						}
						else if (lowerCaseParsedLine.StartsWith("<4>"))
						{
							parsedLine = parsedLine.Substring(3);
							characterCodes.Add(VM_Command.CODE_WAIT4);
						}
						else if (lowerCaseParsedLine.StartsWith("<5>"))
						{
							parsedLine = parsedLine.Substring(3);
							characterCodes.Add(VM_Command.CODE_WAIT5);
						}
						else
						{
							string character = parsedLine.Substring(0, 1);
							lineParsed += character;
							lineAsRendered += character;
							// Encoding.ASCII turns a character outside ASCII into "?", so it is
							// drawn with that glyph.
							byte characterCodePoint = Encoding.ASCII.GetBytes(character)[0];
							int glyphImageID = OutputProject.Instance.Talkpad_Characters[characterCodePoint];

							if (OutputProject.Instance.Images[glyphImageID].Image != null)
							{
								// Glyph widths add up per line; a glyph with no image adds no
								// width.
								lineParsedSize += OutputProject.Instance.Images[glyphImageID].Image.Width;
							}

							// For a choice the limit drops by the choice offset, so a max width of
							// 200 and an offset of 16 allow 184 pixels.
							if (lineParsedSize > (OutputProject.Instance.Talkpad_TextMaxWidth - textLimitOffset))
							{
								throw new Exception("String too long: " + Environment.NewLine + lineParsed);
							}

							characterCodes.Add(characterCodePoint);
							parsedLine = parsedLine.Substring(1);
						}
					}
					vmOffset += new VM_Command_Dialogue(characterNumericID, characterCodes).Length;
				}
				catch (Exception ex)
				{
					// Every failure is wrapped with the raw line so the message shows which script
					// line failed.
					throw new Exception("Cannot parse line: " + line, ex);
				}

			}

			// The closing end divert is counted only when exactly one script is registered.
			if (Program.InkScripts.Count == 1)
			{
				vmOffset += new VM_Command_Simple(VM_Command.OPCODE_DIVERT_END).Length;
			}

			Console.WriteLine("VM Length: " + vmOffset + " bytes");

		}

		/// <summary>
		/// Returns the offset after the divert. A bare "-&gt;" emits a tunnel return, "x -&gt;" a
		/// tunnel, "end" and "game" their simple diverts, and any other target a divert.
		/// </summary>
		private static int ParseDivert(int vmOffset, string divertKey)
		{
			// Case and surrounding spaces of the target do not matter.
			divertKey = divertKey.Trim().ToLower();
			if (divertKey == "->")
			{
				vmOffset += new VM_Command_Simple(VM_Command.OPCODE_TUNNEL_RETURN).Length;
			}
			else if (divertKey.EndsWith("->"))
			{
				// "shop ->" calls the knot "shop" as a tunnel.
				divertKey = divertKey.Substring(0, divertKey.Length - 2).Trim();
				// The divert command receives its own starting offset.
				vmOffset += new VM_Command_Divert(vmOffset, divertKey, VM_Command.OPCODE_TUNNEL).Length;
			}
			else
			{
				switch (divertKey)
				{
					case "end":
						vmOffset += new VM_Command_Simple(VM_Command.OPCODE_DIVERT_END).Length;
						break;
					case "game":
						vmOffset += new VM_Command_Simple(VM_Command.OPCODE_DIVERT_GAME).Length;
						break;
					default:
						vmOffset += new VM_Command_Divert(vmOffset, divertKey, VM_Command.OPCODE_DIVERT).Length;
						break;
				}
			}
			return vmOffset;
		}
	}
}
