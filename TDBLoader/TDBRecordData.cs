/*
 * Holds one record's cells in insertion order, split by kind. Each column has an entry in a type
 * list and an index list, and the index gives the cell's position within the number, float or
 * string list that matches its type. The Add overloads append cells as the file loader reads them.
 * The GetValue overloads and GetStrValue read cells back by column, checking the column index, the
 * typed list's bounds and the type before returning a code or value. Numbers and positions are
 * held in VarLong, and floats in VarFloat.
 */
using System;
using System.Collections.Generic;

namespace TDBLoader
{
    public class TDBRecordData
    {
        /// <summary>
        /// Keeps the record's unique, type and file index from the loader; the cell lists start
        /// empty.
        /// </summary>
        public TDBRecordData(uint dwUnique, uint dwTDBType, uint dwFileIndex)
        {
            m_dwUnique = dwUnique;
            m_dwTDBType = dwTDBType;
            m_dwFileIndex = dwFileIndex;
        }

        ~TDBRecordData()
        {
            ClearData();
        }

        public void ClearData()
        {
            m_listDataTypes.Clear();
            m_listIndexDatas.Clear();
            m_listNumberDatas.Clear();
            m_listSingleDatas.Clear();
            m_listStringDatas.Clear();
        }

        /// <summary>
        /// The position recorded is the number list's count before the add, which is the index the
        /// new value receives; for example, with two numbers already stored, the column gets
        /// position 2. The uint is widened to Int64 and cast back by GetValue.
        /// </summary>
        public void Add(uint value, TDB_TYPE eType)
        {
            AddIndexData((uint)m_listNumberDatas.Count, eType);
            VarLong pkValue = new VarLong(value);
            m_listNumberDatas.Add(pkValue);
        }

        public void Add(float value, TDB_TYPE eType)
        {
            AddIndexData((uint)m_listSingleDatas.Count, eType);
            VarFloat pkValue = new VarFloat(value);
            m_listSingleDatas.Add(pkValue);
        }

        /// <summary>
        /// Stores the StringClass reference itself, so later changes to its m_string show in this
        /// record.
        /// </summary>
        public void Add(StringClass value, TDB_TYPE eType)
        {
            AddIndexData((uint)m_listStringDatas.Count, eType);
            m_listStringDatas.Add(value);
        }
        
        /// <summary>
        /// The checks run in this order: column bound, number-list bound, column type; the first
        /// one that fails gives the code and leaves value unchanged. For example, asking a text
        /// column for a number in a record that holds no numbers gives FIELD_INDEX_OVER, not
        /// TDB_DATA_TYPE_ERROR.
        /// </summary>
        public byte GetValue(ref uint value, uint dwColumnIndex)
        {
            byte dwResult = CheckOverIndex(dwColumnIndex);
            if(dwResult != 0)
            {
                return dwResult;
            }

            VarLong index = m_listIndexDatas[(int)dwColumnIndex];
            uint GetIndex = (uint)index.Get();

            if(m_listNumberDatas.Count <= GetIndex)
            {
                return (byte)TDB_SYSTEM_FALG.FIELD_INDEX_OVER;    
            }

            TDB_TYPE eType = GetDataTypeByIndex(dwColumnIndex);
            if(eType != TDB_TYPE.TDB_NUMBER)
            {
                return (byte)TDB_SYSTEM_FALG.TDB_DATA_TYPE_ERROR;    
            }

            VarLong setValue = m_listNumberDatas[(int)GetIndex];
            value = (uint)setValue.Get();
            return dwResult;
        }

        /// <summary>
        /// Same checks as the number getter, made against the float list and TDB_FLOAT.
        /// </summary>
        public byte GetValue(ref float value, uint dwColumnIndex)
        {
            byte dwResult = CheckOverIndex(dwColumnIndex);
            if(dwResult != 0)
            {
                return dwResult;
            }

            VarLong index = m_listIndexDatas[(int)dwColumnIndex];
            uint GetIndex = (uint)index.Get();

            if(m_listSingleDatas.Count <= GetIndex)
            {
                return (byte)TDB_SYSTEM_FALG.FIELD_INDEX_OVER;    
            }

            TDB_TYPE eType = GetDataTypeByIndex(dwColumnIndex);
            if(eType != TDB_TYPE.TDB_FLOAT)
            {
                return (byte)TDB_SYSTEM_FALG.TDB_DATA_TYPE_ERROR;    
            }

            VarFloat setValue = m_listSingleDatas[(int)GetIndex];
            value = setValue.Get();
            return dwResult;
        }
        
