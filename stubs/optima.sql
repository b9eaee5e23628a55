-- Schema of an optima company on the CDN stand-in: erp/<company>.db (its tables are read as CDN.<table>)
CREATE TABLE Pieczatki (PC_PCId integer PRIMARY KEY, PC_Aktualna int, PC_NipE varchar(20));
CREATE TABLE DefCeny (DfC_DfCId integer PRIMARY KEY, DfC_Nazwa varchar(40), DfC_Nieaktywna int DEFAULT 0);
CREATE TABLE Towary (Twr_TwrId integer PRIMARY KEY, Twr_Kod varchar(50), Twr_EAN varchar(40), Twr_Nazwa varchar(255), Twr_JM varchar(20), Twr_JMZ varchar(20), Twr_TwGGIDNumer int, Twr_Typ int, Twr_Stawka real, Twr_StawkaZak real, Twr_Flaga int, Twr_FlagaZak int, Twr_Kategoria varchar(50), Twr_KategoriaZak varchar(50), Twr_PrdId varchar(50), Twr_KodDostawcy varchar(50), Twr_NumerKat varchar(50), Twr_Opis varchar(1024), Twr_SWW varchar(50), Twr_Ts_Mod datetime);
CREATE TABLE TwrEan (TwE_TwEId integer PRIMARY KEY, TwE_TwrID int, TwE_EAN varchar(40), TwE_JM varchar(20));
CREATE TABLE TwrCeny (TwC_TwCId integer PRIMARY KEY, TwC_TwrId int, TwC_TwCNumer int, TwC_Wartosc real);
CREATE TABLE TwrJMZ (TwJZ_TwJZId integer PRIMARY KEY, TwJZ_TwrID int, TwJZ_JM varchar(20), TwJZ_JMPrzelicznikL real, TwJZ_JMPrzelicznikM real);
CREATE TABLE TwrIlosci (TwI_TwIId integer PRIMARY KEY, TwI_TwrId int, TwI_MagId int, TwI_Ilosc real, TwI_Braki real);
CREATE TABLE TwrGrupy (TwG_TwGID integer PRIMARY KEY, TwG_GIDTyp int, TwG_GIDNumer int, TwG_GrONumer int, TwG_Kod varchar(50));
CREATE TABLE Grupy (Gru_GruId integer PRIMARY KEY, Gru_Typ int, Gru_Nazwa varchar(50), Gru_Opis varchar(255), Gru_NazwaPEF varchar(50));
CREATE TABLE Magazyny (Mag_MagId integer PRIMARY KEY, Mag_Symbol varchar(20), Mag_Nazwa varchar(50), Mag_NieAktywny int DEFAULT 0);
CREATE TABLE Kontrahenci (Knt_KntId integer PRIMARY KEY, Knt_Kod varchar(50), Knt_Nazwa1 varchar(255), Knt_NipE varchar(20), Knt_Rodzaj_Odbiorca int, Knt_Rodzaj_Dostawca int, Knt_Ulica varchar(255), Knt_Miasto varchar(50), Knt_KodPocztowy varchar(10));
CREATE TABLE TraNag (TrN_TrNId integer PRIMARY KEY, TrN_Rodzaj int, TrN_TypDokumentu int, TrN_NumerNr int, TrN_NumerPelny varchar(50), TrN_DataDok datetime, TrN_DataWys datetime, TrN_OdbId int, Trn_MagZrdId int, Trn_MagDocId int, TrN_Opis varchar(1024));
CREATE TABLE TraElem (TrE_TrEId integer PRIMARY KEY, TrE_TrNId int, TrE_TwrId int, TrE_TwrNazwa varchar(255), TrE_JM varchar(20), TrE_Stawka real, TrE_Flaga int, TrE_Ilosc real, TrE_IloscJM real, TrE_Cena0 real, TrE_CenaT real);
CREATE TABLE PodArkuszInwNag (PAN_PANId integer PRIMARY KEY, PAN_TrNId int, PAN_Opis varchar(1024));
CREATE TABLE PodArkuszInwElem (PAE_PAEId integer PRIMARY KEY, PAE_PANId int, PAE_Lp int, PAE_TwrId int, PAE_TwrEAN varchar(40), PAE_TwrKod varchar(50), PAE_TwrNazwa varchar(255), PAE_Ilosc real, PAE_JM varchar(20));
