/*
 * Coordinates loading. Files are registered under a numeric type with a table index, then read
 * through a TDBFileLoadManager into new TdbTable objects, which are handed to a TDBTableManager
 * under that type and index. The type-only LoadTdbFile groups the registered files by table index
 * and merges all files that share an index into one table. The other overloads load a single file
 * or stream straight into one table. Two static helpers tell whether record data is text and turn
 * result codes into messages.
 */
using System.Collections.Generic;
using System.IO;

namespace TDBLoader
{
    public class TDBManager
    {
        public TDBManager()
        {
            m_pkTdbFileLoadMgr = new TDBFileLoadManager();
            m_pkTdbTableMgr = new TDBTableManager();
            m_mapTdbFileName = new Dictionary<uint, List<TdbFileTypeInfo>>();
        }

        public TDBTableManager GetTDBTableManager()
        {
            return m_pkTdbTableMgr;
        }

        /// <summary>
        /// Appends to the type's list and creates the list on first use, so each list in the map
        /// starts with one entry. Registering the same name twice adds it twice. TdbFileTypeInfo is
        /// a struct, so the list stores its own copy of setInfo.
        /// </summary>
        public void AddFileNameByType(uint dwType, ref string acFileName, uint dwTableIndex)
        {
            List<TdbFileTypeInfo> pkTable;
            bool bContainTable = m_mapTdbFileName.TryGetValue(dwType, out pkTable);

            if (bContainTable == true)
            {
                TdbFileTypeInfo setInfo;
                setInfo.dwTableIndex = dwTableIndex;
                setInfo.strFileName = acFileName;
                pkTable.Add(setInfo);
            }
            else
            {
                List<TdbFileTypeInfo> tableInfo = new List<TdbFileTypeInfo>();
                TdbFileTypeInfo setInfo;
                setInfo.dwTableIndex = dwTableIndex;
                setInfo.strFileName = acFileName;
                tableInfo.Add(setInfo);
                m_mapTdbFileName.Add(dwType, tableInfo);
            }
        }

        /// <summary>
        /// Returns the stored list itself, so changes the caller makes alter what LoadTdbFile(uint)
        /// will load; returns null when the type has no files.
        /// </summary>
        public List<TdbFileTypeInfo> GetFileNameByType(uint dwType)
        {
            if (m_mapTdbFileName.ContainsKey(dwType) == true)
            {
                return m_mapTdbFileName[dwType];
            }

            return null;
        }

        /// <summary>
        /// Counts upward from the first registered file's table index, and for each index loads
        /// every matching file into one new table before storing it. The loop ends at the first
        /// index with no file, so indices must run in sequence: files with indices 1, 1, 2, 4 give
        /// table 1 from two files and table 2, then index 3 matches nothing and the file at 4 is
        /// not loaded. A file error returns at once; otherwise the result is that of the last
        /// SetTableData call.
        /// </summary>
        public byte LoadTdbFile(uint dwType)
        {
            List<TdbFileTypeInfo> pkFileTables;
            bool isContainFileName = m_mapTdbFileName.TryGetValue(dwType, out pkFileTables);

            if (isContainFileName == false)
            {
                return (byte)TDB_SYSTEM_FALG.CANNOT_FIND_TDB_FILE_NAME_BY_TYPE;
            }

            int count = pkFileTables.Count;
            
            byte result = 0;
            uint table_index = 1;
            
            // The start is the first entry's index, not the smallest one: with entries registered
            // as (2, 1), table 2 loads, index 3 matches nothing, and table 1 is never loaded.
            if (count != 0)
            {
                table_index = pkFileTables[0].dwTableIndex;
            }

            while (true)
            {
                bool bUpdate = false;
                TdbTable pkTable = new TdbTable();

                for (int i = 0; i < count; i++)
                {
                    if (pkFileTables[i].dwTableIndex != table_index)
                    {
                        continue;
                    }

                    string strName = pkFileTables[i].strFileName;
                    // Each matching file is read into the same pkTable, so their columns and
                    // records merge, and a unique repeated between them fails the load.
                    result = m_pkTdbFileLoadMgr.LoadTdbFile(pkTable, ref strName, dwType, table_index);
                    if (result != (byte)TDB_SYSTEM_FALG.NONE)
                    {
                        return result;
                    }
                    bUpdate = true;
                }

                if (bUpdate == false)
                {
                    break;
                }
                result = m_pkTdbTableMgr.SetTableData(pkTable, dwType, table_index++);
            }

            return result;
        }