        /// <summary>
        /// Checks the column and string-list bounds; TdbTable's typed getters check the text type
        /// before calling this. The stored StringClass itself is returned, not a copy.
        /// </summary>
        public byte GetValue(ref StringClass value, uint dwColumnIndex)
        {
            byte dwResult = CheckOverIndex(dwColumnIndex);
            if(dwResult != 0)
            {
                return dwResult;
            }

            VarLong index = m_listIndexDatas[(int)dwColumnIndex];
            uint GetIndex = (uint)index.Get();

            if(m_listStringDatas.Count <= GetIndex)
            {
                return (byte)TDB_SYSTEM_FALG.FIELD_INDEX_OVER;    
            }

            value = m_listStringDatas[(int)GetIndex];
            return dwResult;
        }

        /// <summary>
        /// Returns TDB_UNKNOWN for a column past the end instead of failing.
        /// </summary>
        public TDB_TYPE GetDataTypeByIndex(uint dwColumnIndex)
        {
            if(CheckOverDataType(dwColumnIndex) == true)
            {
                return TDB_TYPE.TDB_UNKNOWN;
            }

            return m_listDataTypes[(int)dwColumnIndex];
        }

        /// <summary>
        /// Counts entries in the index list, which grows by one with each Add.
        /// </summary>
        public uint GetCoulmCount()
        {
            return (uint)m_listIndexDatas.Count;
        }

        /// <summary>
        /// Keeps the type and index lists the same length; each Add calls it before appending the
        /// value. A position with no matching value is caught later by the getters' bound checks.
        /// </summary>
        public void AddIndexData(uint dwIndex, TDB_TYPE eType)
        {
            VarLong pkValue = new VarLong(dwIndex);
            m_listIndexDatas.Add(pkValue);
            m_listDataTypes.Add(eType);
        }

        public byte CheckOverIndex(uint dwColumnIndex)
        {
            if(m_listIndexDatas.Count <= dwColumnIndex)
            {
                return (byte)TDB_SYSTEM_FALG.FIELD_INDEX_OVER;
            }
            return (byte)TDB_SYSTEM_FALG.NONE;
        }

        public bool CheckOverDataType(uint dwColumnIndex)
        {
            if(m_listDataTypes.Count <= dwColumnIndex)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns TDB_DATA_TYPE_ERROR for a non-text column and DATA_INDEX_OVER when the stored
        /// position is past the string list.
        /// </summary>
        public byte CheckStrDataType(uint dwColumnIndex)
        {
            byte dwResult = CheckOverIndex(dwColumnIndex);
            if(dwResult != 0)
            {
                return dwResult;
            }

            TDB_TYPE eType = GetDataTypeByIndex(dwColumnIndex);
            if(eType == TDB_TYPE.TDB_TEXT_LARGE || eType == TDB_TYPE.TDB_TEXT_MEDIUM || eType == TDB_TYPE.TDB_TEXT_SHORT)
            {
                VarLong index = m_listIndexDatas[(int)dwColumnIndex];
                uint GetIndex = (uint)index.Get();
                if(m_listStringDatas.Count <= GetIndex)
                {
                    return (byte)TDB_SYSTEM_FALG.DATA_INDEX_OVER;
                }
            }
            else
            {
                return (byte)TDB_SYSTEM_FALG.TDB_DATA_TYPE_ERROR;
            }
            return dwResult;
        }
        /// <summary>
        /// Returns null when any CheckStrDataType check fails, so callers cannot tell which check
        /// failed; otherwise returns the stored StringClass itself.
        /// </summary>
        public StringClass GetStrValue(uint dwColumnIndex)
        {
            if(CheckStrDataType(dwColumnIndex) != 0)
            {
                return null;
            }

            VarLong index = m_listIndexDatas[(int)dwColumnIndex];
            uint GetIndex = (uint)index.Get();
            return m_listStringDatas[(int)GetIndex];
        }

        uint m_dwUnique;
        uint m_dwTDBType;
        uint m_dwFileIndex;
        /// <summary>
        /// m_listDataTypes[c] and m_listIndexDatas[c] together describe column c.
        /// </summary>
        List<TDB_TYPE> m_listDataTypes = new List<TDB_TYPE>();
        List<VarLong> m_listIndexDatas = new List<VarLong>();
        List<VarLong> m_listNumberDatas = new List<VarLong>();
        List<VarFloat> m_listSingleDatas = new List<VarFloat>();
        List<StringClass> m_listStringDatas = new List<StringClass>();
    }
}
