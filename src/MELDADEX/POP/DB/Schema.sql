-- The module's own tables (MELDADEX.POP.DB), T-SQL as SQL Server takes it: only the tables and columns
-- that the code uses.
CREATE TABLE [dbo].[POP_Config] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [HideMatrixHeader] bit NOT NULL DEFAULT 0,
    [PlaceOrderOnRelease] bit NOT NULL DEFAULT 0,
    [ItemCheckMPQ] bit NOT NULL DEFAULT 0,
    [BlockShippingTO] bit NOT NULL DEFAULT 0,
    [BlockPurchaseOrder] bit NOT NULL DEFAULT 0,
    [FullInvoicing] bit NOT NULL DEFAULT 0,
    [InvoiceCheckTotal] bit NOT NULL DEFAULT 0,
    [FinanceExport] bit NOT NULL DEFAULT 0,
    [AdvancedMatrix] bit NOT NULL DEFAULT 0,
    [MatixLayout2] int NOT NULL DEFAULT 0,
    [MatixLayout3] int NOT NULL DEFAULT 0,
    [MatixLayoutCol] int NOT NULL DEFAULT 0
);
GO
-- Typed configuration rows: Type 100 holds the price-rounding rules (Data, "CEM;e0;...;e4").
CREATE TABLE [dbo].[POP_FBConfig] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Type] int NOT NULL,
    [Data] nvarchar(max) NULL
);
GO
CREATE TABLE [dbo].[POP_Mask] (
    [Type] int NOT NULL PRIMARY KEY,
    [Mask] nvarchar(50) NOT NULL DEFAULT '',
    [Seperator] nvarchar(5) NOT NULL DEFAULT '',
    [Constant1] nvarchar(20) NOT NULL DEFAULT '',
    [Constant2] nvarchar(20) NOT NULL DEFAULT '',
    [Constant3] nvarchar(20) NOT NULL DEFAULT '',
    [StartNumber] bigint NOT NULL DEFAULT 0
);
GO
CREATE TABLE [dbo].[POA_PayTerm] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Code] nvarchar(20) NOT NULL UNIQUE,
    [Name] nvarchar(50) NOT NULL DEFAULT '',
    [Inactive] bit NOT NULL DEFAULT 0
);
GO
