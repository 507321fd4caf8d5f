using System.Collections.Generic;

namespace TDBLoader
{
    /// <summary>
    /// Keeps the loaded tables by TDB type and table index. A table set again at the same type
    /// and index replaces the old one.
    /// </summary>
    public class TDBTableManager
    {
        public byte SetTableData(TdbTable pkTable, uint dwType, uint dwTableIndex)
        {
            if (pkTable == null)
            {
                return (byte)TDB_SYSTEM_FALG.TDB_TABLE_NULL;
            }

            Dictionary<uint, TdbTable> mapTable;
            if (m_mapTdbTable.TryGetValue(dwType, out mapTable) == false)
            {
                mapTable = new Dictionary<uint, TdbTable>();
                m_mapTdbTable.Add(dwType, mapTable);
            }
            mapTable[dwTableIndex] = pkTable;

            return (byte)TDB_SYSTEM_FALG.NONE;
        }

        /// <summary>
        /// Returns null with CANNOT_FIND_TDB_TYPE when the type has no table, and with
        /// CANNOT_FIND_TDB_TABLE_INDEX when it has tables but not that index.
        /// </summary>
        public TdbTable GetTableData(ref byte byResult, uint dwType, uint dwTableIndex)
        {
            Dictionary<uint, TdbTable> mapTable;
            if (m_mapTdbTable.TryGetValue(dwType, out mapTable) == false)
            {
                byResult = (byte)TDB_SYSTEM_FALG.CANNOT_FIND_TDB_TYPE;
                return null;
            }

            TdbTable pkTable;
            if (mapTable.TryGetValue(dwTableIndex, out pkTable) == false)
            {
                byResult = (byte)TDB_SYSTEM_FALG.CANNOT_FIND_TDB_TABLE_INDEX;
                return null;
            }

            byResult = (byte)TDB_SYSTEM_FALG.NONE;
            return pkTable;
        }

        Dictionary<uint, Dictionary<uint, TdbTable>> m_mapTdbTable = new Dictionary<uint, Dictionary<uint, TdbTable>>();
    }
}
