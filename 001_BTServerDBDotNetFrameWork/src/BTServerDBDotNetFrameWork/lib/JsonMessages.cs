/*
 * Shapes of the JSON request and its two replies. A QUERY reply carries rows as string-keyed
 * dictionaries, an EXECUTE reply carries a count of affected rows, and both carry status and error
 * text.
 */
using System.Collections.Generic;

namespace BTServerDB.lib
{
    /// <summary>A request: cmd is "QUERY" or "EXECUTE".</summary>
    public class JsonBtCommand
    {
        public string cmd { get; set; }
        public string conn_str { get; set; }
        public string sql { get; set; }
    }

    public class JsonResponseQuery
    {
        public string cmd { get; set; }
        public string status { get; set; }
        public string error { get; set; }
        public List<Dictionary<string, string>> data { get; set; }
    }

    public class JsonResponseExecute
    {
        public string cmd { get; set; }
        public string status { get; set; }
        public int affected_rows { get; set; }
        public string error { get; set; }
    }
}
