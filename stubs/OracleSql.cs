// Part of the Oracle stand-in (PostgreSQL 15 with orafce): rewrites the few Oracle forms in this
// project's SQL that PostgreSQL can't parse or reads otherwise. DataExecHelp passes every statement
// through it; the SQL in the project's files stays as written.
using System.Text.RegularExpressions;

namespace HISPre.OracleStandIn
{
    public static class OracleSql
    {
        private const RegexOptions Opt = RegexOptions.IgnoreCase;

        public static string ToPostgres(string sql)
        {
            // name.nextval -> nextval('name')
            sql = Regex.Replace(sql, @"\b(\w+)\.nextval\b", m => "nextval('" + m.Groups[1].Value.ToLowerInvariant() + "')", Opt);
            // bare sysdate -> orafce's sysdate()
            sql = Regex.Replace(sql, @"\bsysdate\b(?!\s*\()", "sysdate()", Opt);
            // to_date('', ...): Oracle reads '' as NULL, orafce would give year 1 BC
            sql = Regex.Replace(sql, @"\bto_date\(\s*''\s*,", "to_date(null,", Opt);
            // where rownum = 1 -> limit 1
            sql = Regex.Replace(sql, @"\bwhere\s+rownum\s*=\s*1\b", "limit 1", Opt);
            // insert into t a ( -> insert into t as a (
            sql = Regex.Replace(sql, @"^(\s*insert\s+into\s+\w+\s+)(?!values\b)(\w+\s*\()", "$1as $2", Opt);
            // update t p set p.col = ... -> the alias is dropped from the columns
            Match alias = Regex.Match(sql, @"^\s*update\s+\w+\s+(?!set\b)(\w+)\s+set\b", Opt);
            if (alias.Success)
            {
                sql = Regex.Replace(sql, @"\b" + alias.Groups[1].Value + @"\.(?=\w)", "", Opt);
            }
            return sql;
        }
    }
}
