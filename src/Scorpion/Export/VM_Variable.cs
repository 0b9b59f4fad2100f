/*
 * Registers script variables under trimmed lower-case ids and resolves names to numeric ids.
 * NumericID is the variable count before insertion.
 */
using System;
using System.Linq;

namespace Scorpion.Export
{
    public class VM_Variable
    {
        public string ID;

        public int NumericID;

        public int Value;


        public static int TryGetNumericID(string variable)
        {
            try
            {
                // Any failure, including an unknown name, becomes an "Unknown variable" exception.
                variable = variable.Trim().ToLower();
                return OutputProject.Instance.VM_Variables[variable].NumericID;
            }
            catch (Exception)
            {
                throw new Exception("Unknown variable: " + variable);
            }
        }


        public VM_Variable() { }


        public VM_Variable(string id, int defaultValue)
        {
            ID = id.Trim().ToLower();
            Value = defaultValue;


            NumericID = OutputProject.Instance.VM_Variables.Count;

            // The forbidden parts are checked against the id as given, before trimming and
            // lower-casing.
            foreach (var part in OutputProject.VariableForbidList)
                if (id.Contains(part))
                {
                    throw new Exception("Variable " + id + " must not contain " + part);
                }

            // A variable is rejected when its id is already a variable or a constant.
            if (OutputProject.Instance.VM_Variables.ContainsKey(ID))
            {
                throw new Exception("Variable already defined: " + ID);
            }
            if (OutputProject.Instance.VM_Constants.ContainsKey(ID))
            {
                throw new Exception("Tried to create variable when constant already exists: " + ID);
            }

            OutputProject.Instance.VM_Variables[ID] = this;
        }
    }
}
