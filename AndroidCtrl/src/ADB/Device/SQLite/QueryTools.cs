/*
 * Builds SQLite expression text that wraps a column in quote() or replace(), so values can be
 * escaped and kept on one line before SQLite3 parses them.
 */
namespace AndroidCtrl.ADB.Device.SQLite
{
    public static class QueryTools
    {
        public static string Quote(string str)
        {
            return $"quote({str})";
        }

        public static string Replace(string field, string s, string r, bool quoteSR = true)
        {
            // With quoteSR, single quotes in s and r are doubled and both are wrapped in quotes,
            // so it's becomes 'it''s'; without it both go in as raw SQL.
            return ( quoteSR ? $"replace({field}, '{s?.Replace("'", "''")}', '{r?.Replace("'", "''")}')" : $"replace({field}, {s}, {r})" );
        }

        public static string ReplaceNL(string field)
        {
            // ReplaceNL("body") gives replace(replace(body, X'0D', '<_R_>'), X'0A', '<_N_>'),
            // swapping CR and LF for markers.
            return Replace(Replace(field, "X'0D'", "'<_R_>'", false), "X'0A'", "'<_N_>'", false);
        }

        public static string ReplaceNL(string field, string r, string n)
        {
            return Replace(Replace(field, "X'0D'", "'" + r?.Replace("'", "''") + "'", false), "X'0A'", "'" + n?.Replace("'", "''") + "'", false);
        }
    }
}
