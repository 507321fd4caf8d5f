/*
 * Holds an int XORed with a fixed constant and the low half of the inherited _tick; reading masks
 * to the low 32 bits, so the upper bits never reach the result.
 */
using System;

namespace TDBLoader
{
    
    public class VarInt : VarBase<int>
    {
        public VarInt()
        {
            Set(0);
        }

        public VarInt(int Value)
        {
            Set(Value);
        }

        protected override int Var_Get(Int64 Value)
        {
            return (int)((Value ^ 0x12345678L ^ _tick) & 0xffffffff);
        }

        protected override Int64 Var_Set(int Value)
        {
            return Value ^ 0x12345678 ^ (int)(_tick & 0xffffffff);
        }
    }
}
