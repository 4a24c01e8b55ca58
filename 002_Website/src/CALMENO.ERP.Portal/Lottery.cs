/*
 * Runs a weighted prize draw against MySQL tables on the core connection. A company's daily
 * allowance is one draw plus one per order that OrderManager counts for today, less the draws
 * already recorded since midnight. A draw picks an item by its range weight and inserts a record
 * for the current user's company and operator. Further queries list one company's draws and the
 * latest 20 prize-winning draws with masked company names.
 */
using System;
using System.Linq;
using CALMENO.DataAccess;
using CALMENO.Framework;
using CALMENO.Framework.DAL;
using CALMENO.InnerBLL.BLL.Order;
using CALMENO.Public;

namespace CALMENO.ERP.Portal
{
    /// <summary>
    /// 抽奖：奖池（global_lottery_item，range 为权重）、每日机会（每天 1 次，当天每完成一笔订单加 1 次）、抽奖记录（global_lottery_record）
    /// </summary>
    public class Lottery
    {
        private static DbHelper Db
        {
            // A new DbHelper is created on each access.
            get { return DbHelper.Create(DBType.MySql, DALConfig.CoreConnString); }
        }

        public HashObjectList GetLotteryPool()
        {
            return Db.GetDataList("SELECT id, lindex, msg, `range` FROM global_lottery_item ORDER BY lindex;");
        }

        /// <summary>
        /// 当前客户今天的抽奖机会：{ error, errortype, msg, totalcount, leftcount }
        /// </summary>
        public HashObject GetTodayLotteryChanceCount()
        {
            User user = User.Current;
            if (user == null)
            {
                return HashObject.CreateWith("error", true).With("errortype", 1).With("msg", "请先登录");
            }
            int orders = new OrderManager().LoadLotteryCondition(user.CurrentProfileid, DateTime.Today, DateTime.Today.AddDays(1)).GetInt("counts");
            int used = Db.GetData("SELECT COUNT(*) AS n FROM global_lottery_record WHERE companyid = @companyid AND addtime >= CURDATE();",
                HashObject.CreateWith("companyid", user.CurrentProfileid)).GetInt("n");
            // With 2 orders today and 1 draw recorded, totalcount is 3 and leftcount is 2.
            return HashObject.CreateWith("error", false).With("totalcount", 1 + orders).With("leftcount", 1 + orders - used);
        }

        /// <summary>
        /// 按权重抽一次并记录：{ lindex, item }
        /// </summary>
        public HashObject DoGetLotteryIndex()
        {
            HashObjectList pool = GetLotteryPool();
            int total = pool.Sum(i => i.GetInt("range"));
            // Next(total) gives a value from 0 to total-1. Seeding from a new Guid makes Random
            // instances created close together unlikely to share a seed.
            int pick = new Random(Guid.NewGuid().GetHashCode()).Next(total);
            // Subtracts weights in lindex order until pick goes negative. With ranges 50, 30, 20
            // and pick 65: 65-50=15, then 15-30<0, so the second item wins. An empty pool or a
            // zero total leaves no match, and First throws.
            HashObject item = pool.First(i => (pick -= i.GetInt("range")) < 0);
            User user = User.Current;
            Db.ExecuteNonQuery("INSERT INTO global_lottery_record (companyid, opid, itemid, addtime) VALUES (@companyid, @opid, @itemid, NOW());",
                HashObject.CreateWith("companyid", user.CurrentProfileid).With("opid", user.OpID).With("itemid", item.GetLong("id")));
            // Removing range keeps the weight out of the returned item.
            item.Remove("range");
            return HashObject.CreateWith("lindex", item.GetInt("lindex")).With("item", item);
        }

        /// <summary>
        /// 当前客户的中奖记录
        /// </summary>
        public HashObjectList GetMyLottery()
        {
            User user = User.Current;
            return user == null ? new HashObjectList() : Db.GetDataList(@"SELECT i.lindex, i.msg, r.addtime FROM global_lottery_record r INNER JOIN global_lottery_item i ON r.itemid = i.id
                WHERE r.companyid = @companyid ORDER BY r.id DESC;", HashObject.CreateWith("companyid", user.CurrentProfileid));
        }

        /// <summary>
        /// 最近的中奖名单（公司名只显示首尾）
        /// </summary>
        public HashObjectList GetTookLotteryList()
        {
            HashObjectList list = Db.GetDataList(@"SELECT c.companyname, i.msg, r.addtime FROM global_lottery_record r INNER JOIN global_lottery_item i ON r.itemid = i.id
                INNER JOIN global_company c ON r.companyid = c.companyid WHERE i.prize = 1 ORDER BY r.id DESC LIMIT 20;");
            foreach (HashObject row in list)
            {
                string name = row.GetString("companyname");
                // "ABCDE" becomes "A***E"; names of one or two characters are kept as they are.
                row["companyname"] = name.Length <= 2 ? name : name.Substring(0, 1) + "***" + name.Substring(name.Length - 1);
            }
            return list;
        }
    }
}
