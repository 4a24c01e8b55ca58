/*
 * Gathers static helpers that portal pages call directly: agent contact and QR code lookup,
 * visitor logging, admin and agent lookups, order reads and commission writes, and article reading
 * and paging from a separate news database reached through the lknews connection string. Each
 * method opens its own DbHelper or DAL object, so no state is shared between calls. LoadNews,
 * LoadOneNews, LoadContens and LoadLists catch exceptions inside and return whatever HashObject
 * they had built, so callers must tolerate missing keys. LoadOrderById,
 * UpdateOrderPromoterPercentage and SaveDownLog let exceptions reach the caller. LoadNews builds
 * its notice list by calling LoadLists.
 */
using System;
using System.Linq;
using System.Web;
using System.Security.Cryptography;
using System.Text;
using System.Web.Mvc;
using System.Configuration;
using System.Data;
using CALMENO.Public;
using CALMENO.DataAccess;
using CALMENO.Caching;
using CALMENO.DataAccess.Extend;
using CALMENO.Framework.DAL;
using log4net;
using CALMENO.InnerBLL.Enum;
using CALMENO.InnerBLL.BLL.Agent;
using CALMENO.InnerBLL;
using CALMENO.Public.Weixin;
 

namespace CALMENO.ERP.Portal.Controllers
{
    /// <summary>
    /// All members are static, so callers use them without creating an instance.
    /// </summary>
    public class Public
    {
        /// <summary>
        /// 商机获取公司手机号
        /// </summary>
        public static string agent_cellphone
        {
            get
            {
                // Prefers the current agent's main contact number; when there is no main contact
                // or its contactnumber is empty, the official_tell inner configuration value is
                // returned instead.
                if (AgentInfo.Current.MainContactor != null && !string.IsNullOrEmpty(AgentInfo.Current.MainContactor.GetString("contactnumber")))
                {
                    return AgentInfo.Current.MainContactor.GetString("contactnumber");
                }
                else
                {
                    return Tools.LoadInnerCfg("official_tell");
                }
            }
        }
        /// <summary>
        /// 获取代理商二维码
        /// </summary>
        /// <returns></returns>
        public static string GetAgentQrCode()
        {
            // The agent ID is cast to int for the call. CreateWxEverQRCode returns a JSON string,
            // and only the qrcodeurl field of the parsed result is handed back.
            string temp = WxUtil.CreateWxEverQRCode((int)AgentInfo.Current.AgentID, WxUtil.QrType.PERMANENT, WxUtil.Stype.HOMEPAGE, WxUtil.WeixinMpType.LKAGENT);
            HashObject data = temp.JsonToObject<HashObject>();
            return data.GetString("qrcodeurl");
        }

