-- 订单表（OrderManager.UpdateOrder、订单执行）
-- name: canclecompanyoldorder
UPDATE global_companyorder SET status = 9 WHERE companyid = @companyid AND status IN (1, 2, 3, 4);
