/*
 * Serves a print-template library from the MySQL core database. Index builds a two-level category
 * tree from the parent rows and returns one page of non-parent templates filtered by title text
 * and category prefix, ordered by download count. Down records who fetched a template and bumps
 * its counter, then redirects the browser to the stored file location. AcceptTrueIP supplies the
 * client address for that log row.
 */
using CALMENO.DataAccess;
using CALMENO.DataAccess.Extend;
using CALMENO.Framework;
using CALMENO.Framework.DAL;
using CALMENO.InnerBLL.BLL;
using CALMENO.ERP.Portal.Models;
using CALMENO.Public;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Security;
using System.Text;
using System.Web;
using System.Web.Mvc;
using ThoughtWorks.QRCode.Codec;

namespace CALMENO.ERP.Portal.Controllers
{
	public class PrintTemplateController : BasePortalController
	{
		public ActionResult Index(string key="",string pnode="",int page=1)
		{
			// Fixed page size; page 3 gives start = 100, so the query uses LIMIT 100,50.
			int pagesize = 50;
			int start=(page-1)*pagesize;
			var db = DbHelper.Create(DBType.MySql, DALConfig.CoreConnString);
			var tree = db.GetDataList("select * from global_print_template where isparent=1");
			var tree2 = new HashObjectList();
			var dict = new Dictionary<string, HashObjectList>();
			// Every category row is grouped under its pnode, and rows whose pnode is "00000" are
			// also kept as roots; roots therefore also appear in the "00000" group.
			tree.ForEach(o =>
			{
				string pn = o.GetString("pnode", "", 0, 0, "...");
				if (pn == "00000")
					tree2.Add(o);
				HashObjectList ch = null;
				if(!dict.ContainsKey(pn))
				{
					ch = new HashObjectList();
					dict[pn] = ch;
				}
				else
				{
					ch = dict[pn];
				}
				ch.Add(o);
			});
			// Each root gets as children the group whose pnode equals the root's tnode, so only
			// two levels are built.
			tree2.ForEach(o =>
			{
				string tn = o.GetString("tnode", "", 0, 0, "...");
				if(dict.ContainsKey(tn))
				{
					o["children"] = dict[tn];
				}
			});
			// Only the integer offset and size are formatted into the SQL text; key and pnode are
			// bound parameters, and an empty pnode matches every category.
			var data = db.GetDataList(string.Format("select * from global_print_template where title like concat('%',@key,'%') and isparent=0 and pnode like concat(@pnode,'%') order by down_count desc limit {0},{1}",start,pagesize),HashObject.CreateWith("pnode",pnode).With("key",key));
			var total=db.GetData("select count(*) c from global_print_template where title like concat('%',@key,'%') and isparent=0 and pnode like concat(@pnode,'%')",HashObject.CreateWith("pnode",pnode).With("key",key)).GetLong("c");
			var res=new HashObject();
			var pager = new HashObject();
			pager["totalcount"] = total;
			// Rounds up, e.g. 101 rows / 50 gives 3 pages; 0 rows gives 0.
			pager["totalpage"] = Math.Ceiling((float)total / (float)pagesize);
			pager["page"] = page;
			res["data"] = data;
			res["pager"]=pager;
			res["tree"] = tree2;
			return View(res);
		}

		public ActionResult Down(int id=0)
		{
			try
			{
				if (id == 0) return Content("模版不存在");
				var db = DbHelper.Create(DBType.MySql, DALConfig.CoreConnString);
				string sql = "select * from global_print_template where id=@id";
				var data = db.GetData(sql, HashObject.CreateWith("id", id));
				string src = data.GetString("src");
				if (src == "")
					return Content("模版文件不存在，请联系客服！");
				// Anonymous downloads are still logged, with profile and operator ids of 0.
				int profileid = 0;
				long opid = 0;
				if (User.Current != null)
				{
					profileid = User.Current.CurrentProfileid;
					opid = User.Current.OpID;
				}
				string ip = AcceptTrueIP();
				sql = "INSERT INTO global_print_template_downlog (templateid,profileid,opid,client_ip) VALUE (@id,@profileid,@opid,@ip)";
				db.ExecuteNonQuery(sql, HashObject.CreateWith("id", id).With("profileid", profileid).With("opid", opid).With("ip", ip));
				sql = "UPDATE global_print_template SET down_count=down_count+1 WHERE id=@id";
				db.ExecuteNonQuery(sql, HashObject.CreateWith("id", id));

				// The file name passed to the target is the URL-encoded title plus ".prt", with a
				// matching content type; null is returned because the redirect has already written
				// the response.
				Response.Redirect(src + "?fn=" + HttpUtility.UrlEncode(data.GetString("title")) + ".prt&ct=application/prt");
				return null;
			}
			catch(Exception ex)
			{
				return Content("发送异常，请与客服联系！(" + ex.Message + ")");
			}
		}

		/// <summary>
		/// Uses X-Forwarded-For only when both Via and X-Forwarded-For headers are present, and
		/// then stores the header value whole, which may be a comma-separated list; otherwise the
		/// direct peer address is used.
		/// </summary>
		private string AcceptTrueIP()
		{
			string ip = "";
			if (Request.ServerVariables["HTTP_VIA"] != null && Request.ServerVariables["HTTP_X_FORWARDED_FOR"] != null)
			{
				ip = Request.ServerVariables["HTTP_X_FORWARDED_FOR"].ToString();
			}
			else
			{
				ip = Request.ServerVariables["REMOTE_ADDR"].ToString();
			}
			return ip;
		}
	}
}
