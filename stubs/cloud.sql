-- Stand-in for the agency's cloud service, a server that can't be had here: the database cloud
-- holds the tables the program's cloud facades read and write.
CREATE DATABASE IF NOT EXISTS cloud CHARACTER SET utf8mb4;
USE cloud;

-- header: 1 Counties, 2 Genders, 3 Races, 4 Marital statuses.
CREATE TABLE IF NOT EXISTS lookup_values (
  id INT NOT NULL, header INT NOT NULL, value VARCHAR(200) NOT NULL, abbreviation VARCHAR(20) NULL,
  sort INT NOT NULL DEFAULT 0, PRIMARY KEY (header, id)
);

CREATE TABLE IF NOT EXISTS hospitals (
  id INT AUTO_INCREMENT PRIMARY KEY, name VARCHAR(200) NOT NULL
);

-- The cloud's programs; dbid is the program's id in the agency's local providers table.
CREATE TABLE IF NOT EXISTS lockin_providers (
  id INT AUTO_INCREMENT PRIMARY KEY, shortname VARCHAR(50) NOT NULL, name VARCHAR(200) NULL, dbid INT NULL
);

-- unittype: 0 15 minutes, 1 30 minutes, 2 hours.
CREATE TABLE IF NOT EXISTS billing_info (
  id INT AUTO_INCREMENT PRIMARY KEY, medicaid VARCHAR(30) NOT NULL, date DATE NOT NULL,
  providertype INT NOT NULL, unittype INT NOT NULL
);

CREATE TABLE IF NOT EXISTS icd10_codes (
  code VARCHAR(20) PRIMARY KEY, name VARCHAR(300) NOT NULL
);

-- client is the cloud client's id.
CREATE TABLE IF NOT EXISTS client_emergency_rooms (
  id INT AUTO_INCREMENT PRIMARY KEY, client INT NOT NULL, date DATE NOT NULL,
  hospital VARCHAR(200) NULL, reason VARCHAR(500) NULL
);

-- Nurse visits the program sends and takes back. visitid is the program's RN visit id; status:
-- 1 Prepared, 2 Completed (the nurse filled svform in), 3 Closed; the forms and the context are
-- JSON.
CREATE TABLE IF NOT EXISTS nurse_visits (
  id INT AUTO_INCREMENT PRIMARY KEY, visitid INT NOT NULL, medicaid VARCHAR(30) NULL,
  visitdate DATE NOT NULL, previousvisitdate DATE NULL, firstname VARCHAR(100) NULL,
  lastname VARCHAR(100) NULL, middlename VARCHAR(100) NULL, address VARCHAR(300) NULL,
  dob DATE NULL, status INT NOT NULL, email VARCHAR(200) NULL, previoussvform LONGTEXT NULL,
  context LONGTEXT NULL, svform LONGTEXT NULL, username VARCHAR(100) NULL, sent DATETIME NULL,
  KEY (visitid), KEY (status)
);

CREATE TABLE IF NOT EXISTS doctors (
  id INT AUTO_INCREMENT PRIMARY KEY, name VARCHAR(200) NOT NULL, phone VARCHAR(50) NULL, phoneext VARCHAR(20) NULL,
  fax VARCHAR(50) NULL, faxext VARCHAR(20) NULL, upin VARCHAR(20) NULL, address VARCHAR(300) NULL
);

CREATE TABLE IF NOT EXISTS pharmacies (
  id INT AUTO_INCREMENT PRIMARY KEY, name VARCHAR(200) NOT NULL, phone VARCHAR(50) NULL, phoneext VARCHAR(20) NULL,
  fax VARCHAR(50) NULL, faxext VARCHAR(20) NULL
);

-- A cloud client's emergency contacts; slot 1 or 2.
CREATE TABLE IF NOT EXISTS client_contacts (
  id INT AUTO_INCREMENT PRIMARY KEY, client INT NOT NULL, slot INT NOT NULL, name VARCHAR(200) NULL,
  relation VARCHAR(100) NULL, homephone VARCHAR(50) NULL, workphone VARCHAR(50) NULL, address VARCHAR(200) NULL,
  city VARCHAR(100) NULL, state VARCHAR(20) NULL, zip VARCHAR(20) NULL, KEY (client)
);

-- The cloud's clients, which the program's clients are linked to by remoteId, and their
-- registration packages (completed 0 while some of it is missing).
CREATE TABLE IF NOT EXISTS clients (
  id INT AUTO_INCREMENT PRIMARY KEY, medicaid VARCHAR(30) NOT NULL, lastname VARCHAR(100) NULL,
  firstname VARCHAR(100) NULL, dob DATE NULL, KEY (medicaid)
);

CREATE TABLE IF NOT EXISTS reg_packages (
  id INT AUTO_INCREMENT PRIMARY KEY, client INT NOT NULL, date DATE NOT NULL,
  completed INT NOT NULL DEFAULT 0, KEY (client)
);
