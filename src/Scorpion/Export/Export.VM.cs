/*
 * Builds the bytecode for the script VM. Each command object appends itself to
 * OutputProject.Instance.VM_Commands when constructed, reports its size through Length and writes
 * its opcode and operands with Function.AddWord and AddLong in Serialize. Arithmetic is parsed
 * into lists of MathOp taken in source order, and a comparison into a CompareOp holding two such
 * lists. Divert targets and variable ids are resolved only when serializing, and an If must have
 * its DestinationOffset set before then.
 */
using System.Collections.Generic;
using System.Linq;

namespace Scorpion.Export
{
    /// <summary>
    /// Length should equal the bytes Serialize appends. The shown commands count a word as 2 bytes
    /// and a long as 4, so a divert is 2 + 4 = 6.
    /// </summary>
    public abstract class VM_Command
    {
        public const int OPCODE_NOP = -1;
        public const int OPCODE_DIVERT_END = 0;
        public const int OPCODE_DIVERT_GAME = 1;
        public const int OPCODE_DIVERT = 3;
        public const int OPCODE_TUNNEL = 4;
        public const int OPCODE_TUNNEL_RETURN = 5;
        public const int OPCODE_DIALOGUE = 10;
        public const int OPCODE_CHOICE = 11;
        public const int OPCODE_IF = 20;
        public const int OPCODE_SET_TO = 30;
        public const int OPCODE_RELOAD_DATA = 40;

        /// <summary>
        /// Control bytes placed in dialogue character arrays, from 128 upward.
        /// </summary>
        public const int CODE_SKIP = 128;
        public const int CODE_END = 129;
        public const int CODE_LINEBREAK = 130;
        public const int CODE_WAIT1 = 131;
        public const int CODE_WAIT2 = 132;
        public const int CODE_WAIT3 = 133;
        public const int CODE_WAIT4 = 134;
        public const int CODE_WAIT5 = 135;

        public int Offset;

        public abstract int Length { get; }

        public abstract void Serialize(List<byte> output);

        /// <summary>
        /// Constant codes run 0 to 4 and variable codes 5 to 9, and each variable code is its
        /// constant code plus 5.
        /// </summary>
        public const int MATHCODE_ADD_CONSTANT = 0;
        public const int MATHCODE_SUB_CONSTANT = 1;
        public const int MATHCODE_MUL_CONSTANT = 2;
        public const int MATHCODE_DIV_CONSTANT = 3;
        public const int MATHCODE_MOD_CONSTANT = 4;

        public const int MATHCODE_ADD_VAR = 5;
        public const int MATHCODE_SUB_VAR = 6;
        public const int MATHCODE_MUL_VAR = 7;
        public const int MATHCODE_DIV_VAR = 8;
        public const int MATHCODE_MOD_VAR = 9;
    }

    /// <summary>
    /// A comparison of two arithmetic sides. When no operator is present, the whole string is the
    /// left side, the right list is empty and the code stays NOTZERO.
    /// </summary>
    public class CompareOp
    {
        public const int COMPARECODE_NOTZERO = 0;
        public const int COMPARECODE_EQUALS = 1;
        public const int COMPARECODE_NOTEQUALS = 2;
        public const int COMPARECODE_LESSTHAN = 3;
        public const int COMPARECODE_LESSOREQUAL = 4;
        public const int COMPARECODE_GREATERTHAN = 5;
        public const int COMPARECODE_GREATHEROREQUAL = 6;

        public int CompareCode;

        public List<MathOp> MathOps1;
        public List<MathOp> MathOps2;

        public int Length
        {
            get
            {
                // For example, "a+1 == 3" gives two left ops and one right op: 4 + 8 + 2 + 4 = 18.
                return 4 + MathOps1.Count * 4 + 2 + MathOps2.Count * 4;
            }
        }

