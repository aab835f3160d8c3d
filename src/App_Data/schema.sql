CREATE TABLE Doctors (doc_nid TEXT PRIMARY KEY, doc_name TEXT, doc_phoneno TEXT, doc_address TEXT, doc_email TEXT,
  doc_postcode TEXT, doc_faculty TEXT, doc_dept TEXT, doc_pass TEXT, sntf_degree TEXT, doc_idpic TEXT);
CREATE TABLE Admins (admin_nid TEXT PRIMARY KEY, admin_name TEXT, admin_email TEXT, admin_pass TEXT);
CREATE TABLE Roles (RoleId INTEGER PRIMARY KEY, Rolename TEXT);
CREATE TABLE UserRoleMappings (Id INTEGER PRIMARY KEY AUTOINCREMENT, UserID TEXT REFERENCES Doctors (doc_nid),
  RoleID INTEGER REFERENCES Roles (RoleId));
CREATE TABLE Researches (res_id INTEGER PRIMARY KEY AUTOINCREMENT, doc_nid TEXT REFERENCES Doctors (doc_nid),
  res_pubdate DATETIME, res_name TEXT, res_location TEXT, res_url TEXT, res_jourlname TEXT, res_ifactor DECIMAL,
  res_issn TEXT, res_percentage TEXT, res_prize INTEGER, res_q DECIMAL, res_time DATETIME, res_reason TEXT, res_pdf TEXT);
CREATE TABLE Res_parts (res_id INTEGER PRIMARY KEY REFERENCES Researches (res_id), res_partsname TEXT, res_partname TEXT,
  res_partjobrank TEXT);
CREATE TABLE Notifications (notif_id INTEGER PRIMARY KEY AUTOINCREMENT, res_id INTEGER REFERENCES Researches (res_id),
  res_notification TEXT, notif_time DATETIME);
CREATE TABLE Log_History (log_id INTEGER PRIMARY KEY AUTOINCREMENT, res_id INTEGER REFERENCES Researches (res_id));

INSERT INTO Roles (RoleId, Rolename) VALUES (1, 'Doctor'), (2, 'Employee');
