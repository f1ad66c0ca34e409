-- RMS host database (stand-in): the tables and columns of the RMS back office that the code uses,
-- with RMS's names and types. T-SQL as SQL Server takes it; stubs/SqlServer translates it for SQLite.
-- Stores, cashiers, currencies, taxes
CREATE TABLE [dbo].[Store] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [StoreCode] nvarchar(20) NULL,
    [Name] nvarchar(50) NULL,
    [Address1] nvarchar(50) NULL, [Address2] nvarchar(50) NULL, [City] nvarchar(50) NULL,
    [State] nvarchar(20) NULL, [Zip] nvarchar(15) NULL, [Country] nvarchar(20) NULL, [PhoneNumber] nvarchar(30) NULL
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
-- Customers (order locations and ship-to addresses)
CREATE TABLE [dbo].[Customer] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [AccountNumber] nvarchar(20) NOT NULL DEFAULT '', [FirstName] nvarchar(30) NOT NULL DEFAULT '', [LastName] nvarchar(50) NOT NULL DEFAULT '',
    [Company] nvarchar(50) NOT NULL DEFAULT '', [Address] nvarchar(50) NOT NULL DEFAULT '', [Address2] nvarchar(50) NOT NULL DEFAULT '',
    [City] nvarchar(50) NOT NULL DEFAULT '', [State] nvarchar(20) NOT NULL DEFAULT '', [Zip] nvarchar(15) NOT NULL DEFAULT '',
    [Country] nvarchar(20) NOT NULL DEFAULT '', [PhoneNumber] nvarchar(30) NOT NULL DEFAULT '', [FaxNumber] nvarchar(30) NOT NULL DEFAULT '',
    [PrimaryShipToID] int NOT NULL DEFAULT 0
);
GO
CREATE TABLE [dbo].[ShipTo] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [CustomerID] int NOT NULL DEFAULT 0, [Name] nvarchar(50) NOT NULL DEFAULT '', [Company] nvarchar(50) NOT NULL DEFAULT '',
    [Address] nvarchar(50) NOT NULL DEFAULT '', [Address2] nvarchar(50) NOT NULL DEFAULT '', [City] nvarchar(50) NOT NULL DEFAULT '',
    [State] nvarchar(20) NOT NULL DEFAULT '', [Zip] nvarchar(15) NOT NULL DEFAULT '', [Country] nvarchar(20) NOT NULL DEFAULT '',
    [PhoneNumber] nvarchar(30) NOT NULL DEFAULT '', [FaxNumber] nvarchar(30) NOT NULL DEFAULT ''
);
GO
-- Items, departments, categories, matrix classes
CREATE TABLE [dbo].[Department] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Code] nvarchar(17) NOT NULL DEFAULT '',
    [Name] nvarchar(30) NOT NULL DEFAULT ''
);
GO
CREATE TABLE [dbo].[Category] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [DepartmentID] int NOT NULL DEFAULT 0,
    [Code] nvarchar(17) NOT NULL DEFAULT '',
    [Name] nvarchar(30) NOT NULL DEFAULT ''
);
GO
CREATE TABLE [dbo].[Item] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [DBTimeStamp] timestamp,
    [LastUpdated] datetime NOT NULL DEFAULT GETDATE(),
    [ItemLookupCode] nvarchar(25) NOT NULL DEFAULT '',
    [Description] nvarchar(30) NOT NULL DEFAULT '',
    [ExtendedDescription] nvarchar(max) NOT NULL DEFAULT '',
    [SubDescription1] nvarchar(30) NOT NULL DEFAULT '', [SubDescription2] nvarchar(30) NOT NULL DEFAULT '', [SubDescription3] nvarchar(30) NOT NULL DEFAULT '',
    [ItemType] smallint NOT NULL DEFAULT 0,
    [DepartmentID] int NOT NULL DEFAULT 0,
    [CategoryID] int NOT NULL DEFAULT 0,
    [SupplierID] int NOT NULL DEFAULT 0,
    [TaxID] int NOT NULL DEFAULT 0,
    [Price] money NOT NULL DEFAULT 0,
    [Cost] money NOT NULL DEFAULT 0,
    [LastCost] money NOT NULL DEFAULT 0,
    [Quantity] float NOT NULL DEFAULT 0,
    [QuantityCommitted] float NOT NULL DEFAULT 0,
    [ReorderPoint] float NOT NULL DEFAULT 0,
    [RestockLevel] float NOT NULL DEFAULT 0,
    [Weight] float NOT NULL DEFAULT 0,
    [BinLocation] nvarchar(20) NOT NULL DEFAULT '',
    [UnitOfMeasure] nvarchar(4) NOT NULL DEFAULT '',
    [SerialNumberCount] int NOT NULL DEFAULT 0,
    [Inactive] bit NOT NULL DEFAULT 0,
    [DoNotOrder] bit NOT NULL DEFAULT 0,
    -- fields of the item update wizard
    [PriceA] money NOT NULL DEFAULT 0, [PriceB] money NOT NULL DEFAULT 0, [PriceC] money NOT NULL DEFAULT 0, [MSRP] money NOT NULL DEFAULT 0,
    [LowerBound] money NOT NULL DEFAULT 0, [UpperBound] money NOT NULL DEFAULT 0, [ReplacementCost] money NOT NULL DEFAULT 0,
    [SalePrice] money NOT NULL DEFAULT 0, [SaleType] int NOT NULL DEFAULT 0, [SaleScheduleID] int NOT NULL DEFAULT 0,
    [SaleStartDate] datetime NULL, [SaleEndDate] datetime NULL,
    [BuydownPrice] money NOT NULL DEFAULT 0, [BuydownQuantity] float NOT NULL DEFAULT 0,
    [Taxable] bit NOT NULL DEFAULT 1, [NotDiscountable] bit NOT NULL DEFAULT 0, [WebItem] bit NOT NULL DEFAULT 0, [FoodStampable] bit NOT NULL DEFAULT 0,
    [PriceMustBeEntered] bit NOT NULL DEFAULT 0, [QuantityEntryNotAllowed] bit NOT NULL DEFAULT 0,
    [QuantityDiscountID] int NOT NULL DEFAULT 0, [MessageID] int NOT NULL DEFAULT 0, [BarcodeFormat] smallint NOT NULL DEFAULT 0,
    [BlockSalesType] int NOT NULL DEFAULT 0, [BlockSalesReasonID] int NOT NULL DEFAULT 0, [BlockSalesScheduleID] int NOT NULL DEFAULT 0,
    [BlockSalesAfterDate] datetime NULL, [BlockSalesBeforeDate] datetime NULL,
    [CommissionMode] int NOT NULL DEFAULT 0, [CommissionAmount] money NOT NULL DEFAULT 0, [CommissionMaximum] money NOT NULL DEFAULT 0,
    [CommissionPercentProfit] real NOT NULL DEFAULT 0, [CommissionPercentSale] real NOT NULL DEFAULT 0,
    [ParentItem] int NOT NULL DEFAULT 0, [ParentQuantity] float NOT NULL DEFAULT 0,
    [TagAlongItem] int NOT NULL DEFAULT 0, [TagAlongQuantity] float NOT NULL DEFAULT 0
);
GO
CREATE TABLE [dbo].[ItemClass] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [ItemLookupCode] nvarchar(25) NOT NULL DEFAULT '',
    [Description] nvarchar(30) NOT NULL DEFAULT '',
    [ClassType] smallint NOT NULL DEFAULT 0,
    [Dimensions] smallint NOT NULL DEFAULT 0,
    [Title1] nvarchar(20) NOT NULL DEFAULT '', [Title2] nvarchar(20) NOT NULL DEFAULT '', [Title3] nvarchar(20) NOT NULL DEFAULT ''
);
GO
CREATE TABLE [dbo].[ItemClassComponent] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [ItemClassID] int NOT NULL DEFAULT 0,
    [ItemID] int NOT NULL DEFAULT 0,
    [Quantity] float NOT NULL DEFAULT 0,
    [Price] money NOT NULL DEFAULT 0,
    [Detail1] nvarchar(20) NOT NULL DEFAULT '', [Detail2] nvarchar(20) NOT NULL DEFAULT '', [Detail3] nvarchar(20) NOT NULL DEFAULT ''
);
GO
-- Sales history (GMROI panels, item statistics)
CREATE TABLE [dbo].[TransactionEntry] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [StoreID] int NOT NULL DEFAULT 0,
    [TransactionNumber] int NOT NULL DEFAULT 0,
    [TransactionTime] datetime NOT NULL DEFAULT GETDATE(),
    [ItemID] int NOT NULL DEFAULT 0,
    [Price] money NOT NULL DEFAULT 0,
    [Cost] money NOT NULL DEFAULT 0,
    [Quantity] float NOT NULL DEFAULT 0
);
GO
-- Suppliers and the items they supply
CREATE TABLE [dbo].[Supplier] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [DBTimeStamp] timestamp,
    [LastUpdated] datetime NOT NULL DEFAULT GETDATE(),
    [Code] nvarchar(17) NOT NULL UNIQUE,
    [SupplierName] nvarchar(30) NOT NULL DEFAULT '',
    [ContactName] nvarchar(30) NOT NULL DEFAULT '',
    [Address1] nvarchar(30) NOT NULL DEFAULT '', [Address2] nvarchar(30) NOT NULL DEFAULT '', [City] nvarchar(30) NOT NULL DEFAULT '',
    [State] nvarchar(20) NOT NULL DEFAULT '', [Zip] nvarchar(15) NOT NULL DEFAULT '', [Country] nvarchar(20) NOT NULL DEFAULT '',
    [PhoneNumber] nvarchar(30) NOT NULL DEFAULT '', [FaxNumber] nvarchar(30) NOT NULL DEFAULT '',
    [EmailAddress] nvarchar(255) NOT NULL DEFAULT '', [WebPageAddress] nvarchar(255) NOT NULL DEFAULT '',
    [AccountNumber] nvarchar(20) NOT NULL DEFAULT '',
    [TaxNumber] nvarchar(20) NOT NULL DEFAULT '',
    [CurrencyID] int NOT NULL DEFAULT 0,
    [Terms] nvarchar(50) NOT NULL DEFAULT '',
    [Notes] nvarchar(max) NULL,
    [CustomText1] nvarchar(30) NOT NULL DEFAULT '', [CustomText2] nvarchar(30) NOT NULL DEFAULT '', [CustomText3] nvarchar(30) NOT NULL DEFAULT '',
    [CustomText4] nvarchar(30) NOT NULL DEFAULT '', [CustomText5] nvarchar(30) NOT NULL DEFAULT '',
    [CustomNumber1] float NOT NULL DEFAULT 0, [CustomNumber2] float NOT NULL DEFAULT 0, [CustomNumber3] float NOT NULL DEFAULT 0,
    [CustomNumber4] float NOT NULL DEFAULT 0, [CustomNumber5] float NOT NULL DEFAULT 0,
    [CustomDate1] datetime NULL, [CustomDate2] datetime NULL, [CustomDate3] datetime NULL, [CustomDate4] datetime NULL, [CustomDate5] datetime NULL
);
GO
CREATE TABLE [dbo].[SupplierList] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [ItemID] int NOT NULL DEFAULT 0,
    [SupplierID] int NOT NULL DEFAULT 0,
    [ReorderNumber] nvarchar(25) NOT NULL DEFAULT '',
    [MasterPackQuantity] int NOT NULL DEFAULT 0,
    [MinimumOrder] float NOT NULL DEFAULT 0,
    [Cost] money NOT NULL DEFAULT 0,
    [TaxRate] float NOT NULL DEFAULT 0
);
GO
-- Custom field captions (supplier screen)
CREATE TABLE [dbo].[CustomCaption] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Style] int NOT NULL DEFAULT 0,
    [Caption] nvarchar(30) NOT NULL DEFAULT ''
);
GO
-- Purchase orders and transfers. [To] and [Requisitioner] are RMS's names: the order DataSet calls [To] AddrTo.
-- OriginPOID and CostDistributionMethod are add-on columns (the code tests OriginPOID with IsColumnExists).
CREATE TABLE [dbo].[PurchaseOrder] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [DBTimeStamp] timestamp,
    [StoreID] int NOT NULL DEFAULT 0,
    [LastUpdated] datetime NOT NULL DEFAULT GETDATE(),
    [POType] int NOT NULL DEFAULT 0,
    [WorksheetID] int NOT NULL DEFAULT 0,
    [PONumber] nvarchar(20) NOT NULL DEFAULT '',
    [POTitle] nvarchar(50) NOT NULL DEFAULT '',
    [Status] int NOT NULL DEFAULT 0,
    [SupplierID] int NOT NULL DEFAULT 0,
    [DateCreated] datetime NOT NULL DEFAULT GETDATE(),
    [RequiredDate] datetime NULL,
    [DatePlaced] datetime NULL,
    [IsPlaced] bit NOT NULL DEFAULT 0,
    [To] nvarchar(255) NOT NULL DEFAULT '',
    [ShipTo] nvarchar(255) NOT NULL DEFAULT '',
    [ConfirmingTo] nvarchar(30) NOT NULL DEFAULT '',
    [Requisitioner] nvarchar(30) NOT NULL DEFAULT '',
    [ShipVia] nvarchar(20) NOT NULL DEFAULT '',
    [FOBPoint] nvarchar(20) NOT NULL DEFAULT '',
    [Freight] nvarchar(20) NOT NULL DEFAULT '',
    [Terms] nvarchar(50) NOT NULL DEFAULT '',
    [CurrencyID] int NOT NULL DEFAULT 0,
    [ExchangeRate] float NOT NULL DEFAULT 1,
    [Remarks] nvarchar(255) NOT NULL DEFAULT '',
    [OtherStoreID] int NOT NULL DEFAULT 0,
    [OtherPOID] int NOT NULL DEFAULT 0,
    [OriginPOID] int NOT NULL DEFAULT 0,
    [InventoryLocation] int NOT NULL DEFAULT 0,
    [BatchNumber] int NOT NULL DEFAULT 0,
    [TaxRate] real NOT NULL DEFAULT 0,
    [Shipping] money NOT NULL DEFAULT 0,
    [CostDistributionMethod] int NOT NULL DEFAULT -1,
    [SyncGuid] uniqueidentifier NULL
);
GO
CREATE TABLE [dbo].[PurchaseOrderEntry] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [DBTimeStamp] timestamp,
    [PurchaseOrderID] int NOT NULL DEFAULT 0,
    [StoreID] int NOT NULL DEFAULT 0,
    [LastUpdated] datetime NOT NULL DEFAULT GETDATE(),
    [ItemID] int NOT NULL DEFAULT 0,
    [ItemDescription] nvarchar(30) NOT NULL DEFAULT '',
    [OrderNumber] nvarchar(25) NULL,
    [QuantityOrdered] float NOT NULL DEFAULT 0,
    [QuantityReceived] float NOT NULL DEFAULT 0,
    [QuantityReceivedToDate] float NOT NULL DEFAULT 0,
    [LastQuantityReceived] float NOT NULL DEFAULT 0,
    [LastReceivedDate] datetime NULL,
    [Price] money NOT NULL DEFAULT 0,
    [TaxRate] float NOT NULL DEFAULT 0,
    [InventoryOfflineID] int NOT NULL DEFAULT 0,
    [SyncGuid] uniqueidentifier NULL
);
GO
-- Serials received on an order line (add-on table): SerialID is Serial.ID.
CREATE TABLE [dbo].[PurchaseOrderSerial] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [PurchaseOrderID] int NOT NULL DEFAULT 0,
    [PurchaseOrderEntryID] int NOT NULL DEFAULT 0,
    [SerialID] int NOT NULL DEFAULT 0,
    [StoreID] int NOT NULL DEFAULT 0
);
GO
-- Messages between stores about transfer orders (type 2 and 3)
CREATE TABLE [dbo].[HQMessage] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [StoreID] int NOT NULL DEFAULT 0,
    [OtherStoreID] int NOT NULL DEFAULT 0,
    [Type] int NOT NULL DEFAULT 0,
    [Status] int NOT NULL DEFAULT 0,
    [PurchaseOrderID] int NOT NULL DEFAULT 0
);
GO
-- Stock movements, serial numbers, offline stock
CREATE TABLE [dbo].[ReasonCode] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Code] nvarchar(17) NOT NULL DEFAULT '',
    [Description] nvarchar(30) NOT NULL DEFAULT '',
    [Type] int NOT NULL DEFAULT 0
);
GO
CREATE TABLE [dbo].[InventoryTransferLog] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Type] int NOT NULL DEFAULT 0,
    [ReferenceID] int NOT NULL DEFAULT 0,
    [ReferenceEntryID] int NOT NULL DEFAULT 0,
    [ItemID] int NOT NULL DEFAULT 0,
    [DetailID] int NOT NULL DEFAULT 0,
    [Quantity] float NOT NULL DEFAULT 0,
    [ComputedQuantity] float NOT NULL DEFAULT 0,
    [Cost] money NOT NULL DEFAULT 0,
    [DateTransferred] datetime NOT NULL DEFAULT GETDATE(),
    [StoreID] int NOT NULL DEFAULT 0,
    [BatchNumber] int NOT NULL DEFAULT 0,
    [CashierID] int NOT NULL DEFAULT 0,
    [ReasonCodeID] int NOT NULL DEFAULT 0
);
GO
-- Status: 0 sellable, 2 offline.
CREATE TABLE [dbo].[Serial] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [ItemID] int NOT NULL DEFAULT 0,
    [SerialNumber] nvarchar(30) NOT NULL DEFAULT '',
    [SerialNumber2] nvarchar(30) NOT NULL DEFAULT '',
    [SerialNumber3] nvarchar(30) NOT NULL DEFAULT '',
    [StoreID] int NOT NULL DEFAULT 0,
    [Status] int NOT NULL DEFAULT 0
);
GO
CREATE TABLE [dbo].[InventoryOffline] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [StoreID] int NOT NULL DEFAULT 0,
    [ItemID] int NOT NULL DEFAULT 0,
    [DetailID] int NOT NULL DEFAULT 0,
    [ReasonCodeID] int NOT NULL DEFAULT 0,
    [Quantity] float NOT NULL DEFAULT 0,
    [Comment] nvarchar(255) NOT NULL DEFAULT '',
    [PurchaseOrderID] int NOT NULL DEFAULT 0,
    [Date] datetime NOT NULL DEFAULT GETDATE(),
    [SyncGuid] uniqueidentifier NULL
);
GO
-- Register batches, tender totals, journal
CREATE TABLE [dbo].[Tender] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Code] nvarchar(17) NOT NULL DEFAULT '',
    [Description] nvarchar(25) NOT NULL DEFAULT ''
);
GO
-- Status: SelneRia.POS BatchStatus (0 ready for opening ... 4 closed, closing issued).
CREATE TABLE [dbo].[Batch] (
    [BatchNumber] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [DBTimeStamp] timestamp,
    [StoreID] int NOT NULL DEFAULT 0,
    [RegisterID] int NOT NULL DEFAULT 0,
    [Status] smallint NOT NULL DEFAULT 0,
    [OpeningTime] datetime NULL,
    [ClosingTime] datetime NULL,
    [OpeningTotal] money NOT NULL DEFAULT 0,
    [ClosingTotal] money NOT NULL DEFAULT 0,
    [LastUpdated] datetime NOT NULL DEFAULT GETDATE()
);
GO
CREATE TABLE [dbo].[TenderTotals] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [DBTimeStamp] timestamp,
    [BatchNumber] int NOT NULL DEFAULT 0,
    [StoreID] int NOT NULL DEFAULT 0,
    [TenderID] int NOT NULL DEFAULT 0,
    [TenderType] int NOT NULL DEFAULT 0,
    [Open] money NOT NULL DEFAULT 0, [OpenForeign] money NOT NULL DEFAULT 0,
    [Close] money NOT NULL DEFAULT 0, [CloseForeign] money NOT NULL DEFAULT 0,
    [Shift] money NOT NULL DEFAULT 0, [ShiftForeign] money NOT NULL DEFAULT 0,
    [ShiftRoundingError] money NOT NULL DEFAULT 0,
    [Count] int NOT NULL DEFAULT 0,
    [SyncGuid] uniqueidentifier NULL
);
GO
-- Non-tendered transactions (X/Z report entries)
CREATE TABLE [dbo].[OrderHistory] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [StoreID] int NOT NULL DEFAULT 0,
    [BatchNumber] int NOT NULL DEFAULT 0,
    [Time] datetime NOT NULL DEFAULT GETDATE(),
    [CashierID] int NOT NULL DEFAULT 0,
    [TransactionType] smallint NOT NULL DEFAULT 0,
    [Comment] nvarchar(255) NOT NULL DEFAULT '',
    [ReasonCodeID] int NOT NULL DEFAULT 0
);
GO
CREATE TABLE [dbo].[Journal] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [StoreID] int NOT NULL DEFAULT 0,
    [BatchNumber] int NOT NULL DEFAULT 0,
    [TransactionType] smallint NOT NULL DEFAULT 0,
    [ReferenceID] int NOT NULL DEFAULT 0,
    [OrderHistoryID] int NOT NULL DEFAULT 0,
    [CashierID] int NOT NULL DEFAULT 0,
    [CustomerID] int NOT NULL DEFAULT 0,
    [ReceiptText] nvarchar(max) NULL,
    [ReceiptTextCompressed] varbinary(max) NULL,
    [Compressed] bit NOT NULL DEFAULT 0
);
GO
