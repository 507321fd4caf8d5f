//백터 ( 풀링을 위해 배열을 사용 )
namespace TDBLoader
{
	/// <summary>
	/// Fixed-size list backed by an array that never grows: pushback stops accepting items once
	/// capacity is reached.
	/// </summary>
	public class Vector<T>
	{
		private T[] m_Member;
		private uint m_iPos;
		private uint m_iCapacity;

		public Vector()
		{
            m_iPos = 0;
			m_iCapacity = 0;
		}
		public Vector(uint dwCapacity)
		{
            m_iPos = 0;
			m_iCapacity = 0;
			SetSize( dwCapacity );
		}
		/// <summary>
		/// Allocates a new, empty array but leaves m_iPos as it was, so an earlier count carries
		/// over; zero keeps the old array.
		/// </summary>
		public void SetSize(uint dwCapacity)
		{
			m_iCapacity = dwCapacity;
			if(dwCapacity != 0)
				m_Member = new T[dwCapacity];
		}
		public bool pushback(T member)
		{
			if(m_iCapacity <= m_iPos)
				return false;
			
			m_Member[m_iPos] = member;
			m_iPos++;
			
			return true;
		}
		
		/// <summary>
		/// Clear also sets capacity to zero, so pushback fails until SetSize is called again,
		/// although the array is kept.
		/// </summary>
		public void Clear()
		{
            if (m_Member != null)
                System.Array.Clear(m_Member, 0, m_Member.Length);

            m_iPos = 0;
			m_iCapacity  = 0;
		}
		public uint Size()
		{
			return m_iPos;
		}
		/// <summary>
		/// Reports the array's length rather than m_iCapacity, so it can differ after Clear.
		/// </summary>
		public int capacity()
		{
			return m_Member.Length;
		}
		/// <summary>
		/// Indexers bypass m_iPos, so any slot up to the array length can be read or written.
		/// </summary>
		public T this[uint dwIndex]
		{
			get
			{
				return m_Member[dwIndex];
			}
			set
			{
				m_Member[dwIndex] = value;
			}
		}
		public T this[int iIndex]
		{
			get
			{
				return m_Member[iIndex];
			}
			set
			{
				m_Member[iIndex] = value;
			}
		}
	}
}
