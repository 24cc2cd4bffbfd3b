-- The Melleno2 database of one site, in MariaDB's dialect (MariaDB stands in for SQL Server here).
-- Tables and procedures as MellenoRepository calls them, at schema version 59.
-- Load into an empty database: mariadb Melleno2 < melleno2.sql

CREATE TABLE wersja (baza INT NOT NULL);
INSERT INTO wersja (baza) VALUES (59);

CREATE TABLE instalacje (
  id_instalacji VARCHAR(38) NOT NULL PRIMARY KEY,
  instalacja    TEXT NULL
);

-- kierunek: W = outgoing (sent by this site), O = incoming (received by this site).
-- status of an outgoing shipment: OU1 recorded, WPW sent and announced;
-- of an incoming one: INP announced, WPP being fetched, POB all packages fetched, DOW ready for use,
-- WYK used, PTR expired.
CREATE TABLE przesylki (
  id_przesylki          VARCHAR(38) NOT NULL PRIMARY KEY,
  przesylka_typ_id      VARCHAR(38) NULL,
  przesylka_typ         VARCHAR(100) NULL,
  data_wpisu            DATETIME NULL,
  aplikacja_guid_zrodlo VARCHAR(38) NULL,
  aplikacja_guid_cel    VARCHAR(38) NULL,
  wersja                VARCHAR(50) NULL,
  wersja_pop            VARCHAR(50) NULL,
  nazwa                 VARCHAR(255) NULL,
  opis                  VARCHAR(1000) NULL,
  kierunek              CHAR(1) NULL,
  data_odb_wys          DATETIME NULL,
  data_wyk_od           DATETIME NULL,
  data_wyk_do           DATETIME NULL,
  ilosc_czesci          INT NOT NULL DEFAULT 1,
  rozmiar               BIGINT NOT NULL DEFAULT 0,
  status                VARCHAR(3) NULL,
  usuwanie              TINYINT(1) NOT NULL DEFAULT 0,
  automat               TINYINT(1) NOT NULL DEFAULT 0,
  priorytet             INT NOT NULL DEFAULT 0
);

-- A shipment's status for one installation.
CREATE TABLE pdi (
  id_przesylki  VARCHAR(38) NOT NULL,
  id_instalacji VARCHAR(38) NOT NULL,
  status        VARCHAR(3) NULL,
  PRIMARY KEY (id_przesylki, id_instalacji)
);

-- status_melleno: the last status reported to the Melleno2 service (NULL: not reported yet).
CREATE TABLE paczki (
  id_paczki        VARCHAR(38) NOT NULL PRIMARY KEY,
  id_przesylki     VARCHAR(38) NOT NULL,
  sciezka          VARCHAR(500) NULL,
  uzytkownik       VARCHAR(100) NULL,
  haslo            VARCHAR(100) NULL,
  crc              VARCHAR(20) NULL,
  status           VARCHAR(3) NULL,
  status_melleno   VARCHAR(3) NULL,
  czas_pobierania  BIGINT NULL,
  data_pobrania    DATETIME NULL,
  id_instalacji    VARCHAR(38) NULL
);

-- plik holds the file deflated (zlib), as PlikiDodaj stores it.
CREATE TABLE pliki (
  id_pliku     VARCHAR(38) NOT NULL PRIMARY KEY,
  id_przesylki VARCHAR(38) NOT NULL,
  nazwa        VARCHAR(255) NULL,
  sciezka      VARCHAR(500) NULL,
  typ_id       VARCHAR(38) NULL,
  typ          VARCHAR(100) NULL,
  kolejnosc    INT NOT NULL DEFAULT 0,
  crc          VARCHAR(20) NULL,
  wersja       VARCHAR(50) NULL,
  data_pliku   DATETIME NULL,
  plik         LONGBLOB NULL
);

DELIMITER //

CREATE PROCEDURE INSTALACJE_JEST(IN P_ID_INSTALACJI VARCHAR(38), OUT P_JEST INT)
BEGIN
  SET P_JEST = (SELECT COUNT(1) FROM instalacje WHERE id_instalacji = P_ID_INSTALACJI);
END//

