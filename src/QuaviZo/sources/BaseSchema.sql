-- Base schema (T-SQL): the tables the code reads and writes but never creates itself.
-- Apply to a fresh database first; the code's own upgrade (updateDatabaseDefinition*) then creates and extends the rest.

-- Read by ordinal 1 (version); an empty table is filled by the upgrade itself.
CREATE TABLE databaseVersion (
    compteur INTEGER IDENTITY(1,1) PRIMARY KEY,
    [version] INT
);

-- Read by ordinal 0-4 (companyID, Name, password, master_companyID, passwordforRegister); key1 is added by the upgrade.
CREATE TABLE Companies (
    companyID INTEGER IDENTITY(1,1) PRIMARY KEY,
    Name NVARCHAR(255),
    password NVARCHAR(255),
    master_companyID INT DEFAULT 0,
    passwordforRegister NVARCHAR(255),
    [key] NTEXT DEFAULT '0'
);

-- One row per company; read by name: bufSX1..50 / bufVX1..50 (optionsNumber = 50), bufMemo1, bufMemo2.
CREATE TABLE mainOptions (
    compteur INTEGER IDENTITY(1,1) PRIMARY KEY,
    company_ID INT,
    tvtoolsLocalDir NVARCHAR(255),
    bufVX1 INT,
    bufVX2 INT,
    bufVX3 INT,
    bufVX4 INT,
    bufVX5 INT,
    bufVX6 INT,
    bufVX7 INT,
    bufVX8 INT,
    bufVX9 INT,
    bufVX10 INT,
    bufVX11 INT,
    bufVX12 INT,
    bufVX13 INT,
    bufVX14 INT,
    bufVX15 INT,
    bufVX16 INT,
    bufVX17 INT,
    bufVX18 INT,
    bufVX19 INT,
    bufVX20 INT,
    bufVX21 INT,
    bufVX22 INT,
    bufVX23 INT,
    bufVX24 INT,
    bufVX25 INT,
    bufVX26 INT,
    bufVX27 INT,
    bufVX28 INT,
    bufVX29 INT,
    bufVX30 INT,
    bufVX31 INT,
    bufVX32 INT,
    bufVX33 INT,
    bufVX34 INT,
    bufVX35 INT,
    bufVX36 INT,
    bufVX37 INT,
    bufVX38 INT,
    bufVX39 INT,
    bufVX40 INT,
    bufVX41 INT,
    bufVX42 INT,
    bufVX43 INT,
    bufVX44 INT,
    bufVX45 INT,
    bufVX46 INT,
    bufVX47 INT,
    bufVX48 INT,
    bufVX49 INT,
    bufVX50 INT,
    bufSX1 NVARCHAR(255),
    bufSX2 NVARCHAR(255),
    bufSX3 NVARCHAR(255),
    bufSX4 NVARCHAR(255),
    bufSX5 NVARCHAR(255),
    bufSX6 NVARCHAR(255),
    bufSX7 NVARCHAR(255),
    bufSX8 NVARCHAR(255),
    bufSX9 NVARCHAR(255),
    bufSX10 NVARCHAR(255),
    bufSX11 NVARCHAR(255),
    bufSX12 NVARCHAR(255),
    bufSX13 NVARCHAR(255),
    bufSX14 NVARCHAR(255),
    bufSX15 NVARCHAR(255),
    bufSX16 NVARCHAR(255),
    bufSX17 NVARCHAR(255),
    bufSX18 NVARCHAR(255),
    bufSX19 NVARCHAR(255),
    bufSX20 NVARCHAR(255),
    bufSX21 NVARCHAR(255),
    bufSX22 NVARCHAR(255),
    bufSX23 NVARCHAR(255),
    bufSX24 NVARCHAR(255),
    bufSX25 NVARCHAR(255),
    bufSX26 NVARCHAR(255),
    bufSX27 NVARCHAR(255),
    bufSX28 NVARCHAR(255),
    bufSX29 NVARCHAR(255),
    bufSX30 NVARCHAR(255),
    bufSX31 NVARCHAR(255),
    bufSX32 NVARCHAR(255),
    bufSX33 NVARCHAR(255),
    bufSX34 NVARCHAR(255),
    bufSX35 NVARCHAR(255),
    bufSX36 NVARCHAR(255),
    bufSX37 NVARCHAR(255),
    bufSX38 NVARCHAR(255),
    bufSX39 NVARCHAR(255),
    bufSX40 NVARCHAR(255),
    bufSX41 NVARCHAR(255),
    bufSX42 NVARCHAR(255),
    bufSX43 NVARCHAR(255),
    bufSX44 NVARCHAR(255),
    bufSX45 NVARCHAR(255),
    bufSX46 NVARCHAR(255),
    bufSX47 NVARCHAR(255),
    bufSX48 NVARCHAR(255),
    bufSX49 NVARCHAR(255),
    bufSX50 NVARCHAR(255),
    bufMemo1 NTEXT,
    bufMemo2 NTEXT
);

