using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using MELDADEX.RMSPOP.DB;

namespace MELDADEX.POP.DB {

    /// <summary>POA_UOM and the tender list.</summary>
    public class doBaseUom : doTable {

        public doBaseUom() : base("POA_UOM", true, "Code", "ExtCode", "Name", "Inactive") { }

        public DataSet SelectUOMData(SqlConnection cn) {
            DataSet ds = new DataSet();
            new SqlDataAdapter(new SqlCommand("SELECT * FROM [POA_UOM] ORDER BY [Code]", cn)).Fill(ds, "UOM");
            return ds;
        }

        /// <summary>Keys ID, Code, ExtCode, Name, Inactive; returns the rows changed.</summary>
        public int UpdateUOM(SqlTransaction tr, Hashtable values) {
            return UomCommand("UPDATE [POA_UOM] SET [Code] = @Code, [ExtCode] = @ExtCode, [Name] = @Name, [Inactive] = @Inactive WHERE [ID] = @ID", tr, values).ExecuteNonQuery();
        }

        public void InsertUOM(SqlTransaction tr, Hashtable values) {
            UomCommand("INSERT INTO [POA_UOM] ([Code], [ExtCode], [Name], [Inactive]) VALUES (@Code, @ExtCode, @Name, @Inactive)", tr, values).ExecuteNonQuery();
        }

        /// <summary>Inactive comes as text ("True", "False").</summary>
        private static SqlCommand UomCommand(string sql, SqlTransaction tr, Hashtable values) {
            SqlCommand cmd = new SqlCommand(sql, tr.Connection, tr);
            cmd.Parameters.AddWithValue("@ID", values["ID"]);
            cmd.Parameters.AddWithValue("@Code", values["Code"]);
            cmd.Parameters.AddWithValue("@ExtCode", values["ExtCode"]);
            cmd.Parameters.AddWithValue("@Name", values["Name"]);
            cmd.Parameters.AddWithValue("@Inactive", Convert.ToBoolean(values["Inactive"]));
            return cmd;
        }

        public DataSet SelectTenderData(SqlConnection cn) {
            DataSet ds = new DataSet();
            new SqlDataAdapter(new SqlCommand("SELECT * FROM [Tender] ORDER BY [Code]", cn)).Fill(ds);
            return ds;
        }

        public void Delete(int id, SqlTransaction tr) {
            Delete(id, tr.Connection, tr);
        }
    }

    /// <summary>POE_Accounting, the GL account setup: one account per AccountType.</summary>
    public class doGlAccount : doTable {

        public doGlAccount() : base("POE_Accounting", false, "AccountType", "DepartmentID", "AccountNo", "Description") { }

        protected override string Select {
            get { return "SELECT T.*, D.[Code] AS [DepartmentCode] FROM [POE_Accounting] T LEFT JOIN [Department] D ON D.[ID] = T.[DepartmentID]"; }
        }

        public DataSet SelectGLAccata(SqlConnection cn) {
            DataSet ds = new DataSet();
            new SqlDataAdapter(new SqlCommand(Select + " ORDER BY T.[AccountType]", cn)).Fill(ds, "GlAccount");
            return ds;
        }

        /// <summary>Writes each row over the account of its AccountType; returns the rows changed.</summary>
        public int UpdateGLAccount(SqlTransaction tr, DataSet ds) {
            int count = 0;
            foreach (DataRow row in ds.Tables[0].Select())
                count += AccountCommand("UPDATE [POE_Accounting] SET [DepartmentID] = @DepartmentID, [AccountNo] = @AccountNo, [Description] = @Description WHERE [AccountType] = @AccountType", tr, row).ExecuteNonQuery();
            return count;
        }

        public void InsertGLAccount(SqlTransaction tr, DataSet ds) {
            foreach (DataRow row in ds.Tables[0].Select())
                AccountCommand("INSERT INTO [POE_Accounting] ([AccountType], [DepartmentID], [AccountNo], [Description]) VALUES (@AccountType, @DepartmentID, @AccountNo, @Description)", tr, row).ExecuteNonQuery();
        }

        private static SqlCommand AccountCommand(string sql, SqlTransaction tr, DataRow row) {
            SqlCommand cmd = new SqlCommand(sql, tr.Connection, tr);
            foreach (string c in new[] { "AccountType", "DepartmentID", "AccountNo", "Description" })
                cmd.Parameters.AddWithValue("@" + c, row[c]);
            return cmd;
        }
    }

    /// <summary>Finance export of posted invoices.</summary>
    public class doFinanceApp {

        public void InsertInvoice(recFinInvoice rec, SqlTransaction tr) {
            throw new NotImplementedException();
        }

        public void InsertInvoiceDetail(recFinInvoiceDetail rec, SqlTransaction tr) {
            throw new NotImplementedException();
        }

        public void InsertInvoiceTax(recFinInvoiceTax rec, SqlTransaction tr) {
            throw new NotImplementedException();
        }
    }

    /// <summary>Inventory maintenance worksheet reads.</summary>
    public class doInvtWksh {

        /// <summary>RMS Item with department and category, joined with POA_Item (ID2 is null when the item has no POA_Item row).</summary>
        public DataSet LoadItem(int itemId, SqlConnection cn) {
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

        public DataSet LoadSupplier(int id, SqlConnection cn) {
            SqlCommand cmd = new SqlCommand(SupplierSelect + " WHERE [ID] = @ID", cn);
            cmd.Parameters.AddWithValue("@ID", id);
            DataSet ds = new DataSet();
            new SqlDataAdapter(cmd).Fill(ds, "Supplier");
            return ds;
        }

        /// <summary>The suppliers that match the query's condition (on the columns above), by code.</summary>
        public DataSet LoadSupplier(rrFilterQuery query, SqlConnection cn) {
            SqlCommand cmd = new SqlCommand(SupplierSelect + (string.IsNullOrEmpty(query.Where) ? "" : " WHERE " + query.Where) + " ORDER BY [Code]", cn);
            foreach (KeyValuePair<string, object> p in query.Parameters)
                cmd.Parameters.AddWithValue(p.Key, p.Value);
            DataSet ds = new DataSet();
            new SqlDataAdapter(cmd).Fill(ds, "Supplier");
            return ds;
        }
    }

    /// <summary>Invoice cost worksheet reads.</summary>
    public class doInvoiceWksh {

        public DataSet LoadInvForReceipt(rrFilterQuery query, SqlConnection cn) {
            throw new NotImplementedException();
        }

        public DataSet LoadInvForOrder(rrFilterQuery query, SqlConnection cn) {
            throw new NotImplementedException();
        }

        public DataSet LoadInvForOrderNew(rrFilterQuery query, SqlConnection cn, bool isHQControlled) {
            throw new NotImplementedException();
        }

        /// <summary>Prepares the per-item receipt query.</summary>
        public void BuildReceipt(rrFilterQuery query) {
            throw new NotImplementedException();
        }

        /// <summary>Prepares the per-item order query.</summary>
        public void BuildOrder(rrFilterQuery query) {
            throw new NotImplementedException();
        }

        /// <summary>Refills buffer.Tables[0]; returns the row count.</summary>
        public int LoadReceipt(DataSet buffer, int itemId, int supplierId, SqlConnection cn) {
            throw new NotImplementedException();
        }

        public int LoadOrder(DataSet buffer, int itemId, int supplierId, SqlConnection cn) {
            throw new NotImplementedException();
        }

        public int LoadOrderNew(DataSet buffer, int itemId, int supplierId, SqlConnection cn, bool isHQControlled) {
            throw new NotImplementedException();
        }
    }
}