CREATE PROCEDURE INSTALACJE_DODAJPOPRAW(IN P_ID_INSTALACJI VARCHAR(38), IN P_INSTALACJA TEXT)
BEGIN
  INSERT INTO instalacje (id_instalacji, instalacja) VALUES (P_ID_INSTALACJI, P_INSTALACJA)
    ON DUPLICATE KEY UPDATE instalacja = P_INSTALACJA;
END//

CREATE PROCEDURE PRZESYLKI_DODAJ(
  IN P_ID_PRZESYLKI VARCHAR(38), IN P_PRZESYLKA_TYP_ID VARCHAR(38), IN P_PRZESYLKA_TYP VARCHAR(100),
  IN P_DATA_WPISU DATETIME, IN P_APLIKACJA_GUID_ZRODLO VARCHAR(38), IN P_APLIKACJA_GUID_CEL VARCHAR(38),
  IN P_WERSJA VARCHAR(50), IN P_WERSJA_POP VARCHAR(50), IN P_NAZWA VARCHAR(255), IN P_OPIS VARCHAR(1000),
  IN P_KIERUNEK CHAR(1), IN P_DATA_ODB_WYS DATETIME, IN P_DATA_WYK_OD DATETIME, IN P_DATA_WYK_DO DATETIME,
  IN P_ILOSC_CZESCI INT, IN P_ROZMIAR BIGINT, IN P_STATUS VARCHAR(3), IN P_USUWANIE TINYINT(1),
  IN P_AUTOMAT TINYINT(1), IN P_PRIORYTET INT)
BEGIN
  INSERT INTO przesylki (id_przesylki, przesylka_typ_id, przesylka_typ, data_wpisu, aplikacja_guid_zrodlo,
    aplikacja_guid_cel, wersja, wersja_pop, nazwa, opis, kierunek, data_odb_wys, data_wyk_od, data_wyk_do,
    ilosc_czesci, rozmiar, status, usuwanie, automat, priorytet)
  VALUES (P_ID_PRZESYLKI, P_PRZESYLKA_TYP_ID, P_PRZESYLKA_TYP, P_DATA_WPISU, P_APLIKACJA_GUID_ZRODLO,
    P_APLIKACJA_GUID_CEL, P_WERSJA, P_WERSJA_POP, P_NAZWA, P_OPIS, P_KIERUNEK, P_DATA_ODB_WYS, P_DATA_WYK_OD,
    P_DATA_WYK_DO, COALESCE(P_ILOSC_CZESCI, 1), COALESCE(P_ROZMIAR, 0), P_STATUS, COALESCE(P_USUWANIE, 0),
    COALESCE(P_AUTOMAT, 0), COALESCE(P_PRIORYTET, 0));
END//

CREATE PROCEDURE PRZESYLKI_USTAW_STATUS(IN P_ID_PRZESYLKI VARCHAR(38), IN P_STATUS VARCHAR(3))
BEGIN
  UPDATE przesylki SET status = P_STATUS WHERE id_przesylki = P_ID_PRZESYLKI;
END//

-- An incoming shipment whose packages are all fetched (POB) becomes POB itself.
CREATE PROCEDURE PRZESYLKI_WSZYSTKIE_PACZKI(IN P_ID_PRZESYLKI VARCHAR(38))
BEGIN
  UPDATE przesylki p SET p.status = 'POB'
   WHERE p.id_przesylki = P_ID_PRZESYLKI AND p.status = 'WPP'
     AND (SELECT COUNT(1) FROM paczki WHERE id_przesylki = P_ID_PRZESYLKI AND status = 'POB') >= p.ilosc_czesci
     AND NOT EXISTS (SELECT 1 FROM paczki WHERE id_przesylki = P_ID_PRZESYLKI AND status <> 'POB');
END//

-- Shipments whose packages are all fetched and can be joined.
CREATE PROCEDURE PRZESYLKI_CZY_SCALIC(IN P_ID_PRZESYLKI VARCHAR(38))
BEGIN
  SELECT id_przesylki, ilosc_czesci, CAST(rozmiar AS SIGNED) AS rozmiar FROM przesylki
   WHERE status = 'POB' AND kierunek = 'O' AND (P_ID_PRZESYLKI IS NULL OR id_przesylki = P_ID_PRZESYLKI)
   ORDER BY data_wpisu;
