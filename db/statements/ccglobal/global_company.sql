-- 客户公司（CustomerManager、CompanyManager、PayCustomerManager）
-- name: sing_use_info
UPDATE global_company SET use_type = @use_type, use_supportid = @supportid, use_userid = @userid, use_remark = @remark, use_modifytime = @modifytime
WHERE companyid = @companyid;
