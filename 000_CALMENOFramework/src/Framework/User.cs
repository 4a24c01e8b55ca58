using System;
using System.Configuration;
using CALMENO.DataAccess;
using CALMENO.Framework.DAL;
using CALMENO.Public;

namespace CALMENO.Framework
{
    /// <summary>
    /// 登录的操作员（erp.cfg_op）及其公司（ccglobal.global_company）
    /// </summary>
    public class User
    {
        internal static DbHelper Core
        {
            get { return DbHelper.Create(DBType.MySql, DALConfig.CoreConnString); }
        }

        internal static DbHelper Erp
        {
            get { return DbHelper.Create(DBType.MySql, ConfigurationManager.ConnectionStrings["erp"].ConnectionString); }
        }

        #region 账户信息
        public HashObject Operator { get; private set; }

        public HashObject Company { get; private set; }

        public long CurrentProfileid
        {
            get { return Company.GetLong("companyid"); }
        }

        public long OpID
        {
            get { return Operator.GetLong("opid"); }
        }

        /// <summary>
        /// 账套已过有效期
        /// </summary>
        public bool IfExpire
        {
            get { return Company.GetDateTime("expiredate") < DateTime.Now; }
        }

        public int ProductVersion
        {
            get { return Company.GetInt("productversion"); }
        }

        internal User(HashObject op, HashObject company)
        {
            Operator = op;
            Company = company;
        }

        /// <summary>
        /// 按操作员读取（操作员或公司不存在时为 null）
        /// </summary>
        internal static User Load(long profileid, long opid)
        {
            HashObject op = Erp.GetData("SELECT * FROM cfg_op WHERE opid = @opid AND profileid = @profileid;", HashObject.CreateWith("opid", opid).With("profileid", profileid));
            HashObject company = op == null ? null : UserLogin.GetCompany((int)profileid);
            return company == null ? null : new User(op, company);
        }

        /// <summary>
        /// 用户信息副本（不含密码）
        /// </summary>
        public HashObject Clone()
        {
            HashObject h = new HashObject(Operator);
            h.Remove("password");
            h["companyname"] = Company.GetString("companyname");
            h["companyrealname"] = Company.GetString("companyrealname");
            h["productversion"] = ProductVersion;
            return h;
        }

        /// <summary>
        /// 密码校验签名（密码改变后失效）
        /// </summary>
        public string GetValidatePasswordSign()
        {
            return Crypt.CreateSign(OpID + Operator.GetString("password"), 0, CurrentProfileid.ToString());
        }

        /// <summary>
        /// 账套服务器的产品域名（appdomain、erpdomain），没有时为 null
        /// </summary>
        public HashObject GetProductDomain()
        {
            return Core.GetData("SELECT s.appdomain, s.erpdomain FROM global_company_shard c INNER JOIN global_shard s ON c.shardid = s.shardid WHERE c.companyid = @companyid;",
                HashObject.CreateWith("companyid", CurrentProfileid));
        }

        /// <summary>
        /// 记录操作日志
        /// </summary>
        public void OpLog(OpType.OpTypes type, string content)
        {
            Core.ExecuteNonQuery("INSERT INTO global_op_log (profileid, opid, optype, content, addtime) VALUES (@profileid, @opid, @optype, @content, NOW());",
                HashObject.CreateWith("profileid", CurrentProfileid).With("opid", OpID).With("optype", type).With("content", content));
        }
        #endregion

        #region 增值服务与短信余额（ccglobal.global_company_balance）
        public enum BalanceType
        {
            Sms = 1,
            Voice = 2,
            Network = 3
        }

        /// <summary>
        /// 增加（或减少）短信、语音条数，并记录流水
        /// </summary>
        public static void ModifyYuntongxunBalance(BalanceType type, int sms, int voice, int companyid)
        {
            HashObject p = HashObject.CreateWith("companyid", companyid).With("sms", sms).With("voice", voice).With("type", type);
            Core.ExecuteNonQuery(@"INSERT INTO global_company_balance (companyid, sms_balance, voice_balance) VALUES (@companyid, @sms, @voice)
                                   ON DUPLICATE KEY UPDATE sms_balance = sms_balance + @sms, voice_balance = voice_balance + @voice;
                                   INSERT INTO global_company_balance_log (companyid, balance_type, sms, voice, addtime) VALUES (@companyid, @type, @sms, @voice, NOW());", p);
        }

        public static long GetSmsBalance(int companyid)
        {
            return Balance(companyid, "sms_balance");
        }

        public static long GetVoiceBalance(int companyid)
        {
            return Balance(companyid, "voice_balance");
        }

        private static long Balance(int companyid, string column)
        {
            HashObject h = Core.GetData("SELECT * FROM global_company_balance WHERE companyid = @companyid;", HashObject.CreateWith("companyid", companyid));
            return h == null ? 0 : h.GetLong(column);
        }

        /// <summary>
        /// ERP 高级服务购买：按产品标志累加数量
        /// </summary>
        public static bool ERPASBuy(HashObject data)
        {
            return Core.ExecuteNonQuery(@"INSERT INTO global_company_as (companyid, productflag, total_count, expiredate) VALUES (@companyid, @productflag, @scale, @expiredate)
                                          ON DUPLICATE KEY UPDATE total_count = total_count + @scale, expiredate = IFNULL(@expiredate, expiredate);",
                HashObject.CreateWith("companyid", data.GetLong("companyid")).With("productflag", data.GetInt("productflag")).With("scale", data.GetInt("scale"))
                .With("expiredate", data["expiredate"])) > 0;
        }

        /// <summary>
        /// ERP 高级服务余量
        /// </summary>
        public static int ERPASBalance(HashObject data)
        {
            HashObject h = Core.GetData("SELECT total_count FROM global_company_as WHERE companyid = @companyid AND productflag = @productflag;",
                HashObject.CreateWith("companyid", data.GetLong("companyid")).With("productflag", data.GetInt("productflag")));
            return h == null ? 0 : h.GetInt("total_count");
        }
        #endregion
    }

    /// <summary>
    /// 操作日志类型
    /// </summary>
    public class OpType
    {
        public enum OpTypes
        {
            登录 = 1,
            修改 = 2
        }
    }
}
