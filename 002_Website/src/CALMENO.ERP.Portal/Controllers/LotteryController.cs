/*
 * Serves the lottery pages and their JSON endpoints by forwarding to the controller's own Lottery
 * instance. The class derives from Controller rather than BasePortalController, so these requests
 * get no referral cookies or visit logging. A draw checks today's remaining chances before
 * DoGetLotteryIndex is called.
 */
using CALMENO.Framework;
using CALMENO.Public;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Text;
using System.Web;
using System.Web.Mvc;

namespace CALMENO.ERP.Portal.Controllers
{
    public class LotteryController : Controller
    {
        public ActionResult Index()
        {
            return View();
        }

        public ActionResult MobileIndex()
        {
            return View();
        }

        /// <summary>
        /// 获取奖池信息
        /// </summary>
        public ContentResult GetLotteryList()
        {
            HashObjectList result = lottery.GetLotteryPool();
            foreach (HashObject it in result)
            {
                // Each pool item loses its 'range' entry before the list is sent to the client.
                it.Remove("range");
            }
            return Content(result.ToJsonString());
        }

        /// <summary>
        /// 获取抽奖的相关信息
        /// </summary>
        public ContentResult GetTodayLotteryChanceCount()
        {
            return Content(lottery.GetTodayLotteryChanceCount().ToJsonString());
        }

        private Lottery lottery = new Lottery();
        /// <summary>
        /// 抽奖
        /// </summary>
        public ContentResult GetLotteryIndex()
        {
            HashObject result = lottery.GetTodayLotteryChanceCount();

            // An error from the chance check is returned as it is. After that, a leftcount of zero
            // or less turns the same object into an error with errortype 0, and no draw is made.
            if (result.GetValue<bool>("error", false))
            {
                return Content(result.ToJsonString());
            }

            if (result.GetInt("leftcount") <= 0)
            {
                result.SetValue("error", true);
                result.SetValue("errortype", 0);
                result.SetValue("msg", "您抽奖次数已经用完");
                return Content(result.ToJsonString());
            }


            HashObject lotteryItem = lottery.DoGetLotteryIndex();
            // When the lottery_message setting exists, it is a format string: {0} receives the
            // current user's name and {1} the drawn item's msg. The text is then sent by SMS to
            // that user's cell phone.
            string lotteryMessage = ConfigurationManager.AppSettings["lottery_message"];
            if (!string.IsNullOrEmpty(lotteryMessage))
            {
                lotteryMessage = string.Format(lotteryMessage, CALMENO.Framework.User.Current.UserName, ((HashObject)lotteryItem["item", true]).GetString("msg", ""));
                SmsManager.GetSMSService().Send(CALMENO.Framework.User.Current.CellPhone, lotteryMessage);
            }


            // The reply is the chance-count object with lindex and the drawn item added.
            result.SetValue("lindex", lotteryItem.GetInt("lindex"));
            result.SetValue("item", lotteryItem["item", true]);

            return Content(result.ToJsonString());
        }

        public ContentResult GetMyLottery()
        {
            return Content(lottery.GetMyLottery().ToJsonString());
        }

        public ContentResult GetTookLotteryList()
        {
            return Content(lottery.GetTookLotteryList().ToJsonString());
        }
    }
}
