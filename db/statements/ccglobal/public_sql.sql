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
SELECT userid FROM global_appdownlog WHERE ipaddress = @ip AND userid > 0 AND lasttime > NOW() - INTERVAL @hours HOUR ORDER BY lasttime DESC LIMIT 1;
-- name: update_appdownlog
UPDATE global_appdownlog SET count = count + 1, lasttime = NOW() WHERE userid = @userid AND ipaddress = @ipaddress AND clientinfo = @clientinfo;
-- name: insert_appdownlog
INSERT INTO global_appdownlog (userid, clientinfo, ipaddress) VALUES (@userid, @clientinfo, @ipaddress);
