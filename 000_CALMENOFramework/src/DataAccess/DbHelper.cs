/*
 * Runs MySQL commands whose parameters come from a HashObject and returns rows as HashObjects.
 * Each public call goes through Run. Run asks TransScope for a connection already enlisted in the
 * thread's current transaction; without one, it opens and closes its own connection for that call.
 * BuildCommand first splices #-keys into the SQL text and then binds the remaining keys as
 * @-parameters. ReadRow turns each record into a HashObject, mapping database nulls and unreadable
 * dates to null.
 */
using System;
using System.Collections;
using System.Data;
using System.Linq;
using CALMENO.Framework;
using CALMENO.Public;
using MySql.Data.MySqlClient;
using MySql.Data.Types;

namespace CALMENO.DataAccess
{
    /// <summary>
    /// 数据库类型
    /// </summary>
    public enum DBType
    {
        MySql
    }

    /// <summary>
    /// 数据库访问：参数来自 HashObject，键 k（或 @k）绑定 @k，键 #k 直接替换 SQL 中的 #k
    /// </summary>
    public class DbHelper
    {
        public string ConnectionString { get; private set; }

        protected DbHelper(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public static DbHelper Create(DBType type, string connectionString)
        {
            return new DbHelper(connectionString);
        }

        #region 查询
        /// <summary>
        /// 第一行，没有时为 null
        /// </summary>
        public HashObject GetData(string sql, HashObject param = null, CommandType commandType = CommandType.Text)
        {
            // Asks GetDataList for at most one row, so any further rows are read but not kept.
            return GetDataList(sql, param, 1, commandType).FirstOrDefault();
        }

        /// <summary>
        /// 所有行（最多 top 行，0 为不限），没有时为空列表
        /// </summary>
        public HashObjectList GetDataList(string sql, HashObject param = null, int top = 0, CommandType commandType = CommandType.Text)
        {
            return Run(sql, param, commandType, cmd =>
            {
                HashObjectList list = new HashObjectList();
                using (MySqlDataReader reader = cmd.ExecuteReader())
                {
                    // Moves on to later result sets only while nothing has been collected, so a
                    // multi-statement command returns the first result set that has rows; e.g. an
                    // empty SELECT followed by one returning 2 rows yields those 2.
                    do
                    {
                        while (reader.Read())
                        {
                            // Rows past top are still read but dropped, so the reader is fully
                            // consumed; e.g. top 1 over 3 rows keeps only the first.
                            if (top <= 0 || list.Count < top)
                            {
                                list.Add(ReadRow(reader));
                            }
                        }
                    } while (list.Count == 0 && reader.NextResult());
                }
                return list;
            });
        }

        public HashObjectList GetDataList(string sql, HashObject param, CommandType commandType)
        {
            return GetDataList(sql, param, 0, commandType);
        }

        public int ExecuteNonQuery(string sql, HashObject param, CommandType commandType = CommandType.Text)
        {
            return Run(sql, param, commandType, cmd => cmd.ExecuteNonQuery());
        }

        public object ExecuteScalar(string sql, HashObject param, CommandType commandType = CommandType.Text)
        {
            return Run(sql, param, commandType, cmd =>
            {
                object o = cmd.ExecuteScalar();
                // Database NULL is mapped to null, the same result ExecuteScalar gives when there
                // are no rows.
                return o is DBNull ? null : o;
            });
        }
        #endregion

        #region 执行
        private T Run<T>(string sql, HashObject param, CommandType commandType, Func<MySqlCommand, T> action)
        {
            MySqlTransaction tran;
            // A non-null connection belongs to an enclosing TransScope along with its transaction;
            // otherwise tran stays null and this call owns a fresh connection.
            MySqlConnection conn = TransScope.GetConnection(ConnectionString, out tran);
            bool own = conn == null;
            if (own)
            {
                conn = new MySqlConnection(ConnectionString);
                conn.Open();
            }
            try
            {
                using (MySqlCommand cmd = BuildCommand(conn, sql, param, commandType))
                {
                    cmd.Transaction = tran;
                    return action(cmd);
                }
            }
            finally
            {
                // Only connections opened here are closed; a scope's connection stays open until
                // the TransScope root disposes it.
                if (own)
                {
                    conn.Dispose();
                }
            }
        }

        private static MySqlCommand BuildCommand(MySqlConnection conn, string sql, HashObject param, CommandType commandType)
        {
            MySqlCommand cmd = new MySqlCommand { Connection = conn, CommandType = commandType };
            if (param != null)
            {
                //#k 直接替换（长的键先替换）
                foreach (var p in param.Where(p => p.Key.StartsWith("#")).OrderByDescending(p => p.Key.Length))
                {
                    // A null value removes the placeholder text entirely.
                    sql = sql.Replace(p.Key, p.Value == null ? "" : p.Value.ToString());
                }
                foreach (var p in param.Where(p => !p.Key.StartsWith("#")))
                {
                    // Keys k and @k both bind @k; when both are present, the first one enumerated
                    // wins because of the Contains check.
                    string name = "@" + p.Key.TrimStart('@');
                    // Collections other than string and byte[] are not bound as parameters.
                    if (!cmd.Parameters.Contains(name) && IsDbValue(p.Value))
                    {
                        cmd.Parameters.AddWithValue(name, ToDbValue(p.Value));
                    }
                }
            }
            cmd.CommandText = sql;
            return cmd;
        }

        private static bool IsDbValue(object v)
        {
            return v == null || !(v is IEnumerable) || v is string || v is byte[];
        }

        private static object ToDbValue(object v)
        {
            if (v == null)
            {
                return DBNull.Value;
            }
            if (v is System.Enum)
            {
                // Enums are bound by their numeric value, e.g. a member declared as 1 binds 1.
                return Convert.ToInt64(v);
            }
            return v;
        }

        private static HashObject ReadRow(IDataRecord reader)
        {
            HashObject row = new HashObject();
            for (int i = 0; i < reader.FieldCount; i++)
            {
                object v;
                // A value the connector cannot convert becomes null instead of failing the whole
                // read.
                try
                {
                    v = reader.GetValue(i);
                }
                catch (MySqlConversionException)
                {
                    v = null;
                }
                if (v is DBNull)
                {
                    v = null;
                }
                else if (v is MySqlDateTime)
                {
                    // Invalid MySQL dates become null; valid ones become plain DateTime values.
                    v = ((MySqlDateTime)v).IsValidDateTime ? (object)((MySqlDateTime)v).GetDateTime() : null;
                }
                row[reader.GetName(i)] = v;
            }
            return row;
        }
        #endregion
    }
}
