/*
 * Lists the reasons that UtilException turns into messages by member name; the values run from 0
 * in declaration order.
 */
namespace MiviTra.Utility
{
    internal enum UtilExceptionReason
    {
      GENERIC_SYSTEM_ERROR
    , NO_MORE_DATA_TO_READ
    , END_OF_STREAM
    , TEMP_BUF_READ_ERR
    , TEMP_FILE_TRUNCATE_ERR
    , TEMP_FILE_CREATE_ERR
    , TEMP_FILE_WRITE_ERR
    , TEMP_FILE_READ_ERR
    , TRANSLITERATION_TABLE_NOT_FOUND
    , ICU_TRANSLITERATION_TABLE_FORMAT_ERROR
    , ICU_MAPTYPE_NOT_SUPPORTED
    , TRANSLITERATION_DATA_FORMAT_ERROR
    };
}