-- One row per user; same option columns as mainOptions.
CREATE TABLE usersOptions (
    compteur INTEGER IDENTITY(1,1) PRIMARY KEY,
    userNum INT,
    bufVX1 INT,
    bufVX2 INT,
    bufVX3 INT,
    bufVX4 INT,
    bufVX5 INT,
    bufVX6 INT,
    bufVX7 INT,
    bufVX8 INT,
    bufVX9 INT,
    bufVX10 INT,
    bufVX11 INT,
    bufVX12 INT,
    bufVX13 INT,
    bufVX14 INT,
    bufVX15 INT,
    bufVX16 INT,
    bufVX17 INT,
    bufVX18 INT,
    bufVX19 INT,
    bufVX20 INT,
    bufVX21 INT,
    bufVX22 INT,
    bufVX23 INT,
    bufVX24 INT,
    bufVX25 INT,
    bufVX26 INT,
    bufVX27 INT,
    bufVX28 INT,
    bufVX29 INT,
    bufVX30 INT,
    bufVX31 INT,
    bufVX32 INT,
    bufVX33 INT,
    bufVX34 INT,
    bufVX35 INT,
    bufVX36 INT,
    bufVX37 INT,
    bufVX38 INT,
    bufVX39 INT,
    bufVX40 INT,
    bufVX41 INT,
    bufVX42 INT,
    bufVX43 INT,
    bufVX44 INT,
    bufVX45 INT,
    bufVX46 INT,
    bufVX47 INT,
    bufVX48 INT,
    bufVX49 INT,
    bufVX50 INT,
    bufSX1 NVARCHAR(255),
    bufSX2 NVARCHAR(255),
    bufSX3 NVARCHAR(255),
    bufSX4 NVARCHAR(255),
    bufSX5 NVARCHAR(255),
    bufSX6 NVARCHAR(255),
    bufSX7 NVARCHAR(255),
    bufSX8 NVARCHAR(255),
    bufSX9 NVARCHAR(255),
    bufSX10 NVARCHAR(255),
    bufSX11 NVARCHAR(255),
    bufSX12 NVARCHAR(255),
    bufSX13 NVARCHAR(255),
    bufSX14 NVARCHAR(255),
    bufSX15 NVARCHAR(255),
    bufSX16 NVARCHAR(255),
    bufSX17 NVARCHAR(255),
    bufSX18 NVARCHAR(255),
    bufSX19 NVARCHAR(255),
    bufSX20 NVARCHAR(255),
    bufSX21 NVARCHAR(255),
    bufSX22 NVARCHAR(255),
    bufSX23 NVARCHAR(255),
    bufSX24 NVARCHAR(255),
    bufSX25 NVARCHAR(255),
    bufSX26 NVARCHAR(255),
    bufSX27 NVARCHAR(255),
    bufSX28 NVARCHAR(255),
    bufSX29 NVARCHAR(255),
    bufSX30 NVARCHAR(255),
    bufSX31 NVARCHAR(255),
    bufSX32 NVARCHAR(255),
    bufSX33 NVARCHAR(255),
    bufSX34 NVARCHAR(255),
    bufSX35 NVARCHAR(255),
    bufSX36 NVARCHAR(255),
    bufSX37 NVARCHAR(255),
    bufSX38 NVARCHAR(255),
    bufSX39 NVARCHAR(255),
    bufSX40 NVARCHAR(255),
    bufSX41 NVARCHAR(255),
    bufSX42 NVARCHAR(255),
    bufSX43 NVARCHAR(255),
    bufSX44 NVARCHAR(255),
    bufSX45 NVARCHAR(255),
    bufSX46 NVARCHAR(255),
    bufSX47 NVARCHAR(255),
    bufSX48 NVARCHAR(255),
    bufSX49 NVARCHAR(255),
    bufSX50 NVARCHAR(255),
    bufMemo1 NTEXT,
    bufMemo2 NTEXT
);