END//

-- Outgoing shipments whose packages are all uploaded (WPW) are confirmed as sent.
CREATE PROCEDURE PRZESYLKI_ZATWIERDZ_WYSLANE()
BEGIN
  UPDATE przesylki p SET p.status = 'WPW'
   WHERE p.kierunek = 'W' AND p.status = 'OU1'
     AND EXISTS (SELECT 1 FROM paczki WHERE id_przesylki = p.id_przesylki)
     AND NOT EXISTS (SELECT 1 FROM paczki WHERE id_przesylki = p.id_przesylki AND status <> 'WPW');
END//

-- Packages of an installation still to fetch. P_AUTOMAT = 1 is the automatic exchange asking.
CREATE PROCEDURE PACZKI_LISTA(IN P_ID_INSTALACJI VARCHAR(38), IN P_ID_PRZESYLKI VARCHAR(38),
  IN P_KIERUNEK CHAR(1), IN P_AUTOMAT TINYINT(1))
BEGIN
  SELECT pa.id_paczki, pa.id_przesylki, pa.sciezka, pa.uzytkownik, pa.haslo, pa.crc
    FROM paczki pa JOIN przesylki p ON p.id_przesylki = pa.id_przesylki
   WHERE pa.id_instalacji = P_ID_INSTALACJI AND p.kierunek = P_KIERUNEK AND pa.status = 'INP'
     AND (P_ID_PRZESYLKI IS NULL OR pa.id_przesylki = P_ID_PRZESYLKI) AND COALESCE(P_AUTOMAT, 1) = 1
   ORDER BY pa.sciezka;
END//

CREATE PROCEDURE PACZKI_USTAW_STATUS(IN P_ID_PACZKI VARCHAR(38), IN P_STATUS VARCHAR(3))
BEGIN
  UPDATE paczki SET status = P_STATUS WHERE id_paczki = P_ID_PACZKI;
END//

-- Marks a package's status as reported to the Melleno2 service.
CREATE PROCEDURE PACZKI_USTAW_STATUS_MELLENO(IN P_ID_PACZKI VARCHAR(38))
BEGIN
  UPDATE paczki SET status_melleno = status WHERE id_paczki = P_ID_PACZKI;
END//

CREATE PROCEDURE PACZKI_ZAPISZ_CZAS_POBIERANIA(IN P_ID_PACZKI VARCHAR(38), IN P_CZAS BIGINT)
BEGIN
  UPDATE paczki SET czas_pobierania = P_CZAS, data_pobrania = NOW() WHERE id_paczki = P_ID_PACZKI;
END//

-- Statuses of incoming packages not yet reported to the Melleno2 service.
CREATE PROCEDURE PACZKI_WYSYLKA_STATUSOW()
BEGIN
  SELECT pa.id_paczki AS ID_PACZKI, pa.status AS STATUS
    FROM paczki pa JOIN przesylki p ON p.id_przesylki = pa.id_przesylki
   WHERE p.kierunek = 'O' AND pa.status IS NOT NULL
     AND (pa.status_melleno IS NULL OR pa.status_melleno <> pa.status);
END//

CREATE PROCEDURE PDI_DODAJ(IN P_ID_PRZESYLKI VARCHAR(38), IN P_ID_INSTALACJI VARCHAR(38), IN P_STATUS VARCHAR(3))
BEGIN
  INSERT INTO pdi (id_przesylki, id_instalacji, status) VALUES (P_ID_PRZESYLKI, P_ID_INSTALACJI, P_STATUS);
END//

CREATE PROCEDURE PLIKI_DODAJ(IN P_ID_PLIKU VARCHAR(38), IN P_ID_PRZESYLKI VARCHAR(38), IN P_NAZWA VARCHAR(255),
  IN P_SCIEZKA VARCHAR(500), IN P_TYP_ID VARCHAR(38), IN P_TYP VARCHAR(100), IN P_KOLEJNOSC INT,
  IN P_CRC VARCHAR(20), IN P_WERSJA VARCHAR(50), IN P_DATA DATETIME, IN P_PLIK LONGBLOB)
