/*
 * Builds TDB images in memory and checks loading through TDBManager, lookup by type and index
 * through TDBTableManager, and value access through TdbTable and TDBRecordData. Tdb writes the
 * layout the loader reads: column count, record count, a zero word, each column's UTF-16 name and
 * type, the unique ids, then the fields record by record. Items makes the usual three-column
 * table. Load reads one image from a stream at index 1, and Register writes images to temp files
 * and registers them under Type. The masked value types, Vector and ClassArraySet are checked at
 * the end.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using TDBLoader;
using Xunit;

public class TDBLoaderTests
{
    const uint Type = 3;
    /// <summary>
    /// Tdb takes column names from this array by position, so a table can have at most three
    /// columns.
    /// </summary>
    static readonly string[] Names = { "Name", "Level", "Speed" };
    static readonly TDB_TYPE[] Types = { TDB_TYPE.TDB_TEXT_SHORT, TDB_TYPE.TDB_NUMBER, TDB_TYPE.TDB_FLOAT };
    /// <summary>
    /// This is a place for the ref result of calls whose result code these tests ignore.
    /// </summary>
    static byte _result;

    // TDB bytes: header, column descriptors, unique ids, then the fields record by record.
    static byte[] Tdb(TDB_TYPE[] types, uint[] uniques, params object[] fields)
    {
        MemoryStream ms = new MemoryStream();
        BinaryWriter bw = new BinaryWriter(ms);
        bw.Write((uint)types.Length);
        bw.Write((uint)uniques.Length);
        bw.Write(0u);
        for (int i = 0; i < types.Length; i++)
        {
            // Each name is UTF-16 padded with NULs to cnCulumnNameTextCount characters, so it
            // takes twice that many bytes.
            bw.Write(Encoding.Unicode.GetBytes(Names[i].PadRight(TDBDefine.cnCulumnNameTextCount, '\0')));
            bw.Write((uint)types[i]);
        }
        foreach (uint unique in uniques)
            bw.Write(unique);
        foreach (object field in fields)
        {
            // A string becomes short text padded to cnShortTextCount characters, and a uint
            // becomes a number. Anything else is unboxed as a float, so passing a double or an int
            // throws.
            if (field is string)
                bw.Write(Encoding.Unicode.GetBytes(((string)field).PadRight(TDBDefine.cnShortTextCount, '\0')));
            else if (field is uint)
                bw.Write((uint)field);
            else
                bw.Write((float)field);
        }
        return ms.ToArray();
    }

    // One record per unique id: name "item<id>", level id, speed id / 2.
    static byte[] Items(params uint[] uniques)
    {
        List<object> fields = new List<object>();
        foreach (uint unique in uniques)
            fields.AddRange(new object[] { "item" + unique, unique, unique / 2f });
        return Tdb(Types, uniques, fields.ToArray());
    }

    static string WriteFile(byte[] bytes)
    {
        string fileName = Path.GetTempFileName();
        File.WriteAllBytes(fileName, bytes);
        return fileName;
    }

    static TdbTable Load(byte[] bytes)
    {
        TDBManager manager = new TDBManager();
        // A result of 0 means success. A stream load puts the table at index 1 of Type.
        Assert.Equal(0, manager.LoadTdbFile(Type, new MemoryStream(bytes), 1));
        byte result = 0;
        return manager.GetTDBTableManager().GetTableData(ref result, Type, 1);
    }

    static TDBManager Register(params object[] indexAndBytes)
    {
        TDBManager manager = new TDBManager();
        for (int i = 0; i < indexAndBytes.Length; i += 2)
        {
            string fileName = WriteFile((byte[])indexAndBytes[i + 1]);
            // Indices come in as boxed ints and must be unboxed as int before the cast, because
            // unboxing a boxed int straight to uint would throw.
            manager.AddFileNameByType(Type, ref fileName, (uint)(int)indexAndBytes[i]);
        }
        return manager;
    }

    [Fact]
    public void RegisteredFilesAreListedByType()
    {
        TDBManager manager = new TDBManager();
        string first = "a.tdb", second = "b.tdb";
        manager.AddFileNameByType(Type, ref first, 1);
        manager.AddFileNameByType(Type, ref second, 2);

        List<TdbFileTypeInfo> files = manager.GetFileNameByType(Type);
        // Files are listed in registration order, each with its table index.
        Assert.Equal(new[] { "a.tdb", "b.tdb" }, files.ConvertAll(f => f.strFileName));
        Assert.Equal(new uint[] { 1, 2 }, files.ConvertAll(f => f.dwTableIndex));
        Assert.Null(manager.GetFileNameByType(Type + 1));
    }

    [Fact]
    public void LoadingATypeMergesFilesOfOneIndexAndStopsAtTheFirstMissingIndex()
    {
        // Index 1 gets two files, index 2 gets one, and index 4 gets one after a gap at 3.
        TDBManager manager = Register(1, Items(10, 11), 1, Items(12), 2, Items(20), 4, Items(40));

        Assert.Equal(0, manager.LoadTdbFile(Type));

        byte result = 0;
        TdbTable merged = manager.GetTDBTableManager().GetTableData(ref result, Type, 1);
        // The two files at index 1 merge into three records, and unique 12 from the second file
        // comes last, at record 2.
        Assert.Equal(3u, merged.GetRecordCount());
        Assert.Equal(3u, merged.GetColumnCount());
        uint unique = 0;
        Assert.Equal(0, merged.GetRecordUniqueByIndex(ref unique, 2));
        Assert.Equal(12u, unique);
        Assert.Equal(1u, manager.GetTDBTableManager().GetTableData(ref result, Type, 2).GetRecordCount());
        // Loading stops at the missing index 3, so index 4 is never loaded, yet LoadTdbFile still
        // returned 0.
        Assert.Null(manager.GetTDBTableManager().GetTableData(ref result, Type, 4));
    }

    [Fact]
    public void LoadingFailsOnAnUnknownTypeARepeatedUniqueOrAnUnknownColumnType()
    {
        // With nothing registered for the type, loading fails before reading anything.
        Assert.Equal((byte)TDB_SYSTEM_FALG.CANNOT_FIND_TDB_FILE_NAME_BY_TYPE, new TDBManager().LoadTdbFile(Type));
        // A unique id repeated across two files of one index is rejected, as is one repeated
        // within a single stream.
        Assert.Equal((byte)TDB_SYSTEM_FALG.DUPLICATION_UNIQUE, Register(1, Items(5), 1, Items(5)).LoadTdbFile(Type));
        Assert.Equal((byte)TDB_SYSTEM_FALG.DUPLICATION_UNIQUE, new TDBManager().LoadTdbFile(Type, new MemoryStream(Items(6, 6)), 1));

        byte[] unknownColumn = Tdb(new[] { TDB_TYPE.TDB_NUMBER, TDB_TYPE.TDB_UNKNOWN }, new uint[] { 1 }, 7u, 8u);
        // The code 10 returned for a TDB_UNKNOWN column is TDB_DATA_TYPE_ERROR, as the next line
        // confirms.
        Assert.Equal(10, new TDBManager().LoadTdbFile(Type, new MemoryStream(unknownColumn), 1));
        Assert.Equal(10, (int)TDB_SYSTEM_FALG.TDB_DATA_TYPE_ERROR);
    }

    [Fact]
    public void OneFileOrOneStreamLoadsAtTheGivenIndex()
    {
        TDBManager manager = new TDBManager();
        string fileName = WriteFile(Items(1, 2));
        Assert.Equal(0, manager.LoadTdbFile(Type, ref fileName, 7));
        byte[] items = Items(3);
        MemoryStream stream = new MemoryStream();
        stream.WriteByte(0xFF);
        stream.Write(items, 0, items.Length);
        // The stream starts with one stray byte. Starting at Position 1 shows that loading reads
        // from the stream's current position.
        stream.Position = 1;
        Assert.Equal(0, manager.LoadTdbFile(Type, stream, 8));

        byte result = 0;
        Assert.Equal(2u, manager.GetTDBTableManager().GetTableData(ref result, Type, 7).GetRecordCount());
        Assert.Equal(1u, manager.GetTDBTableManager().GetTableData(ref result, Type, 8).GetRecordCount());
    }

    [Fact]
    public void LoadedTablesAreGotBackByTypeAndIndex()
    {
        TDBManager manager = Register(1, Items(10), 2, Items(20, 21));
        Assert.Equal(0, manager.LoadTdbFile(Type));
        TDBTableManager tables = manager.GetTDBTableManager();

        // Starting at 99 shows that a successful lookup writes 0 into the result.
        byte result = 99;
        Assert.Equal(1u, tables.GetTableData(ref result, Type, 1).GetRecordCount());
        Assert.Equal(0, result);
        Assert.Equal(2u, tables.GetTableData(ref result, Type, 2).GetRecordCount());
        Assert.Null(tables.GetTableData(ref result, Type + 1, 1));
        Assert.Equal((byte)TDB_SYSTEM_FALG.CANNOT_FIND_TDB_TYPE, result);
        Assert.Null(tables.GetTableData(ref result, Type, 3));
        Assert.Equal((byte)TDB_SYSTEM_FALG.CANNOT_FIND_TDB_TABLE_INDEX, result);
    }

    [Fact]
    public void ATableAnswersItsRecordsColumnsAndValues()
    {
        TdbTable table = Load(Items(10, 11));

        Assert.Equal(2u, table.GetRecordCount());
        uint unique = 0;
        Assert.Equal(0, table.GetRecordUniqueByIndex(ref unique, 1));
        Assert.Equal(11u, unique);
        Assert.Equal(3u, table.GetColumnCount());
        StringClass name = new StringClass();
        Assert.Equal(0, table.GetColumnNameByIndex(ref name, 2));
        Assert.Equal("Speed", name.m_string);

        RECORD_DATA data = new RECORD_DATA();
        Assert.Equal(0, table.GetColumnValueByIndex(ref data, 1, 0));
        Assert.Equal(TDB_TYPE.TDB_TEXT_SHORT, data.DataType);
        Assert.Equal("item11", data.StringValue.m_string);
        // Unique 10 has speed 10 / 2 = 5, and unique 11 below has 5.5.
        Assert.Equal(0, table.GetColumnValueByUnique(ref data, 10, 2));
        Assert.Equal(5f, data.SingleValue);
        uint level = 0;
        Assert.Equal(0, table.GetColumnValueByIndex(ref level, 0, 1));
        Assert.Equal(10u, level);
        float speed = 0;
        Assert.Equal(0, table.GetColumnValueByUnique(ref speed, 11, 2));
        Assert.Equal(5.5f, speed);
        // The string overload fills in a null StringClass reference.
        StringClass text = null;
        Assert.Equal(0, table.GetColumnValueByUnique(ref text, 10, 0));
        Assert.Equal("item10", text.m_string);

        uint count = 0;
        // This returns the column count for one record, which is 3 here, looked up either by
        // record index or by unique id.
        Assert.Equal(0, table.GetColumnCountByIndex(ref count, 1));
        Assert.Equal(3u, count);
        Assert.Equal(0, table.GetColumnCountByUnique(ref count, 10));
        byte result = 0;
        // Record 0 and unique 10 give the very same record object.
        Assert.Same(table.GetRecordDataByIndex(ref result, 0), table.GetRecordDataByUID(ref result, 10));
        Assert.Null(table.GetRecordDataByUID(ref result, 12));
        Assert.Equal((byte)TDB_SYSTEM_FALG.CANNOT_FIND_RECORD_UID, result);
    }

    [Fact]
    public void ATableRefusesWrongTypesAndIndices()
    {
        TdbTable table = Load(Items(10));
        byte typeError = (byte)TDB_SYSTEM_FALG.TDB_DATA_TYPE_ERROR;

        uint number = 0;
        float single = 0;
        StringClass text = null;
        // Asking for a column as the wrong type gives a type error: text as a number, a number as
        // a float, a float as text.
        Assert.Equal(typeError, table.GetColumnValueByIndex(ref number, 0, 0));
        Assert.Equal(typeError, table.GetColumnValueByIndex(ref single, 0, 1));
        Assert.Equal(typeError, table.GetColumnValueByUnique(ref text, 10, 2));
        RECORD_DATA data = new RECORD_DATA();
        // Column 3 is past the three columns. This gives a type error rather than an index error,
        // and DataType is set to TDB_UNKNOWN.
        Assert.Equal(typeError, table.GetColumnValueByUnique(ref data, 10, 3));
        Assert.Equal(TDB_TYPE.TDB_UNKNOWN, data.DataType);

        // The only record is at index 0, so record 1 is out of range, whatever type is asked for.
        Assert.Equal((byte)TDB_SYSTEM_FALG.RECORD_INDEX_OVER, table.GetColumnValueByIndex(ref data, 1, 0));
        Assert.Equal((byte)TDB_SYSTEM_FALG.RECORD_INDEX_OVER, table.GetColumnValueByIndex(ref number, 1, 1));
        Assert.Equal((byte)TDB_SYSTEM_FALG.CANNOT_FIND_RECORD_UID, table.GetColumnValueByUnique(ref number, 11, 1));
        StringClass name = new StringClass();
        Assert.Equal((byte)TDB_SYSTEM_FALG.FIELD_INDEX_OVER, table.GetColumnNameByIndex(ref name, 3));
    }

    [Fact]
    public void TextIsCutAtTheFirstNulAndKeptWholeWithoutOne()
    {
        // This text fills every character of the field, so there is no NUL to cut at. "ab\0cd" in
        // the record before is cut to "ab".
        string full = new string('x', TDBDefine.cnShortTextCount);
        TdbTable table = Load(Tdb(Types, new uint[] { 1, 2 }, "ab\0cd", 1u, 1f, full, 2u, 2f));

        Assert.Equal("ab", table.GetRecordDataByUID(ref _result, 1).GetStrValue(0).m_string);
        Assert.Equal(full, table.GetRecordDataByUID(ref _result, 2).GetStrValue(0).m_string);
    }

    [Fact]
    public void RecordDataGivesItsValuesAndTypes()
    {
        // Unique 8 gives level 8 and speed 4.
        TDBRecordData record = Load(Items(8)).GetRecordDataByIndex(ref _result, 0);

        Assert.Equal(3u, record.GetCoulmCount());
        Assert.Equal(TDB_TYPE.TDB_NUMBER, record.GetDataTypeByIndex(1));
        Assert.Equal(TDB_TYPE.TDB_UNKNOWN, record.GetDataTypeByIndex(3));
        uint level = 0;
        Assert.Equal(0, record.GetValue(ref level, 1));
        Assert.Equal(8u, level);
        float speed = 0;
        Assert.Equal(0, record.GetValue(ref speed, 2));
        Assert.Equal(4f, speed);
        // The float column cannot be read into a uint, and a number column gives no string.
        Assert.Equal((byte)TDB_SYSTEM_FALG.TDB_DATA_TYPE_ERROR, record.GetValue(ref level, 2));
        Assert.Equal("item8", record.GetStrValue(0).m_string);
        Assert.Null(record.GetStrValue(1));
    }

    [Fact]
    public void MessagesAndTextTypes()
    {
        // A known code maps to its message, and an unknown code such as 200 gives its number as
        // text.
        Assert.Equal("TDB 파일 레코드 유니크가 중복됨", TDBManager.GetAssertString((byte)TDB_SYSTEM_FALG.DUPLICATION_UNIQUE));
        Assert.Equal("200", TDBManager.GetAssertString(200));

        RECORD_DATA data = new RECORD_DATA();
        data.DataType = TDB_TYPE.TDB_TEXT_LARGE;
        Assert.True(TDBManager.CheckStringType(ref data));
        data.DataType = TDB_TYPE.TDB_NUMBER;
        Assert.False(TDBManager.CheckStringType(ref data));
    }

    [Fact]
    public void MaskedValuesGiveBackWhatWasSet()
    {
        // Each masked value comes back unchanged through Get, negatives and floats included, and
        // Set replaces it.
        Assert.Equal(-123456, new VarInt(-123456).Get());
        Assert.Equal(-1234567890123L, new VarLong(-1234567890123L).Get());
        Assert.Equal(-2.75f, new VarFloat(-2.75f).Get());
        VarBool flag = new VarBool(true);
        Assert.True(flag.Get());
        flag.Set(false);
        Assert.False(flag.Get());
    }

    [Fact]
    public void VectorKeepsItsCapacityAndClassArraySetFillsSlots()
    {
        // With a capacity of 2, a third pushback is refused and the size stays at 2.
        Vector<int> vector = new Vector<int>(2);
        Assert.True(vector.pushback(1));
        Assert.True(vector.pushback(2));
        Assert.False(vector.pushback(3));
        Assert.Equal(2u, vector.Size());
        Assert.Equal(2, vector[1]);
        vector.Clear();
        Assert.Equal(0u, vector.Size());
        Assert.False(vector.pushback(4));

        StringClass[] slots = new StringClass[3];
        // Set fills only the first two slots with new objects and leaves the third null.
        ClassArraySet<StringClass>.Set(slots, 2);
        Assert.NotNull(slots[1]);
        Assert.Null(slots[2]);
    }
}
