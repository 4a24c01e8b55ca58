/*
 * Static helpers shared across the business layer: configuration lookup, week and working-day
 * arithmetic, a source-flag check, IP-to-region lookup, numeric verification codes and error mail.
 * Configuration and source flags go through one static MySQL DbHelper, and configuration rows are
 * held in a global cache. The holiday and IP helpers call outside HTTP services; when a call fails
 * they report through SendErrorEmail and log4net and return a fallback value instead of throwing.
 * Holiday answers are kept in a static concurrent dictionary shared by all callers, and
 * GetLatelyWorkDay calls IsHolidays for every day it steps over.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using CALMENO.DataAccess;
using System.Data;
using CALMENO.Public;
using CALMENO.Framework;
using System.Configuration;
using CALMENO.Public.Email;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using CALMENO.Framework.DAL;

namespace CALMENO.InnerBLL
{
    /// <summary>
    /// 通用工具方法
    /// </summary>
    public class Tools
    {
        public static string _dbname = "ccglobal";
        static DbHelper db = DbHelper.Create(DBType.MySql, DALConfig.CoreConnString);

        #region 读取内部固定配置
        //所有配置项
        private static HashObjectList AllInnerCfg
        {
            get
            {
                // CacheManager is given a loader that reads every row of global_inner_cfg in id
                // order, and LoadInnerCfg searches the list it returns on each lookup.
                return (HashObjectList)CacheManager.GetGlobalCache(GlobalCacheKey.GlobalInnerCfg, () =>
                {
                    string _sql_mysql = @"SELECT * FROM global_inner_cfg ORDER BY id ASC;";
                    return db.GetDataList(_sql_mysql, null);
                });
            }
        }

        /// <summary>
        /// 读取站点本地配置（如中心地、服务器、收发email帐号等）
        /// </summary>
        /// <param name="cfgname">配置名称</param>
        /// <returns>返回配置值</returns>
        public static string LoadInnerCfg(string cfgname)
        {
            // An app setting wins only when is_read_from_file parses as true and the key has a
            // non-empty value; a missing or unparsable flag leaves this false, and the lookup
            // falls through to the table.
            bool app_read_cfg = false;
            //第2种读取方式，如果App中的值存在，则读App
            bool.TryParse(ConfigurationManager.AppSettings["is_read_from_file"], out app_read_cfg);
            if (app_read_cfg && !string.IsNullOrEmpty(ConfigurationManager.AppSettings[cfgname]))
            {
                return ConfigurationManager.AppSettings[cfgname];
            }
            //第1种读取方式，从数据库的配置表中读取
            HashObjectList hlist = AllInnerCfg;
            if (hlist != null && hlist.Count > 0)
            {
                // Names compare by exact string equality, so case must match; a name found in
                // neither source yields null.
                HashObject hold = hlist.Find(m => m.GetString("cfg_name").Equals(cfgname));
                if (hold != null)
                {
                    return hold.GetString("cfg_value");
                }
            }
            return null;
        }
        #endregion

        #region 判断两个日期是否位于同一周
        /// <summary>
        /// 判断两个日期是否位于同一周
        /// </summary>
        /// <param name="time1">日期</param>
        /// <param name="time2">日期</param>
        /// <returns>布尔</returns>
        public static bool IsSameWeek(DateTime time1, DateTime time2)
        {
            bool flag = false;
            //验证日期间隔
            if (Math.Abs((time1 - time2).Days) < 7)
            {
                //该设计仅限于间隔不足7天之内
                DateTime dtFirstDay = time1.Date.AddDays(-((Convert.ToInt32(time1.DayOfWeek) + 6) % 7));
                DateTime dtLastDay = dtFirstDay.AddDays(6);
                if (time2.Date >= dtFirstDay && time2.Date <= dtLastDay)
                {
                    flag = true;
                }
            }
            return flag;
        }
        #endregion

        #region 获取近X个工作日的日期
        /// <summary>
        /// 获取近X个工作日的日期（可以其他格式输出）
        /// </summary>
        /// <param name="date">日期</param>
        /// <param name="days">工作日的间隔</param>
        /// <returns>日期</returns>
        public static DateTime GetLatelyWorkDay(DateTime date, int days = 0)
        {
            // Each pass first skips holidays, then uses up one working day, so days = 0 returns
            // the first non-holiday on or after date. With days = 1 from a Friday workday and a
            // weekend of holidays, Friday is used, the date moves to Saturday, the inner loop
            // skips to Monday, and Monday is returned.
            while (days >= 0)
            {
                while (IsHolidays(date))
                {
                    date = date.AddDays(1);
                }
                days--;
                if (days >= 0)
                {
                    date = date.AddDays(1);
                }
            }
            return date;
        }

        /// <summary>
        /// 判断日期是否是节假日
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        public static bool IsHolidays(DateTime date)
        {
            // The date string is both the cache key and the query parameter, so the time of day is
            // ignored.
            string str_day = date.ToString("yyyyMMdd");
            if (haveCache.ContainsKey(str_day))
            {
                return haveCache[str_day];
            }
            try
            {
                string url = string.Format("http://www.easybots.cn/api/holiday.php?d={0}&ak={1}", str_day, "YOUR_AK");
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "GET";
                request.Headers.Add("apikey", "YOUR_APIKEY");// 您自己的APIKEY
                request.KeepAlive = false;
                request.ProtocolVersion = HttpVersion.Version11;
                Stream stream = ((HttpWebResponse)request.GetResponse()).GetResponseStream();
                //读取返回消息
                string res = string.Empty;
                int retval = 0;
                StreamReader sr = new StreamReader(stream, System.Text.Encoding.UTF8);
                while ((res = sr.ReadLine()) != null)
                {
                    // Each line is parsed and the value under the date key is read; if several
                    // lines come back, the last one wins.
                    retval = res.ToDictionary().GetInt(str_day);
                }
                // Codes 1 and 2 count as non-working days; the answer is cached for later calls,
                // while a failed request is not cached and is tried again on the next call.
                return haveCache[str_day] = retval == 1 || retval == 2;
            }
            catch (Exception e)
            {
                SendErrorEmail(e, "节假日信息未正常获取");
                log4net.LogManager.GetLogger("IsHolidays").Error("节假日信息未正常获取", e);
                return false;
            }
        }
        public static System.Collections.Concurrent.ConcurrentDictionary<string, bool> haveCache = new System.Collections.Concurrent.ConcurrentDictionary<string, bool>();
        #endregion

        #region 生成以当前时间为准+/-多少个月，四舍五入月份天数后的新日期
        /// <summary>
        /// 生成以当前时间为准+/-多少个月，四舍五入月份天数后的新日期
        /// </summary>
        /// <param name="count">+/-个月</param>
        /// <returns>yyyy-MM-dd</returns>
        public static string GetParamMonthTime(int count, DateTime dt)
        {
            // AddMonths clamps to the end of the target month, for example 31 January plus one
            // month gives 28 or 29 February; the time part is then dropped.
            DateTime newTime = dt.AddMonths(count);
            newTime = newTime.Date;
            return newTime.ToString("yyyy-MM-dd");
        }
        #endregion

        #region 判断当前来源标志是否已经存在
        public static bool HaveSourceFlag(int sourceflag)
        {
            // The flag is passed as a query parameter, and any count above zero means the flag
            // exists.
            string sql_mysql = "SELECT COUNT(*) AS counts FROM global_company_source WHERE flag = @sourceflag;";
            HashObject hret = db.GetData(sql_mysql, HashObject.CreateWith("sourceflag", sourceflag));
            return hret != null && hret.GetInt("counts") > 0;
        }
        #endregion

        #region 通过ip获取地区
        /// <summary>
        /// 通过ip获取地区
        /// </summary>
        /// <param name="ip"></param>
        /// <returns></returns>
        public static HashObject GetAddressByIp(string ip)
        {
            HashObject hret = new HashObject();
            try
            {
                WebRequest request = HttpWebRequest.Create(string.Format("http://api.ip138.com/query/?ip={0}&datatype={1}&token={2}", ip, "text", "YOUR_TOKEN"));
                request.Timeout = 5000;
                WebResponse response = request.GetResponse();
                StreamReader reader = new StreamReader(response.GetResponseStream(), System.Text.Encoding.GetEncoding("utf-8"));
                // Tabs become spaces before splitting and field 0 is skipped, so fields 1 to 4
                // fill country, province, city and carrier; missing fields become empty strings.
                string[] retStr = reader.ReadToEnd().Replace("\t", " ").Split(' ');
                if (retStr != null && retStr.Length > 0)
                {
                    hret.Add("country", retStr.Length > 1 ? retStr[1] : "");
                    hret.Add("province", retStr.Length > 2 ? retStr[2] : "");
                    hret.Add("city", retStr.Length > 3 ? retStr[3] : "");
                    hret.Add("carriers", retStr.Length > 4 ? retStr[4] : "");
                }
            }
            catch (Exception e)
            {
                SendErrorEmail(e, "地区信息未正常获取");
                log4net.LogManager.GetLogger("getipaddress").Error("地区信息未正常获取", e);
            }
            // After a failure the object comes back with no keys, so callers cannot rely on the
            // four fields being present.
            return hret;
        }
        #endregion

        #region 创建验证码
        /// <summary>
        /// 创建验证码
        /// </summary>
        /// <param name="len">位数</param>
        /// <returns></returns>
        public static string CreateVerifyCode(int len = 6)
        {
            using (RandomNumberGenerator random = RandomNumberGenerator.Create())
            {
                List<int> nums = new List<int>();
                byte[] buffer = new byte[1];
                for (int i = 0; i < len; i++)
                {
                    do
                    {
                        random.GetBytes(buffer);
                    } while (buffer[0] >= 250);
                    nums.Add(buffer[0] % 10);
                }
                // The digits are joined directly, so leading zeros are kept and the code has len
                // characters; a len of 0 or less gives an empty string.
                return string.Join("", nums);
            }
        }
        #endregion

        #region 程序中捕获异常的通知
        /// <summary>
        /// 程序中捕获异常的通知
        /// </summary>
        /// <param name="e">异常</param>
        /// <param name="message">自定义的说明</param>
        public static bool SendErrorEmail(Exception e, string message = "")
        {
            // Mail goes out only when is_send_email equals the lowercase string true; otherwise
            // the method reports success without sending.
            if (ConfigurationManager.AppSettings["is_send_email"].ToString().Equals("true"))
            {
                string[] arrEmail = ConfigurationManager.AppSettings["email_list"].Split(',');
                if (arrEmail == null || arrEmail.Length == 0)
                {
                    return true;
                }
                // The title takes the host of the current HTTP request, and the body takes the
                // current time, the exception message and the stack trace.
                string title = string.Format("{0}：{1}", HttpContext.Current.Request.Url.Host, message);
                string body = string.Format("【{0}】【{1}】{2}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), e.Message, e.StackTrace);
                return new EmailSend().Send(arrEmail, title, body, false).GetString("success").Equals("true");
            }
            return true;
        }
        #endregion
    }
}
