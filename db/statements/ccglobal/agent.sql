-- 经销商（AgentManager、Eqishow）
-- table: global_agent
-- name: get_agent_apply_info_by_openid
SELECT * FROM global_agent_apply WHERE openid = @openid ORDER BY applyid DESC LIMIT 1;
