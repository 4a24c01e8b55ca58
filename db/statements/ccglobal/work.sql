-- 需求反馈（WorkManager）
-- name: get_work_list
SELECT w.workid, w.work_type, w.work_status, w.module_name, w.contents, w.remark, w.addtime,
       w.predict_date, w.reality_date, w.judge, w.judge_remark, w.judge_time, w.work_num
FROM global_company_work w
WHERE w.companyid = @companyid AND w.addtime >= @addtime
ORDER BY w.workid DESC #limit;
-- name: get_work_list_count
SELECT COUNT(*) AS rowcount FROM global_company_work WHERE companyid = @companyid AND addtime >= @addtime;
-- name: get_work_log_list
SELECT l.logid, l.workid, l.deal_status, l.deal_content, l.deal_time, l.read_status, l.read_time, o.userrealname
FROM global_company_work_log l
INNER JOIN global_agent_op o ON l.userid = o.userid AND o.roleid = @roleid
WHERE l.workid IN (#workid)
ORDER BY l.logid ASC;
-- name: update_work_judge
UPDATE global_company_work SET judge = @judge, judge_remark = @judge_remark, judge_time = NOW()
WHERE workid = @workid AND companyid = @companyid;
-- name: update_work_log_read
UPDATE global_company_work_log SET read_status = 1, read_time = NOW() WHERE logid IN (#logid) AND read_status = 0;