BEGIN
  INSERT INTO pliki (id_pliku, id_przesylki, nazwa, sciezka, typ_id, typ, kolejnosc, crc, wersja, data_pliku, plik)
  VALUES (P_ID_PLIKU, P_ID_PRZESYLKI, P_NAZWA, P_SCIEZKA, P_TYP_ID, P_TYP, COALESCE(P_KOLEJNOSC, 0), P_CRC,
    P_WERSJA, P_DATA, P_PLIK);
END//

-- One file; its blob only when P_BLOB is set. NAZWA and DATA_PLIKU come before PLIK.
CREATE PROCEDURE PLIKI_PLIK(IN P_ID_PLIKU VARCHAR(38), IN P_BLOB TINYINT(1))
BEGIN
  SELECT id_pliku AS ID_PLIKU, id_przesylki AS ID_PRZESYLKI, nazwa AS NAZWA, data_pliku AS DATA_PLIKU,
         CASE WHEN P_BLOB = 1 THEN plik ELSE NULL END AS PLIK
    FROM pliki WHERE id_pliku = P_ID_PLIKU;
END//

-- Shipments matching every filter given (NULL: no filter; dates as yyyyMMdd text; a shipment with
-- no data_wyk_do is valid without end). With an installation, only its shipments, with its own status.
CREATE PROCEDURE PRZESYLKI_POKAZ(IN P_ID_PRZESYLKI VARCHAR(38), IN P_PRZESYLKA_TYP VARCHAR(100),
  IN P_APLIKACJA_ZRODLO VARCHAR(38), IN P_APLIKACJA_CEL VARCHAR(38), IN P_WERSJA VARCHAR(50),
  IN P_WERSJA_POP VARCHAR(50), IN P_KIERUNEK CHAR(1),
  IN P_DATA_ODB_WYS_POCZ CHAR(8), IN P_DATA_ODB_WYS_KON CHAR(8), IN P_DATA_WYK_OD_POCZ CHAR(8),
  IN P_DATA_WYK_OD_KON CHAR(8), IN P_DATA_WYK_DO_POCZ CHAR(8), IN P_DATA_WYK_DO_KON CHAR(8),
  IN P_DATA_WPISU_POCZ CHAR(8), IN P_DATA_WPISU_KON CHAR(8), IN P_STATUS VARCHAR(3), IN P_ID_INSTALACJI VARCHAR(38))
