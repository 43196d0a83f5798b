-- Base schema of the EveryWhere database (T-SQL): the tables TVToolsEveryWhereDatabase reads and writes but its own
-- upgrade (updateDatabaseDefinition*) never creates, beyond those of src/QuaviZo/sources/BaseSchema.sql (Companies,
-- mainOptions, databaseVersion, ...). Apply to a fresh EveryWhere database after BaseSchema.sql.

-- The player PCs (devices), read by ordinal 0-16. It shares its name with the computer-fleet table that the local
-- SQL upgrade creates (key compteur, another column order; its compteurEVW column points at this table's counterID),
-- so it belongs to the EveryWhere database only.
CREATE TABLE Computers (
    counterID INTEGER IDENTITY(1,1) PRIMARY KEY,
    PCName NVARCHAR(255),
    machineCode NVARCHAR(255),
    type INT,
    company_ID INT,
    Description NVARCHAR(4000),
    MaintenanceType INT,
    MaintenanceLogin NVARCHAR(4000),
    MaintenancePassword NVARCHAR(4000),
    MaintenanceName NVARCHAR(4000),
    S1 NVARCHAR(4000),
    S2 NVARCHAR(4000),
    S3 NVARCHAR(4000),
    S4 NVARCHAR(4000),
    S5 NVARCHAR(4000),
    S6 NVARCHAR(4000),
    Level INT
);

-- chargeOptions reads the first row of mainOptions and enables the layer (ok = 1) only when there is one:
-- nothing in the layer inserts it.
INSERT INTO mainOptions (company_ID) VALUES (0);
