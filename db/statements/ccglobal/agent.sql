-- 经销商（AgentManager、Eqishow）
-- table: global_agent
-- name: get_agent_apply_info_by_openid
SELECT * FROM global_agent_apply WHERE openid = @openid ORDER BY applyid DESC LIMIT 1;
-- name: is_agent_exsit
SELECT COUNT(*) AS counts FROM global_agent WHERE agentid = @agentid AND flag = 0;
-- name: load_agent_domain
SELECT domain FROM global_agent_domain WHERE agentid = @agentid ORDER BY id LIMIT 1;
-- name: load_agent_auto_set
SELECT s.* FROM global_agent_auto_address s INNER JOIN global_agent a ON s.agentid = a.agentid
WHERE a.flag = 0 AND @area LIKE CONCAT(s.address, '%') ORDER BY s.id;
-- name: update_agent_auto_address
UPDATE global_agent_auto_address SET count_for_day = @count_for_day, count_for_week = @count_for_week, count_for_month = @count_for_month,
  count_for_total = @count_for_total, last_distribute_time = @last_distribute_time WHERE id = @id;
-- name: get_user_agent_info
SELECT o.userid, o.agentid, a.agentname FROM global_agent_op o INNER JOIN global_agent a ON o.agentid = a.agentid WHERE o.userid = @userid;
-- name: add_agent_op
INSERT INTO global_agent_op (agentid, username, userrealname, password, roleid, tel, modifytime, openid, weixin_account, higher_up)
VALUES (@agentid, @username, @userrealname, @pwd, 16, @tel, @modifytime, @openid, @weixin_account, @higher_up);
SELECT LAST_INSERT_ID();
-- name: validate_agent_apply_first
SELECT COUNT(*) AS counts FROM global_agent_op WHERE #where1;
-- name: validate_agent_apply_second
SELECT COUNT(*) AS counts, (SELECT apply_result FROM global_agent_apply WHERE #where2 ORDER BY applyid DESC LIMIT 1) AS apply_result
FROM global_agent_apply WHERE #where2;
-- name: add_agent_apply
INSERT INTO global_agent_apply (userid, openid, weixin_account, cellphone, contactor, company, QQ, apply_result, from_type, clientip, fromhost,
  fromhostkeywords, fromurl, area_country, area_province, area, carriers)
VALUES (@userid, @openid, @weixin_account, @cellphone, @contactor, @company, @QQ, @apply_result, @from_type, @clientip, @fromhost,
  @fromhostkeywords, @fromurl, @area_country, @area_province, @area, @carriers);
SELECT LAST_INSERT_ID();
-- name: update_agent_apply
UPDATE global_agent_apply SET contactor = @contactor, company = @company, QQ = @QQ WHERE applyid = @applyid;
-- name: agent_validate
SELECT o.userid, o.su, o.is_forbidden, o.is_locked, a.pactenddate, a.flag FROM global_agent_op o INNER JOIN global_agent a ON o.agentid = a.agentid
WHERE a.agentname = @agentname AND o.username = @username AND o.password = @pwd;
-- name: update_user_for_weixin
UPDATE global_agent_op SET openid = @openid, weixin_account = @weixin_account, validate_code = @validate_code WHERE userid = @userid;
-- name: load_customer_reserve
SELECT o.userid, o.su, o.roleid, o.agentid, o.is_forbidden, o.is_locked, o.cannormal, o.canformal, a.pactenddate, a.flag, r.fromcustomer,
  h.userid AS h_userid, h.agentid AS h_agentid, h.is_forbidden AS h_is_forbidden, h.is_locked AS h_is_locked, h.cannormal AS h_cannormal, h.canformal AS h_canformal
FROM global_company_reserve r
INNER JOIN global_agent_op o ON r.userid = o.userid
INNER JOIN global_agent a ON o.agentid = a.agentid
LEFT JOIN global_agent_op h ON o.higher_up = h.userid
WHERE r.cellphone = @cellphone AND r.is_register = 0 ORDER BY r.id DESC LIMIT 1;
-- name: load_user_info
SELECT o.userid, o.su, o.roleid, o.agentid, o.is_forbidden, o.is_locked, o.cannormal, o.canformal, a.pactenddate, a.flag,
  h.userid AS h_userid, h.agentid AS h_agentid, h.is_forbidden AS h_is_forbidden, h.is_locked AS h_is_locked, h.cannormal AS h_cannormal, h.canformal AS h_canformal
FROM global_agent_op o
INNER JOIN global_agent a ON o.agentid = a.agentid
LEFT JOIN global_agent_op h ON o.higher_up = h.userid
WHERE o.userid = @userid;
-- name: load_higher_promoter_info
SELECT o.userid, o.agentid, o.roleid, h.userid AS h_userid, h.roleid AS h_roleid, h.agentid AS h_agentid
FROM global_agent_op o LEFT JOIN global_agent_op h ON o.higher_up = h.userid
WHERE o.userid = @userid;
-- name: add_distribute_log
INSERT INTO global_company_distribute_log (companyid, userid, distribute_type, des, modifytime) VALUES (@companyid, @userid, @distribute_type, @des, @modifytime);
-- name: load_agent_first_saler
SELECT userid FROM global_agent_op WHERE agentid = @agentid AND roleid = @roleid AND is_locked = 0 AND is_forbidden = 0
ORDER BY is_first_saler DESC, userid LIMIT 1;
-- name: load_ka_percent_by_agent
SELECT o.userid, o.groupid, o.roleid, p.ult_p, p.ult_c FROM global_agent_percent p INNER JOIN global_agent_op o ON p.userid = o.userid
WHERE o.agentid = @agentid AND p.percenttype = 2 AND o.is_locked = 0 AND o.is_forbidden = 0 ORDER BY o.userid;
-- name: load_percent_by_agent
SELECT o.userid, o.groupid, o.roleid, p.ult_p, p.ult_c FROM global_agent_percent p INNER JOIN global_agent_op o ON p.userid = o.userid
WHERE o.agentid = @agentid AND p.percenttype = @percenttype AND o.roleid IN (#roleids) AND o.is_locked = 0 AND o.is_forbidden = 0 ORDER BY o.userid;
-- name: update_saler_distribute_count
UPDATE global_agent_percent SET ult_c = ult_c + 1 WHERE userid = @userid;
-- name: load_saler_industry_percent_by_agent
SELECT o.userid, o.groupid, o.roleid, i.industrys, i.percent, i.counts FROM global_agent_industry_percent i INNER JOIN global_agent_op o ON i.userid = o.userid
WHERE o.agentid = @agentid AND o.is_locked = 0 AND o.is_forbidden = 0 ORDER BY o.userid;
-- name: update_industry_distribute_count
UPDATE global_agent_industry_percent SET counts = counts + 1 WHERE userid = @userid;
-- name: load_group_current_date_counts
SELECT o.groupid AS userid, COUNT(*) AS counts FROM global_company_distribute_log l INNER JOIN global_agent_op o ON l.userid = o.userid
WHERE o.groupid IN (#ids) AND l.des = @des AND l.modifytime >= CURDATE() GROUP BY o.groupid;
-- name: load_salers_current_date_counts
SELECT userid, COUNT(*) AS counts FROM global_company_distribute_log WHERE userid IN (#ids) AND des = @des AND modifytime >= CURDATE() GROUP BY userid;
-- name: load_agent_percent
SELECT a.agentid, a.percent, a.distribut_count AS customer_count FROM global_agent a WHERE a.flag = 0 AND a.percent > 0 ORDER BY a.agentid;
-- name: agent_is_trust_service
SELECT COUNT(*) AS counts FROM global_agent_trust WHERE agentid = @agentid AND service_trust = 0;
