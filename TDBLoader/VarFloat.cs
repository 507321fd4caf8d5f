/*
 * Holds a float by widening it to double, reading that double's bits as an Int64 through an unsafe
 * pointer, and XORing them with a fixed constant and the inherited _tick. Reading reverses each
 * step, and the round trip from float to double and back returns the same value.
 */
using System;

namespace TDBLoader
{
    
    public class VarFloat : VarBase<float>
    {
        public VarFloat()
        {
            Set(0.0f);
        }

        public VarFloat(float Value)
        {
            Set(Value);
        }

        protected sealed override float Var_Get(Int64 Value)
        {
            return (float)ToDouble(Value);
        }

        protected sealed override Int64 Var_Set(float Value)
        {
            return ToLong(Value);
        }

        unsafe Int64 ToLong(double val)
        {
            Int64* one = (Int64*)&val;
            return (*one) ^ 0x12345678L ^ _tick;
        }

        unsafe double ToDouble(Int64 val)
        {
            val = val ^ 0x12345678L ^ _tick;
            return *(double*)&val;
        }
    }
}
