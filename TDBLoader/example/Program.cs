// TDBExample <tableIndex> <file> [<tableIndex> <file>]...
// Loads the files as one TDB type and prints each table's columns and records.
using System;
using System.Collections.Generic;
using TDBLoader;

namespace TDBExample
{
    class Program
    {
        /// <summary>
        /// Every file on the command line is loaded as this one type.
        /// </summary>
        const uint TdbType = 1;

        static int Main(string[] args)
        {
            TDBManager manager = new TDBManager();
            // The sorted set prints each index once and in ascending order, even when an index is
            // given for several files, whose tables the loader merges.
            SortedSet<uint> indices = new SortedSet<uint>();
            // Arguments are read as index/file pairs, and an odd argument left at the end is
            // ignored.
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                string fileName = args[i + 1];
                uint index = uint.Parse(args[i]);
                manager.AddFileNameByType(TdbType, ref fileName, index);
                indices.Add(index);
            }

            // This loads every file registered for the type. A nonzero result is an error code,
            // and GetAssertString turns it into its message, or into the number itself for an
            // unknown code.
            byte result = manager.LoadTdbFile(TdbType);
            if (result != 0)
            {
                Console.WriteLine("load failed: {0} {1}", result, TDBManager.GetAssertString(result));
                return 1;
            }

            foreach (uint index in indices)
            {
                TdbTable table = manager.GetTDBTableManager().GetTableData(ref result, TdbType, index);
                // An index can be missing even after a successful load: loading stops at the first
                // gap, so "1 a 2 b 4 c" leaves table 4 out.
                if (table == null)
                    continue;

                List<string> names = new List<string>();
                for (uint column = 0; column < table.GetColumnCount(); column++)
                {
                    StringClass name = new StringClass();
                    table.GetColumnNameByIndex(ref name, column);
                    names.Add(name.m_string);
                }
                Console.WriteLine("table {0}: {1} records", index, table.GetRecordCount());
                Console.WriteLine("columns: " + string.Join(", ", names));

                for (uint record = 0; record < table.GetRecordCount(); record++)
                {
                    uint unique = 0;
                    table.GetRecordUniqueByIndex(ref unique, record);
                    List<string> values = new List<string>();
                    for (uint column = 0; column < table.GetColumnCount(); column++)
                    {
                        RECORD_DATA data = new RECORD_DATA();
                        table.GetColumnValueByIndex(ref data, record, column);
                        // Text columns print their string, TDB_NUMBER prints IntegerValue, and
                        // every other column type prints SingleValue as a float.
                        if (TDBManager.CheckStringType(ref data))
                            values.Add(data.StringValue.m_string);
                        else if (data.DataType == TDB_TYPE.TDB_NUMBER)
                            values.Add(data.IntegerValue.ToString());
                        else
                            values.Add(data.SingleValue.ToString());
                    }
                    /// <summary>
                    /// Each record line starts with its unique id, then lists the values in column
                    /// order.
                    /// </summary>
                    Console.WriteLine("{0}: {1}", unique, string.Join(", ", values));
                }
            }
            return 0;
        }
    }
}
