-- 私有 MariaDB 的库表（只含代码用到的列）与种子数据；可重复载入
CREATE DATABASE IF NOT EXISTS ccglobal DEFAULT CHARACTER SET utf8mb4;
CREATE DATABASE IF NOT EXISTS erp DEFAULT CHARACTER SET utf8mb4;
CREATE DATABASE IF NOT EXISTS lknews DEFAULT CHARACTER SET utf8mb4;
CREATE DATABASE IF NOT EXISTS eqishow DEFAULT CHARACTER SET utf8mb4;

USE ccglobal;

-- 内部固定配置（Tools.LoadInnerCfg）
CREATE TABLE IF NOT EXISTS global_inner_cfg (
  id INT AUTO_INCREMENT PRIMARY KEY,
  cfg_name VARCHAR(64) NOT NULL UNIQUE,
  cfg_value VARCHAR(512) NOT NULL DEFAULT '',
  remark VARCHAR(128) NOT NULL DEFAULT ''
);
INSERT IGNORE INTO global_inner_cfg (cfg_name, cfg_value) VALUES
('active_space_default', '100'),
('app_download_expire_hours', '24'),
('app_register_shard', '1'),
('b2b2cdomain', 'shop.localhost'),
('default_agentid', '1'),
('default_b2b_usercount', '5'),
('default_b2c_usercount', '5'),
('discount_three_year', '0.8'),
('discount_two_year', '0.9'),
('distribute_role_id', '3'),
('distribute_score_line', '60'),
('erp_interface_url', 'http://127.0.0.1:18090/erp'),
('expire_remind_days', '7'),
('is_promoter_percentage', '1'),
('isnewversion', '1'),
('max_orderid', '0'),
('message_for_ka', '您的定制申请验证码是{0}'),
('message_for_register', '您的注册验证码是{0}'),
('message_for_register_agent', '您的代理商申请验证码是{0}'),
('message_for_register_promoter', '您的推广员申请验证码是{0}'),
('message_for_resetpwd', '您的重设密码验证码是{0}'),
('official_companyrealname', '新注册公司'),
('official_qq', '800000000'),
('official_tell', '400-000-0000'),
('online_pay_ali_key', 'alipaytestkey'),
('online_pay_ali_partner', '2088000000000000'),
('online_pay_ten_key', 'tenpaytestkey'),
('online_pay_ten_partner', '1200000000'),
('per_distribute_count', '10'),
('promoter_percentage', '0.1'),
('promoter_percentage_up', '0.05'),
('registerShard', '1'),
('register_add_days', '15'),
('register_message', '您已成功注册，登录账号为{0}'),
('same_agent_source_flags', '60,61'),
('sms_present_count', '100'),
('usercount_prof', '3'),
('usercount_signle', '1'),
('usercount_ult', '5'),
('weixin_key', 'wxkey'),
('work_feedback_release_time', '2016-01-01'),
('wxb2b2cdomain', 'wx.localhost'),
('zentao_interface_url', 'http://127.0.0.1:18090/zentao');

-- 客户来源标志（Tools.HaveSourceFlag）
CREATE TABLE IF NOT EXISTS global_company_source (
  id INT AUTO_INCREMENT PRIMARY KEY,
  flag INT NOT NULL UNIQUE,
  name VARCHAR(64) NOT NULL DEFAULT ''
);
INSERT IGNORE INTO global_company_source (flag, name) VALUES (10, '百度推广'), (12, '百度自然'), (60, '推荐客户');

-- 经销商与其操作员（ccglobal/agent）
CREATE TABLE IF NOT EXISTS global_agent (
  agentid BIGINT AUTO_INCREMENT PRIMARY KEY,
  agentname VARCHAR(64) NOT NULL DEFAULT '',
  agentrealname VARCHAR(128) NOT NULL DEFAULT '',
  phone VARCHAR(32) NOT NULL DEFAULT '',
  show_free INT NOT NULL DEFAULT 0
);
CREATE TABLE IF NOT EXISTS global_agent_op (
  userid BIGINT AUTO_INCREMENT PRIMARY KEY,
  agentid BIGINT NOT NULL DEFAULT 0,
  username VARCHAR(64) NOT NULL DEFAULT '',
  userrealname VARCHAR(64) NOT NULL DEFAULT '',
  password VARCHAR(64) NOT NULL DEFAULT '',
  roleid INT NOT NULL DEFAULT 0,
  openid VARCHAR(64) NOT NULL DEFAULT '',
  tel VARCHAR(32) NOT NULL DEFAULT '',
  qq VARCHAR(32) NOT NULL DEFAULT '',
  validate_code VARCHAR(32) NOT NULL DEFAULT '',
  is_locked INT NOT NULL DEFAULT 0,
  is_forbidden INT NOT NULL DEFAULT 0
);
CREATE TABLE IF NOT EXISTS global_agent_apply (
  applyid BIGINT AUTO_INCREMENT PRIMARY KEY,
  userid BIGINT NOT NULL DEFAULT 0,
  openid VARCHAR(64) NOT NULL DEFAULT '',
  weixin_account VARCHAR(64) NOT NULL DEFAULT '',
  cellphone VARCHAR(32) NOT NULL DEFAULT '',
  contactor VARCHAR(64) NOT NULL DEFAULT '',
  company VARCHAR(128) NOT NULL DEFAULT '',
  QQ VARCHAR(32) NOT NULL DEFAULT '',
  apply_result INT NOT NULL DEFAULT 0,
  from_type INT NOT NULL DEFAULT 0,
  clientip VARCHAR(64) NOT NULL DEFAULT '',
  fromhost VARCHAR(255) NOT NULL DEFAULT '',
  fromhostkeywords VARCHAR(255) NOT NULL DEFAULT '',
  fromurl VARCHAR(512) NOT NULL DEFAULT '',
  area_country VARCHAR(64) NOT NULL DEFAULT '',
  area_province VARCHAR(64) NOT NULL DEFAULT '',
  area VARCHAR(64) NOT NULL DEFAULT '',
  carriers VARCHAR(64) NOT NULL DEFAULT '',
  addtime DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);
