/*
 * Holds the records loaded for one table. Records live in a dictionary keyed by their unique,
 * while a list keeps the uniques in load order so records can also be reached by position. Column
 * names are kept once per table. The loader calls SetRecordCount, SetColumnName,
 * SetRecordUniqueByIndex and SetRecordData while reading. Callers read back through the ByIndex
 * getters, which turn a position into a unique, and the ByUnique getters, which find the record
 * and pass the cell lookup to TDBRecordData. Most getters return a result code and write their
 * output through a ref parameter.
 */
using System;
using System.Collections.Generic;

namespace TDBLoader
{
    /// <summary>
    /// Mutable holder for a string; records hand out their stored instances, so a caller that edits
    /// m_string edits the table's data.
    /// </summary>
    public class StringClass
    {
        public string m_string;
    }

    public class TdbTable
    {
        public TdbTable()
        {
        }

        ~TdbTable()
        {
            ClearRecordData();
        }

        public uint GetColumnCount()
        {
            return (uint)m_listColumnName.Count;
        }

        /// <summary>
        /// Returns the value set by SetRecordCount, not the number of records actually stored.
        /// </summary>
        public uint GetRecordCount()
        {
            return m_dwRecordCount;
        }

        /// <summary>
        /// Sets the count to the uniques already held plus dwCount, so it must run before this
        /// file's uniques are added; for example, after a 10-record file, loading a 5-record file
        /// into the same table gives 10 + 5 = 15.
        /// </summary>
        public void SetRecordCount(uint dwCount)
        {
            uint CurSize = (uint)m_listRecordUnique.Count;
            uint newSize = CurSize + dwCount;

            m_dwRecordCount = newSize;
        }

        /// <summary>
        /// Appends the unique; its position in the list is the record index the ByIndex getters
        /// use. Duplicates are caught only later, by SetRecordData.
        /// </summary>
        public void SetRecordUniqueByIndex(uint dwRecordUnique)
        {
            m_listRecordUnique.Add(dwRecordUnique);
        }

        /// <summary>
        /// Appends in file column order; the loader adds a name only for columns beyond those
        /// already present.
        /// </summary>
        public void SetColumnName(StringClass strColumnName)
        {
            m_listColumnName.Add(strColumnName);
        }


        /// <summary>
        /// Rejects a unique already present with DUPLICATION_UNIQUE and keeps the existing record.
        /// </summary>
        public byte SetRecordData(TDBRecordData pkRecordData, uint dwUnique)
        {
            if (m_mapTdbRecord.ContainsKey(dwUnique) == true)
            {
                return (byte)TDB_SYSTEM_FALG.DUPLICATION_UNIQUE;
            }
            m_mapTdbRecord.Add(dwUnique, pkRecordData);

            return (byte)TDB_SYSTEM_FALG.NONE;
        }


        /// <summary>
        /// Resolves the position to a unique, then counts that record's columns; dwCount is
        /// unchanged on failure.
        /// </summary>
        public byte GetColumnCountByIndex(ref uint dwCount, uint dwRecordIndex)
        {
            byte eResult = CheckSizeOverRecordUnique(dwRecordIndex);
            if (eResult != (byte)TDB_SYSTEM_FALG.NONE)
            {
                return eResult;
            }

            uint dwRecordUnique = m_listRecordUnique[(int)dwRecordIndex];
            return GetColumnCountByUnique(ref dwCount, dwRecordUnique);
        }

        public byte GetColumnCountByUnique(ref uint dwCount, uint dwRecordUnique)
        {
            byte result = (byte)TDB_SYSTEM_FALG.NONE;
            TDBRecordData pkRecord = GetRecordDatabyUnique(dwRecordUnique, ref result);

            if (result == (byte)TDB_SYSTEM_FALG.NONE)
            {
                dwCount = pkRecord.GetCoulmCount();
            }

            return result;
        }

        /// <summary>
        /// Returns RECORD_INDEX_OVER for a position at or past the end of the unique list.
        /// </summary>
        public byte GetRecordUniqueByIndex(ref uint dwUnique, uint dwRecordIndex)
        {
            byte eResult = CheckSizeOverRecordUnique(dwRecordIndex);
            if (eResult == (byte)TDB_SYSTEM_FALG.NONE)
            {
                dwUnique = m_listRecordUnique[(int)dwRecordIndex];
            }

            return eResult;
        }
        
        /// <summary>
        /// The ByIndex getters follow one pattern: bound-check the position, look up its unique,
        /// then call the matching ByUnique getter.
        /// </summary>
        public byte GetColumnValueByIndex(ref RECORD_DATA outRecordData, uint dwRecordIndex, uint dwColumnIndex)
        {
            byte eResult = CheckSizeOverRecordUnique(dwRecordIndex);
            if (eResult != (byte)TDB_SYSTEM_FALG.NONE)
                return eResult;
            uint recordUnique = m_listRecordUnique[(int)dwRecordIndex];
            return GetColumnValueByUnique(ref outRecordData, recordUnique, dwColumnIndex);
        }

