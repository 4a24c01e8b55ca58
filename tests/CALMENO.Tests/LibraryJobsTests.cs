/*
 * Tests WorkManager feedback listing and read marks, ZenTaoManager pushes,
 * PayCustomerManager.SignUseInfo, Eqishow scene and agent lookups, and GlobalWXShareLog. Each test
 * writes fixture rows through Db.Core or Db.Eqishow, then checks the returned HashObjects and rows
 * read back.
 */
using System;
using System.Linq;
using CALMENO.InnerBLL.BLL;
using CALMENO.InnerBLL.BLL.API;
using CALMENO.InnerBLL.BLL.Customer;
using CALMENO.InnerBLL.BLL.WeiXin;
using CALMENO.InnerBLL.Enum;
using CALMENO.Public;
using Xunit;

namespace CALMENO.Tests
{
    /// <summary>
    /// 需求反馈、禅道推送、签约使用标记、易企秀、微信分享日志
    /// </summary>
    public class LibraryJobsTests
    {
        /// <summary>
        /// userid fills both userid and handle_userid. status becomes work_status, and work_type
        /// and module are fixed.
        /// </summary>
        private static long NewWork(long companyid, string contents, long userid = 0, int status = 0) =>
            Db.Core.Insert("INSERT INTO global_company_work (companyid, work_type, work_status, module_name, contents, customer_contactor, userid, handle_userid) VALUES (@c, 1, @s, '库存', @t, '张三', @u, @u)",
                HashObject.CreateWith("c", companyid).With("t", contents).With("u", userid).With("s", status));

        private static long NewLog(long workid, long userid) =>
            Db.Core.Insert("INSERT INTO global_company_work_log (workid, userid, deal_status, deal_content, deal_time) VALUES (@w, @u, 1, '已处理', NOW())", HashObject.CreateWith("w", workid).With("u", userid));

        [Fact]
        public void WorkFeedback_ListsPagesLogsAndMarksRead()
        {
            // tester has role 21 and saler role 2. Only the tester's logs are kept for the asserts
            // below.
            long cid = Db.NewCompany(), tester = Db.NewAgentOp(21), saler = Db.NewAgentOp(2);
            long w1 = NewWork(cid, "需求一"), w2 = NewWork(cid, "需求二", status: 1), w3 = NewWork(cid, "需求三");
            long log1 = NewLog(w3, tester), log2 = NewLog(w2, tester);
            NewLog(w3, saler);

            // Page size 2, page 1. Three works exist, and the newest two (w3, w2) are expected
            // first.
            HashObject page1 = WorkManager.GetWorkProcessList(cid, 2, 1);
            Assert.True(page1.GetValue("success", false), page1.GetString("message"));
            Assert.Equal(3, page1.GetInt("totalcount"));
            var works = (HashObjectList)page1["worklist"];
            Assert.Equal(new[] { w3, w2 }, works.Select(w => w.GetLong("workid")));
            // The list shows w2's work_status 1 as the text "立即处理".
            Assert.Equal("立即处理", works[1].GetString("work_status"));
            var logs = (System.Collections.Generic.List<HashObject>)works[0]["logs"];
            // w3 has logs from both ops, but only the tester's log1 is expected in its list.
            Assert.Equal(new[] { log1 }, logs.Select(l => l.GetLong("logid")));
            // An unread log has an empty read_time.
            Assert.Equal("", logs[0].GetString("read_time"));
            var page2 = (HashObjectList)WorkManager.GetWorkProcessList(cid, 2, 2)["worklist"];
            Assert.Equal(new[] { w1 }, page2.Select(w => w.GetLong("workid")));

            Assert.True(WorkManager.IsExistReadStatus(cid).GetValue("isexist", false));
            // Marking both tester logs read clears the unread flag. Marking log1 a second time is
            // expected to fail.
            Assert.True(WorkManager.SetWorkLogRead(new[] { log1, log2 }).GetValue("success", false));
            Assert.False(WorkManager.IsExistReadStatus(cid).GetValue("isexist", true));
            Assert.Equal("保存失败", WorkManager.SetWorkLogRead(new[] { log1 }).GetString("message"));

            HashObject judge = HashObject.CreateWith("workid", w1).With("companyid", cid).With("judge", 1).With("judge_remark", "好");
            Assert.True(WorkManager.SaveWorkJudge(judge).GetValue("success", false));
            // The workid and companyid must match: the same judge with another companyid fails.
            Assert.Equal("保存失败", WorkManager.SaveWorkJudge(judge.With("companyid", cid + 1000000)).GetString("message"));
        }

