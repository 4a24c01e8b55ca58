-- 公共语句（PotentialManager、CustomerManager）
-- name: is_company_exist
SELECT COUNT(*) AS counts FROM global_company WHERE cellphone = @cellphone;
-- name: is_ka_exist
SELECT COUNT(*) AS counts FROM global_ka WHERE cellphone = @cellphone;
-- name: add_ka
INSERT INTO global_ka (cellphone, contactor, companyname, requirement, clientip, fromhost, fromhostkeywords, fromhostsearchwords, fromurl, sourceflag,
  is_ka, nextfollowtime, potentiallevel, agentid, addtime, country, province, city)
VALUES (@cellphone, @contactor, @companyname, @requirement, @clientip, @fromhost, @fromhostkeywords, @fromhostsearchwords, @fromurl, @sourceflag,
  @is_ka, @nextfollowtime, @potentiallevel, @agentid, @addtime, @country, @province, @city);
-- name: load_appdown_info
SELECT userid FROM global_app_download WHERE ip = @ip AND userid > 0 AND addtime > NOW() - INTERVAL @hours HOUR ORDER BY id DESC LIMIT 1;
