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