        [Fact]
        public void WorkFeedback_RefusesBadParameters()
        {
            // A companyid or page of 0, a null judge and an empty id array are each refused.
            Assert.Equal("参数错误", WorkManager.GetWorkProcessList(0, 10, 1).GetString("message"));
            Assert.Equal("参数错误", WorkManager.GetWorkProcessList(1, 10, 0).GetString("message"));
            Assert.Equal("参数错误", WorkManager.IsExistReadStatus(0).GetString("message"));
            Assert.Equal("参数错误", WorkManager.SaveWorkJudge(null).GetString("message"));
            Assert.Equal("参数错误", WorkManager.SetWorkLogRead(new long[0]).GetString("message"));
            // A company with no work succeeds and reports no unread logs.
            HashObject none = WorkManager.IsExistReadStatus(Db.NewCompany());
            Assert.True(none.GetValue("success", false));
            Assert.False(none.GetValue("isexist", true));
        }

        [Fact]
        public void ZenTao_PushesWorkAndWritesBackNumber()
        {
            long cid = Db.NewCompany(), op = Db.NewAgentOp(3);
            // op is the work's user, and work_status is 2.
            long work = NewWork(cid, "请增加导出", op, 2);
            ZenTaoManager zentao = new ZenTaoManager();
            HashObject para = zentao.GetParameters(work);
            Assert.Equal("请增加导出", para.GetString("Content"));
            // Version is fixed at "4.0", and work_status 2 is expected as OperType "近期处理".
            Assert.Equal("4.0", para.GetString("Version"));
            Assert.Equal("近期处理", para.GetString("OperType"));

            HashObject ret = zentao.Insert(HashObject.CreateWith("workid", work));
            Assert.True(ret.GetValue("isSuccess", false), ret.GetString("message"));
            long zid = ret.GetLong("Zid");
            // The returned Zid is saved to the work's work_num, and each later push must get a
            // larger Zid.
            Assert.True(zid > 1000);
            Assert.Equal(zid, Db.Core.GetData("SELECT work_num FROM global_company_work WHERE workid = @w", HashObject.CreateWith("w", work)).GetLong("work_num"));
            Assert.True(zentao.Insert(HashObject.CreateWith("workid", NewWork(cid, "再一个"))).GetLong("Zid") > zid);

            // Work with empty content is refused with "插入失败！".
            HashObject refused = zentao.Insert(HashObject.CreateWith("workid", NewWork(cid, "")));
            Assert.False(refused.GetValue("isSuccess", true));
            Assert.Equal("插入失败！", refused.GetString("message"));
            // An unknown workid yields null parameters, and a call without workid fails.
            Assert.Null(zentao.GetParameters(-1));
            Assert.False(zentao.Insert(new HashObject()).GetValue("isSuccess", true));
        }

        [Fact]
        public void SignUseInfo_MarksCompany()
        {
            long cid = Db.NewCompany();
            // Passing Yes is expected to set use_type 2 and store the remark. An unknown company
            // gives false.
            Assert.True(new PayCustomerManager().SignUseInfo(cid, NoOrYes.Yes, 5, 6, "已签约使用"));
            HashObject company = Db.Core.GetData("SELECT * FROM global_company WHERE companyid = @c", HashObject.CreateWith("c", cid));
            Assert.Equal(2, company.GetInt("use_type"));
            Assert.Equal("已签约使用", company.GetString("use_remark"));
            Assert.False(new PayCustomerManager().SignUseInfo(-1, NoOrYes.No, 5, 6, ""));
        }

