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
('default_b2c_usercount', '3'),
('discount_three_year', '0.8'),
('discount_two_year', '0.9'),
('distribute_role_id', '3'),
('distribute_score_line', '60'),
('erp_interface_url', 'http://127.0.0.1:18090/erp'),
('expire_remind_days', '7'),
('is_promoter_percentage', 'true'),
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
('sms_sign_key', 'www.cyreren.com'),
('usercount_prof', '3'),
('usercount_signle', '1'),
('usercount_ult', '5'),
('weixin_key', 'wxkey'),
('work_feedback_release_time', '2016-01-01'),
('wxb2b2cdomain', 'wx.localhost'),
('zentao_interface_url', 'http://127.0.0.1:18090/zentao'),
('agent_level_1_percent', '0~30'),
('agent_level_2_percent', '30~60'),
('agent_level_3_percent', '60~1000');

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
  show_free INT NOT NULL DEFAULT 0,
  flag INT NOT NULL DEFAULT 0,
  pactenddate DATETIME NOT NULL DEFAULT '2099-12-31',
  parentid BIGINT NOT NULL DEFAULT 0,
  discount DECIMAL(10,4) NOT NULL DEFAULT 1,
  lk_percent DECIMAL(10,4) NOT NULL DEFAULT 0,
  preinmoney DECIMAL(12,2) NOT NULL DEFAULT 0,
  percent DECIMAL(10,4) NOT NULL DEFAULT 0,
  distribut_count INT NOT NULL DEFAULT 0
);
CREATE TABLE IF NOT EXISTS global_agent_op (
  userid BIGINT AUTO_INCREMENT PRIMARY KEY,
  agentid BIGINT NOT NULL DEFAULT 0,
  username VARCHAR(64) NOT NULL DEFAULT '',
  userrealname VARCHAR(64) NOT NULL DEFAULT '',
  password VARCHAR(64) NOT NULL DEFAULT '',
  roleid INT NOT NULL DEFAULT 0,
  su INT NOT NULL DEFAULT 0,
  groupid BIGINT NOT NULL DEFAULT 0,
  higher_up BIGINT NOT NULL DEFAULT 0,
  cannormal INT NOT NULL DEFAULT 0,
  canformal INT NOT NULL DEFAULT 0,
  is_first_saler INT NOT NULL DEFAULT 0,
  openid VARCHAR(64) NOT NULL DEFAULT '',
  weixin_account VARCHAR(64) NOT NULL DEFAULT '',
  tel VARCHAR(32) NOT NULL DEFAULT '',
  qq VARCHAR(32) NOT NULL DEFAULT '',
  validate_code VARCHAR(64) NOT NULL DEFAULT '',
  is_locked INT NOT NULL DEFAULT 0,
  is_forbidden INT NOT NULL DEFAULT 0,
  balance DECIMAL(12,2) NOT NULL DEFAULT 0,
  modifytime DATETIME NULL
);
-- 经销商的分配比例（按版本：ult_p 比例，ult_c 已分配数；percenttype 0 销售 1 客服 2 KA）
CREATE TABLE IF NOT EXISTS global_agent_percent (
  id BIGINT AUTO_INCREMENT PRIMARY KEY,
  userid BIGINT NOT NULL,
  percenttype INT NOT NULL DEFAULT 0,
  ult_p DECIMAL(10,4) NOT NULL DEFAULT 0,
  ult_c INT NOT NULL DEFAULT 0,
  UNIQUE KEY (userid, percenttype)
);
-- 行业专员的分配比例
CREATE TABLE IF NOT EXISTS global_agent_industry_percent (
  userid BIGINT PRIMARY KEY,
  industrys VARCHAR(128) NOT NULL DEFAULT '',
  percent DECIMAL(10,4) NOT NULL DEFAULT 0,
  counts INT NOT NULL DEFAULT 0
);
-- 按地区自动分配经销商
CREATE TABLE IF NOT EXISTS global_agent_auto_address (
  id BIGINT AUTO_INCREMENT PRIMARY KEY,
  agentid BIGINT NOT NULL,
  address VARCHAR(64) NOT NULL,
  percent DECIMAL(10,4) NOT NULL DEFAULT 0,
  max_day_count INT NOT NULL DEFAULT 0,
  max_week_count INT NOT NULL DEFAULT 0,
  max_month_count INT NOT NULL DEFAULT 0,
  count_for_day INT NOT NULL DEFAULT 0,
  count_for_week INT NOT NULL DEFAULT 0,
  count_for_month INT NOT NULL DEFAULT 0,
  count_for_total INT NOT NULL DEFAULT 0,
  last_distribute_time DATETIME NULL
);
CREATE TABLE IF NOT EXISTS global_agent_domain (
  id BIGINT AUTO_INCREMENT PRIMARY KEY,
  agentid BIGINT NOT NULL,
  domain VARCHAR(128) NOT NULL
);
CREATE TABLE IF NOT EXISTS global_agent_trust (
  agentid BIGINT PRIMARY KEY,
  service_trust INT NOT NULL DEFAULT 0
);
CREATE TABLE IF NOT EXISTS global_agent_property (
  id BIGINT AUTO_INCREMENT PRIMARY KEY,
  agentid BIGINT NOT NULL,
  k VARCHAR(64) NOT NULL,
  v VARCHAR(512) NOT NULL DEFAULT ''
);
CREATE TABLE IF NOT EXISTS global_agent_contacts (
  id BIGINT AUTO_INCREMENT PRIMARY KEY,
  agentid BIGINT NOT NULL,
  name VARCHAR(64) NOT NULL DEFAULT '',
  qq VARCHAR(32) NOT NULL DEFAULT '',
  tel VARCHAR(32) NOT NULL DEFAULT '',
  qqtype INT NOT NULL DEFAULT 0,
  contacttype INT NOT NULL DEFAULT 1,
  ismain INT NOT NULL DEFAULT 0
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
INSERT IGNORE INTO global_agent (agentid, agentname, agentrealname, phone, percent) VALUES
(1, 'default', '默认经销商', '400-000-0000', 1);
-- 代理商 0：厂商自己（AgentInfo 找不到代理商时的归属）
SET SESSION sql_mode = CONCAT(@@SESSION.sql_mode, ',NO_AUTO_VALUE_ON_ZERO');
INSERT IGNORE INTO global_agent (agentid, agentname, agentrealname) VALUES (0, 'vendor', 'Fabrikam');

-- 客户公司
CREATE TABLE IF NOT EXISTS global_company (
  companyid BIGINT AUTO_INCREMENT PRIMARY KEY,
  companyname VARCHAR(64) NOT NULL DEFAULT '',
  companyrealname VARCHAR(128) NOT NULL DEFAULT '',
  cellphone VARCHAR(32) NOT NULL DEFAULT '',
  contacts VARCHAR(64) NOT NULL DEFAULT '',
  telephone VARCHAR(32) NOT NULL DEFAULT '',
  qq VARCHAR(32) NOT NULL DEFAULT '',
  email VARCHAR(128) NOT NULL DEFAULT '',
  isexp INT NOT NULL DEFAULT 1,
  scale INT NOT NULL DEFAULT 0,
  drpusercount INT NOT NULL DEFAULT 0,
  industry INT NOT NULL DEFAULT 0,
  ifinit INT NOT NULL DEFAULT 0,
  regtype INT NOT NULL DEFAULT 0,
  register_type INT NOT NULL DEFAULT 0,
  is_for_free INT NOT NULL DEFAULT 0,
  fromhost VARCHAR(255) NOT NULL DEFAULT '',
  fromurl VARCHAR(512) NOT NULL DEFAULT '',
  fromhostkeywords VARCHAR(255) NOT NULL DEFAULT '',
  fromhostsearchwords VARCHAR(255) NOT NULL DEFAULT '',
  sourceflag INT NOT NULL DEFAULT 0,
  follow_type INT NOT NULL DEFAULT 0,
  nextfollowtime DATETIME NULL,
  lastfollowtime DATETIME NULL,
  lastservicefllowtime DATETIME NULL,
  active_space INT NOT NULL DEFAULT 0,
  active_type INT NOT NULL DEFAULT 0,
  addtime DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
  lastlogindate DATETIME NULL,
  expiredate DATETIME NULL,
  paytime DATETIME NULL,
  customerlevel INT NOT NULL DEFAULT 0,
  customertype INT NOT NULL DEFAULT 1,
  parentid BIGINT NOT NULL DEFAULT 0,
  agentid BIGINT NOT NULL DEFAULT 0,
  salerid BIGINT NOT NULL DEFAULT 0,
  serviceid BIGINT NOT NULL DEFAULT 0,
  promoterid BIGINT NOT NULL DEFAULT 0,
  fromcustomer BIGINT NOT NULL DEFAULT 0,
  service_exclusive INT NOT NULL DEFAULT 0,
  is_register_for_service INT NOT NULL DEFAULT 0,
  is_filiale INT NOT NULL DEFAULT 0,
  agent_trust INT NOT NULL DEFAULT 0,
  is_login_again INT NOT NULL DEFAULT 0,
  area_country VARCHAR(64) NOT NULL DEFAULT '',
  area_province VARCHAR(64) NOT NULL DEFAULT '',
  area VARCHAR(64) NOT NULL DEFAULT '',
  carriers VARCHAR(64) NOT NULL DEFAULT '',
  register_score INT NOT NULL DEFAULT 0,
  isnewversion INT NOT NULL DEFAULT 1,
  lk_version INT NOT NULL DEFAULT 0,
  productversion INT NOT NULL DEFAULT 0,
  register_version INT NOT NULL DEFAULT 0,
  hascrmoa INT NOT NULL DEFAULT 0,
  ifoldpay INT NOT NULL DEFAULT 0,
  usercount INT NOT NULL DEFAULT 0,
  franchiser_usercount INT NOT NULL DEFAULT 0,
  franchiser_expiredate DATETIME NULL,
  opcount INT NOT NULL DEFAULT 0,
  is_intention INT NOT NULL DEFAULT 1,
  is_industry_customer INT NOT NULL DEFAULT 0,
  renew_money DECIMAL(12,2) NOT NULL DEFAULT 0,
  renew_money_un_audit INT NOT NULL DEFAULT 0,
  is_for_franchiser INT NOT NULL DEFAULT 0,
  ediusercount INT NOT NULL DEFAULT 0,
  b2b_has INT NOT NULL DEFAULT 0,
  b2b_version INT NOT NULL DEFAULT 0,
  b2b_customertype INT NOT NULL DEFAULT 1,
  b2b_opcount INT NOT NULL DEFAULT 0,
  b2b_expiredate DATETIME NULL,
  b2c_has INT NOT NULL DEFAULT 0,
  b2c_usercount INT NOT NULL DEFAULT 0,
  b2c_version INT NOT NULL DEFAULT 0,
  b2c_customertype INT NOT NULL DEFAULT 1,
  b2c_opcount INT NOT NULL DEFAULT 0,
  b2c_expiredate DATETIME NULL,
  stars INT NOT NULL DEFAULT 0,
  is_stop INT NOT NULL DEFAULT 0,
  use_type INT NOT NULL DEFAULT 0,
  use_supportid BIGINT NOT NULL DEFAULT 0,
  use_userid BIGINT NOT NULL DEFAULT 0,
  use_remark VARCHAR(255) NOT NULL DEFAULT '',
  use_modifytime DATETIME NULL,
  KEY (cellphone)
);
CREATE TABLE IF NOT EXISTS global_company_shard (
  companyid BIGINT PRIMARY KEY,
  shardid INT NOT NULL
);
CREATE TABLE IF NOT EXISTS global_shard (
  shardid INT PRIMARY KEY,
  appdomain VARCHAR(128) NOT NULL DEFAULT '',
  erpdomain VARCHAR(128) NOT NULL DEFAULT ''
);
INSERT IGNORE INTO global_shard (shardid, appdomain, erpdomain) VALUES (1, 'app.localhost', 'erp.localhost');
CREATE TABLE IF NOT EXISTS global_company_contact (
  id BIGINT AUTO_INCREMENT PRIMARY KEY,
  companyid BIGINT NOT NULL,
  contacter VARCHAR(64) NOT NULL DEFAULT '',
  position VARCHAR(64) NOT NULL DEFAULT '',
  cellphone VARCHAR(32) NOT NULL DEFAULT '',
  is_default INT NOT NULL DEFAULT 0
);
CREATE TABLE IF NOT EXISTS global_company_extend (
  companyid BIGINT PRIMARY KEY,
  indurstry VARCHAR(64) NOT NULL DEFAULT '',
  business VARCHAR(64) NOT NULL DEFAULT '',
  staff_size VARCHAR(32) NOT NULL DEFAULT '',
  is_manage_kc INT NOT NULL DEFAULT 1, is_manage_dmd INT NOT NULL DEFAULT 1, is_manage_xs INT NOT NULL DEFAULT 1,
  is_manage_cg INT NOT NULL DEFAULT 1, is_manage_cw INT NOT NULL DEFAULT 1, is_manage_wlz INT NOT NULL DEFAULT 1,
  is_manage_hy INT NOT NULL DEFAULT 1, is_manage_sc INT NOT NULL DEFAULT 1, is_manage_ydbg INT NOT NULL DEFAULT 1,
  is_manage_xswq INT NOT NULL DEFAULT 1, is_manage_sc_2c INT NOT NULL DEFAULT 1, is_manage_jxs_kc INT NOT NULL DEFAULT 1,
  is_manage_jxs_xs INT NOT NULL DEFAULT 1,
  manage_busniness VARCHAR(255) NOT NULL DEFAULT '',
  difficult_point VARCHAR(512) NOT NULL DEFAULT '',
  register_score INT NOT NULL DEFAULT 0
);
CREATE TABLE IF NOT EXISTS global_company_domain (
  id BIGINT AUTO_INCREMENT PRIMARY KEY,
  companyid BIGINT NOT NULL,
  domain VARCHAR(128) NOT NULL,
  domain_type INT NOT NULL
);
CREATE TABLE IF NOT EXISTS global_company_distribute_log (
  id BIGINT AUTO_INCREMENT PRIMARY KEY,
  companyid BIGINT NOT NULL,
  userid BIGINT NOT NULL,
  distribute_type INT NOT NULL DEFAULT 0,
  des VARCHAR(128) NOT NULL DEFAULT '',
  modifytime DATETIME NOT NULL
);
-- 销售预留的手机号（推荐客户）
CREATE TABLE IF NOT EXISTS global_company_reserve (
  id BIGINT AUTO_INCREMENT PRIMARY KEY,
  cellphone VARCHAR(32) NOT NULL,
  userid BIGINT NOT NULL DEFAULT 0,
  fromcustomer BIGINT NOT NULL DEFAULT 0,
  is_register INT NOT NULL DEFAULT 0,
  companyid BIGINT NOT NULL DEFAULT 0
);
-- 定制（KA）意向客户
CREATE TABLE IF NOT EXISTS global_ka (
  id BIGINT AUTO_INCREMENT PRIMARY KEY,
  cellphone VARCHAR(32) NOT NULL,
  contactor VARCHAR(64) NOT NULL DEFAULT '',
  companyname VARCHAR(128) NOT NULL DEFAULT '',
  requirement TEXT,
  clientip VARCHAR(64) NOT NULL DEFAULT '',
  fromhost VARCHAR(255) NOT NULL DEFAULT '',
  fromhostkeywords VARCHAR(255) NOT NULL DEFAULT '',
  fromhostsearchwords VARCHAR(255) NOT NULL DEFAULT '',
  fromurl VARCHAR(512) NOT NULL DEFAULT '',
  sourceflag VARCHAR(32) NOT NULL DEFAULT '',
  is_ka INT NOT NULL DEFAULT 1,
  nextfollowtime DATETIME NULL,
  potentiallevel INT NOT NULL DEFAULT 0,
  agentid BIGINT NOT NULL DEFAULT 0,
  addtime DATETIME NOT NULL,
  country VARCHAR(64) NOT NULL DEFAULT '',
  province VARCHAR(64) NOT NULL DEFAULT '',
  city VARCHAR(64) NOT NULL DEFAULT '',
  is_register INT NOT NULL DEFAULT 0,
  companyid BIGINT NOT NULL DEFAULT 0
);
-- APP 下载记录（推广人按下载者 IP）
CREATE TABLE IF NOT EXISTS global_appdownlog (
  id BIGINT AUTO_INCREMENT PRIMARY KEY,
  userid BIGINT NOT NULL DEFAULT 0,
  clientinfo VARCHAR(255) NOT NULL DEFAULT '',
  ipaddress VARCHAR(64) NOT NULL,
  count INT NOT NULL DEFAULT 1,
  addtime DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
  lasttime DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);
CREATE TABLE IF NOT EXISTS global_company_level_modify (
  id BIGINT AUTO_INCREMENT PRIMARY KEY,
  companyid BIGINT NOT NULL,
  old_level INT NULL,
  new_level INT NULL,
  old_active_type INT NULL,
  new_active_type INT NULL,
  is_sys_change INT NOT NULL DEFAULT 0,
  userid BIGINT NOT NULL DEFAULT 0,
  change_time DATETIME NULL,
  aduit_type INT NOT NULL DEFAULT 0,
  aduit_status INT NOT NULL DEFAULT 0,
  aduitremark VARCHAR(255) NOT NULL DEFAULT ''
);
CREATE TABLE IF NOT EXISTS log_register (
  id BIGINT AUTO_INCREMENT PRIMARY KEY,
  ip VARCHAR(64) NOT NULL DEFAULT '',
  user_agent VARCHAR(512) NOT NULL DEFAULT '',
  session_id VARCHAR(64) NOT NULL DEFAULT '',
  action VARCHAR(64) NOT NULL DEFAULT '',
  action_result TEXT,
  msg VARCHAR(512) NOT NULL DEFAULT '',
  addtime DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);
-- 跟进记录与跟进任务
CREATE TABLE IF NOT EXISTS global_company_follow (
  id BIGINT AUTO_INCREMENT PRIMARY KEY,
  companyid BIGINT NOT NULL,
  userid BIGINT NOT NULL,
  content VARCHAR(512) NOT NULL DEFAULT '',
  addtime DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);
CREATE TABLE IF NOT EXISTS global_company_follow_task (
  id BIGINT AUTO_INCREMENT PRIMARY KEY,
  companyid BIGINT NOT NULL,
  userid BIGINT NOT NULL,
  target_time DATETIME NOT NULL,
  visittype INT NOT NULL DEFAULT 1,
  follow_reason INT NOT NULL DEFAULT 0,
  status INT NOT NULL DEFAULT 0,
  addtime DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);
-- 客户星级（累计付款金额的下限）
CREATE TABLE IF NOT EXISTS global_customer_star (
  id INT PRIMARY KEY,
  min_money DECIMAL(12,2) NOT NULL
);
INSERT IGNORE INTO global_customer_star (id, min_money) VALUES (1, 0.01), (2, 1000), (3, 5000), (4, 20000), (5, 100000);
-- 产品目录：类型（flag 0 基础服务 1 增值服务）、产品（回调类）、价格
CREATE TABLE IF NOT EXISTS product_type (
  typeid BIGINT PRIMARY KEY,
  type_name VARCHAR(64) NOT NULL,
  flag INT NOT NULL DEFAULT 0,
  visible_type INT NOT NULL DEFAULT 7,
  upgrade_url VARCHAR(128) NOT NULL DEFAULT '',
  orderindex INT NOT NULL DEFAULT 0
);
CREATE TABLE IF NOT EXISTS product_info (
  productid BIGINT PRIMARY KEY,
  typeid BIGINT NOT NULL,
  product_name VARCHAR(64) NOT NULL,
  product_flag INT NOT NULL DEFAULT 0,
  scale_name VARCHAR(32) NOT NULL DEFAULT '',
  scale_unit VARCHAR(16) NOT NULL DEFAULT '',
  ultmust INT NOT NULL DEFAULT 0,
  deal_type INT NOT NULL DEFAULT 0,
  toformal INT NOT NULL DEFAULT 0,
  for_set_agent INT NOT NULL DEFAULT 0,
  visible_type INT NOT NULL DEFAULT 7,
  orderindex INT NOT NULL DEFAULT 0,
  img MEDIUMBLOB NULL,
  buy_back_url VARCHAR(128) NOT NULL DEFAULT '', buy_back_url_type INT NOT NULL DEFAULT 0,
  renew_back_url VARCHAR(128) NOT NULL DEFAULT '', renew_back_url_type INT NOT NULL DEFAULT 0,
  upgrade_back_url VARCHAR(128) NOT NULL DEFAULT '', upgrade_back_url_type INT NOT NULL DEFAULT 0,
  balance_url VARCHAR(128) NOT NULL DEFAULT '', balance_url_type INT NOT NULL DEFAULT 0
);
CREATE TABLE IF NOT EXISTS product_price (
  priceid BIGINT PRIMARY KEY,
  productid BIGINT NOT NULL,
  scale INT NOT NULL DEFAULT 1,
  years INT NOT NULL DEFAULT 1,
  price DECIMAL(12,2) NOT NULL,
  agent_discount DECIMAL(12,2) NOT NULL DEFAULT 0,
  visible_type INT NOT NULL DEFAULT 7
);
INSERT IGNORE INTO product_type (typeid, type_name, flag, upgrade_url, orderindex) VALUES
(1, 'ERP进销存', 0, 'CALMENO.InnerBLL.BLL.Product.CallBack.ErpBuy', 1),
(2, 'B2B商城', 0, 'CALMENO.InnerBLL.BLL.Product.CallBack.B2bBuy', 2),
(3, 'B2C商城', 0, 'CALMENO.InnerBLL.BLL.Product.CallBack.B2cBuy', 3),
(4, '高级服务', 1, '', 4),
(5, '短信语音', 1, '', 5);
INSERT IGNORE INTO product_info (productid, typeid, product_name, product_flag, scale_name, scale_unit, deal_type, toformal, orderindex, img,
  buy_back_url, renew_back_url, upgrade_back_url, balance_url) VALUES
(1, 1, '进销存标准版', 2, '用户数', '个', 3, 1, 1, 0xffd8ffe000104a46494600010100000100010000ffdb004300080606070605080707070909080a0c140d0c0b0b0c1912130f141d1a1f1e1d1a1c1c20242e2720222c231c1c2837292c30313434341f27393d38323c2e333432ffdb0043010909090c0b0c180d0d1832211c213232323232323232323232323232323232323232323232323232323232323232323232323232323232323232323232323232ffc00011080028007803012200021101031101ffc4001f0000010501010101010100000000000000000102030405060708090a0bffc400b5100002010303020403050504040000017d01020300041105122131410613516107227114328191a1082342b1c11552d1f02433627282090a161718191a25262728292a3435363738393a434445464748494a535455565758595a636465666768696a737475767778797a838485868788898a92939495969798999aa2a3a4a5a6a7a8a9aab2b3b4b5b6b7b8b9bac2c3c4c5c6c7c8c9cad2d3d4d5d6d7d8d9dae1e2e3e4e5e6e7e8e9eaf1f2f3f4f5f6f7f8f9faffc4001f0100030101010101010101010000000000000102030405060708090a0bffc400b51100020102040403040705040400010277000102031104052131061241510761711322328108144291a1b1c109233352f0156272d10a162434e125f11718191a262728292a35363738393a434445464748494a535455565758595a636465666768696a737475767778797a82838485868788898a92939495969798999aa2a3a4a5a6a7a8a9aab2b3b4b5b6b7b8b9bac2c3c4c5c6c7c8c9cad2d3d4d5d6d7d8d9dae2e3e4e5e6e7e8e9eaf2f3f4f5f6f7f8f9faffda000c03010002110311003f00f7fa28a2800a28a2800a28a2800a28a2800a28a2800a28a2800a28a2800a28a2800a28a2800a28a2800a28a2800a28a2800a28a2800a28a2800a28a2800a28a2800a28a2800a28a2800a28a2800a28a2800a28a2800a28a2800a28a2800a28a2803fffd9, 'CALMENO.InnerBLL.BLL.Product.CallBack.ErpBuy', 'CALMENO.InnerBLL.BLL.Product.CallBack.ErpBuy', 'CALMENO.InnerBLL.BLL.Product.CallBack.ErpBuy', ''),
(2, 1, '进销存增强版', 3, '用户数', '个', 3, 1, 2, NULL, 'CALMENO.InnerBLL.BLL.Product.CallBack.ErpBuy', 'CALMENO.InnerBLL.BLL.Product.CallBack.ErpBuy', 'CALMENO.InnerBLL.BLL.Product.CallBack.ErpBuy', ''),
(3, 2, 'B2B商城基础版', 10, '用户数', '个', 3, 0, 3, NULL, 'CALMENO.InnerBLL.BLL.Product.CallBack.B2bBuy', 'CALMENO.InnerBLL.BLL.Product.CallBack.B2bBuy', 'CALMENO.InnerBLL.BLL.Product.CallBack.B2bBuy', ''),
(4, 3, 'B2C商城基础版', 20, '用户数', '个', 3, 0, 4, NULL, 'CALMENO.InnerBLL.BLL.Product.CallBack.B2cBuy', 'CALMENO.InnerBLL.BLL.Product.CallBack.B2cBuy', 'CALMENO.InnerBLL.BLL.Product.CallBack.B2cBuy', ''),
(5, 4, '高级报表服务', 101, '次数', '次', 1, 0, 5, NULL, 'CALMENO.InnerBLL.BLL.Product.CallBack.AdvancedServiceBuy', '', '', 'CALMENO.InnerBLL.BLL.Product.CallBack.AdvancedServiceBuy'),
(6, 5, '短信包', 1, '条数', '条', 1, 0, 6, NULL, 'CALMENO.InnerBLL.BLL.Product.CallBack.YuntongxunCharge', '', '', 'CALMENO.InnerBLL.BLL.Product.CallBack.YuntongxunBalance');
INSERT IGNORE INTO product_price (priceid, productid, scale, years, price, agent_discount) VALUES
(101, 1, 1, 1, 600, 0), (102, 1, 5, 1, 3000, 0), (103, 1, 5, 2, 6000, 0), (104, 1, 5, 3, 9000, 0), (105, 1, 10, 1, 6000, 0),
(201, 2, 1, 1, 800, 0), (202, 2, 5, 1, 4000, 0), (203, 2, 10, 1, 8000, 0),
(301, 3, 5, 1, 2000, 0), (401, 4, 5, 1, 2000, 0),
(501, 5, 100, 1, 500, 400), (601, 6, 1000, 1, 100, 80);
-- 客户的产品余额、购物车
CREATE TABLE IF NOT EXISTS global_company_product (
  balanceid BIGINT AUTO_INCREMENT PRIMARY KEY,
  companyid BIGINT NOT NULL,
  productid BIGINT NOT NULL,
  priceid BIGINT NOT NULL DEFAULT 0,
  total_count INT NOT NULL DEFAULT 0,
  balance_count INT NOT NULL DEFAULT 0,
  scale INT NOT NULL DEFAULT 0,
  years INT NOT NULL DEFAULT 0,
  end_time DATETIME NULL
);
CREATE TABLE IF NOT EXISTS product_cart (
  id BIGINT AUTO_INCREMENT PRIMARY KEY,
  companyid BIGINT NOT NULL,
  priceid BIGINT NOT NULL,
  qty INT NOT NULL DEFAULT 1,
  addtime DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);
-- 短信、语音余额与增值服务（账户模型）
CREATE TABLE IF NOT EXISTS global_company_balance (
  companyid BIGINT PRIMARY KEY,
  sms_balance BIGINT NOT NULL DEFAULT 0,
  voice_balance BIGINT NOT NULL DEFAULT 0
);
CREATE TABLE IF NOT EXISTS global_company_balance_log (
  id BIGINT AUTO_INCREMENT PRIMARY KEY,
  companyid BIGINT NOT NULL,
  balance_type INT NOT NULL,
  sms INT NOT NULL DEFAULT 0,
  voice INT NOT NULL DEFAULT 0,
  addtime DATETIME NOT NULL
);
CREATE TABLE IF NOT EXISTS global_company_as (
  companyid BIGINT NOT NULL,
  productflag INT NOT NULL,
  total_count INT NOT NULL DEFAULT 0,
  expiredate DATETIME NULL,
  PRIMARY KEY (companyid, productflag)
);
-- 订单、明细、支付记录、业绩归属
CREATE TABLE IF NOT EXISTS global_companyorder (
  orderid BIGINT AUTO_INCREMENT PRIMARY KEY,
  companyid BIGINT NOT NULL,
  ordertype INT NOT NULL DEFAULT 1,
  optype INT NOT NULL DEFAULT 2,
  status INT NOT NULL DEFAULT 1,
  excuteresult INT NOT NULL DEFAULT 0,
  paytype INT NOT NULL DEFAULT 0,
  discount DECIMAL(10,4) NOT NULL DEFAULT 1,
  discountmoney DECIMAL(12,2) NOT NULL DEFAULT 0,
  customermoney DECIMAL(12,2) NOT NULL DEFAULT 0,
  customercutoff DECIMAL(12,2) NOT NULL DEFAULT 0,
  totalmoney DECIMAL(12,2) NOT NULL DEFAULT 0,
  cutoffmoney DECIMAL(12,2) NOT NULL DEFAULT 0,
  promoter_money DECIMAL(12,2) NOT NULL DEFAULT 0,
  up_promoter_money DECIMAL(12,2) NOT NULL DEFAULT 0,
  agentid BIGINT NOT NULL DEFAULT 0,
  opid BIGINT NOT NULL DEFAULT 0,
  opname VARCHAR(64) NOT NULL DEFAULT '',
  is_old_pay INT NOT NULL DEFAULT 0,
  is_for_franchiser INT NOT NULL DEFAULT 0,
  is_recevie_customer_money INT NOT NULL DEFAULT 0,
  addexpire INT NOT NULL DEFAULT 0,
  createtime DATETIME NULL,
  paytime DATETIME NULL,
  oldexpiredate DATETIME NULL,
  newexpiredate DATETIME NULL,
  recevier VARCHAR(64) NOT NULL DEFAULT '',
  cellphone VARCHAR(32) NOT NULL DEFAULT '',
  address VARCHAR(255) NOT NULL DEFAULT '',
  zipcode VARCHAR(16) NOT NULL DEFAULT '',
  remark VARCHAR(512) NOT NULL DEFAULT ''
);
CREATE TABLE IF NOT EXISTS global_companyorder_detail (
  orderdetailid BIGINT AUTO_INCREMENT PRIMARY KEY,
  orderid BIGINT NOT NULL,
  priceid BIGINT NOT NULL,
  product_id BIGINT NOT NULL,
  typeid BIGINT NOT NULL,
  oldpriceid BIGINT NOT NULL DEFAULT 0,
  scale INT NOT NULL DEFAULT 0,
  years INT NOT NULL DEFAULT 0,
  qty INT NOT NULL DEFAULT 1,
  totalmoney DECIMAL(12,2) NOT NULL DEFAULT 0,
  sendflag INT NOT NULL DEFAULT 0,
  backflag INT NOT NULL DEFAULT 0,
  ModifyTime DATETIME NULL
);
CREATE TABLE IF NOT EXISTS global_companyorder_pay (
  id BIGINT AUTO_INCREMENT PRIMARY KEY,
  orderid BIGINT NOT NULL,
  paytype INT NOT NULL DEFAULT 0,
  money DECIMAL(12,2) NOT NULL DEFAULT 0,
  status INT NOT NULL DEFAULT 0,
  tradeno VARCHAR(64) NOT NULL DEFAULT '',
  pay_account VARCHAR(64) NOT NULL DEFAULT '',
  note VARCHAR(255) NOT NULL DEFAULT '',
  addtime DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
  verifytime DATETIME NULL
);
CREATE TABLE IF NOT EXISTS global_companyorder_users (
  orderid BIGINT PRIMARY KEY,
  salerid BIGINT NOT NULL DEFAULT 0,
  groupid BIGINT NOT NULL DEFAULT 0,
  serviceid BIGINT NOT NULL DEFAULT 0,
  signingid BIGINT NOT NULL DEFAULT 0
);
-- 经销商返点、推广员提成、专员分配记录
CREATE TABLE IF NOT EXISTS global_agent_rebate (
  id BIGINT AUTO_INCREMENT PRIMARY KEY,
  agentid BIGINT NOT NULL,
  orderid BIGINT NOT NULL,
  rebate DECIMAL(12,2) NOT NULL,
  remianmoney DECIMAL(12,2) NOT NULL,
  opid BIGINT NOT NULL DEFAULT 0,
  oprealname VARCHAR(64) NOT NULL DEFAULT '',
  remark VARCHAR(255) NOT NULL DEFAULT '',
  modifytime DATETIME NOT NULL
);
CREATE TABLE IF NOT EXISTS global_agent_op_percentage (
  id BIGINT AUTO_INCREMENT PRIMARY KEY,
  agentid BIGINT NOT NULL,
  userid BIGINT NOT NULL,
  orderid BIGINT NOT NULL,
  money DECIMAL(12,2) NOT NULL,
  remianmoney DECIMAL(12,2) NOT NULL,
  paytype INT NOT NULL DEFAULT 0,
  opid BIGINT NOT NULL DEFAULT 0,
  oprealname VARCHAR(64) NOT NULL DEFAULT '',
  modifytime DATETIME NOT NULL
);
CREATE TABLE IF NOT EXISTS global_agent_op_distribute (
  id BIGINT AUTO_INCREMENT PRIMARY KEY,
  companyid BIGINT NOT NULL,
  opid BIGINT NOT NULL DEFAULT 0,
  distribute_type INT NOT NULL DEFAULT 0,
  userid BIGINT NOT NULL DEFAULT 0,
  olduserid BIGINT NOT NULL DEFAULT 0,
  modifytime DATETIME NOT NULL,
  des VARCHAR(128) NOT NULL DEFAULT ''
);
-- 注册评分与注册分配
CREATE TABLE IF NOT EXISTS global_register_column_score (
  id BIGINT AUTO_INCREMENT PRIMARY KEY,
  col_name VARCHAR(64) NOT NULL,
  val_name VARCHAR(255) NOT NULL,
  score INT NOT NULL DEFAULT 0,
  is_keywords INT NOT NULL DEFAULT 0
);
CREATE TABLE IF NOT EXISTS global_register_distribute (
  id BIGINT AUTO_INCREMENT PRIMARY KEY,
  userid BIGINT NOT NULL,
  distribute_type INT NOT NULL DEFAULT 0,
  level INT NOT NULL DEFAULT 0,
  percent DECIMAL(10,4) NOT NULL DEFAULT 0,
  saturation INT NOT NULL DEFAULT 0,
  distribute_count INT NOT NULL DEFAULT 0
);
-- 第三方账号绑定、开放平台应用、登录令牌、操作日志
CREATE TABLE IF NOT EXISTS global_weixin_link (
  id BIGINT AUTO_INCREMENT PRIMARY KEY,
  openid VARCHAR(64) NOT NULL,
  platform VARCHAR(32) NOT NULL,
  profileid BIGINT NOT NULL DEFAULT 0,
  opid BIGINT NOT NULL DEFAULT 0,
  accesstoken VARCHAR(255) NOT NULL DEFAULT '',
  openname VARCHAR(64) NOT NULL DEFAULT '',
  refreshtoken VARCHAR(255) NOT NULL DEFAULT '',
  expire VARCHAR(32) NOT NULL DEFAULT '',
  logoimg VARCHAR(255) NOT NULL DEFAULT '',
  qagentid BIGINT NOT NULL DEFAULT 0,
  qsalerid BIGINT NOT NULL DEFAULT 0,
  sourceflag INT NOT NULL DEFAULT 0,
  addtime DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
  KEY (openid, platform)
);
CREATE TABLE IF NOT EXISTS global_open_app (
  appid VARCHAR(64) PRIMARY KEY,
  appsecret VARCHAR(64) NOT NULL,
  appname VARCHAR(64) NOT NULL DEFAULT '',
  platformname VARCHAR(32) NOT NULL DEFAULT '',
  agentid BIGINT NOT NULL DEFAULT 0
);
CREATE TABLE IF NOT EXISTS global_login_token (
  token VARCHAR(64) PRIMARY KEY,
  profileid BIGINT NOT NULL,
  opid BIGINT NOT NULL,
  platform INT NOT NULL DEFAULT 0,
  addtime DATETIME NOT NULL
);
CREATE TABLE IF NOT EXISTS global_op_log (
  id BIGINT AUTO_INCREMENT PRIMARY KEY,
  profileid BIGINT NOT NULL,
  opid BIGINT NOT NULL,
  optype INT NOT NULL,
  content VARCHAR(512) NOT NULL DEFAULT '',
  addtime DATETIME NOT NULL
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

-- 短信验证码、短信记录、U 盾、扫码登录票据
CREATE TABLE IF NOT EXISTS global_vcode (
  id BIGINT AUTO_INCREMENT PRIMARY KEY,
  codetype INT NOT NULL,
  mobile VARCHAR(32) NOT NULL,
  code VARCHAR(16) NOT NULL,
  addtime DATETIME NOT NULL,
  expiretime DATETIME NOT NULL,
  KEY (mobile, codetype)
);
CREATE TABLE IF NOT EXISTS global_sms_log (
  id BIGINT AUTO_INCREMENT PRIMARY KEY,
  mobile VARCHAR(32) NOT NULL,
  content VARCHAR(512) NOT NULL DEFAULT '',
  success INT NOT NULL DEFAULT 0,
  addtime DATETIME NOT NULL,
  KEY (mobile, addtime)
);
CREATE TABLE IF NOT EXISTS global_usbkey (
  id BIGINT AUTO_INCREMENT PRIMARY KEY,
  serialno VARCHAR(64) NOT NULL,
  utype INT NOT NULL DEFAULT 0,
  secret VARCHAR(64) NOT NULL,
  profileid BIGINT NOT NULL DEFAULT 0,
  opid BIGINT NOT NULL DEFAULT 0,
  status INT NOT NULL DEFAULT 1
);
CREATE TABLE IF NOT EXISTS global_wx_ticket (
  ticket VARCHAR(64) PRIMARY KEY,
  openid VARCHAR(64) NOT NULL DEFAULT '',
  expiretime BIGINT NOT NULL
);
-- 访问来源日志、打印模板、抽奖
CREATE TABLE IF NOT EXISTS global_visitor (
  id BIGINT AUTO_INCREMENT PRIMARY KEY,
  ipAdr VARCHAR(64) NOT NULL DEFAULT '',
  fromUrl VARCHAR(1024) NOT NULL DEFAULT '',
  keywords VARCHAR(255) NOT NULL DEFAULT '',
  visitPage VARCHAR(1024) NOT NULL DEFAULT '',
  visitTime DATETIME NOT NULL,
  browser VARCHAR(255) NOT NULL DEFAULT ''
);
CREATE TABLE IF NOT EXISTS global_print_template (
  id INT AUTO_INCREMENT PRIMARY KEY,
  title VARCHAR(128) NOT NULL,
  isparent INT NOT NULL DEFAULT 0,
  pnode VARCHAR(32) NOT NULL DEFAULT '',
  tnode VARCHAR(32) NOT NULL DEFAULT '',
  src VARCHAR(255) NOT NULL DEFAULT '',
  down_count INT NOT NULL DEFAULT 0
);
INSERT IGNORE INTO global_print_template (id, title, isparent, pnode, tnode, src, down_count) VALUES
(1, '销售单据', 1, '00000', '01000', '', 0),
(2, '采购单据', 1, '00000', '02000', '', 0),
(3, '销售出库单', 1, '01000', '01001', '', 0),
(4, '销售出库单（A4）', 0, '01001', '', '/Templates/sale-a4.prt', 5),
(5, '销售出库单（针式）', 0, '01001', '', '/Templates/sale-dot.prt', 2),
(6, '采购入库单', 0, '02000', '', '/Templates/purchase.prt', 1);
CREATE TABLE IF NOT EXISTS global_print_template_downlog (
  id BIGINT AUTO_INCREMENT PRIMARY KEY,
  templateid INT NOT NULL,
  profileid BIGINT NOT NULL DEFAULT 0,
  opid BIGINT NOT NULL DEFAULT 0,
  client_ip VARCHAR(64) NOT NULL DEFAULT '',
  addtime DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);
CREATE TABLE IF NOT EXISTS global_lottery_item (
  id INT PRIMARY KEY,
  lindex INT NOT NULL,
  msg VARCHAR(64) NOT NULL,
  prize INT NOT NULL DEFAULT 1,
  `range` INT NOT NULL
);
INSERT IGNORE INTO global_lottery_item (id, lindex, msg, prize, `range`) VALUES
(1, 0, '短信包1000条', 1, 10), (2, 1, '延长使用30天', 1, 5), (3, 2, '谢谢参与', 0, 80), (4, 3, '定制打印模板', 1, 5);
CREATE TABLE IF NOT EXISTS global_lottery_record (
  id BIGINT AUTO_INCREMENT PRIMARY KEY,
  companyid BIGINT NOT NULL,
  opid BIGINT NOT NULL DEFAULT 0,
  itemid INT NOT NULL,
  addtime DATETIME NOT NULL
);
-- 体验帐套（ProductController.ACCOUNTS）：公司与管理员，密码 123456
INSERT IGNORE INTO global_company (companyid, companyname, companyrealname, cellphone, agentid, expiredate, customertype, lk_version, productversion, isnewversion) VALUES
(1, '免费版.通用行业', '体验帐套', '', 1, '2099-12-31', 1, 0, 3, 1), (2, '免费版.服装行业', '体验帐套', '', 1, '2099-12-31', 1, 0, 3, 1),
(3, '免费版.食品行业', '体验帐套', '', 1, '2099-12-31', 1, 0, 3, 1), (4, '免费版.通讯3C', '体验帐套', '', 1, '2099-12-31', 1, 0, 3, 1),
(5, '商业版.通用行业', '体验帐套', '', 1, '2099-12-31', 1, 3, 3, 1), (6, '商业版.服装行业', '体验帐套', '', 1, '2099-12-31', 1, 3, 3, 1),
(7, '商业版.食品行业', '体验帐套', '', 1, '2099-12-31', 1, 3, 3, 1), (8, '商业版.通讯3C', '体验帐套', '', 1, '2099-12-31', 1, 3, 3, 1);
INSERT IGNORE INTO global_company_shard (companyid, shardid) VALUES (1, 1), (2, 1), (3, 1), (4, 1), (5, 1), (6, 1), (7, 1), (8, 1);

-- 本机访问站点的域名归默认经销商
INSERT IGNORE INTO global_agent_domain (id, agentid, domain) VALUES (1, 1, '127.0.0.1'), (2, 1, 'localhost');

USE erp;

-- ERP 账套的操作员
CREATE TABLE IF NOT EXISTS cfg_op (
  opid BIGINT AUTO_INCREMENT PRIMARY KEY,
  profileid BIGINT NOT NULL,
  username VARCHAR(64) NOT NULL,
  mobile VARCHAR(32) NOT NULL DEFAULT '',
  password VARCHAR(64) NOT NULL DEFAULT '',
  su INT NOT NULL DEFAULT 0,
  is_forbidden INT NOT NULL DEFAULT 0,
  is_locked INT NOT NULL DEFAULT 0,
  try_count INT NOT NULL DEFAULT 0,
  is_dhop INT NOT NULL DEFAULT 0,
  entry_mode INT NOT NULL DEFAULT 0,
  KEY (username)
);
INSERT IGNORE INTO cfg_op (opid, profileid, username, password, su) VALUES
(1, 1, 'mfcsty111', MD5('123456'), 1), (2, 2, 'mfcsfz111', MD5('123456'), 1), (3, 3, 'mfcssp111', MD5('123456'), 1), (4, 4, 'mfcstx111', MD5('123456'), 1),
(5, 5, 'sycsty111', MD5('123456'), 1), (6, 6, 'sycsfz111', MD5('123456'), 1), (7, 7, 'sycssp111', MD5('123456'), 1), (8, 8, 'sycstx111', MD5('123456'), 1);

-- 账套的结算账户（Home/Test 读它的列）
CREATE TABLE IF NOT EXISTS bas_account (
  accountid BIGINT AUTO_INCREMENT PRIMARY KEY,
  profileid BIGINT NOT NULL,
  accountname VARCHAR(64) NOT NULL DEFAULT '',
  balance DECIMAL(12,2) NOT NULL DEFAULT 0
);

USE lknews;

-- 资讯（classid：1 公告、2 新闻、4 帮助、3 友情链接）
CREATE TABLE IF NOT EXISTS lk_ecms_news (
  id INT AUTO_INCREMENT PRIMARY KEY,
  classid INT NOT NULL,
  title VARCHAR(255) NOT NULL,
  ftitle VARCHAR(255) NOT NULL DEFAULT '',
  keyboard VARCHAR(255) NOT NULL DEFAULT '',
  smalltext VARCHAR(512) NOT NULL DEFAULT '',
  titlepic VARCHAR(255) NOT NULL DEFAULT '',
  titleurl VARCHAR(255) NOT NULL DEFAULT '',
  username VARCHAR(64) NOT NULL DEFAULT '',
  isgood INT NOT NULL DEFAULT 0,
  truetime INT NOT NULL
);
CREATE TABLE IF NOT EXISTS lk_ecms_news_data_1 (
  id INT PRIMARY KEY,
  newstext TEXT,
  befrom VARCHAR(255) NOT NULL DEFAULT ''
);
INSERT IGNORE INTO lk_ecms_news (id, classid, title, keyboard, smalltext, username, isgood, truetime) VALUES
(1, 1, '系统升级公告', '升级,公告', '本周六凌晨系统升级', 'admin', 1, UNIX_TIMESTAMP('2026-11-01')),
(2, 2, '云进销存发布新版本', '新版本,进销存', '新版本支持移动开单', 'admin', 1, UNIX_TIMESTAMP('2026-11-02')),
(3, 4, '如何开单', '开单,进销存', '三步完成销售开单', 'admin', 0, UNIX_TIMESTAMP('2026-11-03')),
(4, 2, '门店管理功能上线', '门店,进销存', '多门店统一管理', 'admin', 0, UNIX_TIMESTAMP('2026-11-04')),
(5, 3, '合作伙伴', '', '', 'admin', 0, UNIX_TIMESTAMP('2026-11-05'));
INSERT IGNORE INTO lk_ecms_news_data_1 (id, newstext, befrom) VALUES
(1, '<p>本周六凌晨 2:00-4:00 系统升级。</p>', ''), (2, '<p>新版本支持移动开单与扫码。</p>', ''), (3, '<p>选择客户、商品，保存即可。</p>', ''),
(4, '<p>多门店库存与销售统一管理。</p>', ''), (5, '', 'http://partner.localhost');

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
INSERT IGNORE INTO global_agent_op (userid, agentid, username, userrealname, roleid, su, tel) VALUES (1, 1, 'agent_admin', '默认经销商管理员', 5, 1, '400-000-0000');
-- 默认经销商的两名销售（按比例自动分配）
INSERT IGNORE INTO global_agent_op (userid, agentid, username, userrealname, roleid, cannormal, is_first_saler, tel, qq) VALUES
(2, 1, 'saler_a', '销售甲', 2, 1, 1, '13700000001', '700001'),
(3, 1, 'saler_b', '销售乙', 2, 1, 0, '13700000002', '700002');
INSERT IGNORE INTO global_agent_percent (userid, percenttype, ult_p) VALUES (2, 0, 0.5), (3, 0, 0.5);
