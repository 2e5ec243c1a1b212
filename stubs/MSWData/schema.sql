-- Stands in for the warehouse's SQL Server database: the tables of the MSWData replacement.
-- Make a database with: sqlite3 msw.db < stubs/MSWData/schema.sql

CREATE TABLE Koeficijenti (
    koeficijent SMALLINT NOT NULL PRIMARY KEY,
    vrednost DECIMAL(18, 4) NOT NULL
);

CREATE TABLE Korisnici (
    uID SMALLINT NOT NULL PRIMARY KEY,
    ime TEXT
);

CREATE TABLE Artikli (
    artID INTEGER PRIMARY KEY,
    artikal TEXT
);

CREATE TABLE Palete (
    paletaID INTEGER PRIMARY KEY,
    priDobID INTEGER NOT NULL,
    loadNumber TEXT,
    palletReference TEXT,
    vreme DATETIME NOT NULL
);

CREATE TABLE PaleteArtikli (
    paID INTEGER PRIMARY KEY,
    paletaID INTEGER NOT NULL REFERENCES Palete (paletaID) ON DELETE CASCADE,
    artID INTEGER NOT NULL REFERENCES Artikli (artID),
    potrebno DECIMAL(18, 4) NOT NULL,
    vreme DATETIME NOT NULL
);

CREATE TABLE DobavljaciHederi (
    priDobID INTEGER NOT NULL PRIMARY KEY,
    brojIsporuke TEXT,
    brojIsporukeDob TEXT
);

CREATE TABLE Kupci (
    kupacID INTEGER PRIMARY KEY,
    imeKupca TEXT
);

CREATE TABLE JediniceMere (
    jmID INTEGER PRIMARY KEY,
    nazJedMere TEXT
);

CREATE TABLE ArtikliOsnovno (
    aoID INTEGER PRIMARY KEY,
    nazArtikla TEXT,
    gtnGr TEXT,
    jmID INTEGER NOT NULL REFERENCES JediniceMere (jmID)
);

CREATE TABLE ArtikliKomadi (
    akID INTEGER PRIMARY KEY,
    sifraArtikla TEXT,
    stepenKonverzije DECIMAL(18, 4) NOT NULL,
    aoID INTEGER NOT NULL REFERENCES ArtikliOsnovno (aoID)
);

CREATE TABLE DirektnoOdvajanje (
    doID INTEGER PRIMARY KEY,
    priDobID INTEGER NOT NULL REFERENCES DobavljaciHederi (priDobID),
    kupacID INTEGER NOT NULL REFERENCES Kupci (kupacID),
    akID INTEGER NOT NULL REFERENCES ArtikliKomadi (akID),
    barKod TEXT,
    sifraArtikla TEXT,
    odPlombe TEXT,
    doPlombe TEXT,
    zaOdvajanje DECIMAL(18, 4) NOT NULL
);

CREATE TABLE DirektnoOdvojenaRoba (
    dorID INTEGER PRIMARY KEY,
    doID INTEGER NOT NULL REFERENCES DirektnoOdvajanje (doID),
    kolicina DECIMAL(18, 4) NOT NULL,
    vreme DATETIME NOT NULL
);

CREATE TABLE PrijemiHederi (
    prID INTEGER PRIMARY KEY,
    priDobID INTEGER NOT NULL
);

CREATE TABLE PrijemiSignalling (
    prID INTEGER NOT NULL PRIMARY KEY REFERENCES PrijemiHederi (prID),
    stID TINYINT NOT NULL
);

CREATE TABLE Magacini (
    magID INTEGER PRIMARY KEY,
    nazivMagacina TEXT
);

CREATE TABLE Podrucja (
    podID INTEGER PRIMARY KEY,
    magID INTEGER NOT NULL REFERENCES Magacini (magID)
);

CREATE TABLE Regali (
    regID INTEGER PRIMARY KEY,
    podID INTEGER NOT NULL REFERENCES Podrucja (podID)
);

CREATE TABLE Lokacije (
    lokID INTEGER PRIMARY KEY,
    regID INTEGER NOT NULL REFERENCES Regali (regID)
);

CREATE TABLE Komadi (
    komID INTEGER PRIMARY KEY,
    barKod TEXT,
    sifraArtikla TEXT,
    obelezje1 TEXT,
    obelezje2 TEXT,
    brojPartije TEXT,
    deklaracija DECIMAL(18, 4) NOT NULL,
    lokID INTEGER NOT NULL REFERENCES Lokacije (lokID)
);

CREATE TABLE ZakljuciZaIzlaz (
    zziID INTEGER PRIMARY KEY,
    priDobID INTEGER NOT NULL,
    barKod TEXT,
    sifraArtikla TEXT,
    brojPartije TEXT,
    izmenaEvid TEXT,
    brojStZIzl INTEGER NOT NULL
);

CREATE TABLE StoZakljuciZaIzlaz (
    brojStZIzl INTEGER NOT NULL PRIMARY KEY,
    zziID INTEGER NOT NULL,
    deklKomada DECIMAL(18, 4) NOT NULL
);

-- Recorded work that the seven work reports sum per operator; izvestaj names the report
-- (UlozStanic, UlozMTT, UlozMMo, UlozMMv, IsporStanic, IsporMTT, PopisMTT), trajanje is in seconds.
CREATE TABLE EvidencijaRada (
    erID INTEGER PRIMARY KEY,
    uID SMALLINT NOT NULL,
    actID SMALLINT NOT NULL,
    izvestaj TEXT NOT NULL,
    vreme DATETIME NOT NULL,
    brojPikova INTEGER NOT NULL,
    masa DECIMAL(18, 4) NOT NULL,
    brLinija INTEGER NOT NULL,
    brDokumenata INTEGER NOT NULL,
    trajanje INTEGER NOT NULL,
    zadatoPikova INTEGER NOT NULL,
    zadataMasa DECIMAL(18, 4) NOT NULL
);
