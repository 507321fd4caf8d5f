/*
 * Holds an Int64 XORed with a fixed constant and the inherited _tick; the same XOR on read
 * restores the value while _tick is unchanged.
 */
using System;

namespace TDBLoader
{
    
    public class VarLong : VarBase<Int64>
    {
        public VarLong()
        {
            Set(0);
        }

        public VarLong(Int64 Value)
        {
            Set(Value);
        }

        protected override Int64 Var_Get(Int64 Value)
        {
            return (Value ^ 0x12345678L ^ _tick);
        }

        protected override Int64 Var_Set(Int64 Value)
        {
            return (Value ^ 0x12345678L ^ _tick);
        }
    }
}