-- Read by ordinal 0-44 (getTVTUserSQLOne, getTVTUserListCE): all 45 columns in that order. The CE upgrade would add
-- startingLevelCommands/MD before startingLevelMessage, so the whole table is defined here (createField skips them).
CREATE TABLE users (
    Compteur INTEGER IDENTITY(1,1) PRIMARY KEY,
    Name NVARCHAR(50),
    Password NVARCHAR(50),
    Groupe INT,
    email NVARCHAR(50),
    info NVARCHAR(512),
    company_ID INT,
    startingLevel INT,
    rightString NTEXT,
    startingLevelDesigns INT,
    startingLevelVideos INT,
    startingLevelGroups INT,
    startingLevelTemplates INT,
    flag INT,
    startingLevelTemplates1 NVARCHAR(255),
    Admin INT,
    referencedUser INT,
    startingLevelDatabase INT,
    startingLevelTemplates1b INT,
    dashboardNum INT,
    startingLevelDashboard INT,
    startingLevelMessage INT,
    param1 NVARCHAR(4000),
    param2 NVARCHAR(4000),
    param3 NVARCHAR(4000),
    param4 NVARCHAR(4000),
    param5 NVARCHAR(4000),
    headLevelDesigns INT,
    headLevelVideos INT,
    headLevelTemplates INT,
    headLevelDatabase INT,
    headLevelTemplates1b INT,
    headLevel INT,
    bookingConfigurationNum INT,
    startingLevelCommands INT,
    startingLevelMD INT,
    param6 NVARCHAR(4000),
    param7 NVARCHAR(4000),
    param8 NVARCHAR(4000),
    userType INT,
    var1 INT,
    var2 INT,
    NameForSearch NVARCHAR(255),
    fullName NVARCHAR(255),
    AIApiKey NVARCHAR(255)
);

-- Read by ordinal 0-3, then the rights 1-39 by ordinal 4-42 (GetBoolean); never written by the code.
CREATE TABLE usersgroups (
    Compteur INTEGER IDENTITY(1,1) PRIMARY KEY,
    Name NVARCHAR(255),
    description NVARCHAR(255),
    [log] INT,
    right1 BIT,
    right2 BIT,
    right3 BIT,
    right4 BIT,
    right5 BIT,
    right6 BIT,
    right7 BIT,
    right8 BIT,
    right9 BIT,
    right10 BIT,
    right11 BIT,
    right12 BIT,
    right13 BIT,
    right14 BIT,
    right15 BIT,
    right16 BIT,
    right17 BIT,
    right18 BIT,
    right19 BIT,
    right20 BIT,
    right21 BIT,
    right22 BIT,
    right23 BIT,
    right24 BIT,
    right25 BIT,
    right26 BIT,
    right27 BIT,
    right28 BIT,
    right29 BIT,
    right30 BIT,
    right31 BIT,
    right32 BIT,
    right33 BIT,
    right34 BIT,
    right35 BIT,
    right36 BIT,
    right37 BIT,
    right38 BIT,
    right39 BIT
);

-- Only emptied by resetDatabase*; no column is read or written.
CREATE TABLE usersLog (
    compteur INTEGER IDENTITY(1,1) PRIMARY KEY
);

-- One row per login; @@IDENTITY of the insert is the session id (IDMachine) stamped with exitDate later.
CREATE TABLE Journal (
    IDMachine INTEGER IDENTITY(1,1) PRIMARY KEY,
    [user] NVARCHAR(255),
    connexionDate DATETIME,
    exitDate DATETIME,
    param NVARCHAR(255),
    val INT
);

