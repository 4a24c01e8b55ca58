-- 跟进任务（CustomerManager）
-- table: global_company_follow_task
-- name: add_follow_task
INSERT INTO global_company_follow_task (companyid, userid, target_time, visittype, follow_reason) VALUES (@companyid, @userid, @target_time, @visittype, @follow_reason);
-- name: close_timeout_task
UPDATE global_company_follow_task SET status = 2 WHERE status = 0 AND target_time < NOW() - INTERVAL @intervaldays DAY;
-- name: have_undeal_task
SELECT COUNT(*) AS counts FROM global_company_follow_task WHERE companyid = @companyid AND status = 0;
