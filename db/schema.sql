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

CREATE TABLE IF NOT EXISTS clients (
  id INT UNSIGNED AUTO_INCREMENT PRIMARY KEY,
  firstName VARCHAR(100) NULL, lastName VARCHAR(100) NULL, midName VARCHAR(100) NULL,
  d_referral DATE NULL, d_contact DATE NULL, d_admission DATE NULL, d_sof DATE NULL,
  d_discharge DATE NULL, d_birth DATE NULL, real_birthday DATE NULL,
  address VARCHAR(200) NULL, city VARCHAR(100) NULL, room VARCHAR(50) NULL, state VARCHAR(20) NULL,
  zip VARCHAR(20) NULL, county INT NULL,
  phone1 VARCHAR(50) NULL, phone2 VARCHAR(50) NULL, phoneext1 VARCHAR(20) NULL, phoneext2 VARCHAR(20) NULL,
  sex INT NULL, marital INT NULL, race INT NULL, culture INT NULL, language VARCHAR(100) NULL,
  doctor INT NULL, nurse INT NULL, nurse1 INT NULL, pharmacy INT NULL, casemanager INT NULL,
  hospital1 INT NULL, hospital2 INT NULL,
  ssn VARCHAR(20) NULL, medicaid VARCHAR(30) NULL, medicare VARCHAR(30) NULL,
  medicaidA VARCHAR(30) NULL, medicaidB VARCHAR(30) NULL, medicaidC VARCHAR(30) NULL, medicaidD VARCHAR(30) NULL,
  privInsurance VARCHAR(200) NULL, indigent INT NULL, privpay INT NULL,
  allergies TEXT NULL, advDir INT NULL, livWill INT NULL, admission VARCHAR(200) NULL,
  r_address VARCHAR(200) NULL, r_city VARCHAR(100) NULL, r_room VARCHAR(50) NULL, r_state VARCHAR(20) NULL,
  r_zip VARCHAR(20) NULL, r_county INT NULL, mapaddress VARCHAR(300) NULL,
  group_1 INT NULL, codes VARCHAR(200) NULL, specmark INT UNSIGNED NULL, remoteId INT NULL
);

-- value: 1 Enrolled, 0 Discharged.
CREATE TABLE IF NOT EXISTS client_enroll (
  id INT UNSIGNED AUTO_INCREMENT PRIMARY KEY,
  client INT UNSIGNED NOT NULL, date DATE NOT NULL, value INT UNSIGNED NOT NULL,
  userupdate VARCHAR(100) NULL, KEY (client)
);

-- value: 1 Hold On, 0 Hold Off.
CREATE TABLE IF NOT EXISTS client_hold (
  id INT UNSIGNED AUTO_INCREMENT PRIMARY KEY,
  client INT UNSIGNED NOT NULL, date DATE NOT NULL, value INT UNSIGNED NOT NULL,
  userupdate VARCHAR(100) NULL, comment VARCHAR(500) NULL, KEY (client)
);

CREATE TABLE IF NOT EXISTS client_ccp (
  id INT UNSIGNED AUTO_INCREMENT PRIMARY KEY,
  client INT UNSIGNED NOT NULL, date DATE NOT NULL, dateto DATE NULL,
  pcp VARCHAR(200) NULL, smi VARCHAR(200) NULL, symp TEXT NULL, KEY (client)
);

CREATE TABLE IF NOT EXISTS client_ccp_records (
  id INT UNSIGNED AUTO_INCREMENT PRIMARY KEY,
  owner INT UNSIGNED NOT NULL, code VARCHAR(50) NOT NULL, value TEXT NULL, KEY (owner)
);

-- dateto is the day before the next schedule starts, worked out on loading.
CREATE TABLE IF NOT EXISTS client_schedule (
  id INT UNSIGNED AUTO_INCREMENT PRIMARY KEY,
  client INT UNSIGNED NOT NULL, date DATE NOT NULL, dateto DATE NULL, KEY (client)
);

