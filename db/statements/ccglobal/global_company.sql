-- 客户公司（CustomerManager、CompanyManager、PayCustomerManager）
-- name: sing_use_info
UPDATE global_company SET use_type = @use_type, use_supportid = @supportid, use_userid = @userid, use_remark = @remark, use_modifytime = @modifytime
WHERE companyid = @companyid;
-- name: getone
SELECT * FROM global_company WHERE companyid = @companyid;
-- name: getcompanyshardid
SELECT shardid FROM global_company_shard WHERE companyid = @companyid;
-- name: for_register_has_agent_by_agentid
SELECT agentid FROM global_agent WHERE agentid = @agentid;
-- name: create_company
INSERT INTO global_company (companyname, companyrealname, cellphone, contacts, telephone, qq, email, isexp, scale, drpusercount, industry, ifinit, regtype,
  register_type, is_for_free, fromhost, fromurl, fromhostkeywords, fromhostsearchwords, sourceflag, follow_type, nextfollowtime, active_space, addtime,
  lastlogindate, expiredate, customerlevel, customertype, parentid, agentid, salerid, serviceid, promoterid, fromcustomer, service_exclusive,
  is_register_for_service, area_country, area_province, area, carriers, register_score, isnewversion, lk_version, productversion, register_version,
  hascrmoa, usercount, ediusercount, b2b_has, b2b_version, b2b_expiredate, b2c_has, b2c_usercount, b2c_version, b2c_expiredate)
VALUES (@adminname, @companyrealname, @cellphone, @contacts, @telephone, IFNULL(@qq, ''), @email, @isexp, @scale, @drpusercount, @industry, @ifinit, @regtype,
  IFNULL(@register_type, 0), @is_for_free, @fromhost, @fromurl, @fromhostkeywords, @fromhostsearchwords, @sourceflag, @follow_type, @nextfollowtime, IFNULL(@active_space, 0), @addtime,
  @lastlogindate, @expiredate, @customerlevel, @customertype, IFNULL(@parentid, 0), @agentid, @salerid, @serviceid, @promoterid, @fromcustomer, @service_exclusive,
  IFNULL(@is_register_for_service, 0), IFNULL(@area_country, ''), IFNULL(@area_province, ''), IFNULL(@area, ''), IFNULL(@carriers, ''), @register_score, @isnewversion, @lk_version, @productversion, @register_version,
  @hascrmoa, @usercount, @ediusercount, @b2b_has, @b2b_version, @b2b_expiredate, @b2c_has, @b2c_usercount, @b2c_version, @b2c_expiredate);
SELECT LAST_INSERT_ID();
-- name: for_register_add_company_shard
INSERT INTO global_company_shard (companyid, shardid) VALUES (@profileid, @shardid);
-- name: for_register_company_reserve_sign
UPDATE global_company_reserve SET is_register = 1, companyid = @profileid WHERE cellphone = @cellphone AND is_register = 0;
-- name: for_register_company_potential_sign
UPDATE global_ka SET is_register = 1, companyid = @profileid WHERE cellphone = @cellphone AND is_register = 0;
-- name: for_register_add_default_contactor
INSERT INTO global_company_contact (companyid, contacter, position, cellphone, is_default) VALUES (@companyid, @contacter, @position, @cellphone, @is_default);
-- name: for_register_add_extends
INSERT INTO global_company_extend (companyid, indurstry, business, staff_size, is_manage_kc, is_manage_dmd, is_manage_xs, is_manage_cg, is_manage_cw, is_manage_wlz,
  is_manage_hy, is_manage_sc, is_manage_ydbg, is_manage_xswq, is_manage_sc_2c, is_manage_jxs_kc, is_manage_jxs_xs, manage_busniness, difficult_point, register_score)
VALUES (@companyid, @indurstry, @business, @staff_size, @is_manage_kc, @is_manage_dmd, @is_manage_xs, @is_manage_cg, @is_manage_cw, @is_manage_wlz,
  @is_manage_hy, @is_manage_sc, @is_manage_ydbg, @is_manage_xswq, @is_manage_sc_2c, @is_manage_jxs_kc, @is_manage_jxs_xs, @manage_busniness, @difficult_point, @register_score);
-- name: delete_company_by_id
DELETE FROM global_company_contact WHERE companyid = @companyid;
DELETE FROM global_company_extend WHERE companyid = @companyid;
DELETE FROM global_company_domain WHERE companyid = @companyid;
DELETE FROM global_company_shard WHERE companyid = @companyid;
DELETE FROM global_company WHERE companyid = @companyid;
-- name: add_agent_distribut_count
UPDATE global_agent SET distribut_count = distribut_count + 1 WHERE agentid = @agentid;
-- name: compute_customer_total_money
SELECT SUM(customermoney) AS totalmoney FROM global_companyorder WHERE companyid = @companyid AND status = 10;
-- name: get_min_star
SELECT id FROM global_customer_star WHERE min_money <= @totalmoney ORDER BY min_money DESC LIMIT 1;
-- name: update_customer_star
UPDATE global_company SET stars = @stars WHERE companyid = @companyid;
-- name: cance_customer_modify
UPDATE global_company_level_modify SET aduit_status = 4, aduitremark = @aduitremark WHERE companyid = @companyid AND aduit_status = 0;
-- name: getpromoter
SELECT c.promoterid, o.su, o.higher_up FROM global_company c INNER JOIN global_agent_op o ON c.promoterid = o.userid WHERE c.companyid = @companyid;
-- name: getcompanyusers
SELECT c.salerid, s.groupid, s.roleid, c.serviceid, c.agent_trust, c.is_register_for_service AS type
FROM global_company c LEFT JOIN global_agent_op s ON c.salerid = s.userid WHERE c.companyid = @companyid;