INSERT IGNORE INTO global_agent (agentid, agentname, agentrealname, phone) VALUES
(1, 'default', '默认经销商', '400-000-0000');

-- 客户公司
CREATE TABLE IF NOT EXISTS global_company (
  companyid BIGINT AUTO_INCREMENT PRIMARY KEY,
  companyname VARCHAR(64) NOT NULL DEFAULT '',
  companyrealname VARCHAR(128) NOT NULL DEFAULT '',
  cellphone VARCHAR(32) NOT NULL DEFAULT '',
  agentid BIGINT NOT NULL DEFAULT 0,
  salerid BIGINT NOT NULL DEFAULT 0,
  serviceid BIGINT NOT NULL DEFAULT 0,
  isnewversion INT NOT NULL DEFAULT 1,
  use_type INT NOT NULL DEFAULT 0,
  use_supportid BIGINT NOT NULL DEFAULT 0,
  use_userid BIGINT NOT NULL DEFAULT 0,
  use_remark VARCHAR(255) NOT NULL DEFAULT '',
  use_modifytime DATETIME NULL
);

-- 需求反馈（ccglobal/work、ccglobal/global_company_work）
CREATE TABLE IF NOT EXISTS global_company_work (
  workid BIGINT AUTO_INCREMENT PRIMARY KEY,
  companyid BIGINT NOT NULL,
  work_type INT NOT NULL DEFAULT 0,
  work_status INT NOT NULL DEFAULT 0,
  module_name VARCHAR(64) NOT NULL DEFAULT '',
  contents TEXT,
  remark VARCHAR(512) NOT NULL DEFAULT '',
  customer_contactor VARCHAR(64) NOT NULL DEFAULT '',
  userid BIGINT NOT NULL DEFAULT 0,
  handle_userid BIGINT NOT NULL DEFAULT 0,
  addtime DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
  predict_date DATE NULL,
  reality_date DATETIME NULL,
  judge INT NOT NULL DEFAULT 0,
  judge_remark VARCHAR(512) NOT NULL DEFAULT '',
  judge_time DATETIME NULL,
  work_num BIGINT NOT NULL DEFAULT 0
);
CREATE TABLE IF NOT EXISTS global_company_work_log (
  logid BIGINT AUTO_INCREMENT PRIMARY KEY,
  workid BIGINT NOT NULL,
  userid BIGINT NOT NULL DEFAULT 0,
  deal_status INT NOT NULL DEFAULT 0,
  deal_content TEXT,
  deal_time DATETIME NULL,
  read_status INT NOT NULL DEFAULT 0,
  read_time DATETIME NULL
);

-- 微信分享日志
CREATE TABLE IF NOT EXISTS global_wx_sharelog (
  id BIGINT AUTO_INCREMENT PRIMARY KEY,
  userid BIGINT NOT NULL,
  fromtype INT NOT NULL,
  fromid BIGINT NOT NULL,
  optype INT NOT NULL,
  createtime DATETIME NOT NULL
);

USE eqishow;

-- 易企秀场景与分类
CREATE TABLE IF NOT EXISTS cj_scene (
  sceneid_bigint BIGINT AUTO_INCREMENT PRIMARY KEY,
  scenename_varchar VARCHAR(128) NOT NULL DEFAULT '',
  scenecode_varchar VARCHAR(64) NOT NULL DEFAULT '',
  scenetype_int INT NOT NULL DEFAULT 0,
  userid_int INT NOT NULL DEFAULT 0,
  delete_int INT NOT NULL DEFAULT 0,
  publishTime INT NOT NULL DEFAULT 0,
  createtime_time DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);
CREATE TABLE IF NOT EXISTS cj_cate (
  id INT AUTO_INCREMENT PRIMARY KEY,
  name VARCHAR(64) NOT NULL DEFAULT '',
  value VARCHAR(64) NOT NULL DEFAULT '',
  type VARCHAR(32) NOT NULL DEFAULT ''
);
INSERT IGNORE INTO cj_cate (id, name, value, type) VALUES (1, '企业宣传', '101', 'scene_type'), (2, '节日祝福', '102', 'scene_type'), (3, '背景音乐', '1', 'music_type');

USE ccglobal;
-- 默认经销商的管理员（eqishow_userid 指向它）
INSERT IGNORE INTO global_agent_op (userid, agentid, username, userrealname, roleid, tel) VALUES (1, 1, 'agent_admin', '默认经销商管理员', 5, '400-000-0000');
