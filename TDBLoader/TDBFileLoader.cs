namespace TDBLoader
{
    /// <summary>
    /// Only the field matching DataType is expected to hold the value; the others keep their
    /// defaults.
    /// </summary>
    public struct RECORD_DATA
    {
        public TDB_TYPE DataType;
        public uint IntegerValue;
        public float SingleValue;
        public StringClass StringValue;
    }

	public struct TdbFileTypeInfo
	{
		public string strFileName;
		public uint dwTableIndex;
	}

    /// <summary>
    /// TDB_OK is zero so success compares against the default value; the other codes follow in
    /// declaration order, so inserting one shifts every later number.
    /// </summary>
    public enum TDB_SYSTEM_FALG
    {
        TDB_OK = 0,
        NONE = TDB_OK,
        CANNOT_FIND_TDB_TYPE,                           // 찾으려는 TDB_TYPE를 찾을 수 없음
        TDB_FILE_NAME_NULL,                             // TDB_FILE_NAME이 없음
        CANNOT_FIND_TDB_FILE_NAME_BY_TYPE,              // TDB_TYPE을 이용하여 파일이름 검색 실패
        TDBMANAGER_NULL,                                // DataManager가 없음..
        TDB_TABLE_NULL,                                 // 해당 테이블이 없음
        CANNOT_FIND_TDB_TABLE_INDEX,                    // 찾으려는 테이블의 인덱스가 없음
        DUPLICATION_UNIQUE,                             // TDB에 유니크 데이터를 중복해서 넣으려 할 때 발생
        RECORD_INDEX_OVER,                              // 레코드 인덱스가 테이블안의 레코드 갯수보다 클때
        CANNOT_FIND_RECORD_UID,                         // 레코드에서 UID를 찾을 수 없슴
        TDB_DATA_TYPE_ERROR,                            // 데이터 타입이 이상함
        FIELD_INDEX_OVER,                               // 필드 인덱스가 레코드의 필드 갯수보다 클때
        DATA_INDEX_OVER,                                // 잘못된 데이터 인덱스 번호
        FILE_LOAD_FAIL,                                 // tdb 파일 안읽혀짐
        FILE_SAVE_FAIL,                                 // tdb 파일 안써짐
        FILE_SAVE_FAIL_RECORD_ZERO,                     // tdb 렉코드 0개임
    }

    /// <summary>
    /// Values are implicit and ordered, so reordering changes the numbers stored or compared for
    /// each column kind.
    /// </summary>
    public enum TDB_TYPE
    {
        TDB_NAME,                                       // 테이블 이름
        TDB_DATATYPE,                                   // DATATYPE
        TDB_TEXT_SHORT,                                 // TDB_TEXT_SHORT
        TDB_TEXT_MEDIUM,                                // TDB_TEXT_MEDIUM
        TDB_TEXT_LARGE,                                 // TDB_TEXT_LARGE
        /// <summary>
        /// TDB_NUMBER pairs with IntegerValue and TDB_FLOAT with SingleValue.
        /// </summary>
        TDB_NUMBER,                                     // TDB_NUMBER
        TDB_FLOAT,                                      // TDB_FLOAT
        TDB_UNKNOWN,                                    // Unknown
    }
}