BEGIN
  SELECT * FROM (
    SELECT p.id_przesylki AS ID_PRZESYLKI, d.id_instalacji AS ID_INSTALACJI,
           p.przesylka_typ_id AS PRZESYLKA_TYP_ID, p.przesylka_typ AS PRZESYLKA_TYP,
           p.aplikacja_guid_zrodlo AS APLIKACJA_GUID_ZRODLO, p.aplikacja_guid_cel AS APLIKACJA_GUID_CEL,
           p.data_wpisu AS DATA_WPISU, p.wersja AS WERSJA, p.wersja_pop AS WERSJA_POP, p.nazwa AS NAZWA,
           p.opis AS OPIS, p.kierunek AS KIERUNEK, p.data_odb_wys AS DATA_ODB_WYS, p.data_wyk_od AS DATA_WYK_OD,
           p.data_wyk_do AS DATA_WYK_DO, p.ilosc_czesci AS ILOSC_CZESCI, p.rozmiar AS ROZMIAR,
           CASE WHEN P_ID_INSTALACJI IS NULL THEN p.status ELSE d.status END AS STATUS,
           p.usuwanie AS USUWANIE, p.automat AS AUTOMAT, p.priorytet AS PRIORYTET
      FROM przesylki p
      LEFT JOIN pdi d ON d.id_przesylki = p.id_przesylki AND d.id_instalacji = P_ID_INSTALACJI
     WHERE (P_ID_INSTALACJI IS NULL OR d.id_instalacji IS NOT NULL)
       AND (P_ID_PRZESYLKI IS NULL OR p.id_przesylki = P_ID_PRZESYLKI)
       AND (P_PRZESYLKA_TYP IS NULL OR p.przesylka_typ = P_PRZESYLKA_TYP)
       AND (P_APLIKACJA_ZRODLO IS NULL OR p.aplikacja_guid_zrodlo = P_APLIKACJA_ZRODLO)
       AND (P_APLIKACJA_CEL IS NULL OR p.aplikacja_guid_cel = P_APLIKACJA_CEL)
       AND (P_WERSJA IS NULL OR p.wersja = P_WERSJA)
       AND (P_WERSJA_POP IS NULL OR p.wersja_pop = P_WERSJA_POP)
       AND (P_KIERUNEK IS NULL OR p.kierunek = P_KIERUNEK)
       AND (P_DATA_ODB_WYS_POCZ IS NULL OR DATE_FORMAT(p.data_odb_wys, '%Y%m%d') >= P_DATA_ODB_WYS_POCZ)
       AND (P_DATA_ODB_WYS_KON IS NULL OR DATE_FORMAT(p.data_odb_wys, '%Y%m%d') <= P_DATA_ODB_WYS_KON)
       AND (P_DATA_WYK_OD_POCZ IS NULL OR DATE_FORMAT(p.data_wyk_od, '%Y%m%d') >= P_DATA_WYK_OD_POCZ)
       AND (P_DATA_WYK_OD_KON IS NULL OR DATE_FORMAT(p.data_wyk_od, '%Y%m%d') <= P_DATA_WYK_OD_KON)
       AND (P_DATA_WYK_DO_POCZ IS NULL OR p.data_wyk_do IS NULL OR DATE_FORMAT(p.data_wyk_do, '%Y%m%d') >= P_DATA_WYK_DO_POCZ)
       AND (P_DATA_WYK_DO_KON IS NULL OR DATE_FORMAT(p.data_wyk_do, '%Y%m%d') <= P_DATA_WYK_DO_KON)
       AND (P_DATA_WPISU_POCZ IS NULL OR DATE_FORMAT(p.data_wpisu, '%Y%m%d') >= P_DATA_WPISU_POCZ)
       AND (P_DATA_WPISU_KON IS NULL OR DATE_FORMAT(p.data_wpisu, '%Y%m%d') <= P_DATA_WPISU_KON)
  ) x
  WHERE (P_STATUS IS NULL OR x.STATUS = P_STATUS)
  ORDER BY x.DATA_WPISU;
END//

-- Files of the shipments matching every filter given, with their shipment's columns.
CREATE PROCEDURE PLIKI_POKAZ(IN P_ID_PRZESYLKI VARCHAR(38), IN P_PLIK_NAZWA VARCHAR(255), IN P_PLIK_TYP VARCHAR(100),
  IN P_PLIK_WERSJA VARCHAR(50), IN P_PRZESYLKA_TYP VARCHAR(100), IN P_APLIKACJA_ZRODLO VARCHAR(38),
  IN P_APLIKACJA_CEL VARCHAR(38), IN P_WERSJA VARCHAR(50), IN P_WERSJA_POP VARCHAR(50), IN P_KIERUNEK CHAR(1),
  IN P_DATA_ODB_WYS_POCZ CHAR(8), IN P_DATA_ODB_WYS_KON CHAR(8), IN P_DATA_WYK_OD_POCZ CHAR(8),
  IN P_DATA_WYK_OD_KON CHAR(8), IN P_DATA_WYK_DO_POCZ CHAR(8), IN P_DATA_WYK_DO_KON CHAR(8),
  IN P_DATA_WPISU_POCZ CHAR(8), IN P_DATA_WPISU_KON CHAR(8), IN P_STATUS VARCHAR(3), IN P_CRC VARCHAR(20),
  IN P_ID_INSTALACJI VARCHAR(38))
