/*
 * Gives a database and statement group a set of named SQL statements read from a .sql file, and
 * runs them through DbHelper. The constructor resolves the connection string and loads the group's
 * statements once per process into a shared cache keyed by database/group. It takes the table name
 * from a table marker, or from the group name when there is none. Each run method looks the name
 * up; when no statement has that name, it sends the name itself as SQL text. UpdateByWhere builds
 * its UPDATE from the keys it is given.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using CALMENO.Public;

namespace CALMENO.DataAccess.Extend
{
    /// <summary>
    /// 语句类型（都按命名语句或 SQL 文本执行）
    /// </summary>
    public enum SqlType
    {
        MySql,
        Select,
        StoredProcedure,
        Text
    }

    /// <summary>
    /// 读写分离类型
    /// </summary>
    public enum DBrwType
    {
        Read,
        Write
    }

    /// <summary>
    /// 单表（组）数据访问：命名语句来自 db/statements/&lt;database&gt;/&lt;group&gt;.sql
    /// 文件中每条语句以 “-- name: 语句名” 开头，可用 “-- table: 表名” 指定组的表（默认为组名）
    /// </summary>
    public class SingleDALBaseMysql
    {
        private static readonly ConcurrentDictionary<string, Dictionary<string, string>> groups = new ConcurrentDictionary<string, Dictionary<string, string>>();

        private readonly DbHelper db;
        private readonly Dictionary<string, string> statements;

        public string DataBase { get; private set; }

        public string Group { get; private set; }

        public string TableName { get; private set; }

        public SingleDALBaseMysql(string database, string group, string connectionString = null)
        {
            DataBase = database;
            Group = group;
            // Without an explicit connection string, the config entry named after the database is
            // used; a missing entry fails here.
            db = DbHelper.Create(DBType.MySql, connectionString ?? ConfigurationManager.ConnectionStrings[database].ConnectionString);
            // The file is parsed only on first use of a database/group pair; later instances share
            // the same dictionary, so edits to the file are not picked up by this process.
            statements = groups.GetOrAdd(database + "/" + group, k => LoadGroup(database, group));
            string table;
            TableName = statements.TryGetValue("#table", out table) ? table : group;
        }

        #region 执行
        public HashObject GetData(HashObject param, string name, SqlType type = SqlType.Select)
        {
            return db.GetData(Sql(name), param);
        }

        public HashObjectList GetDataList(HashObject param, string name, SqlType type = SqlType.Select, int top = 0)
        {
            return db.GetDataList(Sql(name), param, top);
        }

        public int ExecuteNonQuery(HashObject param, string name, SqlType type = SqlType.Select)
        {
            return db.ExecuteNonQuery(Sql(name), param);
        }

        public object ExecuteScalar(HashObject param, string name, SqlType type = SqlType.Select)
        {
            return db.ExecuteScalar(Sql(name), param);
        }

        /// <summary>
        /// 按条件更新组的表：set 的键为列，where 的键为相等条件
        /// </summary>
        public int UpdateByWhere(HashObject set, HashObject where)
        {
            HashObject param = new HashObject();
            foreach (var p in set)
            {
                // The prefixes keep set and where parameters apart, so one column may appear in
                // both; e.g. set {status:2} with where {status:1} binds @s_status and @w_status.
                param["s_" + p.Key] = p.Value;
            }
            foreach (var p in where)
            {
                param["w_" + p.Key] = p.Value;
            }
            // Example: table order, set {state:1}, where {id:9} gives UPDATE `order` SET
            // `state`=@s_state WHERE `id`=@w_id;. An empty where becomes 1=1 and updates every
            // row.
            string sql = string.Format("UPDATE `{0}` SET {1} WHERE {2};", TableName,
                string.Join(",", set.Keys.Select(k => string.Format("`{0}`=@s_{0}", k))),
                where.Count == 0 ? "1=1" : string.Join(" AND ", where.Keys.Select(k => string.Format("`{0}`=@w_{0}", k))));
            return db.ExecuteNonQuery(sql, param);
        }
        #endregion

        #region 命名语句
        private string Sql(string name)
        {
            string sql;
            // Names are matched ignoring case; an unknown name falls through as raw SQL.
            return statements.TryGetValue(name, out sql) ? sql : name;
        }

        private static Dictionary<string, string> LoadGroup(string database, string group)
        {
            Dictionary<string, string> ret = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            string file = Path.Combine(StatementsDir, database, group + ".sql");
            if (!File.Exists(file))
            {
                return ret;
            }
            string name = null;
            List<string> lines = new List<string>();
            // The appended empty name marker flushes the last statement; its own empty name is
            // never stored because the loop ends right after it.
            foreach (string line in File.ReadAllLines(file).Concat(new[] { "-- name: " }))
            {
                // A marker must fill the whole line; any other line, ordinary SQL comments
                // included, belongs to the current statement.
                Match m = Regex.Match(line, @"^--\s*(name|table):\s*(\S*)\s*$");
                if (!m.Success)
                {
                    lines.Add(line);
                    continue;
                }
                // Lines before the first marker, and lines after a table marker, have no name and
                // are dropped.
                if (name != null)
                {
                    // A later statement with the same name replaces an earlier one.
                    ret[name] = string.Join("\n", lines).Trim();
                }
                lines.Clear();
                name = m.Groups[1].Value == "name" ? m.Groups[2].Value : null;
                if (m.Groups[1].Value == "table")
                {
                    ret["#table"] = m.Groups[2].Value;
                }
            }
            return ret;
        }

        /// <summary>
        /// 语句目录：appSettings 的 statements_dir，否则从程序目录向上找 db/statements
        /// </summary>
        private static string StatementsDir
        {
            get
            {
                string dir = ConfigurationManager.AppSettings["statements_dir"];
                if (!string.IsNullOrEmpty(dir))
                {
                    return dir;
                }
                // Walks up from the application base directory toward the root, taking the first
                // db/statements found; the final fallback is relative to the current directory.
                for (DirectoryInfo d = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); d != null; d = d.Parent)
                {
                    string path = Path.Combine(d.FullName, "db", "statements");
                    if (Directory.Exists(path))
                    {
                        return path;
                    }
                }
                return "db/statements";
            }
        }
        #endregion
    }
}