        internal static CompareOp Parse(string compareString)
        {
            string leftSide = compareString;
            string rightSide = "";
            int code = 0;


            // Two-character operators are tested before one-character ones, so ">=" is never taken
            // as ">". Split cuts at each listed character, and the empty piece between the two
            // operator characters is filtered out.
            if (compareString.Contains("=="))
            {
                var sides = compareString.Split(new[] { '=', '=' }).Where(p => !string.IsNullOrEmpty(p)).ToArray();

                code = COMPARECODE_EQUALS;
                leftSide = sides[0];
                rightSide = sides[1];
            }
            else if (compareString.Contains("!="))
            {
                var sides = compareString.Split(new[] { '!', '=' }).Where(p => !string.IsNullOrEmpty(p)).ToArray();

                code = COMPARECODE_NOTEQUALS;
                leftSide = sides[0];
                rightSide = sides[1];
            }
            else if (compareString.Contains(">="))
            {
                var sides = compareString.Split(new[] { '>', '=' }).Where(p => !string.IsNullOrEmpty(p)).ToArray();

                code = COMPARECODE_GREATHEROREQUAL;
                leftSide = sides[0];
                rightSide = sides[1];
            }
            else if (compareString.Contains("<="))
            {
                var sides = compareString.Split(new[] { '<', '=' }).Where(p => !string.IsNullOrEmpty(p)).ToArray();

                code = COMPARECODE_LESSOREQUAL;
                leftSide = sides[0];
                rightSide = sides[1];
            }
            else if (compareString.Contains(">"))
            {
                var sides = compareString.Split(new[] { '>' }).Where(p => !string.IsNullOrEmpty(p)).ToArray();

                code = COMPARECODE_GREATERTHAN;
                leftSide = sides[0];
                rightSide = sides[1];
            }
            else if (compareString.Contains("<"))
            {
                var sides = compareString.Split(new[] { '<' }).Where(p => !string.IsNullOrEmpty(p)).ToArray();

                code = COMPARECODE_LESSTHAN;
                leftSide = sides[0];
                rightSide = sides[1];
            }
            else if (compareString.Contains("="))
            {
                // A lone "=" matches none of the operators above, so it is rejected with a hint
                // instead of being parsed as NOTZERO.
                throw new System.Exception("Use ==, not = in comparison statements");
            }

            return new CompareOp()
            {
                MathOps1 = MathOp.Parse(leftSide),
                MathOps2 = MathOp.Parse(rightSide),
                CompareCode = code,
            };
        }
    }

    /// <summary>
    /// A Math operator to be applied in serial
    /// </summary>
    public class MathOp
    {
        public int MATHCODE;
        public short ConstantValue = 0;
        public string VariableValue = null;

        /// <summary>
        /// Splits the source into alternating operators and operands, seeded with "+" so the first
        /// operand is added. For example, "x*2-1" becomes ["+","x","*","2","-","1"], giving ADD_VAR
        /// x, MUL_CONSTANT 2 and SUB_CONSTANT 1 in source order with no precedence. A leading "-"
        /// yields an empty first operand.
        /// </summary>
        public static List<MathOp> Parse(string source)
        {
            List<MathOp> ops = new List<MathOp>();

            if (string.IsNullOrEmpty(source)) return ops;

            List<string> tokens = new List<string> { "+" };
            string buffer = "";
            foreach (char c in source)
            {
                switch (c)
                {
                    case '+':
                        tokens.Add(buffer);
                        tokens.Add("+");
                        buffer = "";
                        break;

                    case '-':
                        tokens.Add(buffer);
                        tokens.Add("-");
                        buffer = "";
                        break;

                    case '*':
                        tokens.Add(buffer);
                        tokens.Add("*");
                        buffer = "";
                        break;

                    case '/':
                        tokens.Add(buffer);
                        tokens.Add("/");
                        buffer = "";
                        break;

                    case '%':
                        tokens.Add(buffer);
                        tokens.Add("%");
                        buffer = "";
                        break;

                    default:
                        buffer += c.ToString();
                        break;
                }
            }

            tokens.Add(buffer);

            if (tokens.Count % 2 == 1)
            {
                throw new System.Exception("Cannot parse maths string " + source + " uneven operations error");
            }

            // Pair o takes its operator from index 2o and its operand from index 2o+1.
            for (int o = 0; o < tokens.Count / 2; o++)
            {
                var newop = new MathOp();
                ops.Add(newop);

                short value;
                string variableName;
                // Function.ParseValueIsConst decides the case: a constant fills ConstantValue and
                // takes a *_CONSTANT code, anything else fills VariableValue and takes a *_VAR
                // code.
                if (Function.ParseValueIsConst(tokens[o * 2 + 1], out value, out variableName))
                {
                    newop.ConstantValue = value;

                    switch (tokens[o * 2])
                    {
                        case "+":
                            newop.MATHCODE = VM_Command.MATHCODE_ADD_CONSTANT;
                            break;

                        case "-":
                            newop.MATHCODE = VM_Command.MATHCODE_SUB_CONSTANT;
                            break;

                        case "*":
                            newop.MATHCODE = VM_Command.MATHCODE_MUL_CONSTANT;
                            break;

                        case "/":
                            newop.MATHCODE = VM_Command.MATHCODE_DIV_CONSTANT;
                            break;

                        case "%":
                            newop.MATHCODE = VM_Command.MATHCODE_MOD_CONSTANT;
                            break;
                    }
                }
                else
                {
                    newop.VariableValue = variableName;

                    switch (tokens[o * 2])
                    {
                        case "+":
                            newop.MATHCODE = VM_Command.MATHCODE_ADD_VAR;
                            break;

                        case "-":
                            newop.MATHCODE = VM_Command.MATHCODE_SUB_VAR;
                            break;

                        case "*":
                            newop.MATHCODE = VM_Command.MATHCODE_MUL_VAR;
                            break;

                        case "/":
                            newop.MATHCODE = VM_Command.MATHCODE_DIV_VAR;
                            break;

                        case "%":
                            newop.MATHCODE = VM_Command.MATHCODE_MOD_VAR;
                            break;
                    }
                }
            }

            return ops;
        }
    }

