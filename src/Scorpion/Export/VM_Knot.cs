/*
 * Records a named script knot and its VM offset in the project's knot table, keyed by trimmed
 * lower-case id. NumericID is the table size before insertion.
 */
using System;

namespace Scorpion.Export
{
    public class VM_Knot
    {
        public string ID;

        public int NumericID;

        public int Offset;


        /// <summary>
        /// A blank id yields offset 0 instead of an exception.
        /// </summary>
        public static int TryGetOffsetSafe(string id)
        {
            if (string.IsNullOrWhiteSpace(id))
                return 0;
            else
                return TryGetOffset(id);
        }


        /// <summary>
        /// The id is trimmed and lower-cased before lookup; an unknown knot throws.
        /// </summary>
        public static int TryGetOffset(string id)
        {
            id = id.Trim().ToLower();
            if (OutputProject.Instance.VM_Knots.ContainsKey(id))
            {
                return OutputProject.Instance.VM_Knots[id].Offset;
            }
            else
                throw new Exception("Cannot find knot for " + id);
        }


        public VM_Knot(string id, int offset)
        {
            ID = id;
            NumericID = OutputProject.Instance.VM_Knots.Count;
            Offset = offset;
            // The key is normalized as TryGetOffset normalizes the id it looks up.
            OutputProject.Instance.VM_Knots[id.Trim().ToLower()] = this;
        }
    }
}