        public byte GetColumnValueByIndex(ref uint outValue, uint dwRecordIndex, uint dwColumnIndex)
        {
            byte eResult = CheckSizeOverRecordUnique(dwRecordIndex);
            if (eResult != (byte)TDB_SYSTEM_FALG.NONE)
                return eResult;
            uint recordUnique = m_listRecordUnique[(int)dwRecordIndex];
            return GetColumnValueByUnique(ref outValue, recordUnique, dwColumnIndex);
        }

        public byte GetColumnValueByIndex(ref float outValue, uint dwRecordIndex, uint dwColumnIndex)
        {
            byte eResult = CheckSizeOverRecordUnique(dwRecordIndex);
            if (eResult != (byte)TDB_SYSTEM_FALG.NONE)
                return eResult;
            uint recordUnique = m_listRecordUnique[(int)dwRecordIndex];
            return GetColumnValueByUnique(ref outValue, recordUnique, dwColumnIndex);
        }

        public byte GetColumnValueByIndex(ref StringClass outValue, uint dwRecordIndex, uint dwColumnIndex)
        {
            byte eResult = CheckSizeOverRecordUnique(dwRecordIndex);
            if (eResult != (byte)TDB_SYSTEM_FALG.NONE)
                return eResult;
            uint recordUnique = m_listRecordUnique[(int)dwRecordIndex];
            return GetColumnValueByUnique(ref outValue, recordUnique, dwColumnIndex);
        }

        /// <summary>
        /// Sets DataType from the column first, then fills the value field that matches it. A
        /// column past the record's end reads as TDB_UNKNOWN, so it returns TDB_DATA_TYPE_ERROR
        /// with DataType already set.
        /// </summary>
        public byte GetColumnValueByUnique(ref RECORD_DATA outRecordData, uint dwRecordUnique, uint dwColumnIndex)
        {
            byte eResult = (byte)TDB_SYSTEM_FALG.NONE;
            TDBRecordData pkRecord = GetRecordDatabyUnique(dwRecordUnique, ref eResult);
            if (eResult != (byte)TDB_SYSTEM_FALG.NONE)
            {
                return eResult;
            }

            outRecordData.DataType = pkRecord.GetDataTypeByIndex(dwColumnIndex);
            switch (outRecordData.DataType)
            {
                case TDB_TYPE.TDB_TEXT_SHORT:
                case TDB_TYPE.TDB_TEXT_MEDIUM:
                case TDB_TYPE.TDB_TEXT_LARGE:
                    return pkRecord.GetValue(ref outRecordData.StringValue, dwColumnIndex);
                case TDB_TYPE.TDB_NUMBER:
                    return pkRecord.GetValue(ref outRecordData.IntegerValue, dwColumnIndex);
                case TDB_TYPE.TDB_FLOAT:
                    return pkRecord.GetValue(ref outRecordData.SingleValue, dwColumnIndex);
                default:
                    return (byte)TDB_SYSTEM_FALG.TDB_DATA_TYPE_ERROR;
            }
        }

        /// <summary>
        /// Checks the type here, so a non-number column gives TDB_DATA_TYPE_ERROR; an out-of-range
        /// column gives the same code, since its type reads as TDB_UNKNOWN.
        /// </summary>
        public byte GetColumnValueByUnique(ref uint outValue, uint dwRecordUnique, uint dwColumnIndex)
        {
            byte eResult = (byte)TDB_SYSTEM_FALG.NONE;
            TDBRecordData pkRecord = GetRecordDatabyUnique(dwRecordUnique, ref eResult);
            if (eResult != (byte)TDB_SYSTEM_FALG.NONE)
            {
                return eResult;
            }

            TDB_TYPE eType = pkRecord.GetDataTypeByIndex(dwColumnIndex);
            if (eType != TDB_TYPE.TDB_NUMBER)
            {
                return (byte)TDB_SYSTEM_FALG.TDB_DATA_TYPE_ERROR;
            }

            return pkRecord.GetValue(ref outValue, dwColumnIndex);
        }

        /// <summary>
        /// Float counterpart of the number getter, returning the same codes.
        /// </summary>
        public byte GetColumnValueByUnique(ref float outValue, uint dwRecordUnique, uint dwColumnIndex)
        {
            byte eResult = (byte)TDB_SYSTEM_FALG.NONE;
            TDBRecordData pkRecord = GetRecordDatabyUnique(dwRecordUnique, ref eResult);
            if (eResult != (byte)TDB_SYSTEM_FALG.NONE)
            {
                return eResult;
            }

            TDB_TYPE eType = pkRecord.GetDataTypeByIndex(dwColumnIndex);
            if (eType != TDB_TYPE.TDB_FLOAT)
            {
                return (byte)TDB_SYSTEM_FALG.TDB_DATA_TYPE_ERROR;
            }

            return pkRecord.GetValue(ref outValue, dwColumnIndex);
        }

