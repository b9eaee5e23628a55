-- Schema of a Subiekt GT company on the InsERT stand-in: erp/<company>.db
CREATE TABLE DanePodmiotu (NIP varchar(20));
CREATE TABLE tw_Parametr (twp_NazwaCeny1 varchar(50), twp_NazwaCeny2 varchar(50), twp_NazwaCeny3 varchar(50), twp_NazwaCeny4 varchar(50), twp_NazwaCeny5 varchar(50), twp_NazwaCeny6 varchar(50), twp_NazwaCeny7 varchar(50), twp_NazwaCeny8 varchar(50), twp_NazwaCeny9 varchar(50), twp_NazwaCeny10 varchar(50));
CREATE TABLE fl__Flagi (flg_Text varchar(50));
CREATE TABLE pw_Pole (pwp_Nazwa varchar(50));
