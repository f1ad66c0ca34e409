using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using MELDADEX.RMSPOP.DB;

namespace MELDADEX.POP.DB {

    /// <summary>POA_UOM and the tender list.</summary>
    public class doBaseUom : doTable {

        public doBaseUom() : base("POA_UOM", null, true) { }

        public DataSet SelectUOMData(SqlConnection cn) {
            DataSet ds = new DataSet();
            new SqlDataAdapter(new SqlCommand("SELECT * FROM [POA_UOM] ORDER BY [Code]", cn)).Fill(ds);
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

        public doGlAccount() : base("POE_Accounting",
            "SELECT T.*, D.[Code] AS [DepartmentCode] FROM [POE_Accounting] T LEFT JOIN [Department] D ON D.[ID] = T.[DepartmentID]", true, "DepartmentCode") { }

        public DataSet SelectGLAccata(SqlConnection cn) {
            DataSet ds = new DataSet();
            ds.Tables.Add("GlAccount");
            Fill(ds.Tables[0], null, 0, cn, "T.[AccountType]");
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

        /// <summary>RMS Item joined with POA_Item.</summary>
        public DataSet LoadItem(int itemId, SqlConnection cn) {
            throw new NotImplementedException();
        }
    }

    /// <summary>Supplier mass-update worksheet reads.</summary>
    public class doSupplierWksh {

        public DataSet LoadSupplier(int id, SqlConnection cn) {
            throw new NotImplementedException();
        }

        public DataSet LoadSupplier(rrFilterQuery query, SqlConnection cn) {
            throw new NotImplementedException();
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
