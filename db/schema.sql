-- The program's databases: selrabex (its own data) and personal (the agency's HR tables), and
-- the login the program connects with.
CREATE DATABASE IF NOT EXISTS selrabex CHARACTER SET utf8mb4;
CREATE DATABASE IF NOT EXISTS personal CHARACTER SET utf8mb4;
CREATE USER IF NOT EXISTS 'selrabex'@'localhost' IDENTIFIED BY 'selrabex';
CREATE USER IF NOT EXISTS 'selrabex'@'127.0.0.1' IDENTIFIED BY 'selrabex';
GRANT ALL ON selrabex.* TO 'selrabex'@'localhost', 'selrabex'@'127.0.0.1';
GRANT ALL ON personal.* TO 'selrabex'@'localhost', 'selrabex'@'127.0.0.1';
GRANT ALL ON cloud.* TO 'selrabex'@'localhost', 'selrabex'@'127.0.0.1';

USE selrabex;

CREATE TABLE IF NOT EXISTS cultures (
  id INT UNSIGNED AUTO_INCREMENT PRIMARY KEY,
  name VARCHAR(100) NOT NULL
);

-- No id column: a row is keyed by client, year and code.
CREATE TABLE IF NOT EXISTS member_versions (
  client INT UNSIGNED NOT NULL,
  year INT UNSIGNED NOT NULL,
  code VARCHAR(20) NOT NULL,
  date DATE NULL,
  text TEXT NULL,
  PRIMARY KEY (client, year, code)
);

CREATE TABLE IF NOT EXISTS history (
  id INT UNSIGNED AUTO_INCREMENT PRIMARY KEY,
  record INT UNSIGNED NOT NULL,
  type INT UNSIGNED NOT NULL,
  text TEXT NULL,
  refvalue INT NOT NULL DEFAULT 0,
  user INT NULL,
  date DATETIME NOT NULL,
  KEY (record, type)
);
