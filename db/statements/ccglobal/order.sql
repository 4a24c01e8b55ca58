-- 订单（OrderManager）；UpdateByWhere 写支付记录
-- table: global_companyorder_pay
-- name: load_one_order
SELECT o.*, c.is_filiale, c.agent_trust, a.preinmoney, a.lk_percent FROM global_companyorder o
LEFT JOIN global_company c ON o.companyid = c.companyid LEFT JOIN global_agent a ON o.agentid = a.agentid
WHERE o.orderid = @orderid;
-- name: load_order_details
SELECT d.*, i.product_name, i.product_flag, i.deal_type, t.flag AS type_flag,
  i.buy_back_url, i.buy_back_url_type, i.renew_back_url, i.renew_back_url_type, i.upgrade_back_url, i.upgrade_back_url_type
FROM global_companyorder_detail d INNER JOIN product_info i ON d.product_id = i.productid INNER JOIN product_type t ON i.typeid = t.typeid
WHERE d.orderid = @orderid ORDER BY d.orderdetailid;
-- name: load_order_pay
SELECT * FROM global_companyorder_pay WHERE orderid = @orderid ORDER BY status = 2 DESC, id DESC LIMIT 1;
-- name: insert_order
INSERT INTO global_companyorder (orderid, companyid, ordertype, optype, status, paytype, discount, discountmoney, customermoney, customercutoff, totalmoney, cutoffmoney,
  promoter_money, up_promoter_money, agentid, opid, opname, is_old_pay, is_for_franchiser, addexpire, createtime, paytime, oldexpiredate, recevier, cellphone, address, zipcode, remark)
VALUES (@orderid, @companyid, @ordertype, @optype, IFNULL(@status, 1), IFNULL(@paytype, 0), @discount, @discountmoney, @customermoney, @customercutoff, @totalmoney, @cutoffmoney,
  @promoter_money, @up_promoter_money, @agentid, IFNULL(@opid, 0), IFNULL(@opname, ''), IFNULL(@is_old_pay, 0), @is_for_franchiser, @addexpire, @createtime, @paytime, @oldexpiredate, @recevier, @cellphone, @address, @zipcode, @remark);
INSERT INTO global_companyorder_pay (orderid, paytype, money, status) VALUES (@orderid, IFNULL(@paytype, 0), @totalmoney, 0);
-- name: insert_order_have_expiredate
INSERT INTO global_companyorder (orderid, companyid, ordertype, optype, status, paytype, discount, discountmoney, customermoney, customercutoff, totalmoney, cutoffmoney,
  promoter_money, up_promoter_money, agentid, opid, opname, is_old_pay, is_for_franchiser, addexpire, createtime, paytime, oldexpiredate, newexpiredate, recevier, cellphone, address, zipcode, remark)
VALUES (@orderid, @companyid, @ordertype, @optype, IFNULL(@status, 1), IFNULL(@paytype, 0), @discount, @discountmoney, @customermoney, @customercutoff, @totalmoney, @cutoffmoney,
  @promoter_money, @up_promoter_money, @agentid, IFNULL(@opid, 0), IFNULL(@opname, ''), IFNULL(@is_old_pay, 0), @is_for_franchiser, @addexpire, @createtime, @paytime, @oldexpiredate, @expiredate, @recevier, @cellphone, @address, @zipcode, @remark);
