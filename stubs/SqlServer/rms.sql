-- RMS host database (stand-in): the tables and columns of the RMS back office that the code uses,
-- with RMS's names and types. T-SQL as SQL Server takes it; stubs/SqlServer translates it for SQLite.
CREATE TABLE [dbo].[Store] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [StoreCode] nvarchar(20) NULL,
    [Name] nvarchar(50) NULL
);
GO
CREATE TABLE [dbo].[Cashier] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Number] nvarchar(9) NOT NULL DEFAULT '',
    [Name] nvarchar(50) NOT NULL DEFAULT '',
    [SecurityLevel] smallint NOT NULL DEFAULT 0,
    [Privileges] int NOT NULL DEFAULT 0,
    [Telephone] nvarchar(30) NOT NULL DEFAULT '',
    [EmailAddress] nvarchar(255) NOT NULL DEFAULT '',
    [OverShortLimitType] smallint NOT NULL DEFAULT 0,
    [MaxOverShortAmount] money NOT NULL DEFAULT 0,
    [MaxOverShortPercent] float NOT NULL DEFAULT 0,
    [ManagerRoleID] int NOT NULL DEFAULT 0,
    [POSRoleID] int NOT NULL DEFAULT 0
);
GO
CREATE TABLE [dbo].[Currency] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Code] nvarchar(3) NOT NULL DEFAULT '',
    [Description] nvarchar(30) NOT NULL DEFAULT '',
    [ExchangeRate] float NOT NULL DEFAULT 1
);
GO
CREATE TABLE [dbo].[Tax] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Code] nvarchar(4) NOT NULL DEFAULT '',
    [Description] nvarchar(20) NOT NULL DEFAULT '',
    [Percentage] real NOT NULL DEFAULT 0,
    [FixedAmount] money NOT NULL DEFAULT 0,
    [ItemMinimum] money NOT NULL DEFAULT 0,
    [ItemMaximum] money NOT NULL DEFAULT 0,
    [IncludePreviousTax] bit NOT NULL DEFAULT 0,
    [ApplyOverMinimum] bit NOT NULL DEFAULT 0,
    [UsePartialDollar] bit NOT NULL DEFAULT 0,
    [Bracket00] money NOT NULL DEFAULT 0,
    [Bracket01] money NOT NULL DEFAULT 0,
    [Bracket02] money NOT NULL DEFAULT 0,
    [Bracket03] money NOT NULL DEFAULT 0,
    [Bracket04] money NOT NULL DEFAULT 0,
    [Bracket05] money NOT NULL DEFAULT 0,
    [Bracket06] money NOT NULL DEFAULT 0,
    [Bracket07] money NOT NULL DEFAULT 0,
    [Bracket08] money NOT NULL DEFAULT 0,
    [Bracket09] money NOT NULL DEFAULT 0,
    [Bracket10] money NOT NULL DEFAULT 0
);
GO
CREATE TABLE [dbo].[ItemTax] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Code] nvarchar(4) NOT NULL DEFAULT '',
    [Description] nvarchar(20) NOT NULL DEFAULT '',
    [Options] int NOT NULL DEFAULT 0,
    [TaxID01] int NOT NULL DEFAULT 0,
    [TaxID02] int NOT NULL DEFAULT 0,
    [TaxID03] int NOT NULL DEFAULT 0,
    [TaxID04] int NOT NULL DEFAULT 0,
    [TaxID05] int NOT NULL DEFAULT 0,
    [TaxID06] int NOT NULL DEFAULT 0,
    [TaxID07] int NOT NULL DEFAULT 0,
    [TaxID08] int NOT NULL DEFAULT 0,
    [TaxID09] int NOT NULL DEFAULT 0,
    [TaxID10] int NOT NULL DEFAULT 0
);
GO
