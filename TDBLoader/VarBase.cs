using System;

namespace TDBLoader
{

    /// <summary>
    /// Keeps a value only in its masked form. The mask _tick is taken from the clock once, when
    /// the object is made, and never changes after.
    /// </summary>
    public abstract class VarBase<T>
    {
        protected readonly Int64 _tick = DateTime.Now.Ticks;
        private Int64 m_Value;

        public void Set(T Value)
        {
            m_Value = Var_Set(Value);
        }

        public T Get()
        {
            return Var_Get(m_Value);
        }

        protected abstract T Var_Get(Int64 Value);
        protected abstract Int64 Var_Set(T Value);
    }
}