        [Fact]
        public void Eqishow_ScenesCategoriesAndAgentUsers()
        {
            // A random scenetype keeps these scenes apart from other rows.
            int cate = new Random().Next(100000, 999999);
            // Each entry is userid, delete, publish flag and scene code. D, E and F each differ
            // from A to C in one flag, and EXCEPT1 differs only in its code.
            string[] scenes = { "1,0,1,A", "1,0,1,B", "1,0,1,C", "1,1,1,D", "1,0,0,E", "1,0,1,EXCEPT1", "0,0,1,F" };
            for (int i = 0; i < scenes.Length; i++)
            {
                var f = scenes[i].Split(',');
                // createtime steps back i minutes, so A is newest and F oldest.
                Db.Eqishow.Insert("INSERT INTO cj_scene (scenecode_varchar, scenetype_int, userid_int, delete_int, publishTime, createtime_time) VALUES (@code, @t, @u, @d, @p, NOW() - INTERVAL @i MINUTE)",
                    HashObject.CreateWith("code", f[3]).With("t", cate).With("u", f[0]).With("d", f[1]).With("p", f[2]).With("i", i));
            }
            Eqishow eqishow = new Eqishow();
            // Page index 0 with size 2. Only A, B and C count (3), and the page holds two of them.
            HashObject page = eqishow.GetList(0, 2, cate.ToString());
            Assert.Equal(3, page.GetInt("itmescount"));
            Assert.Equal(2, ((HashObjectList)page["itemslist"]).Count);
            // Zero-based page 1 holds the third scene. Newest first gives A and B on page 0 and C
            // here.
            Assert.Equal(new[] { "C" }, ((HashObjectList)eqishow.GetList(1, 2, cate.ToString())["itemslist"]).Select(r => r.GetString("scenecode_varchar")));
            Assert.Equal(new[] { "企业宣传", "节日祝福" }, eqishow.GetCateList().Select(c => c.GetString("name")));

            string openid = Db.Unique("o");
            long userid = Db.NewAgentOp(2, openid);
            // Sets the op's code to "8888".
            eqishow.UpdateAgentOpCode("8888", userid);
            Assert.Null(eqishow.GetAgentUserInfoByOpenId(openid, "", true));
            Assert.Equal(userid, eqishow.GetAgentUserInfoByOpenId(openid, "8888", true).GetLong("userid"));
            // The same successful lookup repeated returns null, so a code is accepted only once.
            Assert.Null(eqishow.GetAgentUserInfoByOpenId(openid, "8888", true));
            Assert.Null(eqishow.GetAgentUserInfoByOpenId(""));

            HashObject agent = eqishow.GetAgentInfoByUserId(userid);
            // The op sits under agentid 1, whose real name is expected to be "默认经销商", and tel is
            // the op's fixed number.
            Assert.Equal("默认经销商", agent.GetString("agentrealname"));
            Assert.Equal("13800000000", agent.GetString("tel"));
            // Userid 0 falls back to userid 1, and a negative id returns the tel "400-000-0000".
            Assert.Equal(1, eqishow.GetAgentInfoByUserId(0).GetLong("userid"));
            Assert.Equal("400-000-0000", eqishow.GetAgentInfoByUserId(-5).GetString("tel"));

            Db.Core.Insert("INSERT INTO global_agent_apply (openid, cellphone, contactor) VALUES (@o, '13900000000', '李四')", HashObject.CreateWith("o", openid));
            Assert.Equal("李四", eqishow.GetAgentApplyInfoByOpenId(openid).GetString("contactor"));
            Assert.Null(eqishow.GetAgentApplyInfoByOpenId(""));
        }

        [Fact]
        public void ShareLog_AddsRowOnlyWithAllFields()
        {
            GlobalWXShareLog log = new GlobalWXShareLog();
            // All four fields set. The stored optype is expected to be 2.
            HashObject data = HashObject.CreateWith("userid", 7).With("fromtype", (int)EnumWXShareFromType.eqishow).With("fromid", 99).With("optype", (int)EnumWXShareOpType.ShareTimeline);
            long id = log.AddLog(data);
            Assert.True(id > 0);
            Assert.Equal(2, Db.Core.GetData("SELECT optype FROM global_wx_sharelog WHERE id = @id", HashObject.CreateWith("id", id)).GetInt("optype"));
            // Identical data still adds a new row with a higher id.
            Assert.True(log.AddLog(data) > id);
            // A fromid of 0 adds nothing and returns 0.
            Assert.Equal(0, log.AddLog(data.With("fromid", 0)));
        }
    }
}
