-- 注册评分与注册分配（CompanyManager）
-- table: global_register_distribute
-- name: level_percent_list
SELECT o.userid, o.groupid, o.roleid, d.percent, d.saturation FROM global_register_distribute d INNER JOIN global_agent_op o ON d.userid = o.userid
WHERE d.level = #level AND d.distribute_type = @distribute_type AND o.agentid = @agentid AND o.roleid IN (#roleids) AND o.is_locked = 0 AND o.is_forbidden = 0;
-- name: level_customer_count_list
SELECT c.salerid AS userid, SUM(c.register_score > @min AND c.register_score <= @max) AS customer_count, COUNT(*) AS customer_total_count
FROM global_company c INNER JOIN global_agent_op o ON c.salerid = o.userid
WHERE o.agentid = @agentid AND o.roleid IN (#roleids) GROUP BY c.salerid;
-- name: update_distribute_count
UPDATE global_register_distribute SET distribute_count = distribute_count + 1 WHERE userid = @userid AND level = #level;
-- name: get_company_info
SELECT c.*, e.indurstry, e.business, e.staff_size, e.manage_busniness, e.difficult_point FROM global_company c
LEFT JOIN global_company_extend e ON c.companyid = e.companyid WHERE c.companyid = @companyid;
-- name: get_company_column_score
SELECT score FROM global_register_column_score WHERE col_name = @col_name AND val_name = @val_name AND is_keywords = 0 LIMIT 1;
-- name: get_like_company_column_score
SELECT score FROM global_register_column_score WHERE col_name = @col_name AND is_keywords = 0 AND @val_name LIKE CONCAT('%', val_name, '%') ORDER BY score DESC LIMIT 1;
-- name: get_company_column_keywords_score
SELECT val_name, score FROM global_register_column_score WHERE col_name = @col_name AND is_keywords = 1 ORDER BY score DESC;
-- name: add_column_score
INSERT INTO global_register_column_score (col_name, val_name, score) VALUES (@col_name, @val_name, @score);
-- name: get_servicer_and_manager_list
SELECT o.userid, (SELECT COUNT(*) FROM global_company c WHERE c.serviceid = o.userid AND c.is_register_for_service = 1 AND c.addtime >= CURDATE()) AS total
FROM global_register_distribute d INNER JOIN global_agent_op o ON d.userid = o.userid
WHERE d.distribute_type = #distribute_type AND o.roleid IN (#roleids) AND o.is_locked = 0 AND o.is_forbidden = 0;
