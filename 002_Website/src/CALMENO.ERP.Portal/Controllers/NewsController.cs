/*
 * Renders news lists and article pages. News pages through one class's items and adds up to two
 * side lists from a fixed set of other classes. NewsContent loads one article and, for the desktop
 * view, up to eight related items of the same class, while a nonzero type selects the mobile view.
 * SaveDownLog records a download together with the client address.
 */
using CALMENO.Framework;
using CALMENO.Public;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace CALMENO.ERP.Portal.Controllers
{
    public class NewsController : BasePortalController
    {
        public ActionResult News(string id)
        {
            // id has the form class-page: "2-3" gives cid 2 and page 3, an empty id becomes "0-0",
            // and parts that fail to parse stay 0.
            id = string.IsNullOrEmpty(id) ? "0-0" : id;
            string[] ids = id.Split('-');
            long cid = 0;
            int pagenum = 0;
            long.TryParse(ids[0], out cid);
            if (ids.Length > 1) int.TryParse(ids[1], out pagenum);
            HashObject PageList = Public.LoadLists(cid, pagenum, 6, false);
            PageList.Add("classid", cid);
            long[] ccids = new long[] { 1, 2, 4};
            // The side lists come from the first two classes in the fixed set that differ from cid
            // and have items. For cid 2 these are 1 and 4; for cid 0, classes 1 and 2 fill both
            // slots and 4 is never loaded.
            foreach(long subcid in ccids)
            {
                if (subcid != cid)
                {
                    HashObject plist = Public.LoadLists(subcid, 0, 6, false);
                    if (plist != null)
                    {
                        HashObjectList nlist = plist.GetValue<HashObjectList>("itemslist", new HashObjectList());
                        if (nlist != null && nlist.Count > 0)
                        {
                            // cid1 still being 0 means the first slot is free, which works because
                            // every candidate id is nonzero. The break after filling the second
                            // slot ends the search.
                            if (PageList.GetLong("cid1", 0) == 0)
                            {
                                PageList.Add("cid1", subcid);
                                PageList.Add("list1", nlist);
                                continue;
                            }
                            else if (PageList.GetLong("cid2", 0) == 0)
                            {
                                PageList.Add("cid2", subcid);
                                PageList.Add("list2", nlist);
                                break;
                            }
                        }
                    }
                }
            }
            return View(PageList);
        }

        public ActionResult NewsContent(string id, int type = 0, int userid = 0)
        {
            id = string.IsNullOrEmpty(id) ? "0-0" : id;
            string[] ids = id.Split('-');
            // Here the order is class-article: "3-57" gives cid "3" and lid "57", while a single
            // part such as "5" gives lid "0".
            string lid = ids != null && ids.Length > 1 ? ids[1] : "0";
            string cid = ids != null && ids.Length > 0 ? ids[0] : "0";
            HashObject PageList = Public.LoadContens(lid);
            PageList["id_str", true] = id;
            PageList["id", true] = lid;
            //推荐
            PageList.Add("classid", cid);
            if (userid > 0)
            {
                PageList["agent_info", true] = new InnerBLL.BLL.WeiXin.Eqishow().GetAgentInfoByUserId(userid);
            }
            if (type == 0)
            {
                long cid_long = 0;
                long nid = 0;
                long.TryParse(cid, out cid_long);
                long.TryParse(lid, out nid);
                // Related items are built only for a positive class; otherwise nlist and ncount
                // are absent from the model.
                if (cid_long > 0)
                {
                    HashObject plist = Public.LoadLists(cid_long, 0, 9, false);
                    if (plist != null)
                    {
                        // Nine items are loaded, the current article is dropped, and the list is
                        // capped at eight. Nine other articles become eight by removing index 8,
                        // while nine that include the current one already give eight.
                        List<HashObject> nlist = plist.GetValue<HashObjectList>("itemslist", new HashObjectList()).FindAll(m => m.GetLong("id", 0) != nid);
                        if (nlist.Count > 8)
                        {
                            nlist.RemoveAt(8);
                        }
                        PageList.Add("nlist", nlist);
                        PageList.Add("ncount", nlist.Count);
                    }
                    else
                    {
                        PageList.Add("ncount", 0);
                    }
                }
                return View(PageList);
            }
            else
            {
                return View("MNewsContent", PageList);
            }
        }

        /// <summary>
        /// 保存下载日志
        /// </summary>
        public ActionResult SaveDownLog(long userid, string clientinfo)
        {
            string msg = "未知错误";
            bool success = false;
            try
            {
                HashObject nData = new HashObject();
                // The client address comes from X-Forwarded-For, with REMOTE_ADDR as the fallback.
                // A false save keeps msg at the unknown-error text, and any exception returns its
                // message.
                string visitIp = Request.ServerVariables["HTTP_X_FORWARDED_FOR"];
                nData["userid", true] = userid;
                nData["clientinfo", true] = clientinfo;
                nData["ipaddress", true] = string.IsNullOrEmpty(visitIp) ? Request.ServerVariables["REMOTE_ADDR"] : visitIp;
                success = Public.SaveDownLog(nData);
                if(success)
                {
                    msg = "成功";
                }
                return Json(new { success = success, msg = msg });
            }
            catch (Exception ex)
            {
                return Json(new { success = success, msg = ex.Message });
            }
        }
    }
}
