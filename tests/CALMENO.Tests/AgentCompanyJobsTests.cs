/*
 * Exercises the agent and company business layer against the live test database. Each test inserts
 * its own rows through Db.Core under fresh unique names, calls AgentManager, CompanyManager or
 * CustomerManager, and checks both the returned HashObject and rows read back by SQL. Several
 * calls update counters or status as they run, such as distribution counts and the daily address
 * limit. Asserts within a test therefore depend on the calls made before them and must keep their
 * order. Where a key is read with GetValue, the default is the opposite of the expected value, so
 * a missing key fails the assert.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALMENO.InnerBLL.BLL.Agent;
using CALMENO.InnerBLL.BLL.Customer;
using CALMENO.InnerBLL.Enum;
using CALMENO.Public;
using Xunit;

namespace CALMENO.Tests
{
    /// <summary>
    /// 经销商与分配规则、公司（星级、评分分配、ERP 接口）
    /// </summary>
    public class AgentCompanyJobsTests
    {
        /// <summary>
        /// Agent name and real name share one unique value. pactend is the contract end date: the
        /// far-future default keeps the agent in contract, and a past date gives an expired agent.
        /// Returns the new agentid.
        /// </summary>
        private static long NewAgent(string pactend = "2099-01-01") =>
            Db.Core.Insert("INSERT INTO global_agent (agentname, agentrealname, pactenddate) VALUES (@n, @n, @p)", HashObject.CreateWith("n", Db.Unique("ag")).With("p", pactend));

        /// <summary>
        /// When extra is non-empty it must be ", column" naming one column, and p must carry its
        /// value under "x". The "a", "n" and "r" keys are written onto p, or onto a new HashObject
        /// when p is null.
        /// </summary>
        private static long NewOp(long agentid, int roleid, string extra = "", HashObject p = null) =>
            Db.Core.Insert("INSERT INTO global_agent_op (agentid, username, userrealname, roleid" + extra + ") VALUES (@a, @n, @n, @r" + (extra == "" ? "" : ", @x") + ")",
                (p ?? new HashObject()).With("a", agentid).With("n", Db.Unique("op")).With("r", roleid));

        [Fact]
        public void DistributesSalersByPercentAndFirstSaler()
        {
            long agent = NewAgent();
            // Both ops have role 2, and only b is flagged as the first saler.
            long a = NewOp(agent, 2), b = NewOp(agent, 2, ", is_first_saler", HashObject.CreateWith("x", 1));
            // percenttype 0 rows give a 70% and b 30% of the saler share. The test expects exactly
            // 7 and 3 picks over ten calls, so the split must follow the ratio and not chance.
            Db.Core.ExecuteNonQuery("INSERT INTO global_agent_percent (userid, percenttype, ult_p) VALUES (@a, 0, 0.7), (@b, 0, 0.3)", HashObject.CreateWith("a", a).With("b", b));
            var picks = Enumerable.Range(0, 10).Select(i => AgentManager.AutoDistributeSalerByVersion(PercentType.Saler, agent)).ToList();
            Assert.Equal(7, picks.Count(u => u == a));
            Assert.Equal(3, picks.Count(u => u == b));
            // No percent rows of the Servicer type exist for this agent, so the expected pick is
            // 0.
            Assert.Equal(0, AgentManager.AutoDistributeSalerByVersion(PercentType.Servicer, agent));
            Assert.Equal(b, AgentManager.GetAgentFirstSaler(agent));
            Assert.Equal(0, AgentManager.GetAgentFirstSaler(-1));
            Assert.True(AgentManager.IsExsitAgent(agent));
            Assert.False(AgentManager.IsExsitAgent(-1));
            // With no global_agent_trust row the agent is expected to count as trusted. The row
            // inserted next, with service_trust 0, turns this off.
            Assert.True(AgentManager.AgentIsTrustService(agent));
            Db.Core.ExecuteNonQuery("INSERT INTO global_agent_trust (agentid, service_trust) VALUES (@a, 0)", HashObject.CreateWith("a", agent));
            Assert.False(AgentManager.AgentIsTrustService(agent));
            Assert.Equal(1, AgentManager.AutoDistributeCustomerToAgent());
        }

        [Fact]
        public void DistributesByIndustryAndByAddressLimits()
        {
            long agent = NewAgent();
            // group has role 8, and x and y are role-2 ops whose groupid points at group.
            long group = NewOp(agent, 8), x = NewOp(agent, 2, ", groupid", HashObject.CreateWith("x", group)), y = NewOp(agent, 2, ", groupid", HashObject.CreateWith("x", group));
            // industrys is a comma list: only x lists a second code ('11'), while group and y list
            // '10' alone.
            Db.Core.ExecuteNonQuery("INSERT INTO global_agent_industry_percent (userid, industrys, percent) VALUES (@g, '10', 1), (@x, '10,11', 0.5), (@y, '10', 0.5)",
                HashObject.CreateWith("g", group).With("x", x).With("y", y));
            // Four SJTX picks must each land on one of the three ops. The query below expects
            // their counts column to total 4, meaning one increment per pick.
            var picks = Enumerable.Range(0, 4).Select(i => AgentManager.AutoDistributeSalerByIndustry(Industry.SJTX, agent)).ToList();
            Assert.All(picks, p => Assert.Contains(p, new[] { group, x, y }));
            Assert.Equal(4, Db.Core.GetData("SELECT SUM(counts) AS n FROM global_agent_industry_percent WHERE userid IN (@g, @x, @y)",
                HashObject.CreateWith("g", group).With("x", x).With("y", y)).GetInt("n"));
            // The test expects JDSM to pick x alone and QXQP to pick nobody.
            Assert.Equal(x, AgentManager.AutoDistributeSalerByIndustry(Industry.JDSM, agent));
            Assert.Equal(0, AgentManager.AutoDistributeSalerByIndustry(Industry.QXQP, agent));

            string area = Db.Unique("省");
            // percent 1 with max_day_count 1 allows a single distribution per day for this area.
            Db.Core.ExecuteNonQuery("INSERT INTO global_agent_auto_address (agentid, address, percent, max_day_count) VALUES (@a, @area, 1, 1)", HashObject.CreateWith("a", agent).With("area", area));
            // The row's address is only the province part, yet a longer address starting with it
            // still matches. The repeat call gets 0 because the daily limit of 1 is used up.
            Assert.Equal(agent, AgentManager.LoadAgentByAdrressSet(area + "某市"));
            Assert.Equal(0, AgentManager.LoadAgentByAdrressSet(area + "某市"));
            Assert.Equal(0, AgentManager.LoadAgentByAdrressSet("无此地区"));
            //同一地区两家：按已分配数与比例轮流
            string shared = Db.Unique("省");
            long heavy = NewAgent(), light = NewAgent();
            Db.Core.ExecuteNonQuery("INSERT INTO global_agent_auto_address (agentid, address, percent) VALUES (@h, @area, 0.7), (@l, @area, 0.3)", HashObject.CreateWith("h", heavy).With("l", light).With("area", shared));
            // Expected order: heavy first, then light, from the same address twice.
            Assert.Equal(new[] { heavy, light }, new[] { AgentManager.LoadAgentByAdrressSet(shared + "某市"), AgentManager.LoadAgentByAdrressSet(shared + "某市") });
            Db.Core.ExecuteNonQuery("INSERT INTO global_agent_domain (agentid, domain) VALUES (@a, 'agent.localhost')", HashObject.CreateWith("a", agent));
            Assert.Equal("agent.localhost", AgentManager.LoadAgentDomain(agent));
            // An unknown agent gives an empty string, not null.
            Assert.Equal("", AgentManager.LoadAgentDomain(-1));
        }

        [Fact]
        public void AgentAndPromoterApplications()
        {
            // Fresh openid and mobile, so no earlier application matches them.
            string openid = Db.Unique("wx"), mobile = CustomerJobsTests.NewMobile();
            AgentManager am = new AgentManager();
            Assert.False(AgentManager.ValidateAgentApply(openid).GetValue("isExist", true));
            HashObject apply = am.AgentApply(openid, "wxacc", "代理公司", "赵六", "888", mobile, "", 0);
            Assert.True(apply.GetValue("success", false));
            Assert.Equal("您的申请信息正在审核中", AgentManager.ValidateAgentApply(openid).GetString("msg"));
            // An empty openid with the mobile finds the same pending application.
            Assert.Equal("您的申请信息正在审核中", AgentManager.ValidateAgentApply("", mobile).GetString("msg"));
            Assert.True(am.AgentApplyExtendSave(apply.GetLong("applyid"), "新公司", "赵六", "999").GetValue("success", false));
            // A nonexistent applyid must fail.
            Assert.False(am.AgentApplyExtendSave(-1, "", "", "").GetValue("success", true));

            Assert.False(AgentManager.ValidatePromoterApply(openid).GetValue("isExist", true));
            // Uses the same openid and mobile as the agent application above.
            HashObject promoter = am.PromoterApply(openid, "wxacc", "推广员", mobile, 2);
            Assert.True(promoter.GetValue("success", false));
            Assert.Equal("您已经拥有推广员账户,请直接绑定", AgentManager.ValidatePromoterApply("", mobile).GetString("msg"));
            // The new promoter account is expected under agentid 1.
            Assert.Equal(1, Db.Core.GetData("SELECT agentid FROM global_agent_op WHERE userid = @u", HashObject.CreateWith("u", promoter.GetLong("promoterid"))).GetLong("agentid"));
            // Once the promoter account exists, the same openid gets the existing-agent message
            // instead of the pending one seen earlier.
            Assert.Equal("您已经是代理商，请直接绑定", AgentManager.ValidateAgentApply(openid).GetString("msg"));

            long expired = NewAgent("2000-01-01"), agent = NewAgent();
            string agentname = Db.Core.GetData("SELECT agentname FROM global_agent WHERE agentid = @a", HashObject.CreateWith("a", agent)).GetString("agentname");
            // The stored password is the CreateMD5Password hash of "secret", so AgentValidate must
            // hash the plain text before comparing.
            long op = NewOp(agent, 5, ", password", HashObject.CreateWith("x", CALMENO.Public.Crypt.CreateMD5Password("secret")));
            string username = Db.Core.GetData("SELECT username FROM global_agent_op WHERE userid = @u", HashObject.CreateWith("u", op)).GetString("username");
            Assert.Equal("账户或者密码错误！", am.AgentValidate(agentname, username, "wrong", openid, "").GetString("msg"));
            HashObject ok = am.AgentValidate(agentname, username, "secret", openid, "wxacc");
            Assert.True(ok.GetValue("success", false));
            // A successful login returns a code that is also saved as the op's validate_code.
            Assert.Equal(ok.GetString("code"), Db.Core.GetData("SELECT validate_code FROM global_agent_op WHERE userid = @u", HashObject.CreateWith("u", op)).GetString("validate_code"));
            // Moving the op under the expired agent keeps the same credentials but must now hit
            // the contract check.
            Db.Core.ExecuteNonQuery("UPDATE global_agent_op SET agentid = @e WHERE userid = @u", HashObject.CreateWith("e", expired).With("u", op));
            string expiredname = Db.Core.GetData("SELECT agentname FROM global_agent WHERE agentid = @a", HashObject.CreateWith("a", expired)).GetString("agentname");
            Assert.Equal("您的代理合同已过期，如需续约，请联系您的客服！", am.AgentValidate(expiredname, username, "secret", openid, "").GetString("msg"));
        }

        [Fact]
        public void LoadSalerInfo_FromReservePromoteCodeOrUser()
        {
            long agent = NewAgent();
            // boss (role 2, cannormal) becomes saler's higher_up through the update below.
            long boss = NewOp(agent, 2, ", cannormal", HashObject.CreateWith("x", 1));
            long saler = NewOp(agent, 3, ", canformal", HashObject.CreateWith("x", 1));
            Db.Core.ExecuteNonQuery("UPDATE global_agent_op SET higher_up = @b WHERE userid = @s", HashObject.CreateWith("b", boss).With("s", saler));
            string mobile = CustomerJobsTests.NewMobile();
            // The reservation ties the mobile to saler, with fromcustomer 77.
            Db.Core.ExecuteNonQuery("INSERT INTO global_company_reserve (cellphone, userid, fromcustomer) VALUES (@m, @s, 77)", HashObject.CreateWith("m", mobile).With("s", saler));

            // A mobile lookup resolves through the reservation. agentid comes from saler,
            // fromcustomer from the reservation row, and the h_ fields describe saler's superior,
            // boss.
            HashObject reserve = AgentManager.LoadSalerInfo(mobile, "", 0);
            Assert.Equal(agent, reserve.GetLong("agentid"));
            Assert.Equal(77, reserve.GetLong("fromcustomer"));
            Assert.True(reserve.GetValue("isservice", false));
            Assert.True(reserve.GetValue("h_issaler", false));
            Assert.Equal(boss, reserve.GetLong("h_userid"));

            // In the promote code "55_" + boss, the test expects 55 as fromcustomer and boss as a
            // saler.
            HashObject code = AgentManager.LoadSalerInfo("", "55_" + boss, 0);
            Assert.True(code.GetValue("issaler", false));
            Assert.Equal(55, code.GetLong("fromcustomer"));
            // Unknown mobiles and unknown user ids both give agentid -1.
            Assert.Equal(-1, AgentManager.LoadSalerInfo(CustomerJobsTests.NewMobile(), "", 0).GetLong("agentid"));
            Assert.Equal(-1, AgentManager.LoadSalerInfo(-1).GetLong("agentid"));
            Assert.True(AgentManager.LoadSalerInfo(saler).GetValue("h_issaler", false));
        }

        [Fact]
        public void ErpInterface_AnswersErrorsAndCallsStandIn()
        {
            // The parameter check comes first: no companyid, then no productversion for
            // change_version. A company created without registration is reported as having no
            // partition.
            Assert.Equal("客户帐套ID参数未正确传递！", CompanyManager.DoErpInterfaceByType(ErpInterface.clear_cache, new HashObject()).GetString("message"));
            Assert.Equal("客户需要切换的进销存版本号未正确传递！", CompanyManager.DoErpInterfaceByType(ErpInterface.change_version, HashObject.CreateWith("companyid", 1)).GetString("message"));
            Assert.Equal("没找到客户所属分区！", CompanyManager.DoErpInterfaceByType(ErpInterface.clear_cache, HashObject.CreateWith("companyid", Db.NewCompany())).GetString("message"));

            // Registering through PublicCustomerRegister is expected to assign the company to
            // shard 1, which the ERP call needs.
            long cid = new CustomerManager().PublicCustomerRegister(HashObject.CreateWith("cellphone", CustomerJobsTests.NewMobile()).With("password", "p")).GetLong("companyid");
            Assert.Equal(1, CompanyManager.GetCompanyShardid(cid));
            HashObject ret = CompanyManager.DoErpInterfaceByType(ErpInterface.change_version, HashObject.CreateWith("companyid", cid).With("productversion", 2));
            Assert.True(ret.GetValue("success", false), ret.GetString("message"));
            // data holds the HashObject built for the ERP call, whose method here is
            // "change_version_config".
            Assert.Equal("change_version_config", ret.GetValue<HashObject>("data", null).GetString("method"));
        }

        [Fact]
        public void StarsScoresAndScoreDistribution()
        {
            long cid = Db.NewCompany();
            // A company without orders gives false.
            Assert.False(CompanyManager.ComputeCustomerStars(cid));
            // Two orders with status 10 total 6000, plus a 90000 order with status 9. The test
            // expects three stars from these rows.
            Db.Core.ExecuteNonQuery("INSERT INTO global_companyorder (companyid, customermoney, status) VALUES (@c, 4000, 10), (@c, 2000, 10), (@c, 90000, 9)", HashObject.CreateWith("c", cid));
            Assert.True(CompanyManager.ComputeCustomerStars(cid));
            Assert.Equal(3, new CustomerManager().GetAllInfo(cid).GetInt("stars"));

            // A random industry value keeps score rows from other runs from matching.
            string industry = new Random().Next(1000, 99999).ToString();
            CompanyManager.AddColumnScore("industry", industry, 70);
            // A keyword row: val_name is a comma list, and is_keywords 1 makes it match by keyword
            // rather than by whole value.
            Db.Core.ExecuteNonQuery("INSERT INTO global_register_column_score (col_name, val_name, score, is_keywords) VALUES ('fromhostsearchwords', '进销存,非免费', 5, 1)", null);
            Assert.Equal(70, CompanyManager.GetCompanyColumnScore("industry", industry));
            // The Like variant still finds the value when it is embedded in longer text.
            Assert.Equal(70, CompanyManager.GetLikeCompanyColumnScore("industry", "x" + industry + "y"));
            Assert.Equal(5, CompanyManager.GetCompanyColumnKeywordsScore("fromhostsearchwords", "进销存软件"));
            // Text that also contains "免费" is expected to score 1 rather than 5.
            Assert.Equal(1, CompanyManager.GetCompanyColumnKeywordsScore("fromhostsearchwords", "免费进销存"));

            // servicer is a role-3 op under agent 0, enrolled for distribute_type 2 on the next
            // line.
            long servicer = NewOp(0, 3);
            Db.Core.ExecuteNonQuery("INSERT INTO global_register_distribute (userid, distribute_type) VALUES (@u, 2)", HashObject.CreateWith("u", servicer));
            HashObject high = CompanyManager.AutoDistributeCompany(HashObject.CreateWith("industry", industry));
            // An industry worth 70 is expected to give a total of 72, and the company goes to a
            // role-3 op.
            Assert.Equal(72, high.GetInt("score"));
            Assert.Equal(3, Db.Core.GetData("SELECT roleid FROM global_agent_op WHERE userid = @u", HashObject.CreateWith("u", high.GetLong("userid"))).GetInt("roleid"));
            HashObject low = CompanyManager.AutoDistributeCompany(HashObject.CreateWith("companyrealname", "小店"));
            // A name-only registration is expected to score 3 and go to nobody (userid 0), and an
            // empty one to score 0.
            Assert.Equal(3, low.GetInt("score"));
            Assert.Equal(0, low.GetLong("userid"));
            Assert.Equal(0, CompanyManager.AutoDistributeCompany(new HashObject()).GetInt("score"));

            long agent = NewAgent(), s1 = NewOp(agent, 2), s2 = NewOp(agent, 2);
            // Both salers are at level 2 with saturation 10. s2 carries the 0.8 share and s1 0.2.
            Db.Core.ExecuteNonQuery("INSERT INTO global_register_distribute (userid, level, percent, saturation) VALUES (@a, 2, 0.2, 10), (@b, 2, 0.8, 10)", HashObject.CreateWith("a", s1).With("b", s2));
            // A register_score of 40 is expected to reach s2, and a score of 0 no one.
            Assert.Equal(s2, CompanyManager.AutoDistributeByLevelPercent(HashObject.CreateWith("register_score", 40), agent).GetLong("userid"));
            Assert.Equal(0, CompanyManager.AutoDistributeByLevelPercent(HashObject.CreateWith("register_score", 0), agent).GetLong("userid"));

            HashObject b2c = CompanyManager.GetNew2B2C(LkVersion.Integration_Strengthen, YesOrNo.No, YesOrNo.No);
            Assert.Equal((int)BaseServiceFlag.B2C_Ult, b2c.GetInt("b2c_version"));
            Assert.Equal(0, b2c.GetInt("b2b_has"));
            Assert.Equal(3, b2c.GetInt("b2c_usercount"));
            Assert.Equal(BaseServiceFlag.ERP_Prof, CompanyManager.GetNewProductVersion(LkVersion.Integration_Standard, BaseServiceFlag.ERP_Prof));

            // A pending level-modify row with aduit_type 1, which the cancel call is expected to
            // move to aduit_status 4.
            Db.Core.ExecuteNonQuery("INSERT INTO global_company_level_modify (companyid, aduit_type) VALUES (@c, 1)", HashObject.CreateWith("c", cid));
            CompanyManager.CancelCustomerModify(cid, "客户已登录");
            Assert.Equal(4, Db.Core.GetData("SELECT aduit_status FROM global_company_level_modify WHERE companyid = @c", HashObject.CreateWith("c", cid)).GetInt("aduit_status"));
        }
    }
}