INSERT INTO global_companyorder_pay (orderid, paytype, money, status) VALUES (@orderid, IFNULL(@paytype, 0), @totalmoney, 0);
-- name: insert_order_detail
INSERT INTO global_companyorder_detail (orderid, priceid, product_id, typeid, oldpriceid, scale, years, qty, totalmoney, sendflag)
SELECT @orderid, p.priceid, p.productid, i.typeid, IFNULL(@oldpriceid, 0), p.scale, p.years, @qty, @totalmoney, @sendflag
FROM product_price p INNER JOIN product_info i ON p.productid = i.productid WHERE p.priceid = @priceid;
SELECT LAST_INSERT_ID();
-- name: update_order_detail_backflag
UPDATE global_companyorder_detail SET backflag = @backflag, ModifyTime = @ModifyTime WHERE orderdetailid = @orderdetailid;
-- name: update_order_detail_sendflag
UPDATE global_companyorder_detail SET sendflag = @sendflag WHERE orderdetailid = @id;
-- name: delete_unuse_order_pay
DELETE FROM global_companyorder_pay WHERE orderid = @orderid AND id <> @id AND status <> @status;
-- name: load_orders_by_customer
SELECT * FROM global_companyorder WHERE companyid = @companyid AND optype = @optype ORDER BY createtime DESC;
-- name: load_sum_orders_by_customer
SELECT COUNT(*) AS counts, IFNULL(SUM(customermoney), 0) AS summoney, IFNULL(SUM(CASE WHEN status = 10 THEN customermoney ELSE 0 END), 0) AS paymoney
FROM global_companyorder WHERE companyid = @companyid AND optype = @optype;
-- name: get_customer_unfinish_order_count
SELECT COUNT(*) AS counts FROM global_companyorder WHERE companyid = @companyid AND ordertype <> @type AND status NOT IN (@status1, @status2, @status3);
-- name: load_order_detail_price_and_discount
SELECT d.orderdetailid, d.totalmoney, d.qty * p.agent_discount AS agent_discount FROM global_companyorder_detail d INNER JOIN product_price p ON d.priceid = p.priceid
WHERE d.orderid = @orderid;
-- name: parent_agent_rebate
INSERT INTO global_agent_rebate (agentid, orderid, rebate, remianmoney, opid, oprealname, remark, modifytime)
VALUES (@agentid, @orderid, @rebate, @remianmoney, @opid, @oprealname, @remark, @modifytime);
UPDATE global_agent SET preinmoney = @remianmoney WHERE agentid = @agentid;
-- name: modify_company_agent_trust
UPDATE global_company SET salerid = @salerid WHERE companyid = @companyid;
-- name: load_parent_agent_info
SELECT a.agentid, a.agentrealname, a.discount AS order_discount, p.agentid AS p_agentid, p.agentrealname AS p_agentrealname, p.discount AS p_discount, p.preinmoney AS p_preinmoney,
  pp.agentid AS pp_agentid, pp.discount AS pp_discount, pp.preinmoney AS pp_preinmoney
FROM global_companyorder o INNER JOIN global_agent a ON o.agentid = a.agentid
LEFT JOIN global_agent p ON a.parentid = p.agentid LEFT JOIN global_agent pp ON p.parentid = pp.agentid
WHERE o.orderid = @orderid;
-- name: get_agent_op
SELECT userid, agentid, balance FROM global_agent_op WHERE userid = @userid;
-- name: promoter_percentage
INSERT INTO global_agent_op_percentage (agentid, userid, orderid, money, remianmoney, paytype, opid, oprealname, modifytime)
VALUES (@agentid, @userid, @orderid, @money, @remianmoney, @paytype, @opid, @oprealname, @modifytime);
UPDATE global_agent_op SET balance = @remianmoney WHERE userid = @userid;
-- name: write_order_users
REPLACE INTO global_companyorder_users (orderid, salerid, groupid, serviceid, signingid) VALUES (@orderid, @salerid, @groupid, @serviceid, @signingid);
-- name: load_price_for_upgrade
SELECT * FROM product_price WHERE productid IN (SELECT productid FROM product_price WHERE priceid IN (#productids)) ORDER BY productid, scale, years;
-- name: load_lottery_condition_bycompany
SELECT COUNT(*) AS counts, IFNULL(SUM(customermoney), 0) AS money FROM global_companyorder
WHERE companyid = @companyid AND status = 10 AND paytime >= @begin AND paytime < @end;
-- name: load_order_toformal_product_count
SELECT COUNT(*) AS counts FROM global_companyorder_detail d INNER JOIN product_info i ON d.product_id = i.productid
WHERE d.orderid = @orderid AND i.toformal = @toformal;