-- done is parsed as an integer (1 = changed), so INT rather than BIT.
CREATE TABLE JournalModif (
    compteur INTEGER IDENTITY(1,1) PRIMARY KEY,
    IDMachine INT,
    type INT,
    numID INT,
    lockDate DATETIME,
    unlockDate DATETIME,
    done INT,
    [user] NVARCHAR(255)
);

-- Read by ordinal 0-22; the user column (ordinal 23) is added by the upgrade.
CREATE TABLE jobs (
    compteur INTEGER IDENTITY(1,1) PRIMARY KEY,
    typeJob INT,
    doneJob INT,
    errorJob NTEXT,
    numID INT,
    creationDate DATETIME,
    effectiveDate DATETIME,
    s1 NVARCHAR(4000),
    s2 NVARCHAR(4000),
    s3 NVARCHAR(4000),
    s4 NVARCHAR(4000),
    s5 NVARCHAR(4000),
    s6 NVARCHAR(4000),
    s7 NVARCHAR(4000),
    s8 NVARCHAR(4000),
    v1 INT,
    v2 INT,
    v3 INT,
    v4 INT,
    v5 INT,
    v6 INT,
    v7 INT,
    v8 INT
);

-- Read by ordinal 0-19 (12 = flag, not read); encoded, masterLevel, Param6, canvaId, createdBy, lastModifiedBy,
-- nameForSearch (ordinals 20-26) are added by the upgrade.
CREATE TABLE MediaItems (
    compteur INTEGER IDENTITY(1,1) PRIMARY KEY,
    type INT,
    level INT,
    name NVARCHAR(255),
    dirType INT,
    title NVARCHAR(255),
    description NVARCHAR(255),
    subtype NVARCHAR(255),
    sizex INT,
    sizey INT,
    lastModified DATETIME,
    company_ID INT,
    flag BIT,
    Duration INT,
    paramSEI NTEXT,
    condSEI NTEXT,
    descriptionRTF NTEXT,
    typeIDRens INT,
    realName NVARCHAR(255),
    created DATETIME
);

-- Read by ordinal 0-6; lastModifiedDate (7) is added by the SQL upgrade.
CREATE TABLE Schedules (
    CompteurS INTEGER IDENTITY(1,1) PRIMARY KEY,
    SName NVARCHAR(255),
    SDay DATETIME,
    SDefaultSchedule INT,
    SType INT,
    SDValid DATETIME,
    SLevel INT
);

-- Read by ordinal 0-5.
CREATE TABLE ScheduleElements (
    CompteurSE INTEGER IDENTITY(1,1) PRIMARY KEY,
    SEName NVARCHAR(50),
    StartTime DATETIME,
    EndTime DATETIME,
    ScheduleID INT,
    paramSE NTEXT
);

-- Read by ordinal 0-7; FlagsWA (8) is added by the SQL upgrade.
CREATE TABLE ScheduleElementItems (
    CompteurSEI INTEGER IDENTITY(1,1) PRIMARY KEY,
    SEID INT,
    MediaItemID INT,
    typeSEI INT,
    order1 INT,
    condSEI NTEXT,
    duration INT,
    paramSEI NTEXT
);

-- Read by ordinal 0-5; ParamSL1, masterLevel, FlagsWA (6-8) are added by the upgrade.
CREATE TABLE ScheduleLevels (
    compteur INTEGER IDENTITY(1,1) PRIMARY KEY,
    level INT,
    name NVARCHAR(255),
    description NVARCHAR(255),
    company_ID INT,
    paramSL NTEXT
);

-- Read by ordinal 0-9; lastModified (10) is added by the SQL upgrade.
CREATE TABLE ScheduleGroups (
    compteur INTEGER IDENTITY(1,1) PRIMARY KEY,
    level INT,
    name NVARCHAR(255),
    company_ID INT,
    dirType INT,
    Duration INT,
    title NVARCHAR(255),
    description NVARCHAR(255),
    paramSEI NTEXT,
    condSEI NTEXT
);

