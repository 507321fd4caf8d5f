/*
 * Parses one binary table file into a TdbTable. A header of three 32-bit integers (column count,
 * record count, data size) comes first. It is followed by each column's name and type, then one
 * 32-bit unique per record, then each record's values in column order. The public LoadTdbFile
 * overloads read the header and hand the reader to the table-level SettingRecordData, which reads
 * the column and unique sections and then calls the per-cell SettingRecordData once for each
 * value. Each method returns 0 on success, or the first error code it meets, which ends the load
 * there.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace TDBLoader
{
    
    public class TDBFileLoadManager
    {
        public TDBFileLoadManager()
        {
        }

        ~TDBFileLoadManager()
        {
        }

        /// <summary>
        /// Opens the file read-only and disposes it when done. A missing file throws from the
        /// FileStream constructor, and a header shorter than 12 bytes throws EndOfStreamException,
        /// instead of returning a code. SetRecordCount runs before any unique is added so the table
        /// can add this file's count to what earlier files put in.
        /// </summary>
        public byte LoadTdbFile(TdbTable pkTDBTable, ref string acFileName, uint dwTDBType, uint dwFileIndex)
        {
            using (FileStream fileStream = new FileStream(acFileName, FileMode.Open, FileAccess.Read))
            {
                BinaryReader br = new BinaryReader(fileStream, Encoding.Unicode);
                uint dwColumnCount = 0;
                uint dwRecordCount = 0;
                uint dwDataSize = 0;
                dwColumnCount = br.ReadUInt32();
                dwRecordCount = br.ReadUInt32();
                dwDataSize = br.ReadUInt32();

                pkTDBTable.SetRecordCount(dwRecordCount);

                return SettingRecordData(pkTDBTable, br, dwTDBType, dwFileIndex, dwRecordCount, dwColumnCount, dwDataSize);
            }
        }

        /// <summary>
        /// Reads from the stream's current position and leaves the stream open, since neither it
        /// nor the reader is disposed here; otherwise it behaves like the path overload.
        /// </summary>
        public byte LoadTdbFile(TdbTable pkTDBTable, Stream inputStream, uint dwTDBType, uint dwFileIndex)
        {
            BinaryReader br = new BinaryReader(inputStream, Encoding.Unicode);
            uint dwColumnCount = 0;
            uint dwRecordCount = 0;
            uint dwDataSize = 0;
            dwColumnCount = br.ReadUInt32();
            dwRecordCount = br.ReadUInt32();
            dwDataSize = br.ReadUInt32();

            pkTDBTable.SetRecordCount(dwRecordCount);

            return SettingRecordData(pkTDBTable, br, dwTDBType, dwFileIndex, dwRecordCount, dwColumnCount, dwDataSize);
        }

        /// <summary>
        /// dwRecordSize receives the header's data size. Column names and uniques are added to the
        /// table as their sections are read, before any record value is checked, so a load that
        /// fails part-way leaves those additions in place.
        /// </summary>
        public byte SettingRecordData(TdbTable pkTdbTable, BinaryReader br, uint dwTDBType, uint dwFileIndex, uint dwRecordCount, uint dwColumnCount, uint dwRecordSize)
        {
            List<TDB_TYPE> setDataType = new List<TDB_TYPE>();
            List<uint> setUnique = new List<uint>();

            setDataType.Capacity = (int)dwColumnCount;
            setUnique.Capacity = (int)dwRecordCount;

            uint dwTemp;
            TDB_TYPE eGetType;

            // Column section: each column is a 32-character UTF-16 name followed by a 32-bit
            // TDB_TYPE value. The types go into setDataType for every file, even when the table
            // already holds the names.
            for (dwTemp = 0; dwTemp < dwColumnCount; dwTemp++)
            {
                // The name is cut at the first NUL char like the text fields. A file loaded into a
                // table that already has this column adds no name again.
                StringClass strName = new StringClass();
                strName.m_string = new string(br.ReadChars(TDBDefine.cnCulumnNameTextCount)).Split('\0')[0];
                if (pkTdbTable.GetColumnCount() <= dwTemp)
                {
                    pkTdbTable.SetColumnName(strName);
                }
                eGetType = (TDB_TYPE)br.ReadUInt32();
                setDataType.Add(eGetType);
            }

            // Unique section: one 32-bit unique per record, in the same order as the record blocks
            // that follow, so setUnique[i] keys the i-th block.
            uint dwIndex = 0;
            uint dwUnique = 0;
            for (; dwIndex < dwRecordCount; dwIndex++)
            {
                dwUnique = br.ReadUInt32();
                pkTdbTable.SetRecordUniqueByIndex(dwUnique);
                setUnique.Add(dwUnique);
            }

            byte dwResult = 0;

            // Record section: each record holds one value per column in column order, and each
            // value's width depends on that column's type; for example, columns (NUMBER,
            // TEXT_SHORT) take 4 + 64 bytes per record.
            for (uint i = 0; i < dwRecordCount; i++)
            {
                TDBRecordData pkRecordData = new TDBRecordData(setUnique[(int)i], dwTDBType, dwFileIndex);

                for (int j = 0; j < dwColumnCount; j++)
                {
                    TDB_TYPE eType = setDataType[j];
                    dwResult = SettingRecordData(pkRecordData, br, eType);

                    if (dwResult != 0)
                    {
                        return dwResult;
                    }
                }

                // The table rejects a unique it already holds with DUPLICATION_UNIQUE, which also
                // catches repeats across files loaded into the same table.
                dwResult = pkTdbTable.SetRecordData(pkRecordData, setUnique[(int)i]);
                if (dwResult != 0)
                {
                    return dwResult;
                }
            }
            return 0;
        }

        /// <summary>
        /// Reads one cell of the given type and appends it to the record, so the record's column
        /// order is the order of these calls.
        /// </summary>
        byte SettingRecordData(TDBRecordData pkRecordData, BinaryReader br, TDB_TYPE eType)
        {
            switch (eType)
            {
                // Text cell: reads exactly 32 chars and keeps those before the first NUL; for
                // example, "AB" followed by NULs gives "AB", and a block with no NUL keeps all 32
                // chars.
                case TDB_TYPE.TDB_TEXT_SHORT:
                    {
                        {
                            tempString.Initialize();
                            tempString = br.ReadChars(TDBDefine.cnShortTextCount);
                            int length = tempString.Length;

                            for (int ii = 0; ii < TDBDefine.cnShortTextCount; ii++)
                            {
                                if (tempString[ii] == 0x0000)
                                {
                                    length = ii;
                                    break;
                                }
                            }


                            StringClass outStr = new StringClass();
                            outStr.m_string = new string(tempString, 0, length);
                            pkRecordData.Add(outStr, eType);
                        }
                    }break;
                // Same NUL-cut rule as short text, over 64 chars (128 bytes).
                case TDB_TYPE.TDB_TEXT_MEDIUM:
                    {
                        tempString.Initialize();
                        tempString = br.ReadChars(TDBDefine.cnMediumTextCount);
                        int length = tempString.Length;

                        for (int ii = 0; ii < TDBDefine.cnMediumTextCount; ii++)
                        {
                            if (tempString[ii] == 0x0000)
                            {
                                length = ii;
                                break;
                            }
                        }

                        StringClass outStr = new StringClass();
                        outStr.m_string = new string(tempString, 0, length);
                        pkRecordData.Add(outStr, eType);
                    }
                    break;
                // Same NUL-cut rule over 256 chars (512 bytes).
                case TDB_TYPE.TDB_TEXT_LARGE:
                    {
                        tempString.Initialize();
                        tempString = br.ReadChars(TDBDefine.cnLargeTextCount);
                        int length = tempString.Length;

                        for (int ii = 0; ii < TDBDefine.cnLargeTextCount; ii++)
                        {
                            if (tempString[ii] == 0x0000)
                            {
                                length = ii;
                                break;
                            }
                        }

                        StringClass outStr = new StringClass();
                        outStr.m_string = new string(tempString, 0, length);
                        pkRecordData.Add(outStr, eType);
                    }
                    break;
                // Number cell: 4 bytes read as unsigned and stored in the record's number list.
                case TDB_TYPE.TDB_NUMBER:
                    {
                        uint dwValue = br.ReadUInt32();
                        pkRecordData.Add(dwValue, eType);
                    }
                    break;
                // Float cell: a 4-byte IEEE single.
                case TDB_TYPE.TDB_FLOAT:
                    {
                        float dwValue = br.ReadSingle();
                        pkRecordData.Add(dwValue, eType);
                    }
                    break;
                default:
                    {
                        // An unknown column type stops the whole load.
                        return (byte)TDB_SYSTEM_FALG.TDB_DATA_TYPE_ERROR;
                    }
            }

            return 0;
        }

        /// <summary>
        /// Holds the last text block read; each ReadChars call returns a new array that replaces
        /// it.
        /// </summary>
        char[] tempString = new char[TDBDefine.cnLargeTextCount];
    }
}