-- weekplan: 7 characters from Sunday, H on a scheduled day; start: its time of day is used.
CREATE TABLE IF NOT EXISTS client_schedule_lines (
  id INT UNSIGNED AUTO_INCREMENT PRIMARY KEY,
  owner INT UNSIGNED NOT NULL, sort INT NOT NULL DEFAULT 0, totallen INT UNSIGNED NOT NULL DEFAULT 0,
  monthlimit INT UNSIGNED NOT NULL DEFAULT 0, start DATETIME NULL, weekplan VARCHAR(7) NULL,
  employee INT UNSIGNED NULL, code VARCHAR(20) NULL, KEY (owner)
);

CREATE TABLE IF NOT EXISTS client_tbtest (
  id INT UNSIGNED AUTO_INCREMENT PRIMARY KEY,
  client INT UNSIGNED NOT NULL, date DATE NOT NULL, xray INT NOT NULL DEFAULT 0, result INT NOT NULL DEFAULT 0,
  KEY (client)
);

-- The agency's programs; type: 0 SELRABEX, 1 RN, 2 Hourly, 3 Certificated, 4 Authorized.
CREATE TABLE IF NOT EXISTS providers (
  id INT UNSIGNED AUTO_INCREMENT PRIMARY KEY,
  alias VARCHAR(50) NULL, name VARCHAR(200) NULL, city VARCHAR(100) NULL, providerid VARCHAR(50) NULL,
  type INT NOT NULL DEFAULT 0
);

-- Copies of the cloud clients' diagnoses, programs and medications; client is the remote id.
CREATE TABLE IF NOT EXISTS client_icd (
  id INT UNSIGNED AUTO_INCREMENT PRIMARY KEY,
  client INT NOT NULL, startdate DATE NOT NULL, icd VARCHAR(500) NULL, KEY (client)
);

CREATE TABLE IF NOT EXISTS client_lockin_providers (
  id INT UNSIGNED AUTO_INCREMENT PRIMARY KEY,
  client INT NOT NULL, date DATE NOT NULL, lockinprovider INT NULL, KEY (client)
);

CREATE TABLE IF NOT EXISTS client_medications (
  id INT UNSIGNED AUTO_INCREMENT PRIMARY KEY,
  client INT NOT NULL, date DATE NOT NULL, KEY (client)
);

CREATE TABLE IF NOT EXISTS client_medication_lines (
  id INT UNSIGNED AUTO_INCREMENT PRIMARY KEY,
  medication INT UNSIGNED NOT NULL, name VARCHAR(200) NULL, dose VARCHAR(100) NULL,
  route VARCHAR(100) NULL, comment VARCHAR(500) NULL, KEY (medication)
);

-- status: 0 None, 1 Planned, 2 Visited, 3 Billable, 4 Cancelled, 5 Volonteer; a shift is its step
-- (3 for 30 minutes, 4 for 15), its start and its length (len) in steps.
CREATE TABLE IF NOT EXISTS selrabex_visits (
  id INT UNSIGNED AUTO_INCREMENT PRIMARY KEY,
  client INT UNSIGNED NOT NULL DEFAULT 0, employee INT UNSIGNED NULL, date DATE NOT NULL,
  status INT UNSIGNED NOT NULL DEFAULT 0, step INT UNSIGNED NULL, start TIME NULL, len INT UNSIGNED NOT NULL DEFAULT 0,
  warning INT NOT NULL DEFAULT 0, billingrate FLOAT NULL, code VARCHAR(20) NULL, subType INT NOT NULL DEFAULT 0,
  letter INT UNSIGNED NULL, creason INT UNSIGNED NULL, comment VARCHAR(500) NULL,
  KEY (date), KEY (client), KEY (employee)
);

-- adm: the RN visit's subtype; len counts minutes for an unlisted unit (step 2).
CREATE TABLE IF NOT EXISTS rn_visits (
  id INT UNSIGNED AUTO_INCREMENT PRIMARY KEY,
  client INT UNSIGNED NOT NULL DEFAULT 0, employee INT UNSIGNED NULL, cosignemployee INT UNSIGNED NULL,
  date DATE NOT NULL, status INT UNSIGNED NOT NULL DEFAULT 0, adm INT UNSIGNED NOT NULL DEFAULT 0,
  step INT UNSIGNED NULL, start TIME NULL, len INT UNSIGNED NOT NULL DEFAULT 0, warning INT NOT NULL DEFAULT 0,
  letter INT UNSIGNED NULL, creason INT UNSIGNED NULL,
  KEY (date), KEY (client), KEY (employee)
);

