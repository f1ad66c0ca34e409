/*
 * Reads and writes rows of an RMS store database through ADO.NET for one SessionRMS. DataAccess
 * creates three helpers (RecordAccess, DOAccess, GWAccess), each holding a reference back to it so
 * they can reach the session's connection string. RecordAccess maps single rows into rec* objects
 * and returns an empty record, or null for a cashier, when nothing matches. GWAccess serves lists
 * and serial checks, and DOAccess exposes the GMROI, item and offline-inventory command objects.
 * Reads mostly take a caller's SqlConnection that SqlDataAdapter opens and closes if it is closed,
 * while writes take a SqlTransaction and run on its connection, so the caller opens, begins and
 * commits.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using MELDADEX.APP.Core.Shared.Contracts;
using MELDADEX.RMSPOP.Common;

namespace MELDADEX.RMSPOP.DB {
    /// <summary>Data access to the RMS host database (BusinessRule.DbRms).</summary>
    public class DataAccess {
        /// <summary>
        /// Supplies the connection string for every method that works without a caller's
        /// connection, such as GetCashier, GetCustomer and the null-connection paths of GetLookup
        /// and GetItemClass.
        /// </summary>
        private readonly SessionRMS session;
        private readonly RecordAccess record;
        private readonly DOAccess dataObjects;
        private readonly GWAccess gateway;

        /// <summary>
        /// The session is assigned before the helpers are built. The helpers only keep this owner
        /// and read Session when a method runs, not when they are constructed.
        /// </summary>
        public DataAccess(SessionRMS session) {
            this.session = session;
            this.record = new RecordAccess(this);
            this.dataObjects = new DOAccess(this);
            this.gateway = new GWAccess(this);
        }

        public SessionRMS Session {
            get { return session; }
        }

        public RecordAccess Record {
            get { return record; }
        }

        /// <summary>
        /// DO and GW return the same helper instances for the life of this DataAccess, so command
        /// objects are shared by every caller of it.
        /// </summary>
        public DOAccess DO {
            get { return dataObjects; }
        }

        public GWAccess GW {
            get { return gateway; }
        }

        /// <summary>True when the database holds a table of that name.</summary>
        public static bool TableExists(string connectionString, string tableName) {
            // Runs on the connection string rather than a caller's connection.
            // INFORMATION_SCHEMA.TABLES also lists views and matches the name in every schema, so
            // a view of that name, or the same name in two schemas, still makes the count above 0.
            object count = SqlHelper.ExecuteScalar(connectionString, CommandType.Text,
                "SELECT COUNT(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME=@name",
                new SqlParameter("@name", tableName));
            return Convert.ToInt32(count) > 0;
        }

        /// <summary>The number of rows of table, other than the row ownId, whose column holds code.</summary>
        public int CheckTableCode(string table, string column, object code, SqlConnection cn, SqlTransaction tr, int ownId) {
            // Runs inside the caller's transaction, so it sees that transaction's uncommitted
            // rows; cn must already be open. For example, editing row 7 to code "A1" while row 12
            // holds "A1" returns 1, and 0 means the code is free.
            SqlCommand cmd = new SqlCommand("SELECT COUNT(*) FROM [" + table + "] WHERE [" + column + "] = @Code AND [ID] <> @ID", cn, tr);
            // Enum codes are sent as their integer value, so a column that stores the enum's
            // number is compared against that number.
            cmd.Parameters.AddWithValue("@Code", code is Enum ? Convert.ToInt32(code) : code);
            cmd.Parameters.AddWithValue("@ID", ownId);
            return Convert.ToInt32(cmd.ExecuteScalar());
        }

        /// <summary>True when no row of table (within filter) refers to id in any of columns.</summary>
        public bool TestRelation(SqlConnection cn, string table, string filter, int id, params string[] columns) {
            // Columns are joined into one OR group; for columns "A","B" the text is WHERE ([A] =
            // @ID OR [B] = @ID), then " AND " plus the raw filter. At least one column is needed,
            // because an empty list yields an empty bracketed name. cn must be open.
            SqlCommand cmd = new SqlCommand("SELECT COUNT(*) FROM [" + table + "] WHERE ([" + string.Join("] = @ID OR [", columns) + "] = @ID)"
                + (string.IsNullOrEmpty(filter) ? "" : " AND " + filter), cn);
            cmd.Parameters.AddWithValue("@ID", id);
            // True means the id is unreferenced, so a count of 0 is the answer that allows, for
            // instance, deleting the row.
            return Convert.ToInt32(cmd.ExecuteScalar()) == 0;
        }

        /// <summary>Single RMS rows as records; keyed lookups take a mode (0 = by ID, else by code).</summary>
        public class RecordAccess {
            /// <summary>
            /// Used only to reach Session.ConnectionString for lookups that open their own
            /// connection.
            /// </summary>
            private readonly DataAccess owner;

            internal RecordAccess(DataAccess owner) {
                this.owner = owner;
            }

            /// <summary>
            /// The LEFT JOINs keep an item that has no department or category. Its code and name
            /// columns then come back as DBNull, which ReadItem turns into empty strings.
            /// </summary>
            private const string ItemSelect = @"SELECT I.[ID], I.[ItemLookupCode], I.[Description], I.[ItemType], I.[ReorderPoint], I.[RestockLevel],
                I.[Quantity], I.[QuantityCommitted], I.[Weight], I.[Price], I.[Cost], I.[DepartmentID], D.[Code] AS DepartmentCode,
                D.[Name] AS DepartmentName, I.[CategoryID], C.[Code] AS CategoryCode, C.[Name] AS CategoryName, I.[SupplierID],
                I.[TaxID], I.[Inactive], I.[DoNotOrder], I.[SerialNumberCount]
                FROM [Item] I LEFT JOIN [Department] D ON D.[ID] = I.[DepartmentID] LEFT JOIN [Category] C ON C.[ID] = I.[CategoryID]";

            /// <summary>The item of that ID (inactive ones too when inactive is true); ID 0 when not found.</summary>
            public recItem GetItem(int id, bool inactive, SqlConnection cn) {
                // The @Inactive = 1 OR Inactive = 0 test returns every item when inactive is true
                // and only active items when it is false.
                SqlCommand cmd = new SqlCommand(ItemSelect + " WHERE I.[ID] = @ID AND (@Inactive = 1 OR I.[Inactive] = 0)", cn);
                cmd.Parameters.AddWithValue("@ID", id);
                cmd.Parameters.AddWithValue("@Inactive", inactive);
                return ReadItem(cmd);
            }

            /// <summary>The item of that lookup code (inactive ones too when inactive is true); ID 0 when not found.</summary>
            public recItem GetItem(string itemLookupCode, bool inactive, SqlConnection cn) {
                // Lookup codes are not forced unique by this query. When several rows match,
                // ReadItem keeps the first row returned and no ORDER BY fixes which one that is.
                SqlCommand cmd = new SqlCommand(ItemSelect + " WHERE I.[ItemLookupCode] = @Code AND (@Inactive = 1 OR I.[Inactive] = 0)", cn);
                cmd.Parameters.AddWithValue("@Code", itemLookupCode);
                cmd.Parameters.AddWithValue("@Inactive", inactive);
                return ReadItem(cmd);
            }

            /// <summary>The number of items with that lookup code (inactive ones counted when inactive is true).</summary>
            public int GetItemCount(string itemLookupCode, bool inactive, SqlConnection cn) {
                // A result above 1 means GetItem by this code would pick one of several rows. This
                // runs through SqlHelper on the caller's connection.
                return Convert.ToInt32(SqlHelper.ExecuteScalar(cn, CommandType.Text,
                    "SELECT COUNT(*) FROM [Item] WHERE [ItemLookupCode] = @Code AND (@Inactive = 1 OR [Inactive] = 0)",
                    new SqlParameter("@Code", itemLookupCode), new SqlParameter("@Inactive", inactive)));
            }

            /// <summary>The supplier by ID (mode 0) or by code (any other mode); ID 0 when not found.</summary>
            public recSupplier GetSupplier(object key, int mode, SqlConnection cn) {
                // Mode selects the column, and the key is converted to match it: an int for ID and
                // a string for Code. In mode 0, a key that is not numeric makes Convert.ToInt32
                // throw.
                SqlCommand cmd = new SqlCommand(mode == 0 ? "SELECT * FROM [Supplier] WHERE [ID] = @Key" : "SELECT * FROM [Supplier] WHERE [Code] = @Key", cn);
                cmd.Parameters.AddWithValue("@Key", mode == 0 ? (object)Convert.ToInt32(key) : Convert.ToString(key));
                DataTable dt = new DataTable();
                // Fill opens a closed connection and closes it again afterwards. It leaves an
                // already open connection open.
                new SqlDataAdapter(cmd).Fill(dt);

                recSupplier rec = new recSupplier();
                if (dt.Rows.Count > 0) {
                    DataRow row = dt.Rows[0];
                    // Direct casts expect non-null columns of the exact SQL type; a DBNull value
                    // here throws InvalidCastException. Database column names such as SupplierName
                    // and PhoneNumber map onto the record's shorter names.
                    rec.ID = (int)row["ID"];
                    rec.Code = (string)row["Code"];
                    rec.Name = (string)row["SupplierName"];
                    rec.Contact = (string)row["ContactName"];
                    rec.Address.Address1 = (string)row["Address1"];
                    rec.Address.Address2 = (string)row["Address2"];
                    rec.Address.City = (string)row["City"];
                    rec.Address.State = (string)row["State"];
                    rec.Address.Zip = (string)row["Zip"];
                    rec.Address.Country = (string)row["Country"];
                    rec.Address.Phone = (string)row["PhoneNumber"];
                    rec.Address.Fax = (string)row["FaxNumber"];
                    rec.AccountNumber = (string)row["AccountNumber"];
                    rec.TaxNumber = (string)row["TaxNumber"];
                    rec.CurrencyID = (int)row["CurrencyID"];
                    rec.Terms = (string)row["Terms"];
                    rec.Email = (string)row["EmailAddress"];
                    rec.WebPage = (string)row["WebPageAddress"];
                }
                return rec;
            }

            /// <summary>The cashier of that ID, or null.</summary>
            public recCashier GetCashier(int id) {
                // Opens its own connection from the session, so it never joins a caller's
                // transaction. Unlike the other lookups it returns null, not an empty record, when
                // the ID is missing.
                DataSet ds = SqlHelper.ExecuteDataset(owner.Session.ConnectionString, CommandType.Text,
                    "SELECT * FROM [Cashier] WHERE [ID] = @ID", new SqlParameter("@ID", id));
                if (ds.Tables[0].Rows.Count == 0)
                    return null;

                DataRow row = ds.Tables[0].Rows[0];
                recCashier rec = new recCashier();
                rec.ID = (int)row["ID"];
                rec.Number = (string)row["Number"];
                rec.Name = (string)row["Name"];
                // A smallint column comes back boxed as short and can only be unboxed as short.
                // Likewise MaxOverShortPercent is a float column, read as double.
                rec.SecurityLevel = (short)row["SecurityLevel"];
                rec.Privileges = (int)row["Privileges"];
                rec.Telephone = (string)row["Telephone"];
                rec.EmailAddress = (string)row["EmailAddress"];
                rec.OverShortLimitType = (short)row["OverShortLimitType"];
                rec.MaxOverShortAmount = (decimal)row["MaxOverShortAmount"];
                rec.MaxOverShortPercent = (double)row["MaxOverShortPercent"];
                rec.ManagerRoleID = (int)row["ManagerRoleID"];
                rec.POSRoleID = (int)row["POSRoleID"];
                return rec;
            }

            /// <summary>Fills the item from the command's first row; the adapter opens and closes a closed connection.</summary>
            private static recItem ReadItem(SqlCommand cmd) {
                // Shared by both GetItem overloads. Only the first row is read, and a missing item
                // leaves the record at its defaults.
                DataTable dt = new DataTable();
                new SqlDataAdapter(cmd).Fill(dt);

                recItem rec = new recItem();
                if (dt.Rows.Count > 0) {
                    DataRow row = dt.Rows[0];
                    rec.ID = (int)row["ID"];
                    rec.ItemLookupCode = (string)row["ItemLookupCode"];
                    rec.Description = (string)row["Description"];
                    // The smallint is unboxed as short first and then converted to the enum.
                    // Unboxing straight to ItemType would depend on the enum's underlying type.
                    rec.ItemType = (ItemType)(short)row["ItemType"];
                    rec.ReorderPoint = (double)row["ReorderPoint"];
                    rec.RestockLevel = (double)row["RestockLevel"];
                    rec.Quantity = (double)row["Quantity"];
                    rec.QuantityCommitted = (double)row["QuantityCommitted"];
                    rec.Weight = (double)row["Weight"];
                    rec.Price = (decimal)row["Price"];
                    rec.Cost = (decimal)row["Cost"];
                    rec.DepartmentID = (int)row["DepartmentID"];
                    // Convert.ToString maps the DBNull from a missing department or category to an
                    // empty string, where a cast would throw.
                    rec.DepartmentCode = Convert.ToString(row["DepartmentCode"]);
                    rec.DepartmentName = Convert.ToString(row["DepartmentName"]);
                    rec.CategoryID = (int)row["CategoryID"];
                    rec.CategoryCode = Convert.ToString(row["CategoryCode"]);
                    rec.CategoryName = Convert.ToString(row["CategoryName"]);
                    rec.SupplierID = (int)row["SupplierID"];
                    rec.TaxID = (int)row["TaxID"];
                    rec.Inactive = (bool)row["Inactive"];
                    rec.DoNotOrder = (bool)row["DoNotOrder"];
                    rec.SerialNumberCount = (int)row["SerialNumberCount"];
                }
                return rec;
            }

            /// <summary>The department by ID (mode 0) or by code (any other mode); ID 0 when not found.</summary>
            public recLookup GetDepartment(object key, int mode, SqlConnection cn) {
                // Department and Category share the ID, Code and Name shape, so both go through
                // GetLookup with only the table name changing.
                return GetLookup("Department", key, mode, cn);
            }

            /// <summary>The category by ID (mode 0) or by code (any other mode); ID 0 when not found.</summary>
            public recLookup GetCategory(object key, int mode, SqlConnection cn) {
                return GetLookup("Category", key, mode, cn);
            }

            /// <summary>ID, Code and Name of a row of table; a null connection reads on one of the session's own.</summary>
            private recLookup GetLookup(string table, object key, int mode, SqlConnection cn) {
                // The table name is placed in brackets inside the SQL. A null cn gets a new
                // session connection that the adapter opens and closes around Fill.
                SqlCommand cmd = new SqlCommand("SELECT [ID], [Code], [Name] FROM [" + table + "] WHERE " + (mode == 0 ? "[ID]" : "[Code]") + " = @Key",
                    cn ?? new SqlConnection(owner.Session.ConnectionString));
                cmd.Parameters.AddWithValue("@Key", mode == 0 ? (object)Convert.ToInt32(key) : Convert.ToString(key));
                DataTable dt = new DataTable();
                new SqlDataAdapter(cmd).Fill(dt);
                // When nothing is found, Code and Name are null rather than empty strings.
                return dt.Rows.Count == 0 ? new recLookup(0, null, null) : new recLookup((int)dt.Rows[0]["ID"], (string)dt.Rows[0]["Code"], (string)dt.Rows[0]["Name"]);
            }

            /// <summary>The customer by ID (mode 0) or by account number (any other mode), with its primary shipping
            /// address or else its first one; ID 0 when not found.</summary>
            public recCustomer GetCustomer(object key, int mode) {
                // Mode 0 matches on ID and any other mode on AccountNumber. Both queries run on a
                // fresh session connection through SqlHelper.
                DataSet ds = SqlHelper.ExecuteDataset(owner.Session.ConnectionString, CommandType.Text,
                    "SELECT * FROM [Customer] WHERE " + (mode == 0 ? "[ID] = @Key" : "[AccountNumber] = @Key"),
                    new SqlParameter("@Key", mode == 0 ? (object)Convert.ToInt32(key) : Convert.ToString(key)));
                recCustomer rec = new recCustomer();
                if (ds.Tables[0].Rows.Count == 0)
                    return rec;
                DataRow row = ds.Tables[0].Rows[0];
                rec.ID = (int)row["ID"];
                rec.Code = (string)row["AccountNumber"];
                // Spaces around a missing part are trimmed: FirstName "" and LastName "Smith" give
                // "Smith", not " Smith".
                string person = ((string)row["FirstName"] + " " + (string)row["LastName"]).Trim();
                // A non-empty Company wins over the person's name.
                rec.Name = ((string)row["Company"]).Length > 0 ? (string)row["Company"] : person;
                rec.Address = ReadAddress(row, "Address");
                // Sorts the primary ShipTo first and then by lowest ID. With ShipTo IDs 4 and 9
                // and PrimaryShipToID 9 it picks 9; with PrimaryShipToID matching neither, it
                // picks 4.
                ds = SqlHelper.ExecuteDataset(owner.Session.ConnectionString, CommandType.Text,
                    "SELECT TOP 1 * FROM [ShipTo] WHERE [CustomerID] = @ID ORDER BY CASE WHEN [ID] = @Primary THEN 0 ELSE 1 END, [ID]",
                    new SqlParameter("@ID", rec.ID), new SqlParameter("@Primary", (int)row["PrimaryShipToID"]));
                if (ds.Tables[0].Rows.Count > 0)
                    rec.firstShippingAddress = ReadShipTo(ds.Tables[0].Rows[0], (int)row["PrimaryShipToID"]);
                return rec;
            }

            /// <summary>The ShipTo row of that ID; ID 0 when not found.</summary>
            public recShippingAddress GetShippingAddressById(int id) {
                // The LEFT JOIN still finds a ShipTo row whose customer is gone. Its
                // PrimaryShipToID is then DBNull, which becomes 0, so Setprimary ends up 0.
                DataSet ds = SqlHelper.ExecuteDataset(owner.Session.ConnectionString, CommandType.Text,
                    "SELECT S.*, C.[PrimaryShipToID] FROM [ShipTo] S LEFT JOIN [Customer] C ON C.[ID] = S.[CustomerID] WHERE S.[ID] = @ID",
                    new SqlParameter("@ID", id));
                if (ds.Tables[0].Rows.Count == 0)
                    return new recShippingAddress();
                DataRow row = ds.Tables[0].Rows[0];
                return ReadShipTo(row, row["PrimaryShipToID"] is DBNull ? 0 : (int)row["PrimaryShipToID"]);
            }

            /// <summary>
            /// Prefers Company over Name for the display name. Setprimary is 1 only when the row's
            /// ID equals primaryId.
            /// </summary>
            private static recShippingAddress ReadShipTo(DataRow row, int primaryId) {
                string name = (string)row["Company"];
                return new recShippingAddress {
                    ID = (int)row["ID"],
                    Name = name.Length > 0 ? name : (string)row["Name"],
                    rAddress = ReadAddress(row, "Address"),
                    Setprimary = (int)row["ID"] == primaryId ? 1 : 0
                };
            }

            /// <summary>An RMS address: first line in the named column, then Address2, City, State, Zip, Country, PhoneNumber, FaxNumber.</summary>
            private static recAddress ReadAddress(DataRow row, string firstLine) {
                // Only the first address line's column is named by the caller; the other seven
                // column names are fixed.
                return new recAddress {
                    Address1 = (string)row[firstLine], Address2 = (string)row["Address2"], City = (string)row["City"],
                    State = (string)row["State"], Zip = (string)row["Zip"], Country = (string)row["Country"],
                    Phone = (string)row["PhoneNumber"], Fax = (string)row["FaxNumber"]
                };
            }

            /// <summary>The matrix or kit class of that ID; ID 0 when not found.</summary>
            public recItemClass GetItemClass(int id) {
                // Looks up by ID on a fresh session connection, because mode is 0 and no
                // connection is passed.
                return GetItemClass(id, 0, null);
            }

            /// <summary>The class by ID (mode 0) or by lookup code (any other mode); ID 0 when not found. A null connection opens one of the session.</summary>
            public recItemClass GetItemClass(object key, int mode, SqlConnection cn) {
                SqlCommand cmd = new SqlCommand(mode == 0 ? "SELECT * FROM [ItemClass] WHERE [ID] = @Key" : "SELECT * FROM [ItemClass] WHERE [ItemLookupCode] = @Key",
                    cn ?? new SqlConnection(owner.Session.ConnectionString));
                cmd.Parameters.AddWithValue("@Key", mode == 0 ? (object)Convert.ToInt32(key) : Convert.ToString(key));
                DataTable dt = new DataTable();
                new SqlDataAdapter(cmd).Fill(dt);
                // Disposes only the connection it created itself; a caller's connection is left in
                // whatever state Fill left it.
                if (cn == null)
                    cmd.Connection.Dispose();

                recItemClass rec = new recItemClass();
                if (dt.Rows.Count > 0) {
                    DataRow row = dt.Rows[0];
                    rec.ID = (int)row["ID"];
                    rec.ItemLookupCode = (string)row["ItemLookupCode"];
                    rec.Description = (string)row["Description"];
                    // ClassType is a smallint column, so it is unboxed as short before the enum
                    // conversion.
                    rec.ClassType = (ItemClassType)(short)row["ClassType"];
                    rec.Dimensions = (short)row["Dimensions"];
                    rec.Title1 = (string)row["Title1"];
                    rec.Title2 = (string)row["Title2"];
                    rec.Title3 = (string)row["Title3"];
                }
                return rec;
            }
        }

        /// <summary>Command objects on RMS tables.</summary>
        public class DOAccess {
            private readonly CommandGMROI commandGMROI;
            private readonly CommandItem commandItem;
            private readonly CommandOfflineInv commandOfflineInv;

            /// <summary>
            /// DOAccess keeps no owner of its own. Each command object receives the owner and is
            /// created once per DataAccess.
            /// </summary>
            internal DOAccess(DataAccess owner) {
                this.commandGMROI = new CommandGMROI(owner);
                this.commandItem = new CommandItem(owner);
                this.commandOfflineInv = new CommandOfflineInv(owner);
            }

            public CommandGMROI CommandGMROI {
                get { return commandGMROI; }
            }

            public CommandItem CommandItem {
                get { return commandItem; }
            }

            public CommandOfflineInv CommandOfflineInv {
                get { return commandOfflineInv; }
            }
        }

        /// <summary>Lists and checks over RMS tables.</summary>
        public class GWAccess {
            private readonly DataAccess owner;

            internal GWAccess(DataAccess owner) {
                this.owner = owner;
            }

            /// <summary>Tables ItemTax and Tax.</summary>
            public DataSet ItemTaxList() {
                // One batch returns two result sets, filled in order: ItemTax rows first, then Tax
                // rows.
                return SqlHelper.ExecuteDataset(owner.Session.ConnectionString, CommandType.Text,
                    "SELECT * FROM [ItemTax]; SELECT * FROM [Tax]");
            }

            /// <summary>
            /// 0 when the serial number is free for the item in that direction. Incoming (stock received): the number
            /// of Serial rows of the item that already hold those numbers. Outgoing: 0 when such a serial is in stock
            /// (Status 0), else 1. A null part is taken as empty.
            /// </summary>
            public int SerialNumberCheckAvailable(int itemId, string serialNumber, string serialNumber2, string serialNumber3, bool incoming, SqlConnection cn, SqlTransaction tr = null) {
                // Incoming checks every Serial row of the item whatever its status. Outgoing adds
                // Status = 0, so only serials currently in stock count.
                SqlCommand cmd = new SqlCommand("SELECT COUNT(*) FROM [Serial] WHERE [ItemID] = @ItemID AND [SerialNumber] = @SerialNumber " +
                    "AND [SerialNumber2] = @SerialNumber2 AND [SerialNumber3] = @SerialNumber3" + (incoming ? "" : " AND [Status] = 0"), cn, tr);
                cmd.Parameters.AddWithValue("@ItemID", itemId);
                // A null part is sent as an empty string, so it matches a stored empty string. All
                // three parts must match exactly.
                cmd.Parameters.AddWithValue("@SerialNumber", serialNumber ?? string.Empty);
                cmd.Parameters.AddWithValue("@SerialNumber2", serialNumber2 ?? string.Empty);
                cmd.Parameters.AddWithValue("@SerialNumber3", serialNumber3 ?? string.Empty);
                // Opens cn only when it is closed and closes it in finally, so the caller gets the
                // connection back in the state it handed over. A transaction needs an open
                // connection, so with tr set this path does not open anything.
                bool closed = cn.State == ConnectionState.Closed;
                if (closed) cn.Open();
                try {
                    int count = Convert.ToInt32(cmd.ExecuteScalar());
                    // Incoming returns the count, where 0 means the number is free and 1 means it
                    // is already held. Outgoing inverts the test: a count of 1 returns 0 (in
                    // stock, may leave) and a count of 0 returns 1.
                    return incoming ? count : (count > 0 ? 0 : 1);
                } finally {
                    if (closed) cn.Close();
                }
            }
        }
    }

    /// <summary>Item purchasing panels (GMROI).</summary>
    public class CommandGMROI {
        private readonly DataAccess owner;

        internal CommandGMROI(DataAccess owner) {
            this.owner = owner;
        }

        /// <summary>
        /// The tables of the view asked for (All: every table): ItemInv, ItemSupplier and ItemCost (ordering guidance),
        /// SaleHistory, OrderHistory, KPIData. purchaseOrderId is the module's order (POD_Order.ID) being edited: its
        /// line gives ILC and it is left out of the order history. supplierId picks the SupplierList row of MPQ and
        /// MinimumOrder. Promotional costs (ItemCost) are the item discounts of a supplier dated around today.
        /// </summary>
        public DataSet GetGMROIData(SqlConnection cn, int itemId, int purchaseOrderId, TaxSystemEnum taxSystem, int supplierId, GMROIViewOption viewOption) {
            // Only the tables of the chosen view are added, so callers reading a single view
            // should check ds.Tables for the name they expect.
            DataSet ds = new DataSet();
            DateTime today = DateTime.Today;
            SqlCommand cmd;

            if (viewOption == GMROIViewOption.All || viewOption == GMROIViewOption.OrderingGuidanceView) {
                // QtyRTD is everything received on POType 0 orders. OnOrder is the unreceived
                // remainder of such lines whose status is not 5 or 8. ILC is the highest unit cost
                // of this item's EntryType 1 lines on order @POID, falling back to Item.Cost.
                // Available is Quantity minus Committed, for example 10 minus 3 gives 7.
                cmd = new SqlCommand(@"SELECT I.[Quantity] AS [QtyITD], I.[Price], I.[LastCost], I.[Cost], I.[QuantityCommitted] AS [Committed],
                    CAST(ISNULL((SELECT SUM(PE.[QuantityReceivedToDate]) FROM [PurchaseOrderEntry] PE INNER JOIN [PurchaseOrder] PO ON PO.[ID] = PE.[PurchaseOrderID]
                        WHERE PE.[ItemID] = I.[ID] AND PO.[POType] = 0), 0) AS float) AS [QtyRTD],
                    SL.[MasterPackQuantity] AS [MPQ], SL.[MinimumOrder], I.[ReorderPoint], I.[RestockLevel],
                    CAST(ISNULL((SELECT SUM(PE.[QuantityOrdered] - PE.[QuantityReceivedToDate]) FROM [PurchaseOrderEntry] PE INNER JOIN [PurchaseOrder] PO ON PO.[ID] = PE.[PurchaseOrderID]
                        WHERE PE.[ItemID] = I.[ID] AND PO.[POType] = 0 AND PO.[Status] NOT IN (5, 8) AND PE.[QuantityOrdered] > PE.[QuantityReceivedToDate]), 0) AS float) AS [OnOrder],
                    CAST(ISNULL((SELECT MAX(E.[UnitCost]) FROM [POD_OrderEntry] E WHERE E.[OrderID] = @POID AND E.[EntryType] = 1 AND E.[EntryID] = I.[ID]), I.[Cost]) AS money) AS [ILC],
                    CAST(I.[Quantity] - I.[QuantityCommitted] AS float) AS [Available], I.[Description]
                    FROM [Item] I LEFT JOIN [SupplierList] SL ON SL.[ItemID] = I.[ID] AND SL.[SupplierID] = @SupplierID
                    WHERE I.[ID] = @ItemID", cn);
                // Because the SupplierList join is a LEFT JOIN, MPQ and MinimumOrder come back
                // null when the chosen supplier does not list the item. The item row itself still
                // returns.
                cmd.Parameters.AddWithValue("@ItemID", itemId);
                cmd.Parameters.AddWithValue("@POID", purchaseOrderId);
                cmd.Parameters.AddWithValue("@SupplierID", supplierId);
                new SqlDataAdapter(cmd).Fill(ds, "ItemInv");

                // Lists every supplier of the item, with its pack size, minimum order and cost,
                // sorted by supplier name.
                cmd = new SqlCommand(@"SELECT SL.[SupplierID] AS [ID], SL.[MasterPackQuantity], SL.[MinimumOrder], S.[SupplierName], SL.[Cost]
                    FROM [SupplierList] SL INNER JOIN [Supplier] S ON S.[ID] = SL.[SupplierID]
                    WHERE SL.[ItemID] = @ItemID ORDER BY S.[SupplierName]", cn);
                cmd.Parameters.AddWithValue("@ItemID", itemId);
                new SqlDataAdapter(cmd).Fill(ds, "ItemSupplier");

                // UnitCost equals the supplier cost times (100 − Discount) / 100, so a cost of 20
                // with a 15 discount gives 17.00. Only EntryType 3 discounts whose start and end
                // dates both include today are shown.
                cmd = new SqlCommand(@"SELECT S.[SupplierName], CAST(SL.[Cost] * (100 - D.[Discount]) / 100 AS money) AS [UnitCost]
                    FROM [POA_SupplierDiscount] D INNER JOIN [SupplierList] SL ON SL.[SupplierID] = D.[SupplierID] AND SL.[ItemID] = D.[EntryID]
                    INNER JOIN [Supplier] S ON S.[ID] = D.[SupplierID]
                    WHERE D.[EntryType] = 3 AND D.[EntryID] = @ItemID AND D.[StartingDate] <= @Today AND D.[EndingDate] >= @Today
                    ORDER BY S.[SupplierName]", cn);
                cmd.Parameters.AddWithValue("@ItemID", itemId);
                cmd.Parameters.AddWithValue("@Today", today);
                new SqlDataAdapter(cmd).Fill(ds, "ItemCost");
            }

            if (viewOption == GMROIViewOption.All || viewOption == GMROIViewOption.SaleHistoryView) {
                // Weeks start on Sunday. One row per period: This week, Last week, This month, Last month, This year, Last year.
                DateTime week = today.AddDays(-(int)today.DayOfWeek);
                DateTime month = new DateTime(today.Year, today.Month, 1);
                DateTime year = new DateTime(today.Year, 1, 1);
                string[] periods = { "This week", "Last week", "This month", "Last month", "This year", "Last year" };
                DateTime[] from = { week, week.AddDays(-7), month, month.AddMonths(-1), year, year.AddYears(-1) };
                // Each period runs from its from-date inclusive to its to-date exclusive. Last
                // week ends where this week begins, so no day falls in both.
                DateTime[] to = { week.AddDays(7), week, month.AddMonths(1), month, year.AddYears(1), year };

                cmd = new SqlCommand();
                cmd.Connection = cn;
                for (int i = 0; i < periods.Length; i++) {
                    // Builds a single UNION ALL batch with numbered @Desc, @From and @To
                    // parameters for each period. Every part aggregates without GROUP BY, so each
                    // period yields one row, with ISNULL turning "no sales" into zeros.
                    cmd.CommandText += (i == 0 ? "" : " UNION ALL ") + string.Format(@"SELECT @Desc{0} AS [Sale Desc], CAST(ISNULL(SUM([Quantity]), 0) AS float) AS [Quantity],
                        CAST(ISNULL(SUM([Price] * [Quantity]), 0) AS money) AS [Sales], CAST(ISNULL(SUM(([Price] - [Cost]) * [Quantity]), 0) AS money) AS [Profit]
                        FROM [TransactionEntry] WHERE [ItemID] = @ItemID AND [TransactionTime] >= @From{0} AND [TransactionTime] < @To{0}", i);
                    cmd.Parameters.AddWithValue("@Desc" + i, periods[i]);
                    cmd.Parameters.AddWithValue("@From" + i, from[i]);
                    cmd.Parameters.AddWithValue("@To" + i, to[i]);
                }
                // @ItemID is shared by all six parts, so it is added once after the loop.
                cmd.Parameters.AddWithValue("@ItemID", itemId);
                new SqlDataAdapter(cmd).Fill(ds, "SaleHistory");
            }

            if (viewOption == GMROIViewOption.All || viewOption == GMROIViewOption.OrderHistoryView) {
                // Leaves out the RMS order linked to module order @POID through POD_Order.RmsID.
                // If @POID has no POD_Order row, the subquery is empty and no order is left out.
                cmd = new SqlCommand(@"SELECT PO.[PONumber] AS [PO Number], S.[SupplierName] AS [Supplier Name],
                    CAST(PE.[QuantityOrdered] - PE.[QuantityReceivedToDate] AS float) AS [On Order], PE.[QuantityReceivedToDate] AS [Qty. Received],
                    PO.[DateCreated] AS [Last Ordered], PE.[Price] AS [Cost], PE.[LastReceivedDate] AS [Last Received Date]
                    FROM [PurchaseOrderEntry] PE INNER JOIN [PurchaseOrder] PO ON PO.[ID] = PE.[PurchaseOrderID]
                    LEFT JOIN [Supplier] S ON S.[ID] = PO.[SupplierID]
                    WHERE PE.[ItemID] = @ItemID AND PO.[POType] = 0 AND PO.[ID] NOT IN (SELECT [RmsID] FROM [POD_Order] WHERE [ID] = @POID)
                    ORDER BY PO.[DateCreated] DESC, PO.[ID] DESC", cn);
                cmd.Parameters.AddWithValue("@ItemID", itemId);
                cmd.Parameters.AddWithValue("@POID", purchaseOrderId);
                new SqlDataAdapter(cmd).Fill(ds, "OrderHistory");
            }

            if (viewOption == GMROIViewOption.All || viewOption == GMROIViewOption.GMROIKpiView) {
                // Over the last twelve months, against the stock held now at its cost.
                cmd = new SqlCommand(@"SELECT CAST(ISNULL(SUM(T.[Quantity]), 0) AS float) AS [Quantity], CAST(ISNULL(SUM(T.[Price] * T.[Quantity]), 0) AS money) AS [Sales],
                    CAST(ISNULL(SUM(T.[Cost] * T.[Quantity]), 0) AS money) AS [CostOfSales],
                    (SELECT I.[Quantity] FROM [Item] I WHERE I.[ID] = @ItemID) AS [Stock], (SELECT I.[Cost] FROM [Item] I WHERE I.[ID] = @ItemID) AS [StockCost]
                    FROM [TransactionEntry] T WHERE T.[ItemID] = @ItemID AND T.[TransactionTime] >= @From", cn);
                cmd.Parameters.AddWithValue("@ItemID", itemId);
                cmd.Parameters.AddWithValue("@From", today.AddYears(-1));
                DataTable sums = new DataTable();
                new SqlDataAdapter(cmd).Fill(sums);
                // An aggregate with no GROUP BY always returns exactly one row, so Rows[0] exists
                // even when there are no sales. Stock and StockCost are DBNull when the item does
                // not exist.
                DataRow row = sums.Rows[0];

                decimal sales = (decimal)row["Sales"];
                decimal costOfSales = (decimal)row["CostOfSales"];
                double stock = row["Stock"] == DBNull.Value ? 0 : Convert.ToDouble(row["Stock"]);
                // Stock value is the current unit cost times the quantity on hand. A missing item
                // gives 0.
                decimal stockValue = row["StockCost"] == DBNull.Value ? 0 : Convert.ToDecimal(row["StockCost"]) * (decimal)stock;

                DataTable kpi = ds.Tables.Add("KPIData");
                kpi.Columns.Add("FieldName", typeof(string));
                kpi.Columns.Add("FieldCaption", typeof(string));
                kpi.Columns.Add("Value", typeof(string));
                // Sales 1000, cost of sales 600, 150 sold and 50 in stock at cost 4 (value 200)
                // give a margin of 40.00, turns by cost of 3.00, turns by quantity of 3.00 and
                // GMROI of 2.00. A zero divisor yields 0, and ToString uses the current culture's
                // decimal separator.
                kpi.Rows.Add("Profit Margin", "Profit Margin", (sales == 0 ? 0 : (sales - costOfSales) / sales * 100).ToString("0.00"));
                kpi.Rows.Add("Inv. Turns by Cost", "Inv. Turns by Cost", (stockValue == 0 ? 0 : costOfSales / stockValue).ToString("0.00"));
                kpi.Rows.Add("Inv. Turns by Qty.", "Inv. Turns by Qty.", (stock == 0 ? 0 : (double)row["Quantity"] / stock).ToString("0.00"));
                kpi.Rows.Add("GMROI", "GMROI", (stockValue == 0 ? 0 : (sales - costOfSales) / stockValue).ToString("0.00"));
            }

            return ds;
        }
    }

    /// <summary>
    /// Writes inventory movement history rows into InventoryTransferLog inside a caller's
    /// transaction.
    /// </summary>
    public class CommandItem {
        private readonly DataAccess owner;

        internal CommandItem(DataAccess owner) {
            this.owner = owner;
        }

        /// <summary>
        /// Inserts an InventoryTransferLog row dated now; returns its ID. Keys ItemID, Quantity, StoreID, CashierID,
        /// ReasonCodeID, Type, Cost, ComputedQuantity and, for a serial, DetailID (Serial.ID).
        /// </summary>
        public int InsertInventoryTransferLog(SqlTransaction tr, Hashtable values) {
            // Runs on the transaction's connection. SCOPE_IDENTITY returns the ID inserted by this
            // batch, and it is cast to int so the (int) unbox below succeeds.
            SqlCommand cmd = new SqlCommand(@"INSERT INTO [InventoryTransferLog] ([ItemID], [DetailID], [Quantity], [ComputedQuantity], [Cost],
                [DateTransferred], [StoreID], [CashierID], [Type], [ReasonCodeID])
                VALUES (@ItemID, @DetailID, @Quantity, @ComputedQuantity, @Cost, GETDATE(), @StoreID, @CashierID, @Type, @ReasonCodeID);
                SELECT CAST(SCOPE_IDENTITY() AS int)", tr.Connection, tr);
            cmd.Parameters.AddWithValue("@ItemID", Convert.ToInt32(values["ItemID"]));
            cmd.Parameters.AddWithValue("@DetailID", values.ContainsKey("DetailID") ? Convert.ToInt32(values["DetailID"]) : 0);
            cmd.Parameters.AddWithValue("@Quantity", Convert.ToDouble(values["Quantity"]));
            cmd.Parameters.AddWithValue("@ComputedQuantity", Convert.ToDouble(values["ComputedQuantity"]));
            cmd.Parameters.AddWithValue("@Cost", Convert.ToDecimal(values["Cost"]));
            cmd.Parameters.AddWithValue("@StoreID", Convert.ToInt32(values["StoreID"]));
            cmd.Parameters.AddWithValue("@CashierID", Convert.ToInt32(values["CashierID"]));
            cmd.Parameters.AddWithValue("@Type", Convert.ToInt32(values["Type"]));
            cmd.Parameters.AddWithValue("@ReasonCodeID", Convert.ToInt32(values["ReasonCodeID"]));
            return (int)cmd.ExecuteScalar();
        }
    }

    /// <summary>Offline inventory (InventoryOffline) and its item quantities.</summary>
    public class CommandOfflineInv {
        private readonly DataAccess owner;

        internal CommandOfflineInv(DataAccess owner) {
            this.owner = owner;
        }

        /// <summary>One offline record for display: ID, ItemLookupCode, Description, ReasonCode, Comment, Quantity.</summary>
        public DataSet SelectOfflineInv(SqlConnection cn, int id) {
            // The INNER JOIN drops an offline row whose item no longer exists. The LEFT JOIN keeps
            // a row without a reason code, with a null ReasonCode.
            SqlCommand cmd = new SqlCommand(@"SELECT O.[ID], I.[ItemLookupCode], I.[Description], R.[Code] AS [ReasonCode], O.[Comment], O.[Quantity]
                FROM [InventoryOffline] O INNER JOIN [Item] I ON I.[ID] = O.[ItemID] LEFT JOIN [ReasonCode] R ON R.[ID] = O.[ReasonCodeID]
                WHERE O.[ID] = @ID", cn);
            cmd.Parameters.AddWithValue("@ID", id);
            DataSet ds = new DataSet();
            new SqlDataAdapter(cmd).Fill(ds, "InventoryOffline");
            return ds;
        }

        /// <summary>
        /// The offline record with its item: ItemID, Quantity (the item's quantity on hand), InvOffQuan (the offline
        /// quantity), ReasonCodeID, Cost (the item's cost), DetailID (Serial.ID, 0 for none).
        /// </summary>
        public DataSet SelectItemQuantity(SqlConnection cn, int offlineId) {
            // Quantity and InvOffQuan are the two values an offline move needs: stock on hand and
            // the amount set aside. DetailID tells a serial move from a plain quantity move.
            SqlCommand cmd = new SqlCommand(@"SELECT O.[ItemID], I.[Quantity], O.[Quantity] AS [InvOffQuan], O.[ReasonCodeID], I.[Cost], O.[DetailID]
                FROM [InventoryOffline] O INNER JOIN [Item] I ON I.[ID] = O.[ItemID] WHERE O.[ID] = @ID", cn);
            cmd.Parameters.AddWithValue("@ID", offlineId);
            DataSet ds = new DataSet();
            new SqlDataAdapter(cmd).Fill(ds, "ItemQuantity");
            return ds;
        }

        /// <summary>Sets the item's quantity on hand; returns the rows changed.</summary>
        public int UpdateItemQuantity(SqlTransaction tr, int itemId, double quantity) {
            // Writes an absolute quantity, not an adjustment. Taking 2 offline from 10 on hand
            // means passing 8.
            return SqlHelper.ExecuteNonQuery(tr, CommandType.Text,
                "UPDATE [Item] SET [Quantity] = @Quantity, [LastUpdated] = GETDATE() WHERE [ID] = @ID",
                new SqlParameter("@Quantity", quantity), new SqlParameter("@ID", itemId));
        }

        /// <summary>Sets Serial.Status (0 sellable, 2 offline); returns the rows changed.</summary>
        public int UpdateSerialStatus(SqlTransaction tr, int serialId, int status) {
            // Addresses a single Serial row by its ID, which is the DetailID stored on the offline
            // record.
            return SqlHelper.ExecuteNonQuery(tr, CommandType.Text,
                "UPDATE [Serial] SET [Status] = @Status WHERE [ID] = @ID",
                new SqlParameter("@Status", status), new SqlParameter("@ID", serialId));
        }

        /// <summary>Inserts an InventoryOffline row from the keys StoreID, ItemID, DetailID, ReasonCodeID, Quantity, Comment, PurchaseOrderID, Date; returns its ID.</summary>
        public int InsertOfflineInv(SqlTransaction tr, Hashtable values) {
            // Runs on the transaction's connection and returns the new identity, cast to int as in
            // InsertInventoryTransferLog.
            SqlCommand cmd = new SqlCommand(@"INSERT INTO [InventoryOffline] ([StoreID], [ItemID], [DetailID], [ReasonCodeID], [Quantity], [Comment], [PurchaseOrderID], [Date])
                VALUES (@StoreID, @ItemID, @DetailID, @ReasonCodeID, @Quantity, @Comment, @PurchaseOrderID, @Date);
                SELECT CAST(SCOPE_IDENTITY() AS int)", tr.Connection, tr);
            cmd.Parameters.AddWithValue("@StoreID", Convert.ToInt32(values["StoreID"]));
            cmd.Parameters.AddWithValue("@ItemID", Convert.ToInt32(values["ItemID"]));
            cmd.Parameters.AddWithValue("@DetailID", Convert.ToInt32(values["DetailID"]));
            cmd.Parameters.AddWithValue("@ReasonCodeID", Convert.ToInt32(values["ReasonCodeID"]));
            cmd.Parameters.AddWithValue("@Quantity", Convert.ToDouble(values["Quantity"]));
            // A missing Comment key is stored as an empty string, because Convert.ToString of a
            // null object returns string.Empty. Missing numeric keys become 0.
            cmd.Parameters.AddWithValue("@Comment", Convert.ToString(values["Comment"]));
            cmd.Parameters.AddWithValue("@PurchaseOrderID", Convert.ToInt32(values["PurchaseOrderID"]));
            cmd.Parameters.AddWithValue("@Date", Convert.ToDateTime(values["Date"]));
            return (int)cmd.ExecuteScalar();
        }

        public void DeleteInventoryOffline(SqlTransaction tr, int id) {
            // Returns nothing. Deleting an ID that does not exist changes no rows and raises no
            // error.
            SqlHelper.ExecuteNonQuery(tr, CommandType.Text, "DELETE FROM [InventoryOffline] WHERE [ID] = @ID", new SqlParameter("@ID", id));
        }

        /// <summary>Links the offline record to a purchase order (PurchaseOrder.ID); returns the rows changed.</summary>
        public int UpdatePurchaseOrderID(SqlTransaction tr, int id, int purchaseOrderId) {
            // Sets the link on one offline row by its ID. A return value of 0 means no offline row
            // has that ID.
            return SqlHelper.ExecuteNonQuery(tr, CommandType.Text,
                "UPDATE [InventoryOffline] SET [PurchaseOrderID] = @PurchaseOrderID WHERE [ID] = @ID",
                new SqlParameter("@PurchaseOrderID", purchaseOrderId), new SqlParameter("@ID", id));
        }
    }
}
