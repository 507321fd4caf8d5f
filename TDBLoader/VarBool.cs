/*
 * Holds a bool as 1 or 0 XORed with a fixed constant and the inherited _tick; reading undoes the
 * XOR and treats only 1 as true.
 */
using System;

namespace TDBLoader
{
    
    public class VarBool : VarBase<bool>
    {
        public VarBool()
        {
            Set(false);
        }

        public VarBool(bool Value)
        {
            Set(Value);
        }

        protected sealed override bool Var_Get(Int64 Value)
        {
            return (Value ^ 0x12345678L ^ _tick) == 1;
        }

        protected sealed override Int64 Var_Set(bool Value)
        {
            return (Value == true ? 1L : 0L) ^ 0x12345678L ^ _tick;
        }
    }
}