        /// <summary>
        /// Copies the name's text into the caller's StringClass, which must already exist; the
        /// table's own name object is not handed out.
        /// </summary>
        public byte GetColumnNameByIndex(ref StringClass outValue, uint dwColumnIndex)
        {
            if (m_listColumnName.Count <= dwColumnIndex)
            {
                return (byte)TDB_SYSTEM_FALG.FIELD_INDEX_OVER;
            }
            outValue.m_string = m_listColumnName[(int)dwColumnIndex].m_string;
            return (byte)TDB_SYSTEM_FALG.NONE;
        }

        /// <summary>
        /// Accepts any of the three text widths; the value returned is the record's stored
        /// StringClass, shared with the table.
        /// </summary>
        public byte GetColumnValueByUnique(ref StringClass outValue, uint dwRecordUnique, uint dwColumnIndex)
        {
            byte eResult = (byte)TDB_SYSTEM_FALG.NONE;
            TDBRecordData pkRecord = GetRecordDatabyUnique(dwRecordUnique, ref eResult);
            if (eResult != (byte)TDB_SYSTEM_FALG.NONE)
            {
                return eResult;
            }

            TDB_TYPE eType = pkRecord.GetDataTypeByIndex(dwColumnIndex);
            if (eType != TDB_TYPE.TDB_TEXT_SHORT && eType != TDB_TYPE.TDB_TEXT_MEDIUM && eType != TDB_TYPE.TDB_TEXT_LARGE)
            {
                return (byte)TDB_SYSTEM_FALG.TDB_DATA_TYPE_ERROR;
            }

            return pkRecord.GetValue(ref  outValue, dwColumnIndex);
        }

        /// <summary>
        /// Returns null with RECORD_INDEX_OVER or CANNOT_FIND_RECORD_UID in byResult; otherwise
        /// returns the stored record itself.
        /// </summary>
        public TDBRecordData GetRecordDataByIndex(ref byte byResult, uint dwRecordIndex)
        {
            byResult = CheckSizeOverRecordUnique(dwRecordIndex);
            if (byResult != (byte)TDB_SYSTEM_FALG.NONE)
            {
                return null;
            }

            uint dwUID = m_listRecordUnique[(int)dwRecordIndex];
            return GetRecordDataByUID(ref byResult, dwUID);
        }

        public TDBRecordData GetRecordDataByUID(ref byte byResult, uint dwUID)
        {
            byResult = (byte)TDB_SYSTEM_FALG.NONE;
            TDBRecordData pkRecord = GetRecordDatabyUnique(dwUID, ref byResult);
            if (byResult != (byte)TDB_SYSTEM_FALG.NONE)
            {
                return null;
            }

            return pkRecord;
        }

        /// <summary>
        /// Drops only the record map; uniques and column names stay.
        /// </summary>
        void ClearRecordData()
        {
            m_mapTdbRecord.Clear();
        }
        

        byte CheckSizeOverRecordUnique(uint dwIndex)
        {
            if (m_listRecordUnique.Count <= dwIndex)
            {
                return (byte)TDB_SYSTEM_FALG.RECORD_INDEX_OVER;
            }

            return (byte)TDB_SYSTEM_FALG.NONE;
        }

        /// <summary>
        /// Sets byResult on both paths, so callers may pass it in any state; pkRecord is null when
        /// the unique is missing.
        /// </summary>
        TDBRecordData GetRecordDatabyUnique(uint dwUnique, ref byte byResult)
        {
            TDBRecordData pkRecord = null;
            if (m_mapTdbRecord.TryGetValue(dwUnique, out pkRecord) == false)
            {
                byResult = (byte)TDB_SYSTEM_FALG.CANNOT_FIND_RECORD_UID;
                return pkRecord;
            }

            byResult = (byte)TDB_SYSTEM_FALG.NONE;
            return pkRecord;
        }

        uint m_dwRecordCount;

        /// <summary>
        /// Uniques in load order; the loader adds them before their records, so this list can hold
        /// a unique whose record failed to load or was rejected as a duplicate.
        /// </summary>
        List<uint> m_listRecordUnique = new List<uint>(); // 현재 넣어진 Record Unique
        /// <summary>
        /// Maps each unique to its record; this is the only place records are stored.
        /// </summary>
        Dictionary<uint, TDBRecordData> m_mapTdbRecord = new Dictionary<uint, TDBRecordData>();

        /// <summary>
        /// Names shared by all records, in file column order.
        /// </summary>
        List<StringClass> m_listColumnName = new List<StringClass>();
    }
}