    /// <summary>
    /// A command that is only an opcode, written as one 2-byte word.
    /// </summary>
    public class VM_Command_Simple : VM_Command
    {
        int OpCode;

        public VM_Command_Simple(int opcode)
        {
            OpCode = opcode;
            OutputProject.Instance.VM_Commands.Add(this);
        }

        public override int Length
        {
            get { return 2; }
        }

        public override void Serialize(List<byte> output)
        {
            Function.AddWord(output, OpCode);
        }
    }

    public class VM_Command_Divert : VM_Command
    {
        public int OpCode;
        public string Destination;

        /// <summary>
        /// The destination is trimmed and lowercased. The opcode defaults to a plain divert, but
        /// other divert-style opcodes can be passed in.
        /// </summary>
        public VM_Command_Divert(int offset, string destination, int opcode = OPCODE_DIVERT)
        {
            OpCode = opcode;
            Offset = offset;
            Destination = destination.Trim().ToLower();
            OutputProject.Instance.VM_Commands.Add(this);
        }

        public override int Length
        {
            get { return 6; }
        }

        public override void Serialize(List<byte> output)
        {
            Function.AddWord(output, OpCode);
            // The target offset is looked up at serialize time, so a knot defined after this
            // command still resolves, as long as it is known by then.
            Function.AddLong(output, VM_Knot.TryGetOffset(Destination));
        }
    }

    public class VM_Command_If : VM_Command
    {
        /// <summary>
        /// 0 means "not yet set", and Serialize rejects it, so 0 can never be used as a jump
        /// target.
        /// </summary>
        public int DestinationOffset = 0;

        public CompareOp CompareOp;

        /// <param name="compareString">5 = $varname, true = $varname, etc</param>
        public VM_Command_If(string compareString)
        {
            CompareOp = Export.CompareOp.Parse(compareString);

            OutputProject.Instance.VM_Commands.Add(this);
        }

        public override int Length
        {
            get { return 6 + CompareOp.Length; }
        }

        public override void Serialize(List<byte> output)
        {
            if (DestinationOffset == 0) throw new System.Exception("If statement not closed");

            Function.AddWord(output, OPCODE_IF);
            Function.AddLong(output, DestinationOffset);
            Function.AddCompareOp(output, CompareOp);
        }
    }

    /// <summary>
    /// Assigns the result of a math list to a variable. For example, ("score", "score+10") gives
    /// ADD_VAR score and ADD_CONSTANT 10, and the variable's id is resolved only when serializing.
    /// </summary>
    public class VM_Command_Set : VM_Command
    {
        public string Variable;
        public List<MathOp> MathOps;

        public VM_Command_Set(string variable, string operation)
        {
            Variable = variable.Trim().ToLower();
            MathOps = MathOp.Parse(operation);

            OutputProject.Instance.VM_Commands.Add(this);
        }

        public override int Length
        {
            get { return 6 + MathOps.Count * 4; }
        }

        public override void Serialize(List<byte> output)
        {
            Function.AddWord(output, OPCODE_SET_TO);
            Function.AddWord(output, VM_Variable.TryGetNumericID(Variable));
            Function.AddMathOps(output, MathOps);
        }
    }

    public class VM_Command_Dialogue : VM_Command
    {
        public int CharacterID;
        public List<byte> CharacterArray;

        public VM_Command_Dialogue(int characterID, List<byte> characterArray)
        {
            CharacterID = characterID;

            CharacterArray = characterArray;

            // Pads the text so it always ends with CODE_END and has an even length. An even count
            // gets SKIP then END, and an odd count gets only END: 4 bytes become 6, and 5 bytes
            // also become 6. The caller's list is stored rather than copied, so the caller sees
            // this padding.
            if (CharacterArray.Count % 2 == 0)
            {
                CharacterArray.Add(CODE_SKIP);
                CharacterArray.Add(CODE_END);
            }
            else
            {
                CharacterArray.Add(CODE_END);
            }

            OutputProject.Instance.VM_Commands.Add(this);
        }

        public override int Length
        {
            get { return 4 + CharacterArray.Count(); }
        }

        public override void Serialize(List<byte> output)
        {
            Function.AddWord(output, OPCODE_DIALOGUE);
            Function.AddWord(output, CharacterID);
            output.AddRange(CharacterArray);
        }
    }
}