BEGIN
  SELECT * FROM (
    SELECT f.id_pliku AS ID_PLIKU, f.nazwa AS NAZWA, f.sciezka AS SCIEZKA, f.typ_id AS TYP_ID, f.typ AS TYP,
           f.kolejnosc AS KOLEJNOSC, f.crc AS CRC, f.data_pliku AS DATA_PLIKU, f.wersja AS WERSJA_PLIKU,
           p.id_przesylki AS ID_PRZESYLKI, p.przesylka_typ_id AS PRZESYLKA_TYP_ID, p.przesylka_typ AS PRZESYLKA_TYP,
           p.data_wpisu AS DATA_WPISU, p.aplikacja_guid_zrodlo AS APLIKACJA_GUID_ZRODLO,
           p.aplikacja_guid_cel AS APLIKACJA_GUID_CEL, p.nazwa AS PRZESYLKA, p.opis AS NAZWA_1,
           p.kierunek AS KIERUNEK, p.data_odb_wys AS DATA_ODB_WYS, p.data_wyk_od AS DATA_WYK_OD,
           p.data_wyk_do AS DATA_WYK_DO, p.ilosc_czesci AS ILOSC_CZESCI, p.rozmiar AS ROZMIAR,
           CASE WHEN P_ID_INSTALACJI IS NULL THEN p.status ELSE d.status END AS STATUS,
           p.usuwanie AS USUWANIE, p.automat AS AUTOMAT, p.priorytet AS PRIORYTET, d.id_instalacji AS ID_INSTALACJI,
           p.wersja AS WERSJA, p.wersja_pop AS WERSJA_POP
      FROM pliki f
      JOIN przesylki p ON p.id_przesylki = f.id_przesylki
      LEFT JOIN pdi d ON d.id_przesylki = p.id_przesylki AND d.id_instalacji = P_ID_INSTALACJI
     WHERE (P_ID_INSTALACJI IS NULL OR d.id_instalacji IS NOT NULL)
       AND (P_ID_PRZESYLKI IS NULL OR p.id_przesylki = P_ID_PRZESYLKI)
       AND (P_PLIK_NAZWA IS NULL OR f.nazwa = P_PLIK_NAZWA)
       AND (P_PLIK_TYP IS NULL OR f.typ = P_PLIK_TYP)
       AND (P_PLIK_WERSJA IS NULL OR f.wersja = P_PLIK_WERSJA)
       AND (P_CRC IS NULL OR f.crc = P_CRC)
       AND (P_PRZESYLKA_TYP IS NULL OR p.przesylka_typ = P_PRZESYLKA_TYP)
       AND (P_APLIKACJA_ZRODLO IS NULL OR p.aplikacja_guid_zrodlo = P_APLIKACJA_ZRODLO)
       AND (P_APLIKACJA_CEL IS NULL OR p.aplikacja_guid_cel = P_APLIKACJA_CEL)
       AND (P_WERSJA IS NULL OR p.wersja = P_WERSJA)
       AND (P_WERSJA_POP IS NULL OR p.wersja_pop = P_WERSJA_POP)
       AND (P_KIERUNEK IS NULL OR p.kierunek = P_KIERUNEK)
       AND (P_DATA_ODB_WYS_POCZ IS NULL OR DATE_FORMAT(p.data_odb_wys, '%Y%m%d') >= P_DATA_ODB_WYS_POCZ)
       AND (P_DATA_ODB_WYS_KON IS NULL OR DATE_FORMAT(p.data_odb_wys, '%Y%m%d') <= P_DATA_ODB_WYS_KON)
       AND (P_DATA_WYK_OD_POCZ IS NULL OR DATE_FORMAT(p.data_wyk_od, '%Y%m%d') >= P_DATA_WYK_OD_POCZ)
       AND (P_DATA_WYK_OD_KON IS NULL OR DATE_FORMAT(p.data_wyk_od, '%Y%m%d') <= P_DATA_WYK_OD_KON)
       AND (P_DATA_WYK_DO_POCZ IS NULL OR p.data_wyk_do IS NULL OR DATE_FORMAT(p.data_wyk_do, '%Y%m%d') >= P_DATA_WYK_DO_POCZ)
       AND (P_DATA_WYK_DO_KON IS NULL OR DATE_FORMAT(p.data_wyk_do, '%Y%m%d') <= P_DATA_WYK_DO_KON)
       AND (P_DATA_WPISU_POCZ IS NULL OR DATE_FORMAT(p.data_wpisu, '%Y%m%d') >= P_DATA_WPISU_POCZ)
       AND (P_DATA_WPISU_KON IS NULL OR DATE_FORMAT(p.data_wpisu, '%Y%m%d') <= P_DATA_WPISU_KON)
  ) x
  WHERE (P_STATUS IS NULL OR x.STATUS = P_STATUS)
  ORDER BY x.DATA_WPISU, x.KOLEJNOSC;
END//

DELIMITER ;