-- Days of a client edited by hand, which visit generation skips.
CREATE TABLE IF NOT EXISTS visits_custom (
  id INT UNSIGNED AUTO_INCREMENT PRIMARY KEY,
  client INT UNSIGNED NOT NULL, date DATE NOT NULL, userId INT UNSIGNED NULL, KEY (date)
);

CREATE TABLE IF NOT EXISTS cancel_reasons (
  id INT UNSIGNED AUTO_INCREMENT PRIMARY KEY,
  code VARCHAR(20) NOT NULL, name VARCHAR(200) NOT NULL
);

-- The agency's employees, and their applications and enrollments by department (this
-- program's department is 3; dep_enroll value: 1 Enrolled, 0 Discharged).
CREATE TABLE IF NOT EXISTS personal.employees (
  id INT UNSIGNED AUTO_INCREMENT PRIMARY KEY,
  firstname VARCHAR(100) NULL, lastname VARCHAR(100) NULL, midname VARCHAR(100) NULL,
  email VARCHAR(200) NULL, phone1 VARCHAR(50) NULL, phone2 VARCHAR(50) NULL,
  selrabex_visit INT NOT NULL DEFAULT 0, app_changed DATETIME NULL,
  address VARCHAR(200) NULL, city VARCHAR(100) NULL, state VARCHAR(20) NULL, zip VARCHAR(20) NULL,
  county INT NULL, sex INT NULL, d_birth DATE NULL, ssn VARCHAR(20) NULL,
  supervisory_visit INT NOT NULL DEFAULT 0, admin_visit INT NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS personal.dep_application (
  id INT UNSIGNED AUTO_INCREMENT PRIMARY KEY,
  department INT NOT NULL, employee INT UNSIGNED NOT NULL, date DATE NOT NULL
);

CREATE TABLE IF NOT EXISTS personal.dep_enroll (
  id INT UNSIGNED AUTO_INCREMENT PRIMARY KEY,
  date DATE NOT NULL, employee INT UNSIGNED NOT NULL, department INT NOT NULL, value INT UNSIGNED NOT NULL DEFAULT 1
);

-- Supervisory visit forms of a client on a date (SELRABEX.SVVisit), with their fields by name:
-- date fields in sv_visits_d, text fields in sv_visits_s.
CREATE TABLE IF NOT EXISTS sv_visits (
  id INT UNSIGNED AUTO_INCREMENT PRIMARY KEY,
  client INT UNSIGNED NOT NULL, date DATE NOT NULL, userrecord INT UNSIGNED NULL, daterecord DATETIME NULL,
  KEY (client, date)
);

CREATE TABLE IF NOT EXISTS sv_visits_d (
  id INT UNSIGNED AUTO_INCREMENT PRIMARY KEY,
  visit INT UNSIGNED NOT NULL, name VARCHAR(100) NOT NULL, value DATE NOT NULL, KEY (visit)
);

CREATE TABLE IF NOT EXISTS sv_visits_s (
  id INT UNSIGNED AUTO_INCREMENT PRIMARY KEY,
  visit INT UNSIGNED NOT NULL, name VARCHAR(100) NOT NULL, value TEXT NULL, KEY (visit)
);

-- The comments dictionary; type: 1 PCS visit, 2 RN visit, 3 Report (DataModel.Comment.Type).
CREATE TABLE IF NOT EXISTS comments (
  id INT UNSIGNED AUTO_INCREMENT PRIMARY KEY,
  type INT NOT NULL, text VARCHAR(1000) NULL, KEY (type)
);

-- The kinds of employees' documents that expire, and each employee's one of a kind: its expiry
-- date and whether a copy is on file; the employees' photos.
CREATE TABLE IF NOT EXISTS personal.expired_kinds (
  id INT UNSIGNED AUTO_INCREMENT PRIMARY KEY, name VARCHAR(100) NOT NULL, sort INT NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS personal.expired_values (
  id INT UNSIGNED AUTO_INCREMENT PRIMARY KEY,
  employee INT UNSIGNED NOT NULL, kind INT UNSIGNED NOT NULL, date DATE NULL, onfile INT NOT NULL DEFAULT 0,
  UNIQUE KEY (employee, kind)
);

CREATE TABLE IF NOT EXISTS personal.emp_pictures (
  employee INT UNSIGNED PRIMARY KEY, picture MEDIUMBLOB NOT NULL
);

-- The agency itself, one row: the name and address its reports print.
CREATE TABLE IF NOT EXISTS company (
  id INT UNSIGNED AUTO_INCREMENT PRIMARY KEY,
  name VARCHAR(200) NOT NULL, address VARCHAR(200) NULL, city VARCHAR(100) NULL, state VARCHAR(20) NULL,
  zip VARCHAR(20) NULL, phone VARCHAR(50) NULL, fax VARCHAR(50) NULL
);

-- A note on a client's visits from date to dateto, printed in the monthly attendance.
CREATE TABLE IF NOT EXISTS report_notes (
  id INT UNSIGNED AUTO_INCREMENT PRIMARY KEY,
  client INT UNSIGNED NOT NULL, date DATE NOT NULL, dateto DATE NOT NULL, text TEXT NULL, KEY (client), KEY (date)
);

-- An employee's time in the office; a shift as in selrabex_visits.
CREATE TABLE IF NOT EXISTS emp_visits (
  id INT UNSIGNED AUTO_INCREMENT PRIMARY KEY,
  employee INT UNSIGNED NOT NULL, date DATE NOT NULL, step INT UNSIGNED NULL, start TIME NULL,
  len INT UNSIGNED NOT NULL DEFAULT 0, KEY (date)
);

-- An employee's notes for the week beginning on date (a Sunday).
CREATE TABLE IF NOT EXISTS week_notes (
  id INT UNSIGNED AUTO_INCREMENT PRIMARY KEY,
  employee INT UNSIGNED NOT NULL, date DATE NOT NULL, note TEXT NULL, personalnote TEXT NULL,
  UNIQUE KEY (employee, date)
);

-- The client form: the languages (a client's are a comma-separated list of ids in
-- clients.language), the referral sources and each screened person's one (by SSN), and the
-- clients' progress notes.
CREATE TABLE IF NOT EXISTS languages (
  id INT UNSIGNED AUTO_INCREMENT PRIMARY KEY, name VARCHAR(100) NOT NULL
);

CREATE TABLE IF NOT EXISTS refferals (
  id INT UNSIGNED AUTO_INCREMENT PRIMARY KEY, name VARCHAR(200) NOT NULL
);

CREATE TABLE IF NOT EXISTS screenings (
  id INT UNSIGNED AUTO_INCREMENT PRIMARY KEY, ssn VARCHAR(20) NOT NULL, firstname VARCHAR(100) NULL,
  lastname VARCHAR(100) NULL, refferal INT UNSIGNED NOT NULL, date DATE NULL, UNIQUE KEY (ssn)
);

CREATE TABLE IF NOT EXISTS progress_notes (
  id INT UNSIGNED AUTO_INCREMENT PRIMARY KEY, client INT UNSIGNED NOT NULL, date DATE NOT NULL,
  text TEXT NULL, user VARCHAR(100) NULL, KEY (client)
);

-- Dates closed for payroll or billing: no visit is moved onto them.
CREATE TABLE IF NOT EXISTS locked_dates (
  date DATE NOT NULL PRIMARY KEY
);

-- The PCS visits already paid to their employee.
CREATE TABLE IF NOT EXISTS paid_visits (
  visit INT UNSIGNED NOT NULL PRIMARY KEY
);

-- A client's MIF/CCNF letter, linked from selrabex_visits.letter and rn_visits.letter.
CREATE TABLE IF NOT EXISTS letters (
  id INT UNSIGNED AUTO_INCREMENT PRIMARY KEY,
  client INT UNSIGNED NOT NULL, date DATE NOT NULL, text TEXT NULL, KEY (date)
);
