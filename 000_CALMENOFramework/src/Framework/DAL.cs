/*
 * Supplies the core connection string from application configuration and a MySQL data-access base
 * bound to one database and table. The base adds AllColumns, which lists that table's column names
 * by querying information_schema.
 */
using System.Configuration;
using System.Linq;
using CALMENO.DataAccess;
using CALMENO.DataAccess.Extend;

namespace CALMENO.Framework.DAL
{
    /// <summary>
    /// 数据库连接配置
    /// </summary>
    public static class DALConfig
    {
        /// <summary>
        /// 核心库（ccglobal）连接串
        /// </summary>
        public static string CoreConnString
        {
            // The ConnectionStrings indexer returns null for an unknown name, so a missing
            // ccglobal entry throws NullReferenceException here.
            get { return ConfigurationManager.ConnectionStrings["ccglobal"].ConnectionString; }
        }
    }

    /// <summary>
    /// 按库和表访问数据
    /// </summary>
    public class DALBase : SingleDALBaseMysql
    {
        public DALBase(string database, string table, DBrwType rwType = DBrwType.Read, bool ignored = false) : base(database, table) { }

        /// <summary>
        /// 表的所有列名
        /// </summary>
        public string[] AllColumns
        {
            get
            {
                // Runs a fresh query on every read. DATABASE() limits the lookup to the schema of
                // the current connection, so a table with the same name in another schema is not
                // listed.
                return GetDataList(new Public.HashObject().With("table", TableName),
                    "SELECT COLUMN_NAME FROM information_schema.COLUMNS WHERE TABLE_SCHEMA = DATABASE() AND TABLE_NAME = @table ORDER BY ORDINAL_POSITION;")
                    .Select(c => c.GetString("COLUMN_NAME")).ToArray();
            }
        }
    }
}