        /// <summary>
        /// Loads one named file into a new table stored under the given type and index, without
        /// using the registered file names.
        /// </summary>
        public byte LoadTdbFile(uint dwType, ref string LoadFileName, uint dwTableIndex)
        {
            TdbTable pkTable = new TdbTable();
            byte result = 0;

            result = m_pkTdbFileLoadMgr.LoadTdbFile(pkTable, ref LoadFileName, dwType, dwTableIndex);
            if (result != (byte)TDB_SYSTEM_FALG.NONE)
            {
                return result;
            }

            return m_pkTdbTableMgr.SetTableData(pkTable, dwType, dwTableIndex);
        }

        /// <summary>
        /// Same as the file-name overload, but reads from the caller's stream, which is left open.
        /// </summary>
        public byte LoadTdbFile(uint dwType, Stream inputStream, uint dwTableIndex)
        {
            TdbTable pkTable = new TdbTable();
            byte result = 0;
            result = m_pkTdbFileLoadMgr.LoadTdbFile(pkTable, inputStream, dwType, dwTableIndex);

            if (result != (byte)TDB_SYSTEM_FALG.NONE)
            {
                return result;
            }

            return m_pkTdbTableMgr.SetTableData(pkTable, dwType, dwTableIndex);
        }

        /// <summary>
        /// True only for the three text types, whose values TdbTable.GetColumnValueByUnique places
        /// in StringValue.
        /// </summary>
        public static bool CheckStringType(ref RECORD_DATA data)
        {
            switch (data.DataType)
            {
                case TDB_TYPE.TDB_TEXT_SHORT:
                case TDB_TYPE.TDB_TEXT_MEDIUM:
                case TDB_TYPE.TDB_TEXT_LARGE:
                    {
                        return true;
                    }
                default:
                    return false;
            }
        }

        /// <summary>
        /// Maps the listed result codes to fixed Korean messages; any code without a case returns
        /// the byte's decimal text.
        /// </summary>
        public static string GetAssertString(byte eResult)
        {
            switch((TDB_SYSTEM_FALG)eResult)
            {
                case TDB_SYSTEM_FALG.CANNOT_FIND_TDB_TYPE:
                    return "TDB 타입을 찾을 수 없음";
                    
                case TDB_SYSTEM_FALG.TDB_FILE_NAME_NULL:
                    return "TDB 파일 이름이 NULL 임";
                    
                case TDB_SYSTEM_FALG.CANNOT_FIND_TDB_FILE_NAME_BY_TYPE:
                    return "TDB 타입에 맞는 파일 이름을 찾을수 없음";
                    

                case TDB_SYSTEM_FALG.TDB_TABLE_NULL:
                    return "TDB TABLE 정보 설정을 할 수 없음";
                    

                case TDB_SYSTEM_FALG.CANNOT_FIND_TDB_TABLE_INDEX:
                    return "TDB 파일 인덱스를 찾을 수 없음";
                    
                case TDB_SYSTEM_FALG.DUPLICATION_UNIQUE:
                    return "TDB 파일 레코드 유니크가 중복됨";
                    
                case TDB_SYSTEM_FALG.RECORD_INDEX_OVER:
                    return "TDB 파일 레코드 배열 인덱스 오버";
                    
                case TDB_SYSTEM_FALG.CANNOT_FIND_RECORD_UID:
                    return "UID 를 찾을 수 없음";
                    
                case TDB_SYSTEM_FALG.TDB_DATA_TYPE_ERROR:
                    return "TDB 필드 데이터 타입이 잘못 됨";

                case TDB_SYSTEM_FALG.FIELD_INDEX_OVER:
                    return "TDB 필드 배열 인덱스 오버";
                    
                case TDB_SYSTEM_FALG.DATA_INDEX_OVER:
                    return "TDB 필드 데이터 저장 배열 인덱스 오버";
                    
                case TDB_SYSTEM_FALG.FILE_LOAD_FAIL:
                    return "TDB 파일 로드 실패";

                case TDB_SYSTEM_FALG.TDBMANAGER_NULL:
                    return "라이브러리 TdbManager NULL";

                case TDB_SYSTEM_FALG.FILE_SAVE_FAIL:
                    return "TDB 파일 저장 실패";

                case TDB_SYSTEM_FALG.FILE_SAVE_FAIL_RECORD_ZERO:
                    return "MDB에 레코드가 존재 하지 않아 저장 실패";
            }

            return eResult.ToString();
        }

        TDBFileLoadManager m_pkTdbFileLoadMgr;
        TDBTableManager m_pkTdbTableMgr;

        /// <summary>
        /// Maps each type to the files registered for it, each with its table index; only
        /// AddFileNameByType fills it.
        /// </summary>
        Dictionary<uint, List<TdbFileTypeInfo>> m_mapTdbFileName;
    }
}
