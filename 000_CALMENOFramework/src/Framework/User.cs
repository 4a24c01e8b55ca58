/*
 * Represents the signed-in operator and company and helps with password recovery, operation logs
 * and company balances. Core and Erp create a new DbHelper on each read, one for the core database
 * and one for the ERP database. Between requests the session holds only a profileid:opid pair.
 * Current turns that pair into a User through Load once per request and caches it in
 * HttpContext.Items. SignIn writes the pair and Logoff removes it. The static members need no
 * session and work directly on the two databases.
 */
using System;
using System.Configuration;
using System.Web;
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
            // Creates a new helper each time the property is read.
            get { return DbHelper.Create(DBType.MySql, DALConfig.CoreConnString); }
        }

        internal static DbHelper Erp
        {
            // Throws NullReferenceException when no erp connection string is configured.
            get { return DbHelper.Create(DBType.MySql, ConfigurationManager.ConnectionStrings["erp"].ConnectionString); }
        }

        #region 账户信息
        public HashObject Operator { get; private set; }

        public HashObject Company { get; private set; }

        public int CurrentProfileid
        {
            // companyid serves as the profile id: Load passes the profile id to
            // UserLogin.GetCompany, and SignIn stores this value as the profile part of the
            // session pair.
            get { return Company.GetInt("companyid"); }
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
            // A missing expiredate reads as 1970-01-01, so that company counts as expired.
            get { return Company.GetDateTime("expiredate") < DateTime.Now; }
        }

        public int ProductVersion
        {
            get { return Company.GetInt("productversion"); }
        }

        public string UserName
        {
            get { return Operator.GetString("username"); }
        }

        public string CFullName
        {
            get { return Operator.GetString("username"); }
        }

        public string CellPhone
        {
            get { return Operator.GetString("mobile"); }
        }

        public string CompanyName
        {
            get { return Company.GetString("companyname"); }
        }

        /// <summary>
        /// 账套管理员
        /// </summary>
        public bool IsAdministrator
        {
            get { return Operator.GetInt("su") == 1; }
        }

        /// <summary>
        /// 订货账号（只能从订货入口登录）
        /// </summary>
        public bool IsDHOP
        {
            get { return Operator.GetInt("is_dhop") == 1; }
        }

        public int CustomerLevel
        {
            get { return Company.GetInt("customerlevel"); }
        }

        public bool HasCRMOA
        {
            get { return Company.GetInt("hascrmoa") == 1; }
        }

        /// <summary>
        /// 进入产品的方式（1 B2B、2 CRM、3 OA，其他 ERP）
        /// </summary>
        public int EntryMode
        {
            get { return Operator.GetInt("entry_mode"); }
        }

        /// <summary>
        /// 距有效期的天数
        /// </summary>
        public int _ExpireDay
        {
            // Ceiling rounds partial days up: 1.2 days left gives 2, 0.5 days past gives 0, and
            // 1.5 days past gives -1.
            get { return (int)Math.Ceiling((Company.GetDateTime("expiredate") - DateTime.Now).TotalDays); }
        }

        #region 当前登录（会话）
        private const string SessionKey = "CALMENO_USER";

        /// <summary>
        /// 当前会话登录的操作员，未登录为 null
        /// </summary>
        public static User Current
        {
            get
            {
                HttpContext ctx = HttpContext.Current;
                // No request or no session state is treated the same as not logged in.
                string login = ctx == null || ctx.Session == null ? null : ctx.Session[SessionKey] as string;
                if (string.IsNullOrEmpty(login))
                {
                    return null;
                }
                // Items lasts for one request, so the database is read once per request while Load
                // succeeds. A null result is cached as null, so the next access loads again.
                if (ctx.Items[SessionKey] == null)
                {
                    // SignIn writes the value as profileid:opid. A value without a colon or with
                    // non-numeric parts throws here.
                    string[] ids = login.Split(':');
                    ctx.Items[SessionKey] = Load(long.Parse(ids[0]), long.Parse(ids[1]));
                }
                return ctx.Items[SessionKey] as User;
            }
        }

        /// <summary>
        /// 记入当前会话
        /// </summary>
        internal void SignIn()
        {
            HttpContext ctx = HttpContext.Current;
            if (ctx != null && ctx.Session != null)
            {
                // Example: company 1001 and operator 25 store 1001:25. Setting Items as well saves
                // Current a reload later in the same request.
                ctx.Session[SessionKey] = CurrentProfileid + ":" + OpID;
                ctx.Items[SessionKey] = this;
            }
        }

        public void Logoff()
        {
            HttpContext ctx = HttpContext.Current;
            if (ctx != null && ctx.Session != null)
            {
                // Clearing Items too makes Current return null for the rest of this request, not
                // only for later ones.
                ctx.Session.Remove(SessionKey);
                ctx.Items.Remove(SessionKey);
            }
        }
        #endregion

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
            // The operator row must match both opid and profileid, so an opid is accepted only
            // with its own profile.
            HashObject op = Erp.GetData("SELECT * FROM cfg_op WHERE opid = @opid AND profileid = @profileid;", HashObject.CreateWith("opid", opid).With("profileid", profileid));
            // The company is not looked up when the operator is missing. The profile id is
            // narrowed to int for GetCompany.
            HashObject company = op == null ? null : UserLogin.GetCompany((int)profileid);
            return company == null ? null : new User(op, company);
        }

        /// <summary>
        /// 用户信息副本（不含密码）
        /// </summary>
        public HashObject Clone()
        {
            // The copy is a new dictionary, so removing password and adding company fields leave
            // Operator unchanged.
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
            // Signs the opid followed by the stored password digest, keyed with the profile id and
            // not truncated (length 0). A new password gives a new digest and so a new sign.
            return Crypt.CreateSign(OpID + Operator.GetString("password"), 0, CurrentProfileid.ToString());
        }

        /// <summary>
        /// 账套服务器的产品域名（appdomain、erpdomain），没有时为 null
        /// </summary>
        public HashObject GetProductDomain()
        {
            // Null when the current company has no global_company_shard row or no matching shard.
            return Core.GetData("SELECT s.appdomain, s.erpdomain FROM global_company_shard c INNER JOIN global_shard s ON c.shardid = s.shardid WHERE c.companyid = @companyid;",
                HashObject.CreateWith("companyid", CurrentProfileid));
        }

        /// <summary>
        /// 记录操作日志
        /// </summary>
        public void OpLog(OpType.OpTypes type, string content)
        {
            // Written to the core database with the server's NOW(). Profile and operator come from
            // this instance, not from the session.
            Core.ExecuteNonQuery("INSERT INTO global_op_log (profileid, opid, optype, content, addtime) VALUES (@profileid, @opid, @optype, @content, NOW());",
                HashObject.CreateWith("profileid", CurrentProfileid).With("opid", OpID).With("optype", type).With("content", content));
        }
        #endregion

        #region 操作员手机号与密码
        /// <summary>
        /// 手机号能否找回密码：不能时返回原因，能时为空串
        /// </summary>
        public static string CheckOpMobile(string mobile)
        {
            // An empty string means the mobile can be used, so callers test for empty, not null.
            return GetCompanyOpByMobile(mobile) == null ? "该手机号未绑定任何账号" : "";
        }

        /// <summary>
        /// 手机号绑定的操作员（含公司），没有时为 null
        /// </summary>
        public static HashObject GetCompanyOpByMobile(string mobile)
        {
            // When one mobile is bound to several operators, an administrator (su = 1) comes
            // first, then the lowest opid.
            HashObject op = Erp.GetData("SELECT * FROM cfg_op WHERE mobile = @mobile ORDER BY su DESC, opid LIMIT 1;", HashObject.CreateWith("mobile", mobile));
            if (op != null)
            {
                // companyname is added to the returned row, as an empty string when the company is
                // not found.
                HashObject company = UserLogin.GetCompany((int)op.GetLong("profileid"));
                op["companyname"] = company == null ? "" : company.GetString("companyname");
            }
            return op;
        }

        /// <summary>
        /// 重设操作员密码（opid、profileid、password），并解除锁定
        /// </summary>
        public static bool ResetOpPWD(HashObject data)
        {
            // Stores the digest from CreateMD5Password and resets try_count and is_locked. Returns
            // false when no operator matches the opid and profileid pair.
            return Erp.ExecuteNonQuery("UPDATE cfg_op SET password = @pwd, try_count = 0, is_locked = 0 WHERE opid = @opid AND profileid = @profileid;",
                HashObject.CreateWith("pwd", Crypt.CreateMD5Password(data.GetString("password"))).With("opid", data.GetLong("opid")).With("profileid", data.GetLong("profileid"))) > 0;
        }
        #endregion

        #region 增值服务与短信余额（ccglobal.global_company_balance）
        /// <summary>
        /// The numeric value is written as balance_type in the balance log.
        /// </summary>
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
            // The first call for a company inserts the given counts as its starting balance; later
            // calls add to it, so negative counts subtract. Example: 100 SMS plus sms -3 leaves 97
            // and logs -3. The log row records the change, not the new balance.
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
            // A company with no balance row reads as 0.
            HashObject h = Core.GetData("SELECT * FROM global_company_balance WHERE companyid = @companyid;", HashObject.CreateWith("companyid", companyid));
            return h == null ? 0 : h.GetLong(column);
        }

        /// <summary>
        /// ERP 高级服务购买：按产品标志累加数量
        /// </summary>
        public static bool ERPASBuy(HashObject data)
        {
            // Same upsert keyed by company and product flag: scale adds to total_count, and a null
            // expiredate keeps the stored date through IFNULL. MySQL reports 0 affected rows for
            // an update that changes nothing, and that returns false.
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
            // 0 when the company has no row for this product flag.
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
