-- The tables that Read.cs reads and writes, in their plainest working form.
-- 代理商表: column 1 the agent's code, column 4 the Alipay account.
CREATE TABLE IF NOT EXISTS `代理商表` (
  id INT AUTO_INCREMENT PRIMARY KEY,
  code VARCHAR(32) NOT NULL,
  name VARCHAR(64),
  phone VARCHAR(32),
  alipay VARCHAR(128)
) CHARACTER SET utf8mb4;

-- 审核开关: column 1 is ON or not.
CREATE TABLE IF NOT EXISTS `审核开关` (
  id INT AUTO_INCREMENT PRIMARY KEY,
  state VARCHAR(8) NOT NULL
) CHARACTER SET utf8mb4;

-- The three tables of one agent, named after the agent's code: CALL 创建代理商表('ABCD1234');
DELIMITER //
CREATE OR REPLACE PROCEDURE `创建代理商表`(IN agent VARCHAR(32))
BEGIN
  SET @p = CONCAT('`', REPLACE(agent, '`', '``'));
  EXECUTE IMMEDIATE CONCAT('CREATE TABLE IF NOT EXISTS ', @p, '_提现表` (id INT AUTO_INCREMENT PRIMARY KEY, code VARCHAR(32), alipay VARCHAR(128), balance FLOAT NOT NULL DEFAULT 0, `time` VARCHAR(32), state VARCHAR(32)) CHARACTER SET utf8mb4');
  EXECUTE IMMEDIATE CONCAT('CREATE TABLE IF NOT EXISTS ', @p, '_分润订单表` (id INT AUTO_INCREMENT PRIMARY KEY, order_no VARCHAR(64), user_id VARCHAR(64), amount DECIMAL(10,2), share DECIMAL(10,2), work VARCHAR(128)) CHARACTER SET utf8mb4');
  EXECUTE IMMEDIATE CONCAT('CREATE TABLE IF NOT EXISTS ', @p, '_代理商名下用户表` (id INT AUTO_INCREMENT PRIMARY KEY, user_id VARCHAR(64)) CHARACTER SET utf8mb4');
END//
DELIMITER ;
