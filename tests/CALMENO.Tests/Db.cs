/*
 * Shared test helpers: connections to the core, ERP and Eqishow MySQL databases, an Insert
 * extension returning the new id, unique names, and company and agent-operator row factories. The
 * assembly attribute runs tests one at a time because they share database state.
 */
using System;
using CALMENO.DataAccess;
using CALMENO.Framework.DAL;
using CALMENO.Public;

//测试共用一个数据库和替身程序，依次执行
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace CALMENO.Tests
{
    /// <summary>
    /// 测试数据：直接写入私有 MariaDB
    /// </summary>
    internal static class Db
    {
        /// <summary>
        /// Builds a new DbHelper on every access. Erp and Eqishow read the "erp" and "eqishow"
        /// connection strings from configuration.
        /// </summary>
        public static DbHelper Core => DbHelper.Create(DBType.MySql, DALConfig.CoreConnString);

        public static DbHelper Erp => DbHelper.Create(DBType.MySql, System.Configuration.ConfigurationManager.ConnectionStrings["erp"].ConnectionString);

        public static DbHelper Eqishow => DbHelper.Create(DBType.MySql, System.Configuration.ConfigurationManager.ConnectionStrings["eqishow"].ConnectionString);

        /// <summary>
        /// 执行插入，返回新行的 ID
        /// </summary>
        public static long Insert(this DbHelper db, string sql, HashObject param = null)
        {
            // LAST_INSERT_ID() runs in the same command, so the scalar is the id just generated on
            // that connection.
            return Convert.ToInt64(db.ExecuteScalar(sql + "; SELECT LAST_INSERT_ID();", param ?? new HashObject()));
        }

        /// <summary>
        /// Shared across tests, and consistent only because tests run one at a time.
        /// </summary>
        private static string lastOrderSecond = "";

        /// <summary>
        /// 订单号由下单时刻（秒）加时钟尾数组成，同一秒内的两单可能重号：每次下单前等到新的一秒
        /// </summary>
        public static void NewOrderSecond()
        {
            while (DateTime.Now.ToString("yyyyMMddHHmmss") == lastOrderSecond)
            {
                System.Threading.Thread.Sleep(50);
            }
            lastOrderSecond = DateTime.Now.ToString("yyyyMMddHHmmss");
        }

        /// <summary>
        /// Prefix plus ten hex characters of a GUID.
        /// </summary>
        public static string Unique(string prefix) => prefix + Guid.NewGuid().ToString("N").Substring(0, 10);

        public static long NewCompany() => Core.Insert("INSERT INTO global_company (companyname, companyrealname) VALUES (@n, @n)", HashObject.CreateWith("n", Unique("c")));

        /// <summary>
        /// Always under agentid 1, with a fixed tel that Eqishow tests read back.
        /// </summary>
        public static long NewAgentOp(int roleid, string openid = "") =>
            Core.Insert("INSERT INTO global_agent_op (agentid, username, userrealname, roleid, openid, tel) VALUES (1, @n, @n, @roleid, @openid, '13800000000')",
                HashObject.CreateWith("n", Unique("op")).With("roleid", roleid).With("openid", openid));
    }
}
