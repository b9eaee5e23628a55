CREATE TABLE konfig ([nazwa] varchar(100), [wartosc] varchar(1000), [nr_szablonu] int);
CREATE TABLE szablony ([nazwa] varchar(100), [wartosc] varchar(1000), [nr_szablonu] int, [podmiot] varchar(100));
CREATE TABLE schematy ([pid] integer PRIMARY KEY AUTOINCREMENT NOT NULL, [nazwa] varchar(100));
CREATE TABLE terminale ([pid] integer PRIMARY KEY AUTOINCREMENT NOT NULL, [nazwa] varchar(100), [device_id] varchar(100), [nip] varchar(20), [ver] varchar(20), [ver_id] int, [zalogowany] int, [czas] datetime, [licencja] varchar(100), [ak] varchar(200), [token] varchar(100), [blokada] int);
CREATE TABLE info ([pid] integer PRIMARY KEY AUTOINCREMENT NOT NULL, [data] datetime, [t1] varchar(200), [t2] varchar(200), [t3] varchar(200), [t4] varchar(200), [info2] varchar(2000), [link] varchar(500), [nip] varchar(20), [lp] int, [id_web] int, [pokazane] int DEFAULT 0);
CREATE TABLE startery ([pid] integer PRIMARY KEY AUTOINCREMENT NOT NULL, [nip] varchar(20) UNIQUE, [ak] varchar(200), [data_instalacji] datetime, [ostatnia_data] datetime, [ilosc_dni] int);
CREATE TABLE ceny ([id] int, [nazwa] varchar(100), [podmiot] varchar(100));
CREATE TABLE ceny_dokumenty ([id] int, [nazwa] varchar(100), [podmiot] varchar(100));
CREATE TABLE flagi_pola_wlasne ([nazwa] varchar(100), [typ] int, [podmiot] varchar(100), [pid] integer PRIMARY KEY AUTOINCREMENT NOT NULL);