        /// <summary>
        /// 添加访问记录日志
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="fromurl"></param>
        /// <param name="keywords"></param>
        /// <param name="visitpage"></param>
        /// <param name="browser"></param>
        public static void AddVisiteLog(string ip, string fromurl, string keywords, string visitpage, string browser)
        {
            // Writes one row per visit to the core database with bound parameters, so the caller's
            // strings go into the values rather than into the SQL text.
            DbHelper db = DbHelper.Create(DBType.MySql, DALConfig.CoreConnString);
            string insert_sql = @"INSERT INTO global_visitor(ipAdr,fromUrl,keywords,visitPage,visitTime,browser)
                            VALUES(@ipAdr,@fromUrl,@keywords,@visitPage,@visitTime,@browser);";
            HashObject data = new HashObject();
            data.Add("ipAdr", ip);
            data.Add("fromUrl", fromurl);
            data.Add("keywords", keywords);
            data.Add("visitPage", visitpage);
            // visitTime is the web server's local clock, not a value supplied by the client or the
            // database.
            data.Add("visitTime", DateTime.Now);
            data.Add("browser", browser);

            // A failed insert is ignored and not logged, so visit logging never throws into the
            // page that calls it.
            try
            {
                db.ExecuteNonQuery(insert_sql, data, System.Data.CommandType.Text);
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// 根据登录人ID获取其在公司中的权限是否为管理员
        /// </summary>
        /// <param name="opid">登录人ID</param>
        /// <returns></returns>
        public static bool IsAdminByOp(long opid, long profileid)
        {
            DALBase dal = new DALBase("erp", "cfg_op", DBrwType.Read, true);
            // Both opid and profileid must match the same cfg_op row; the su column of that row
            // decides the result.
            string sql = @"SELECT su FROM cfg_op WHERE opid = @opid AND profileid = @profileid;";
            bool isAdmin = false;
            try
            {
                HashObject result = dal.GetData(HashObject.CreateWith("opid", opid).With("profileid", profileid), sql, SqlType.Text);
                // Only su equal to 1 counts as admin; a missing row, any other su value or a query
                // exception all leave the result false.
                if (result != null && result.GetInt("su") == 1)
                {
                    isAdmin = true;
                }
            }
            catch (Exception)
            {
            }

            return isAdmin;
        }

        /// <summary>
        /// 根据客户公司获取代理商
        /// </summary>
        /// <param name="companyid"></param>
        /// <returns></returns>
        public static HashObject GetAgentByCurrentCompany(long companyid)
        {
            HashObject data = new HashObject();
            DbHelper db = DbHelper.Create(DBType.MySql, DALConfig.CoreConnString);
            // Starts from global_agent and joins the company by agentid; because the WHERE clause
            // filters on c.CompanyID, only the agent linked to that company comes back, and
            // lk_percent is null when the agent has no global_agent_trust row.
            string sql = @"SELECT a.*,c.agent_trust,t.lk_percent
                            FROM global_agent a
                            LEFT JOIN global_agent_trust t ON a.agentid = t.agentid
                            LEFT JOIN global_company c ON c.agentid = a.agentid
                            WHERE c.CompanyID = @companyid;";
            try
            {
                data = db.GetData(sql, HashObject.CreateWith("companyid", companyid));
            }
            catch (Exception ex)
            {
                // On failure the error is written at Info level and the empty HashObject created
                // at the start of the method is returned.
                LogManager.GetLogger("GetAgentByCurrentCompany").Info(ex.Message + ex.StackTrace);
            }

            return data;
        }

        /// <summary>
        /// Reads the global_companyorder row for orderid; exceptions are not caught here.
        /// </summary>
        public static HashObject LoadOrderById(long orderid)
        {
            SingleDALBaseMysql dal = new SingleDALBaseMysql("ccglobal", "global_companyorder");
            string sql = @"SELECT * FROM global_companyorder WHERE orderid = @orderid;";
            return dal.GetData(HashObject.CreateWith("orderid", orderid), sql, SqlType.Text);
        }

        /// <summary>
        /// Overwrites both commission amounts of one order in a single statement; an unknown
        /// orderid matches no row and changes nothing, and the affected count is discarded.
        /// </summary>
        public static void UpdateOrderPromoterPercentage(long orderid, decimal promoter_money, decimal up_promoter_money)
        {
            SingleDALBaseMysql dal = new SingleDALBaseMysql("ccglobal", "global_companyorder");
            string sql = @"UPDATE global_companyorder SET promoter_money = @promoter_money,up_promoter_money = @up_promoter_money WHERE orderid = @orderid;";
            HashObject data = new HashObject();
            data.Add("orderid", orderid);
            data.Add("promoter_money", promoter_money);
            data.Add("up_promoter_money", up_promoter_money);

            dal.ExecuteNonQuery(data, sql, SqlType.Text);
        }
        #region  文库转移的文章控制
        /// <summary>
        /// 读取文章相关
        /// </summary>
        /// <returns></returns>
        public static HashObject LoadNews()
        {
            HashObject htb = new HashObject();
            try
            {
                DbHelper db = DbHelper.Create(DBType.MySql, ConfigurationManager.ConnectionStrings["lknews"].ToString());
                // Links come from classid 3, newest first by truetime, with no row limit; each URL
                // is the befrom field of the matching row in lk_ecms_news_data_1.
                string links_sql = @"SELECT id,title,(SELECT befrom FROM `lk_ecms_news_data_1` WHERE id = n.id) AS URL FROM `lk_ecms_news` n WHERE classid = 3 ORDER BY truetime DESC;";

                var links = db.GetDataList(links_sql, null, 0);

                // Classid 0 falls into LoadLists' default class filter (1,2,4,6,7), and this call
                // takes the first page of 6 rows as the notice list.
                HashObject listsdata = LoadLists(0, 0, 6);

                var noticelists = new HashObjectList();
                if (listsdata != null)
                {
                    // LoadLists stores its article rows under itemslist.
                    noticelists = (HashObjectList)listsdata["itemslist", true];
                }

                htb.Add("llist", links);
                // A null list yields a count of 0 rather than an error.
                htb.Add("linkcount", links == null ? 0 : links.Count);
                htb.Add("nlist", noticelists);
                htb.Add("newscount", noticelists == null ? 0 : noticelists.Count);
            }
            catch (Exception)
            {

            }

            // May be empty or only partly filled if the try block failed part way.
            return htb;
        }

        /// <summary>
        /// 读取帮助中心文章
        /// </summary>
        /// <returns></returns>
        public static HashObject LoadOneNews()
        {
            HashObject htb = new HashObject();
            try
            {
                DbHelper db = DbHelper.Create(DBType.MySql, ConfigurationManager.ConnectionStrings["lknews"].ToString());
                // Takes the five newest classid 2 articles; FROM_UNIXTIME turns the stored
                // Unix-seconds truetime into a MySQL datetime, returned as modifytime.
                string links_sql = @"SELECT id,title,titlepic AS pic,titleurl AS URL,smalltext,FROM_UNIXTIME(truetime) AS modifytime FROM `lk_ecms_news` WHERE classid = 2 ORDER BY truetime DESC LIMIT 5;";

                var links = db.GetDataList(links_sql, null, 0);
                int count = links == null ? 0 : links.Count;

                htb.Add("newscount", count);
                htb.Add("list", links);
            }
            catch (Exception)
            {
            }

            return htb;
        }

        /// <summary>
        /// Maps an hour of the day to a min/max pair in seconds; hours 9 to 17 keep the defaults 0
        /// and 660. Example: hour 21 gives 580 and 680, hour 7 gives 1800 and 3600, and hour 8 or
        /// 18 gives 800 and 3600.
        /// </summary>
        public static HashObject getMaxMinVirS(int hour)
        {
            int minVirS = 0;
            int maxVirS = 11 * 60;
            // This first test also catches any value of 23 and above or below 6, so out-of-range
            // hours still get 3600 for both bounds.
            if (hour >= 23 || hour < 6)
            {
                minVirS = 3600;
                maxVirS = 3600;
            }
            else if (hour >= 6 && hour < 8)
            {
                minVirS = 1800;
                maxVirS = 1 * 3600;
            }
            else if (hour >= 8 && hour < 9)
            {
                minVirS = 8 * 100;
                maxVirS = 1 * 3600;
            }
            else if (hour >= 18 && hour < 20)
            {
                minVirS = 8 * 100;
                maxVirS = 1 * 3600;
            }
            else if (hour >= 20 && hour < 23)
            {
                minVirS = 380 + 200;
                maxVirS = 380 + 300;
            }
            return new HashObject().With("min", minVirS).With("max", maxVirS);
        }

        public static string GetRandomPhone()
        {
            // Seeding from a fresh Guid hash gives each call its own seed, so calls made within
            // the same clock tick do not repeat the same sequence.
            Random r = new Random(Guid.NewGuid().GetHashCode());
            string[] arr = { "130", "131", "132", "133", "134", "135", "136", "137", "138", "139", "151", "156", "158", "159" };
            // Combines one of the 14 prefixes, four asterisks and a number from 1000 to 9999 (the
            // upper bound 10000 is exclusive), for example "135****4821".
            return arr[r.Next(0, arr.Length)] + "****" + r.Next(1000, 10000);
        }

        /// <summary>
        /// 读取文章内容
        /// </summary>
        /// <param name="id">文章ID</param>
        /// <returns></returns>
        public static HashObject LoadContens(string id)
        {
            HashObject htb = new HashObject();
            try
            {
                DbHelper db = DbHelper.Create(DBType.MySql, ConfigurationManager.ConnectionStrings["lknews"].ToString());
                // Starts from the body table lk_ecms_news_data_1 and left-joins the article
                // header, so the id must exist in the body table for a row to come back.
                string sql = @"SELECT n.`keyboard`,n.`title`,n.`ftitle`,n.smalltext,n1.`newstext`,n.classid,n.titleurl AS URL,titlepic AS pic,FROM_UNIXTIME(n.truetime) AS modifytime,n.username,n.classid
                                FROM `lk_ecms_news_data_1`  n1
                                LEFT JOIN lk_ecms_news n ON n1.id=n.`id`
                                WHERE n1.id=@id";
                HashObject par = HashObject.CreateWith("@id", id);
                var content = db.GetData(sql, par);
                string classid = content.GetValue("classid");
                // The article's own classid is added to the same parameter object, so the
                // neighbour, featured and related queries below all filter to that class.
                par["classid",true] = classid;

                // Each half of the UNION ALL returns at most one row: the nearest smaller id and
                // the nearest larger id in the same class, giving zero to two neighbours.
                string linkssql = @"SELECT * FROM(SELECT id,title FROM lk_ecms_news WHERE id < @id AND classid = @classid ORDER BY id DESC LIMIT 1) a
                            UNION ALL
                            SELECT * FROM(SELECT id,title FROM lk_ecms_news WHERE id > @id AND classid = @classid ORDER BY id LIMIT 1) b;";
                //长度不够时，添加上下链接
                var l_links = db.GetDataList(linkssql, par);

                foreach (HashObject links in l_links)
                {
                    // A neighbour with a larger id than the requested one becomes next; a nonzero
                    // smaller one becomes last. Example: for id 50 with neighbours 47 and 52,
                    // lastid is 47 and nextid is 52; for the first article of a class only nextid
                    // is set.
                    if (links.GetLong("id") > id.ToInt())
                    {
                        content["nextid", true] = links.GetLong("id");
                        content["next_title", true] = links.GetString("title");
                    }
                    if (links.GetLong("id") != 0 && links.GetLong("id") < id.ToInt())
                    {
                        content["lastid", true] = links.GetLong("id");
                        content["last_title", true] = links.GetString("title");
                    }
                }

                var keyboard = content.GetValue("keyboard");

                // An empty subtitle falls back to the title.
                if (string.IsNullOrEmpty(content.GetValue("ftitle")))
                {
                    content["ftitle", true] = content.GetValue("title");
                }

                var newstext = content.GetValue("newstext");
                if (!string.IsNullOrEmpty(newstext))
                {
                    // Removes every backslash-quote pair, dropping both characters, from the
                    // stored body text rather than turning it into a plain quote.
                    content["newstext", true] = newstext.Replace("\\\"", "");
                }
                //相关文章
                string where = "1=1";
                // Each comma-separated keyword becomes its own @kwN parameter matched anywhere in
                // the keyboard column, and the terms are joined with OR; "tax,fee" gives (
                // keyboard like CONCAT('%',@kw0,'%')  or  keyboard like CONCAT('%',@kw1,'%') ).
                // Without keywords the filter stays 1=1, so related articles are simply the newest
                // in the class.
                if (keyboard != "")
                {
                    where = "(";
                    var keyboards = keyboard.Split(',');
                    for (int j = 0; j < keyboards.Length; j++)
                    {
                        where += String.Format((j > 0 ? " or " : "") + " keyboard like CONCAT('%',@kw{0},'%') ", j);
                        par["kw" + j, true] = keyboards[j];
                    }
                    where += ")";
                }
                //精彩推荐
                string goodsql = "SELECT id,title,titlepic AS pic,titleurl AS URL,smalltext,FROM_UNIXTIME(truetime) AS modifytime FROM `lk_ecms_news` WHERE `classid` = @classid and isgood>0 ORDER BY truetime DESC LIMIT 5;";
                // Only the where fragment is concatenated into the SQL; the keyword values
                // themselves are passed as parameters.
                string sql3 = "SELECT id,title,titlepic AS pic,titleurl AS URL,smalltext,FROM_UNIXTIME(truetime) AS modifytime FROM `lk_ecms_news` WHERE `classid` = @classid and " + where + " ORDER BY truetime DESC LIMIT 5;";

                htb.Add("content", content);
                // Featured items are the five newest in the class with isgood above 0; related
                // items are the five newest in the class that match the keyword filter.
                htb.Add("gooditems", db.GetDataList(goodsql, par));
                htb.Add("linkitems", db.GetDataList(sql3, par));
            }
            catch (Exception)
            {
            }
            // Nothing is added until the end of the try block, so an earlier failure returns an
            // empty object.
            return htb;
        }

        /// <summary>
        /// 加载文章列表
        /// </summary>
        /// <param name="Classid">文章分类</param>
        /// <param name="PageIndex">当前页码</param>
        /// <param name="PageRows">每页显示的行数</param>
        /// <returns></returns>
        public static HashObject LoadLists(long Classid, int pageIndex, int PageRows = 6, bool loadByIds = false)
        {
            HashObject helpCenterdata = new HashObject();
            // wenku_cats is parsed as JSON holding a cats array whose items carry a value field; a
            // missing setting becomes an empty array.
            string configdata = System.Configuration.ConfigurationManager.AppSettings["wenku_cats"] ?? "[]";
            var cats = configdata.ToDictionary(false).GetValue("cats", new HashObjectList());
            string where = " 1=1 ";
            // wenku_fixed_ids is split outside the try block, so the setting must exist even when
            // loadByIds is false; otherwise the method throws instead of returning an empty
            // object.
            var fixedIds = ConfigurationManager.AppSettings["wenku_fixed_ids"].Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            // loadByIds takes precedence and restricts to the configured ids; a positive Classid
            // selects one class; Classid -1 with configured cats excludes every listed class value
            // except -1; anything else, including 0 or -1 with no cats, falls back to classes
            // 1,2,4,6,7.
            if (loadByIds)
            {
                where += " and id in (" + string.Join(",", fixedIds) +")";
            }
            else if(Classid > 0)
            {
                where += " and classid=" + Classid;
            }
            else if (Classid == -1 && cats.Count > 0)
            {
                var catids = cats.Where(cat => cat.GetInt("value") != -1).Select(cat => cat.GetInt("value"));
                where += " and classid not in(" + string.Join(",", catids) + ")";
            }
            else
            {
                where += " and classid in(1,2,4,6,7)";
            }
             
            try
            {
                // pageIndex is zero-based: pageIndex 2 with 6 rows per page starts at row 12.
                int StartRowIndex = pageIndex * PageRows;
                DbHelper db = DbHelper.Create(DBType.MySql, ConfigurationManager.ConnectionStrings["lknews"].ToString());
                string sql = "SELECT id,classid,username,title,titlepic AS pic,titleurl AS URL,smalltext,FROM_UNIXTIME(truetime) AS modifytime FROM `lk_ecms_news` WHERE " + where + " ORDER BY truetime DESC LIMIT " + StartRowIndex + "," + PageRows + ";";
                //获取数据
                var list = db.GetDataList(sql);

                helpCenterdata.Add("itemslist", list);

                // The count query reuses the same where fragment, so the total and the page agree
                // on which articles are counted.
                HashObject countData = db.GetData("select count(*) as count FROM `lk_ecms_news` WHERE " + where);
                helpCenterdata["itmescount", true] = countData.GetInt("count");
                HashObjectList pagelist = new HashObjectList();
                // Example: 100 articles at 6 per page gives pagecount 17, the ceiling of 16.67.
                var pagecount = Math.Ceiling(countData.GetValue("count", 0d) / PageRows);
                // The window starts three pages before the current one, never below 0, and ends
                // four after it, or runs to the last page once pageIndex + 4 reaches pagecount -
                // 1. With 17 pages, pageIndex 8 covers indexes 5 to 11 (shown as 6 to 12), and
                // pageIndex 12 covers 9 to 16.
                var temp = pageIndex - 3 > 0 ? pageIndex - 3 : 0;
                var temp1 = pageIndex + 4 >= pagecount - 1 ? pagecount : pageIndex + 4;
                for (int i = temp; i < temp1; i++)
                {
                    HashObject pagedata = new HashObject();
                    // The current page gets the extra currentPageIndex class; pagetext is
                    // one-based while url keeps the zero-based index.
                    pagedata.Add("class", "pageindex" + (pageIndex == i ? " currentPageIndex" : ""));
                    pagedata.Add("pagetext", i + 1);
                    pagedata.Add("url", i.ToString());
                    pagelist.Add(pagedata);
                }
                // Items are inserted at position 0 in reverse order, so the final head reads 上页,
                // 1, ..., and then the window; when the window starts at index 1, only page 1 is
                // prepended.
                if (temp > 0)
                {
                    if (temp > 1)
                    {
                        HashObject threepointhtb = new HashObject();
                        threepointhtb.Add("class", "pageindex");
                        threepointhtb.Add("pagetext", "...");
                        threepointhtb.Add("url", "");
                        pagelist.Insert(0, threepointhtb);
                    }
                    HashObject firstphtb = new HashObject();
                    firstphtb.Add("class", "pageindex");
                    firstphtb.Add("pagetext", "1");
                    firstphtb.Add("url", "0");
                    pagelist.Insert(0, firstphtb);
                    if (temp > 1)
                    {
                        HashObject upphtb = new HashObject();
                        upphtb.Add("class", "pageindex page");
                        upphtb.Add("pagetext", "上页");
                        upphtb.Add("url", (pageIndex - 1).ToString());
                        pagelist.Insert(0, upphtb);
                    }
                }
                // The tail of ..., last page and 下页 is appended only when the window stops before
                // the last page; for pageIndex 8 of 17 that is ..., 17 (url 16) and 下页 (url 9).
                if (temp1< pagecount - 1)
                {
                    HashObject threepointhtb = new HashObject();
                    threepointhtb.Add("class", "pageindex");
                    threepointhtb.Add("pagetext", "...");
                    threepointhtb.Add("url", "");
                    pagelist.Add(threepointhtb);

                    HashObject lastphtb = new HashObject();
                    lastphtb.Add("class", "pageindex");
                    lastphtb.Add("pagetext", pagecount.ToString());
                    lastphtb.Add("url", (pagecount - 1).ToString());
                    pagelist.Add(lastphtb);
                    HashObject downphtb = new HashObject();
                    downphtb.Add("class", "pageindex page");
                    downphtb.Add("pagetext", "下页");
                    downphtb.Add("url", (pageIndex + 1).ToString());
                    pagelist.Add(downphtb);
                }
                helpCenterdata.Add("pageslist", pagelist);
            }
            catch (Exception) { }

            return helpCenterdata;
        }

        /// <summary>
        /// 保存文库下载记录
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static bool SaveDownLog(HashObject data)
        {
            var dal = new SingleDALBaseMysql("ccglobal", "public_sql");

            //注释：文库中已经进行过 token 、profileid 验证，直接存储一条记录
            var dcount = 0;

            // Runs update_appdownlog first and falls back to insert_appdownlog only when no row
            // was affected, so the insert happens only when the update matched nothing.
            dcount = dal.ExecuteNonQuery(data, "update_appdownlog");
            if (dcount == 0)
            {
                dcount = dal.ExecuteNonQuery(data, "insert_appdownlog");
            }

            // True when either statement affected at least one row; exceptions from either call
            // reach the caller.
            return dcount > 0;
        }
        #endregion

    }
}
