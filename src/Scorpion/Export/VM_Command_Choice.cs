/*
 * Holds a choice command for the script VM: the constructor parses the comparison text and appends
 * the command to the project's command list. Serialize writes the choice opcode, the character and
 * divert offsets, then the comparison.
 */
using System.Collections.Generic;

namespace Scorpion.Export
{
    public class VM_Command_Choice : VM_Command
    {
        public int DivertOffset;

        public int CharacterOffset;

        public CompareOp CompareOp;


        public VM_Command_Choice(string comparison)
        {
            this.CompareOp = CompareOp.Parse(comparison);
            OutputProject.Instance.VM_Commands.Add(this);
        }

        public override int Length
        {
            get
            {
                // Ten fixed bytes plus whatever the comparison takes.
                return 6 + 1 + 1 + 2 + CompareOp.Length;
            }
        }


        public override void Serialize(List<byte> output)
        {
            Function.AddWord(output, OPCODE_CHOICE);
            Function.AddLong(output, CharacterOffset);
            Function.AddLong(output, DivertOffset);
            Function.AddCompareOp(output, CompareOp);
        }
    }
}
