-- RMS host database (stand-in): the tables and columns of the RMS back office that the code uses.
-- T-SQL as SQL Server takes it; stubs/SqlServer translates it for SQLite. Statements end with ';' or a GO line.
CREATE TABLE [dbo].[Store] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [StoreCode] nvarchar(20) NULL,
    [Name] nvarchar(50) NULL
);
GO