-- Read by ordinal 0-14 (compteur, catNum, catName, catOrder, catColor, bufVX0..9).
CREATE TABLE RensCategory (
    compteur INTEGER IDENTITY(1,1) PRIMARY KEY,
    catNum INT,
    catName NVARCHAR(255),
    catOrder INT,
    catColor INT,
    bufVX0 INT,
    bufVX1 INT,
    bufVX2 INT,
    bufVX3 INT,
    bufVX4 INT,
    bufVX5 INT,
    bufVX6 INT,
    bufVX7 INT,
    bufVX8 INT,
    bufVX9 INT,
    bufVS0 NVARCHAR(255),
    bufVS1 NVARCHAR(255),
    bufVS2 NVARCHAR(255),
    bufVS3 NVARCHAR(255),
    bufVS4 NVARCHAR(255),
    bufVS5 NVARCHAR(255),
    bufVS6 NVARCHAR(255),
    bufVS7 NVARCHAR(255),
    bufVS8 NVARCHAR(255),
    bufVS9 NVARCHAR(255)
);
-- The categories, catNum 1 to 46 (the readers' cap), unnamed: the code only names and orders them
-- (saveModifRensCategory updates rows by compteur).
INSERT INTO RensCategory (catNum, catName) VALUES
    (1, ''), (2, ''), (3, ''), (4, ''), (5, ''), (6, ''), (7, ''), (8, ''), (9, ''), (10, ''),
    (11, ''), (12, ''), (13, ''), (14, ''), (15, ''), (16, ''), (17, ''), (18, ''), (19, ''), (20, ''),
    (21, ''), (22, ''), (23, ''), (24, ''), (25, ''), (26, ''), (27, ''), (28, ''), (29, ''), (30, ''),
    (31, ''), (32, ''), (33, ''), (34, ''), (35, ''), (36, ''), (37, ''), (38, ''), (39, ''), (40, ''),
    (41, ''), (42, ''), (43, ''), (44, ''), (45, ''), (46, '');

-- Field definitions, read by ordinal 0-9.
CREATE TABLE RensFields (
    CompteurNomsChamps INTEGER IDENTITY(1,1) PRIMARY KEY,
    typeChamp INT,
    ordreChamp INT,
    descriptionChamp NVARCHAR(255),
    nomChamp NVARCHAR(255),
    recherche INT,
    dupliquer INT,
    typeCategorieID INT,
    format INT,
    paramSEI NTEXT
);

-- List definitions, read by ordinal 0-5.
CREATE TABLE RensListeDef (
    CompteurLRD INTEGER IDENTITY(1,1) PRIMARY KEY,
    numeroListe INT,
    type INT,
    classement INT,
    designation NVARCHAR(255),
    defaultValue INT
);

-- List entries, read by ordinal 0-3.
CREATE TABLE RensListeTable (
    CompteurLR INTEGER IDENTITY(1,1) PRIMARY KEY,
    numeroListe INT,
    ordre INT,
    Nom NVARCHAR(255)
);

-- A record's field values, read by ordinal 0-3 (key, numID, numeroChamp, value).
CREATE TABLE RensString (
    CompteurRens INTEGER IDENTITY(1,1) PRIMARY KEY,
    numID INT,
    numeroChamp INT,
    datas NVARCHAR(255)
);

CREATE TABLE RensNum (
    CompteurRensNum INTEGER IDENTITY(1,1) PRIMARY KEY,
    numID INT,
    numeroChamp INT,
    val INT
);

CREATE TABLE RensDate (
    CompteurRensDate INTEGER IDENTITY(1,1) PRIMARY KEY,
    numID INT,
    numeroChamp INT,
    val DATETIME
);

CREATE TABLE RensMemo (
    compteur INTEGER IDENTITY(1,1) PRIMARY KEY,
    numID INT,
    numeroChamp INT,
    val NTEXT
);

-- Read by ordinal 0-3.
CREATE TABLE IPTVChannels (
    compteur INTEGER IDENTITY(1,1) PRIMARY KEY,
    number INT,
    name NVARCHAR(255),
    logo NVARCHAR(255)
);

-- The player-PC table Computers of src/everyWhereDatabase (another column order than the local one of that name)
-- belongs to the EveryWhere database only: see src/everyWhereDatabase/BaseSchemaEveryWhere.sql.
