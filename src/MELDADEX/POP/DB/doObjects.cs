/*
 * Data access for the purchase module's SQL Server tables through ADO.NET commands and data
 * adapters. doBaseUom and doGlAccount read and write the unit-of-measure and GL account setup.
 * doFinanceApp writes the header, posting and tax rows of an invoice exported to finance. The
 * worksheet classes load items, suppliers, receipt lines and order lines into DataSets for
 * editing. Every write takes a SqlTransaction and runs on its connection, so the caller owns the
 * commit or rollback. doInvoiceWksh keeps the filter and select chosen by BuildReceipt or
 * BuildOrder between calls, so one of them must run before its per-item loads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using MELDADEX.RMSPOP.DB;

namespace MELDADEX.POP.DB {

    /// <summary>POA_UOM and the tender list.</summary>
    public class doBaseUom : doTable {

        /// <summary>
        /// The table name and column list go to doTable, which supplies the Delete overload used
        /// below. The same names are written out again in this class's SQL, so a column change
        /// needs both places.
        /// </summary>
        public doBaseUom() : base("POA_UOM", true, "Code", "ExtCode", "Name", "Inactive") { }

        public DataSet SelectUOMData(SqlConnection cn) {
            DataSet ds = new DataSet();
            // The adapter opens the connection if it is closed and closes it again after the fill,
            // so cn may be passed closed. The rows land in a table named UOM.
            new SqlDataAdapter(new SqlCommand("SELECT * FROM [POA_UOM] ORDER BY [Code]", cn)).Fill(ds, "UOM");
            return ds;
        }

        /// <summary>Keys ID, Code, ExtCode, Name, Inactive; returns the rows changed.</summary>
        public int UpdateUOM(SqlTransaction tr, Hashtable values) {
            // Matches on ID, so an ID that matches no row returns 0 instead of failing.
            return UomCommand("UPDATE [POA_UOM] SET [Code] = @Code, [ExtCode] = @ExtCode, [Name] = @Name, [Inactive] = @Inactive WHERE [ID] = @ID", tr, values).ExecuteNonQuery();
        }

        public void InsertUOM(SqlTransaction tr, Hashtable values) {
            // Shares UomCommand with UpdateUOM, so both statements bind the same values in the
            // same way, including the text-to-bool conversion of Inactive.
            UomCommand("INSERT INTO [POA_UOM] ([Code], [ExtCode], [Name], [Inactive]) VALUES (@Code, @ExtCode, @Name, @Inactive)", tr, values).ExecuteNonQuery();
        }

        /// <summary>Inactive comes as text ("True", "False").</summary>
        private static SqlCommand UomCommand(string sql, SqlTransaction tr, Hashtable values) {
            // The command joins the caller's transaction and that transaction's connection. The
            // transaction must still be open, and a null tr throws here.
            SqlCommand cmd = new SqlCommand(sql, tr.Connection, tr);
            // A key missing from the hashtable gives a null parameter value. When the statement
            // uses that parameter, SQL Server reports it as not supplied.
            cmd.Parameters.AddWithValue("@ID", values["ID"]);
            cmd.Parameters.AddWithValue("@Code", values["Code"]);
            cmd.Parameters.AddWithValue("@ExtCode", values["ExtCode"]);
            cmd.Parameters.AddWithValue("@Name", values["Name"]);
            // Convert.ToBoolean parses "True" or "False" in any letter case and also accepts a
            // real bool. A missing key gives null, which converts to false, while any other text
            // throws FormatException.
            cmd.Parameters.AddWithValue("@Inactive", Convert.ToBoolean(values["Inactive"]));
            return cmd;
        }

        public DataSet SelectTenderData(SqlConnection cn) {
            DataSet ds = new DataSet();
            // No table name is given, so the rows land in a table named Table.
            new SqlDataAdapter(new SqlCommand("SELECT * FROM [Tender] ORDER BY [Code]", cn)).Fill(ds);
            return ds;
        }

        public void Delete(int id, SqlTransaction tr) {
            // Runs the delete on the transaction's own connection, so it commits or rolls back
            // together with the caller's other changes.
            Delete(id, tr.Connection, tr);
        }
    }

    /// <summary>POE_Accounting, the GL account setup: one account per AccountType.</summary>
    public class doGlAccount : doTable {

        public doGlAccount() : base("POE_Accounting", false, "AccountType", "DepartmentID", "AccountNo", "Description") { }

        protected override string Select {
            // The LEFT JOIN keeps an account whose DepartmentID matches no department, with
            // DepartmentCode returned as null.
            get { return "SELECT T.*, D.[Code] AS [DepartmentCode] FROM [POE_Accounting] T LEFT JOIN [Department] D ON D.[ID] = T.[DepartmentID]"; }
        }

        public DataSet SelectGLAccata(SqlConnection cn) {
            DataSet ds = new DataSet();
            // Ordered by AccountType, the key every write in this class matches on; the table is
            // named GlAccount.
            new SqlDataAdapter(new SqlCommand(Select + " ORDER BY T.[AccountType]", cn)).Fill(ds, "GlAccount");
            return ds;
        }

        /// <summary>Writes each row over the account of its AccountType; returns the rows changed.</summary>
        public int UpdateGLAccount(SqlTransaction tr, DataSet ds) {
            int count = 0;
            // DataTable.Select() with no filter returns the current rows, so rows marked deleted
            // in the DataSet are skipped. An AccountType with no stored row adds 0. Each row runs
            // as its own statement, so a failure part way leaves the earlier updates to the
            // caller's rollback.
            foreach (DataRow row in ds.Tables[0].Select())
                count += AccountCommand("UPDATE [POE_Accounting] SET [DepartmentID] = @DepartmentID, [AccountNo] = @AccountNo, [Description] = @Description WHERE [AccountType] = @AccountType", tr, row).ExecuteNonQuery();
            return count;
        }

        public void InsertGLAccount(SqlTransaction tr, DataSet ds) {
            // Inserts every current row of the first table, each as its own statement in the
            // caller's transaction.
            foreach (DataRow row in ds.Tables[0].Select())
                AccountCommand("INSERT INTO [POE_Accounting] ([AccountType], [DepartmentID], [AccountNo], [Description]) VALUES (@AccountType, @DepartmentID, @AccountNo, @Description)", tr, row).ExecuteNonQuery();
        }

        private static SqlCommand AccountCommand(string sql, SqlTransaction tr, DataRow row) {
            SqlCommand cmd = new SqlCommand(sql, tr.Connection, tr);
            // Binds all four columns for both statements. Each column must exist in the row, or
            // the indexer throws ArgumentException, and a DBNull value is sent as SQL NULL.
            foreach (string c in new[] { "AccountType", "DepartmentID", "AccountNo", "Description" })
                cmd.Parameters.AddWithValue("@" + c, row[c]);
            return cmd;
        }
    }

    /// <summary>Finance export of posted invoices: POE_Invoice, POE_InvoiceDetail, POE_InvoiceTax.</summary>
    public class doFinanceApp {

        public void InsertInvoice(recFinInvoice rec, SqlTransaction tr) {
            // Each rec field goes to the column of the same name. Insert builds the statement and
            // runs it in the caller's transaction; the detail and tax writers below work the same
            // way.
            Insert(tr, "POE_Invoice", new object[] { "ID", rec.ID, "Status", rec.Status, "DocType", rec.DocType, "DocDate", rec.DocDate,
                "Number", rec.Number, "Reference", rec.Reference, "Description", rec.Description, "SupplierNo", rec.SupplierNo,
                "SupplierInvNo", rec.SupplierInvNo, "SupplierInvDate", rec.SupplierInvDate, "PayTermCode", rec.PayTermCode,
                "CurrencyCode", rec.CurrencyCode, "ExchangeRate", rec.ExchangeRate, "SupplierAmount", rec.SupplierAmount,
                "TaxAmount", rec.TaxAmount, "FreightAmount", rec.FreightAmount, "PurchaseAmount", rec.PurchaseAmount,
                "DiscountAmount", rec.DiscountAmount });
        }

        public void InsertInvoiceDetail(recFinInvoiceDetail rec, SqlTransaction tr) {
            Insert(tr, "POE_InvoiceDetail", new object[] { "ID", rec.ID, "DetailID", rec.DetailID, "AccountType", rec.AccountType,
                "AccountNo", rec.AccountNo, "DebitAmount", rec.DebitAmount, "CreditAmount", rec.CreditAmount });
        }

        public void InsertInvoiceTax(recFinInvoiceTax rec, SqlTransaction tr) {
            Insert(tr, "POE_InvoiceTax", new object[] { "ID", rec.ID, "TaxID", rec.TaxID, "Code", rec.Code, "TaxBaseAmt", rec.TaxBaseAmt,
                "TaxAmount", rec.TaxAmount });
        }

        /// <summary>One row from name/value pairs; a null text is stored empty.</summary>
        private static void Insert(SqlTransaction tr, string table, object[] pairs) {
            // The command text is set after the loop, once the column and parameter lists are
            // known; the command already belongs to the caller's transaction.
            SqlCommand cmd = new SqlCommand(string.Empty, tr.Connection, tr);
            string names = string.Empty, values = string.Empty;
            // Walks the pairs two at a time, name then value, so the array must have even length.
            // Example: {"ID", 5, "Code", null} on POE_InvoiceTax builds INSERT INTO
            // [POE_InvoiceTax] ([ID], [Code]) VALUES (@ID, @Code) with @ID = 5 and @Code = ''.
            for (int i = 0; i < pairs.Length; i += 2) {
                // Column names come only from the fixed names the three callers pass and are
                // wrapped in brackets, while values always travel as parameters.
                names += (i == 0 ? "[" : ", [") + pairs[i] + "]";
                values += (i == 0 ? "@" : ", @") + pairs[i];
                // Among the callers' values only strings can be null, because the rest are boxed
                // value types. The ?? therefore affects text fields only.
                cmd.Parameters.AddWithValue("@" + pairs[i], pairs[i + 1] ?? string.Empty);
            }
            cmd.CommandText = string.Format("INSERT INTO [{0}] ({1}) VALUES ({2})", table, names, values);
            cmd.ExecuteNonQuery();
        }
    }

    /// <summary>Inventory maintenance worksheet reads.</summary>
    public class doInvtWksh {

        /// <summary>RMS Item with department and category, joined with POA_Item (ID2 is null when the item has no POA_Item row).</summary>
        public DataSet LoadItem(int itemId, SqlConnection cn) {
            // The LEFT JOINs keep the item even without a department, category or POA_Item row;
            // those columns then come back null. An unknown itemId gives an empty Item table.
            SqlCommand cmd = new SqlCommand(@"SELECT I.[ID], I.[LastUpdated], I.[ItemLookupCode], I.[ItemType], I.[Description],
                I.[DepartmentID], D.[Code] AS [DepartmentCode], D.[Name] AS [DepartmentName], I.[CategoryID], C.[Code] AS [CategoryCode], C.[Name] AS [CategoryName],
                I.[BinLocation], I.[Cost], I.[Price], I.[TaxID], I.[ReorderPoint], I.[RestockLevel], I.[SupplierID], I.[DoNotOrder],
                P.[ID] AS [ID2], P.[TaxGroupID], P.[UnitOfMeasure], P.[PurchaseUOM], P.[PurchUOMID1], P.[PurchQtyUOM1],
                P.[PurchUOMID2], P.[PurchQtyUOM2], P.[PurchUOMID3], P.[PurchQtyUOM3]
                FROM [Item] I LEFT JOIN [Department] D ON D.[ID] = I.[DepartmentID] LEFT JOIN [Category] C ON C.[ID] = I.[CategoryID]
                LEFT JOIN [POA_Item] P ON P.[ID] = I.[ID]
                WHERE I.[ID] = @ID", cn);
            cmd.Parameters.AddWithValue("@ID", itemId);
            DataSet ds = new DataSet();
            new SqlDataAdapter(cmd).Fill(ds, "Item");
            return ds;
        }
    }

    /// <summary>Supplier mass-update worksheet reads.</summary>
    public class doSupplierWksh {

        /// <summary>The RMS supplier with the module's purchase row; ID2, Inactive, TaxGroupID and MinOrderValue are null without one.</summary>
        private const string SupplierSelect = @"SELECT * FROM (SELECT S.[ID], S.[LastUpdated], ISNULL(S.[Code], '') AS Code,
            ISNULL(S.[AccountNumber], '') AS AccountNumber, ISNULL(S.[SupplierName], '') AS SupplierName, ISNULL(S.[ContactName], '') AS ContactName,
            ISNULL(S.[Address1], '') AS Address1, ISNULL(S.[Address2], '') AS Address2, ISNULL(S.[City], '') AS City, ISNULL(S.[Zip], '') AS Zip,
            ISNULL(S.[State], '') AS State, ISNULL(S.[Country], '') AS Country, ISNULL(S.[PhoneNumber], '') AS PhoneNumber,
            ISNULL(S.[FaxNumber], '') AS FaxNumber, ISNULL(S.[EmailAddress], '') AS EmailAddress, ISNULL(S.[WebPageAddress], '') AS WebPageAddress,
            ISNULL(S.[TaxNumber], '') AS TaxNumber, S.[CurrencyID], P.[ID] AS ID2, P.[Inactive], P.[TaxGroupID], P.[MinOrderValue]
            FROM [Supplier] S LEFT JOIN [POA_Supplier] P ON P.[ID] = S.[ID]) AS [Supplier]";

        /// <summary>
        /// The select is wrapped in a derived table named Supplier. Both this WHERE and the
        /// filtered overload's condition therefore work on output names such as Code or ID2, not on
        /// S. or P. columns, and the ISNULLs give empty text where the supplier has none.
        /// </summary>
        public DataSet LoadSupplier(int id, SqlConnection cn) {
            SqlCommand cmd = new SqlCommand(SupplierSelect + " WHERE [ID] = @ID", cn);
            cmd.Parameters.AddWithValue("@ID", id);
            DataSet ds = new DataSet();
            new SqlDataAdapter(cmd).Fill(ds, "Supplier");
            return ds;
        }

        /// <summary>The suppliers that match the query's condition (on the columns above), by code.</summary>
        public DataSet LoadSupplier(rrFilterQuery query, SqlConnection cn) {
            // query.Where is pasted into the SQL as text, and its values arrive through
            // query.Parameters, whose names must match. An empty condition lists all suppliers,
            // and a null query throws here.
            SqlCommand cmd = new SqlCommand(SupplierSelect + (string.IsNullOrEmpty(query.Where) ? "" : " WHERE " + query.Where) + " ORDER BY [Code]", cn);
            foreach (KeyValuePair<string, object> p in query.Parameters)
                cmd.Parameters.AddWithValue(p.Key, p.Value);
            DataSet ds = new DataSet();
            new SqlDataAdapter(cmd).Fill(ds, "Supplier");
            return ds;
        }
    }

    /// <summary>Invoice cost worksheet reads: receipt lines not fully invoiced (item cost) and open purchase order lines (order cost),
    /// each filtered by the batch's queries on the columns they select.</summary>
    public class doInvoiceWksh {

        /// <summary>Item, department, category and supplier columns of the worksheet's item rows.</summary>
        private const string ItemColumns = @"I.[ID] AS ItemID, I.[ItemLookupCode], I.[ItemType], I.[Description], I.[DepartmentID],
            D.[Code] AS DepartmentCode, D.[Name] AS DepartmentName, I.[CategoryID], C.[Code] AS CategoryCode, C.[Name] AS CategoryName,
            S.[Code] AS SupplierCode, S.[SupplierName], I.[BinLocation], I.[Price]";
        /// <summary>
        /// Shared by the receipt and order selects. E.[EntryID] joins to the item's ID, and the
        /// INNER JOIN drops lines whose item has no Item row.
        /// </summary>
        private const string ItemJoins = @"INNER JOIN [Item] I ON I.[ID] = E.[EntryID] LEFT JOIN [Department] D ON D.[ID] = I.[DepartmentID]
            LEFT JOIN [Category] C ON C.[ID] = I.[CategoryID]";

        /// <summary>Completed receipt lines of items that are not fully invoiced.</summary>
        private const string ReceiptSelect = @"SELECT * FROM (SELECT E.[ID], E.[ReceiptID], R.[DocType], R.[Number], R.[SupplierDelNo], R.[OrderDate],
            R.[DatePosted], R.[SupplierID], E.[Quantity], E.[QtyInvoiced], E.[QtyPerUOM], E.[UnitCostRMS], E.[UnitCostInv], I.[Cost], " + ItemColumns + @"
            FROM [POD_ReceiptEntry] E INNER JOIN [POD_Receipt] R ON R.[ID] = E.[ReceiptID] " + ItemJoins + @"
            LEFT JOIN [Supplier] S ON S.[ID] = R.[SupplierID]
            WHERE R.[Status] = 1 AND E.[EntryType] = 1 AND E.[QtyInvoiced] <> E.[Quantity]) AS [Receipt]";

        /// <summary>Item lines of open purchase orders (not closed or void) with the supplier's cost of the item;
        /// UnitCost and Quantity are per order unit.</summary>
        private const string OrderSelect = @"SELECT * FROM (SELECT E.[ID], E.[OrderID], O.[DocType], O.[Number], O.[SupplierDocNo], O.[OrderDate],
            O.[SupplierID], O.[CurrencyID], ISNULL(Y.[Code], '') AS CurrencyCode, O.[ExchangeRate], E.[UOMID], U.[Code] AS UOMCode, E.[Quantity],
            E.[QtyPerUOM], E.[QtyInvoiced], E.[UnitCost], L.[Cost], " + ItemColumns + @"
            FROM [POD_OrderEntry] E INNER JOIN [POD_Order] O ON O.[ID] = E.[OrderID] " + ItemJoins + @"
            INNER JOIN [SupplierList] L ON L.[ItemID] = E.[EntryID] AND L.[SupplierID] = O.[SupplierID]
            LEFT JOIN [Supplier] S ON S.[ID] = O.[SupplierID] LEFT JOIN [Currency] Y ON Y.[ID] = O.[CurrencyID]
            LEFT JOIN [POA_UOM] U ON U.[ID] = E.[UOMID]
            WHERE O.[DocType] = 0 AND O.[Status] NOT IN (5, 8) AND E.[LineType] = 0 AND E.[EntryType] = 1) AS [OrderLine]";

        /// <summary>
        /// docQuery and docSelect are set by BuildReceipt or BuildOrder and read by LoadReceipt,
        /// LoadOrder and LoadOrderNew. Those loads run whichever select was set last, whatever
        /// their own names say.
        /// </summary>
        private rrFilterQuery docQuery = new rrFilterQuery();
        /// <summary>
        /// Null until a Build call, so BuildReceipt or BuildOrder must run before any per-item
        /// load.
        /// </summary>
        private string docSelect;

        public DataSet LoadInvForReceipt(rrFilterQuery query, SqlConnection cn) {
            // Returns the receipt lines themselves, ordered by item code and then supplier code;
            // the query filters on ReceiptSelect's output columns.
            return Load(ReceiptSelect, query, " ORDER BY [ItemLookupCode], [SupplierCode]", cn);
        }

        /// <summary>One row per item and supplier with lines on open orders: the item columns, the supplier's CurrencyID and Cost.</summary>
        public DataSet LoadInvForOrder(rrFilterQuery query, SqlConnection cn) {
            // ItemsOf collapses the order lines to item and supplier rows, so the query filters
            // those rows rather than the lines. Example: two open orders for one item from one
            // supplier give a single row.
            return Load(ItemsOf(OrderSelect), query, " ORDER BY [ItemLookupCode], [SupplierCode]", cn);
        }

        /// <summary>As LoadInvForOrder, from the lines nothing is invoiced of yet.</summary>
        public DataSet LoadInvForOrderNew(rrFilterQuery query, SqlConnection cn, bool isHQControlled) {
            // The QtyInvoiced = 0 condition goes inside the line select before collapsing. An item
            // therefore appears only if at least one of its open lines has nothing invoiced.
            return Load(ItemsOf(NotInvoiced(OrderSelect)), query, " ORDER BY [ItemLookupCode], [SupplierCode]", cn);
        }

        /// <summary>Prepares the per-item receipt query.</summary>
        public void BuildReceipt(rrFilterQuery query) {
            // A null query becomes an empty filter, so the later loads add no extra condition.
            docQuery = query ?? new rrFilterQuery();
            docSelect = ReceiptSelect;
        }

        /// <summary>Prepares the per-item order query.</summary>
        public void BuildOrder(rrFilterQuery query) {
            docQuery = query ?? new rrFilterQuery();
            docSelect = OrderSelect;
        }

        /// <summary>Refills buffer.Tables[0]; returns the row count.</summary>
        public int LoadReceipt(DataSet buffer, int itemId, int supplierId, SqlConnection cn) {
            // The item and supplier pick the lines of one worksheet row; the filter is the one
            // stored by the last Build call.
            return LoadDocuments(buffer, docSelect, itemId, supplierId, cn);
        }

        public int LoadOrder(DataSet buffer, int itemId, int supplierId, SqlConnection cn) {
            return LoadDocuments(buffer, docSelect, itemId, supplierId, cn);
        }

        public int LoadOrderNew(DataSet buffer, int itemId, int supplierId, SqlConnection cn, bool isHQControlled) {
            // Adds the not-invoiced condition to the stored select on each call without changing
            // the stored select itself.
            return LoadDocuments(buffer, NotInvoiced(docSelect), itemId, supplierId, cn);
        }

        private static string ItemsOf(string select) {
            // DISTINCT runs over every column, Cost and Price included, so an item and supplier
            // pair appears once unless those values differ between its lines. Both subqueries look
            // up the supplier by the line's SupplierID. MAX makes the currency subquery return one
            // row even when the supplier or its currency is missing, so ISNULL turns that case
            // into ''.
            return @"SELECT * FROM (SELECT DISTINCT [ItemID], [ItemLookupCode], [ItemType], [Description], [DepartmentID], [DepartmentCode],
                [DepartmentName], [CategoryID], [CategoryCode], [CategoryName], [SupplierID], [SupplierCode], [SupplierName],
                (SELECT [CurrencyID] FROM [Supplier] WHERE [ID] = [SupplierID]) AS CurrencyID,
                (SELECT ISNULL(MAX(Y.[Code]), '') FROM [Supplier] X LEFT JOIN [Currency] Y ON Y.[ID] = X.[CurrencyID] WHERE X.[ID] = [SupplierID]) AS CurrencyCode,
                [BinLocation], [Cost], [Price] FROM (" + select + ") AS [Line]) AS [Item]";
        }

        private static string NotInvoiced(string select) {
            // Works by finding the exact text that closes OrderSelect's inner WHERE. ReceiptSelect
            // contains no such text and passes through unchanged, and any edit to that text in
            // OrderSelect silently drops this condition.
            return select.Replace("E.[EntryType] = 1)", "E.[EntryType] = 1 AND E.[QtyInvoiced] = 0)");
        }

        private static DataSet Load(string select, rrFilterQuery query, string order, SqlConnection cn) {
            DataSet ds = new DataSet();
            // Fill without a table name puts the rows in a table named Table.
            new SqlDataAdapter(Command(select, query, order, cn)).Fill(ds);
            return ds;
        }

        private int LoadDocuments(DataSet buffer, string select, int itemId, int supplierId, SqlConnection cn) {
            // The stored select ends in its alias bracket, so this WHERE is valid. Command then
            // sees the text end in @SupplierID and joins the stored filter with AND. Example:
            // ReceiptSelect with filter X gives ...AS [Receipt] WHERE [ItemID] = @ItemID AND
            // [SupplierID] = @SupplierID AND (X) ORDER BY [ID].
            SqlCommand cmd = Command(select + " WHERE [ItemID] = @ItemID AND [SupplierID] = @SupplierID", docQuery, " ORDER BY [ID]", cn);
            cmd.Parameters.AddWithValue("@ItemID", itemId);
            cmd.Parameters.AddWithValue("@SupplierID", supplierId);
            // Fill appends to an existing table, so the old rows are cleared first and each call
            // replaces the previous item's lines. The return value is the number of rows this fill
            // added.
            if (buffer.Tables.Count > 0)
                buffer.Tables[0].Clear();
            return new SqlDataAdapter(cmd).Fill(buffer);
        }

        /// <summary>The select with the query's condition (joined by AND when the select already has a WHERE) and parameters.</summary>
        private static SqlCommand Command(string select, rrFilterQuery query, string order, SqlConnection cn) {
            // EndsWith("]") decides between WHERE and AND. Every select here ends with its
            // derived-table alias, while LoadDocuments' WHERE ends with a parameter name. The
            // condition goes in parentheses so an OR inside it cannot escape the AND, and a null
            // query or empty Where adds nothing.
            string where = query == null || string.IsNullOrEmpty(query.Where) ? "" : (select.EndsWith("]") ? " WHERE " : " AND ") + "(" + query.Where + ")";
            SqlCommand cmd = new SqlCommand(select + where + order, cn);
            // Parameters are bound only from a non-null query, and their names must match the ones
            // used in query.Where.
            if (query != null)
                foreach (KeyValuePair<string, object> p in query.Parameters)
                    cmd.Parameters.AddWithValue(p.Key, p.Value);
            return cmd;
        }
    }
}
