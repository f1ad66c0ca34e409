-- The module's own tables (MELDADEX.POP.DB), T-SQL as SQL Server takes it: only the tables and columns
-- that the code uses.
-- Configuration: module options, typed configuration rows, document number masks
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
    [MatixLayoutCol] int NOT NULL DEFAULT 17
);
GO
-- The one options row, read by Init; the options start at their defaults.
INSERT INTO [dbo].[POP_Config] DEFAULT VALUES;
GO
-- Typed configuration rows: Type 100 holds the price-rounding rules (Data, "CEM;e0;...;e4"), Type 101 the
-- PO-to-invoice options (XML <Configuration><Options>).
CREATE TABLE [dbo].[POP_FBConfig] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Type] int NOT NULL,
    [Data] nvarchar(max) NULL
);
GO
-- Unique-number source: each number drawn inserts a row and takes its identity.
CREATE TABLE [dbo].[POP_UniqueNumber] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY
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
-- Master data: pay terms
CREATE TABLE [dbo].[POA_PayTerm] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [DBTimeStamp] timestamp,
    [Code] nvarchar(20) NOT NULL UNIQUE,
    [ExtCode] nvarchar(20) NOT NULL DEFAULT '',
    [Name] nvarchar(50) NOT NULL DEFAULT '',
    [Inactive] bit NOT NULL DEFAULT 0
);
GO
-- Master data: purchasers, ship-via, charges, units, GL accounts, requisition batches
CREATE TABLE [dbo].[POA_Purchaser] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [DBTimeStamp] timestamp,
    [LastUpdated] datetime NOT NULL DEFAULT GETDATE(),
    [Code] nvarchar(20) NOT NULL UNIQUE,
    [ExtCode] nvarchar(20) NOT NULL DEFAULT '',
    [Name] nvarchar(50) NOT NULL DEFAULT '',
    [EmailAddress] nvarchar(255) NOT NULL DEFAULT '',
    [Telephone] nvarchar(30) NOT NULL DEFAULT '',
    [Inactive] bit NOT NULL DEFAULT 0
);
GO
CREATE TABLE [dbo].[POA_ShipVia] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [DBTimeStamp] timestamp,
    [Code] nvarchar(20) NOT NULL UNIQUE,
    [ExtCode] nvarchar(20) NOT NULL DEFAULT '',
    [Name] nvarchar(50) NOT NULL DEFAULT '',
    [Inactive] bit NOT NULL DEFAULT 0
);
GO
-- TaxGroupID: ItemTax.ID, 0 = none.
CREATE TABLE [dbo].[POA_Charge] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [DBTimeStamp] timestamp,
    [LastUpdated] datetime NOT NULL DEFAULT GETDATE(),
    [Code] nvarchar(20) NOT NULL UNIQUE,
    [ExtCode] nvarchar(20) NOT NULL DEFAULT '',
    [Description] nvarchar(50) NOT NULL DEFAULT '',
    [ExtendedDescription] nvarchar(255) NOT NULL DEFAULT '',
    [TaxGroupID] int NOT NULL DEFAULT 0,
    [Priority] int NOT NULL DEFAULT 0,
    [Assignment] int NOT NULL DEFAULT 0,
    [Inactive] bit NOT NULL DEFAULT 0
);
GO
CREATE TABLE [dbo].[POA_UOM] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [DBTimeStamp] timestamp,
    [Code] nvarchar(20) NOT NULL UNIQUE,
    [ExtCode] nvarchar(20) NOT NULL DEFAULT '',
    [Name] nvarchar(50) NOT NULL DEFAULT '',
    [Inactive] bit NOT NULL DEFAULT 0
);
GO
-- AccountType: NominalAccountType, one row per type.
CREATE TABLE [dbo].[POE_Accounting] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [AccountType] int NOT NULL UNIQUE,
    [DepartmentID] int NOT NULL DEFAULT 0,
    [AccountNo] nvarchar(30) NOT NULL DEFAULT '',
    [Description] nvarchar(50) NOT NULL DEFAULT ''
);
GO
CREATE TABLE [dbo].[POH_ReqBatch] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Code] nvarchar(20) NOT NULL UNIQUE,
    [Name] nvarchar(50) NOT NULL DEFAULT '',
    [Inactive] bit NOT NULL DEFAULT 0
);
GO
-- Worksheets: requisition worksheet rows of a batch (the worksheet itself is built in memory)
CREATE TABLE [dbo].[POH_ReqWksh] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [BatchID] int NOT NULL DEFAULT 0
);
GO
-- Advanced matrix (POP_Config.AdvancedMatrix): the detail list of a dimension title (RMS ItemClass.Title1-3), in SortOrder.
CREATE TABLE [dbo].[POA_MatrixTitle] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Title] nvarchar(20) NOT NULL UNIQUE
);
GO
CREATE TABLE [dbo].[POA_MatrixDetail] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [TitleID] int NOT NULL,
    [Detail] nvarchar(20) NOT NULL DEFAULT '',
    [SortOrder] int NOT NULL DEFAULT 0
);
GO
-- Purchase data of RMS items and suppliers: ID is Item.ID / Supplier.ID (PItem and PSupplier in the DataSets).
-- UnitOfMeasure and PurchUOMID1-3 are POA_UOM IDs; PurchaseUOM is the default slot (0 = base unit, 1-3).
CREATE TABLE [dbo].[POA_Item] (
    [ID] int NOT NULL PRIMARY KEY,
    [TaxGroupID] int NOT NULL DEFAULT 0,
    [UnitOfMeasure] int NOT NULL DEFAULT 0,
    [PurchaseUOM] int NOT NULL DEFAULT 0,
    [PurchUOMID1] int NOT NULL DEFAULT 0, [PurchUOMID2] int NOT NULL DEFAULT 0, [PurchUOMID3] int NOT NULL DEFAULT 0,
    [PurchQtyUOM1] float NOT NULL DEFAULT 1, [PurchQtyUOM2] float NOT NULL DEFAULT 1, [PurchQtyUOM3] float NOT NULL DEFAULT 1
);
GO
-- Price breaks of an item with a supplier (doItem.GetPrices): UOMID 0 = base unit, CurrencyID 0 = local currency.
CREATE TABLE [dbo].[POA_ItemPrice] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [ItemID] int NOT NULL DEFAULT 0,
    [SupplierID] int NOT NULL DEFAULT 0,
    [CurrencyID] int NOT NULL DEFAULT 0,
    [UOMID] int NOT NULL DEFAULT 0,
    [MinQuantity] float NOT NULL DEFAULT 0,
    [UnitCost] money NOT NULL DEFAULT 0,
    [StartingDate] datetime NULL,
    [EndingDate] datetime NULL
);
GO
CREATE TABLE [dbo].[POA_Supplier] (
    [ID] int NOT NULL PRIMARY KEY,
    [DBTimeStamp] timestamp,
    [ExtCode] nvarchar(20) NOT NULL DEFAULT '',
    [GroupID] int NOT NULL DEFAULT 0,
    [TaxGroupID] int NOT NULL DEFAULT 0,
    [PurchaserID] int NOT NULL DEFAULT 0,
    [ShipViaID] int NOT NULL DEFAULT 0,
    [PayTermID] int NOT NULL DEFAULT 0,
    [MinOrderValue] money NOT NULL DEFAULT 0,
    [Inactive] bit NOT NULL DEFAULT 0
);
GO
CREATE TABLE [dbo].[POA_SupplierDiscount] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [DBTimeStamp] timestamp,
    [SupplierID] int NOT NULL DEFAULT 0,
    [EntryType] int NOT NULL DEFAULT 0,
    [EntryID] int NOT NULL DEFAULT 0,
    [UOMID] int NOT NULL DEFAULT 0,
    [MinQuantity] float NOT NULL DEFAULT 0,
    [StartingDate] datetime NULL,
    [EndingDate] datetime NULL,
    [Discount] float NOT NULL DEFAULT 0
);
GO
-- Orders (DataSet "PurchOrder": Order, OrderEntry, SerialEntry). RmsID: PurchaseOrder.ID / PurchaseOrderEntry.ID.
-- LineType 0 item, 1 charge; EntryType 3 = charge line (EntryID = POA_Charge.ID).
CREATE TABLE [dbo].[POD_Order] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [DBTimeStamp] timestamp,
    [StoreID] int NOT NULL DEFAULT 0,
    [LinkID] int NOT NULL DEFAULT 0,
    [RmsID] int NOT NULL DEFAULT 0,
    [LastUpdated] datetime NOT NULL DEFAULT GETDATE(),
    [DocType] int NOT NULL DEFAULT 0,
    [DocSource] int NOT NULL DEFAULT 0,
    [DocOption] int NOT NULL DEFAULT 0,
    [Number] nvarchar(30) NOT NULL DEFAULT '',
    [Status] int NOT NULL DEFAULT 0,
    [DelStatus] int NOT NULL DEFAULT 0,
    [InvStatus] int NOT NULL DEFAULT 0,
    [AllocationID] int NOT NULL DEFAULT 0,
    [POType] int NOT NULL DEFAULT 0,
    [SupplierID] int NOT NULL DEFAULT 0,
    [SupplierTaxID] int NOT NULL DEFAULT 0,
    [DateCreated] datetime NOT NULL DEFAULT GETDATE(),
    [OrderDate] datetime NOT NULL DEFAULT GETDATE(),
    [RequiredDate] datetime NOT NULL DEFAULT GETDATE(),
    [DatePlaced] datetime NULL,
    [LocationType] int NOT NULL DEFAULT 0,
    [LocationID] int NOT NULL DEFAULT 0,
    [Reference] nvarchar(50) NOT NULL DEFAULT '',
    [AddrTo] nvarchar(255) NOT NULL DEFAULT '',
    [ShipToID] int NOT NULL DEFAULT 0,
    [ShipTo] nvarchar(255) NOT NULL DEFAULT '',
    [PurchaserID] int NOT NULL DEFAULT 0,
    [Requisitioner] nvarchar(50) NOT NULL DEFAULT '',
    [ShipViaID] int NOT NULL DEFAULT 0,
    [FOBPoint] nvarchar(50) NOT NULL DEFAULT '',
    [Freight] nvarchar(50) NOT NULL DEFAULT '',
    [PayTermID] int NOT NULL DEFAULT 0,
    [CurrencyID] int NOT NULL DEFAULT 0,
    [ExchangeRate] float NOT NULL DEFAULT 1,
    [InvDiscMode] int NOT NULL DEFAULT 0,
    [InvDiscValue] float NOT NULL DEFAULT 0,
    [Comment] nvarchar(255) NOT NULL DEFAULT '',
    [ExternalDocNo] nvarchar(50) NOT NULL DEFAULT '',
    [SupplierDocNo] nvarchar(50) NOT NULL DEFAULT '',
    [SupplierDelNo] nvarchar(50) NOT NULL DEFAULT '',
    [SupplierDelDate] datetime NULL,
    [SupplierInvNo] nvarchar(50) NOT NULL DEFAULT '',
    [SupplierInvDate] datetime NULL,
    [SupplierInvAmt] money NOT NULL DEFAULT 0,
    [PostingComment] nvarchar(255) NOT NULL DEFAULT '',
    [TotalAmount] money NOT NULL DEFAULT 0,
    [TotalTax] money NOT NULL DEFAULT 0,
    [OtherStoreID] int NOT NULL DEFAULT 0,
    [ViewLocalCurrency] bit NULL,
    [SyncGuid] uniqueidentifier NULL
);
GO
CREATE TABLE [dbo].[POD_OrderEntry] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [OrderID] int NOT NULL,
    [LineType] int NOT NULL,
    [DBTimeStamp] timestamp,
    [StoreID] int NOT NULL DEFAULT 0,
    [LinkID] int NOT NULL DEFAULT 0,
    [RmsID] int NOT NULL DEFAULT 0,
    [LastUpdated] datetime NOT NULL DEFAULT GETDATE(),
    [LineNumber] int NOT NULL DEFAULT 0,
    [DepartmentID] int NOT NULL DEFAULT 0,
    [CategoryID] int NOT NULL DEFAULT 0,
    [EntryType] int NOT NULL DEFAULT 0,
    [EntryID] int NOT NULL DEFAULT 0,
    [ItemType] smallint NOT NULL DEFAULT 0,
    [OrderNumber] nvarchar(25) NOT NULL DEFAULT '',
    [Description] nvarchar(100) NOT NULL DEFAULT '',
    [UOMID] int NOT NULL DEFAULT 0,
    [Quantity] float NOT NULL DEFAULT 0,
    [QtyReceived] float NOT NULL DEFAULT 0,
    [QtyToReceive] float NOT NULL DEFAULT 0,
    [QtyInvoiced] float NOT NULL DEFAULT 0,
    [QtyToInvoice] float NOT NULL DEFAULT 0,
    [QtyPerUOM] float NOT NULL DEFAULT 1,
    [MPQ] float NULL,
    [UnitCost] money NOT NULL DEFAULT 0,
    [UnitAmount] money NOT NULL DEFAULT 0,
    [LineDiscRate] float NOT NULL DEFAULT 0,
    [BIDPrice] bit NOT NULL DEFAULT 0,
    [UnitCostRMS] money NOT NULL DEFAULT 0,
    [ExtendedCost] money NOT NULL DEFAULT 0,
    [ItemTaxID] int NOT NULL DEFAULT 0,
    [TaxRate] float NOT NULL DEFAULT 0,
    [LinkedEntryID] int NOT NULL DEFAULT 0,
    [ParentEntryID] int NULL,
    [InventoryOfflineID] int NOT NULL DEFAULT 0,
    [Comment] nvarchar(255) NOT NULL DEFAULT '',
    [NewPrice] float NULL,
    [SyncGuid] uniqueidentifier NULL
);
GO
-- EntryID: POD_OrderEntry.ID; SerialID: RMS Serial.ID.
CREATE TABLE [dbo].[POD_OrderSerial] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [EntryID] int NOT NULL,
    [SerialID] int NOT NULL DEFAULT 0,
    [StoreID] int NOT NULL DEFAULT 0,
    [SerialNumber1] nvarchar(30) NOT NULL DEFAULT '',
    [SerialNumber2] nvarchar(30) NOT NULL DEFAULT '',
    [SerialNumber3] nvarchar(30) NOT NULL DEFAULT '',
    [InventoryOfflineID] int NOT NULL DEFAULT 0,
    [DateCreated] datetime NULL,
    [DBTimeStamp] timestamp
);
GO
-- RMS PurchaseOrder.LastUpdated as last taken over by the module.
CREATE TABLE [dbo].[POD_OrderUpdateHistory] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [RmsID] int NOT NULL DEFAULT 0,
    [LastUpdated] datetime NOT NULL DEFAULT GETDATE()
);
GO
-- Receipts (DataSet "PurchReceipt": Receipt, ReceiptEntry, SerialEntry)
CREATE TABLE [dbo].[POD_Receipt] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [DBTimeStamp] timestamp,
    [StoreID] int NOT NULL DEFAULT 0,
    [LinkID] int NOT NULL DEFAULT 0,
    [DocType] int NOT NULL DEFAULT 0,
    [DocOption] int NOT NULL DEFAULT 0,
    [Number] nvarchar(30) NOT NULL DEFAULT '',
    [Status] int NOT NULL DEFAULT 0,
    [OrderID] int NOT NULL DEFAULT 0,
    [OrderNo] int NOT NULL DEFAULT 0,
    [SupplierID] int NOT NULL DEFAULT 0,
    [UserID] int NOT NULL DEFAULT 0,
    [DatePosted] datetime NOT NULL DEFAULT GETDATE(),
    [OrderDate] datetime NOT NULL DEFAULT GETDATE(),
    [RequiredDate] datetime NOT NULL DEFAULT GETDATE(),
    [LocationType] int NOT NULL DEFAULT 0,
    [LocationID] int NOT NULL DEFAULT 0,
    [Reference] nvarchar(50) NOT NULL DEFAULT '',
    [AddrTo] nvarchar(255) NOT NULL DEFAULT '',
    [ShipTo] nvarchar(255) NOT NULL DEFAULT '',
    [PurchaserID] int NOT NULL DEFAULT 0,
    [Requisitioner] nvarchar(50) NOT NULL DEFAULT '',
    [ShipViaID] int NOT NULL DEFAULT 0,
    [FOBPoint] nvarchar(50) NOT NULL DEFAULT '',
    [Freight] nvarchar(50) NOT NULL DEFAULT '',
    [CurrencyID] int NOT NULL DEFAULT 0,
    [ExchangeRate] float NOT NULL DEFAULT 1,
    [InvDiscValue] float NOT NULL DEFAULT 0,
    [ExternalDocNo] nvarchar(50) NOT NULL DEFAULT '',
    [SupplierDocNo] nvarchar(50) NOT NULL DEFAULT '',
    [SupplierDelNo] nvarchar(50) NOT NULL DEFAULT '',
    [SupplierDelDate] datetime NULL,
    [PostingComment] nvarchar(255) NOT NULL DEFAULT '',
    [TotalAmount] money NOT NULL DEFAULT 0,
    [Comment] nvarchar(255) NOT NULL DEFAULT '',
    [TotalTax] money NOT NULL DEFAULT 0,
    [SyncGuid] uniqueidentifier NULL
);
GO
CREATE TABLE [dbo].[POD_ReceiptEntry] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [ReceiptID] int NOT NULL,
    [DBTimeStamp] timestamp,
    [StoreID] int NOT NULL DEFAULT 0,
    [LinkID] int NOT NULL DEFAULT 0,
    [LineNumber] int NOT NULL DEFAULT 0,
    [EntryType] int NOT NULL DEFAULT 0,
    [EntryID] int NOT NULL DEFAULT 0,
    [ItemType] smallint NOT NULL DEFAULT 0,
    [OrderNumber] nvarchar(25) NOT NULL DEFAULT '',
    [Description] nvarchar(100) NOT NULL DEFAULT '',
    [UOMID] int NOT NULL DEFAULT 0,
    [Quantity] float NOT NULL DEFAULT 0,
    [QtyInvoiced] float NOT NULL DEFAULT 0,
    [QtyPerUOM] float NOT NULL DEFAULT 1,
    [UnitCost] money NOT NULL DEFAULT 0,
    [LineDiscRate] float NOT NULL DEFAULT 0,
    [BIDPrice] bit NOT NULL DEFAULT 0,
    [ExtendedCost] money NOT NULL DEFAULT 0,
    [UnitCostRMS] money NOT NULL DEFAULT 0,
    [UnitCostInv] money NOT NULL DEFAULT 0,
    [ItemTaxID] int NOT NULL DEFAULT 0,
    [OrderEntryID] int NOT NULL DEFAULT 0,
    [InventoryOfflineID] int NOT NULL DEFAULT 0,
    [Comment] nvarchar(255) NOT NULL DEFAULT '',
    [Correction] bit NOT NULL DEFAULT 0,
    [TaxRate] float NULL,
    [SyncGuid] uniqueidentifier NULL
);
GO
-- EntryID: POD_ReceiptEntry.ID; SerialID: RMS Serial.ID.
CREATE TABLE [dbo].[POD_ReceiptSerial] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [EntryID] int NOT NULL,
    [SerialID] int NOT NULL DEFAULT 0,
    [StoreID] int NOT NULL DEFAULT 0,
    [SerialNumber1] nvarchar(30) NOT NULL DEFAULT '',
    [SerialNumber2] nvarchar(30) NOT NULL DEFAULT '',
    [SerialNumber3] nvarchar(30) NOT NULL DEFAULT '',
    [InventoryOfflineID] int NOT NULL DEFAULT 0,
    [DateCreated] datetime NULL,
    [DBTimeStamp] timestamp
);
GO
-- Invoices and credit notes (DataSet "PurchInvoice": Invoice, InvoiceEntry, TaxEntry)
CREATE TABLE [dbo].[POD_Invoice] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [StoreID] int NOT NULL DEFAULT 0,
    [DBTimeStamp] timestamp,
    [LastUpdated] datetime NOT NULL DEFAULT GETDATE(),
    [DocType] int NOT NULL DEFAULT 0,
    [DocOption] int NOT NULL DEFAULT 0,
    [Number] nvarchar(30) NOT NULL DEFAULT '',
    [Status] int NOT NULL DEFAULT 0,
    [OrderID] int NOT NULL DEFAULT 0,
    [OrderNo] int NOT NULL DEFAULT 0,
    [SupplierID] int NOT NULL DEFAULT 0,
    [SupplierTaxID] int NOT NULL DEFAULT 0,
    [UserID] int NOT NULL DEFAULT 0,
    [DateCreated] datetime NOT NULL DEFAULT GETDATE(),
    [DatePosted] datetime NOT NULL DEFAULT GETDATE(),
    [Reference] nvarchar(50) NOT NULL DEFAULT '',
    [AddrTo] nvarchar(255) NOT NULL DEFAULT '',
    [ShipTo] nvarchar(255) NOT NULL DEFAULT '',
    [PurchaserID] int NOT NULL DEFAULT 0,
    [PayTermID] int NOT NULL DEFAULT 0,
    [CurrencyID] int NOT NULL DEFAULT 0,
    [ExchangeRate] float NOT NULL DEFAULT 1,
    [InvDiscMode] int NOT NULL DEFAULT 0,
    [InvDiscValue] float NOT NULL DEFAULT 0,
    [ExternalDocNo] nvarchar(50) NOT NULL DEFAULT '',
    [SupplierInvNo] nvarchar(50) NOT NULL DEFAULT '',
    [SupplierInvDate] datetime NOT NULL DEFAULT GETDATE(),
    [SupplierInvAmt] money NOT NULL DEFAULT 0,
    [Comment] nvarchar(255) NOT NULL DEFAULT '',
    [TotalAmount] money NOT NULL DEFAULT 0,
    [TotalTax] money NOT NULL DEFAULT 0,
    [SyncGuid] uniqueidentifier NULL DEFAULT NEWID()
);
GO
CREATE TABLE [dbo].[POD_InvoiceEntry] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [StoreID] int NOT NULL DEFAULT 0,
    [InvoiceID] int NOT NULL,
    [LineType] int NOT NULL,
    [DBTimeStamp] timestamp,
    [LastUpdated] datetime NOT NULL DEFAULT GETDATE(),
    [LineNumber] int NOT NULL DEFAULT 0,
    [EntryType] int NOT NULL DEFAULT 0,
    [EntryID] int NOT NULL DEFAULT 0,
    [ItemType] smallint NOT NULL DEFAULT 0,
    [OrderNumber] nvarchar(25) NOT NULL DEFAULT '',
    [Description] nvarchar(100) NOT NULL DEFAULT '',
    [UOMID] int NOT NULL DEFAULT 0,
    [Quantity] float NOT NULL DEFAULT 0,
    [QtyPerUOM] float NOT NULL DEFAULT 1,
    [UnitCost] money NOT NULL DEFAULT 0,
    [LineDiscRate] float NOT NULL DEFAULT 0,
    [BIDPrice] bit NOT NULL DEFAULT 0,
    [UnitCharge] money NOT NULL DEFAULT 0,
    [UnitCostRMS] money NOT NULL DEFAULT 0,
    [UnitCostInv] money NOT NULL DEFAULT 0,
    [ExtendedCost] money NOT NULL DEFAULT 0,
    [ItemTaxID] int NOT NULL DEFAULT 0,
    [OrderType] int NOT NULL DEFAULT 0,
    [OrderID] int NOT NULL DEFAULT 0,
    [OrderEntryID] int NOT NULL DEFAULT 0,
    [ReceiptID] int NOT NULL DEFAULT 0,
    [ReceiptEntryID] int NOT NULL DEFAULT 0,
    [InvoiceEntryID] int NOT NULL DEFAULT 0,
    [Comment] nvarchar(255) NOT NULL DEFAULT ''
);
GO
CREATE TABLE [dbo].[POD_InvoiceTax] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [InvoiceID] int NOT NULL,
    [TaxID] int NOT NULL DEFAULT 0,
    [DBTimeStamp] timestamp,
    [TaxAmount] money NOT NULL DEFAULT 0,
    [TaxBaseAmt] money NOT NULL DEFAULT 0,
    [Modified] bit NOT NULL DEFAULT 0,
    UNIQUE ([InvoiceID], [TaxID])
);
GO
-- Finance export of posted invoices (recFinInvoice, recFinInvoiceDetail, recFinInvoiceTax); ID: POD_Invoice.ID.
CREATE TABLE [dbo].[POE_Invoice] (
    [ID] int NOT NULL PRIMARY KEY,
    [Status] int NOT NULL DEFAULT 0,
    [DocType] int NOT NULL DEFAULT 0,
    [DocDate] datetime NOT NULL DEFAULT GETDATE(),
    [Number] nvarchar(30) NOT NULL DEFAULT '',
    [Reference] nvarchar(50) NOT NULL DEFAULT '',
    [Description] nvarchar(255) NOT NULL DEFAULT '',
    [SupplierNo] nvarchar(20) NOT NULL DEFAULT '',
    [SupplierInvNo] nvarchar(50) NOT NULL DEFAULT '',
    [SupplierInvDate] datetime NOT NULL DEFAULT GETDATE(),
    [PayTermCode] nvarchar(20) NOT NULL DEFAULT '',
    [CurrencyCode] nvarchar(3) NOT NULL DEFAULT '',
    [ExchangeRate] float NOT NULL DEFAULT 1,
    [SupplierAmount] money NOT NULL DEFAULT 0,
    [TaxAmount] money NOT NULL DEFAULT 0,
    [FreightAmount] money NOT NULL DEFAULT 0,
    [PurchaseAmount] money NOT NULL DEFAULT 0,
    [DiscountAmount] money NOT NULL DEFAULT 0
);
GO
-- DetailID: NominalAccountType; AccountType: FinAccountType.
CREATE TABLE [dbo].[POE_InvoiceDetail] (
    [ID] int NOT NULL,
    [DetailID] int NOT NULL,
    [AccountType] int NOT NULL DEFAULT 0,
    [AccountNo] nvarchar(30) NOT NULL DEFAULT '',
    [DebitAmount] money NOT NULL DEFAULT 0,
    [CreditAmount] money NOT NULL DEFAULT 0,
    PRIMARY KEY ([ID], [DetailID])
);
GO
CREATE TABLE [dbo].[POE_InvoiceTax] (
    [ID] int NOT NULL,
    [TaxID] int NOT NULL,
    [Code] nvarchar(4) NOT NULL DEFAULT '',
    [TaxBaseAmt] money NOT NULL DEFAULT 0,
    [TaxAmount] money NOT NULL DEFAULT 0,
    PRIMARY KEY ([ID], [TaxID])
);
GO
-- Configuration: item update wizard grid layout per user (UserID 0 = default), unit-dose add-on options
CREATE TABLE [dbo].[POP_ItemWzdLayout] (
    [UserID] int NOT NULL PRIMARY KEY,
    [Layout] nvarchar(max) NOT NULL DEFAULT ''
);
GO
-- One row, the back-office options: XML <Configuration><Options> (buy-back, credit, mask, rounding).
CREATE TABLE [dbo].[RRBB_Configuration] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Options] nvarchar(max) NOT NULL DEFAULT ''
);
GO
-- One row, the unit-dose options: XML <Configuration><GlobalOptions> (EnableUnidose ...).
CREATE TABLE [dbo].[RRUD_Configuration] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Options] nvarchar(max) NOT NULL DEFAULT ''
);
GO
