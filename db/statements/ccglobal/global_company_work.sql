-- 需求推送禅道（ZenTaoManager）
-- table: global_company_work
-- name: getdata
SELECT w.workid, w.work_type, w.addtime, w.customer_contactor, a.userrealname, w.contents, w.remark, w.module_name,
       c.isnewversion, w.work_status, h.userrealname AS handle_username
FROM global_company_work w
INNER JOIN global_company c ON w.companyid = c.companyid
LEFT JOIN global_agent_op a ON w.userid = a.userid
LEFT JOIN global_agent_op h ON w.handle_userid = h.userid
WHERE w.workid = @workid;
