/*
 * Holds a named 16-bit constant and the context it was registered under.
 */
using System;
    
namespace Scorpion.Export
{
    public class VM_Constant
    {
        public string ID;
        public Int16 Value;
       
        public string Context;
    }
}
