namespace MiviTra.Utility {
    /// <summary>
    /// This enumeration defines all of the possible reasons for a Utility exception.
    /// </summary>
    internal enum UtilExceptionReason {
        GENERIC_SYSTEM_ERROR = 0,
        NO_MORE_DATA_TO_READ = 1,
        END_OF_STREAM = 2,
        TEMP_BUF_READ_ERR = 3,
        TEMP_FILE_TRUNCATE_ERR = 4,
        TEMP_FILE_CREATE_ERR = 5,
        TEMP_FILE_WRITE_ERR = 6,
        TEMP_FILE_READ_ERR = 7,
        TRANSLITERATION_TABLE_NOT_FOUND = 8,
        ICU_TRANSLITERATION_TABLE_FORMAT_ERROR = 9,
        ICU_MAPTYPE_NOT_SUPPORTED = 10,
        TRANSLITERATION_DATA_FORMAT_ERROR = 11,
        PEEK_EXCEEDS_INTERNAL_BUFFLEN = 12,
    }
}
