using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using MELDADEX.RMSPOP.DB;

namespace MELDADEX.POP.DB {

    /// <summary>POA_UOM and the tender list.</summary>
    public class doBaseUom {

        public void Load(DataSet ds, int id, SqlConnection cn) {
            throw new NotImplementedException();
        }

        public DataSet SelectUOMData(SqlConnection cn) {
            throw new NotImplementedException();
        }

        /// <summary>Keys ID, Code, ExtCode, Name, Inactive; returns the rows changed.</summary>
        public int UpdateUOM(SqlTransaction tr, Hashtable values) {
            throw new NotImplementedException();
        }

        public void InsertUOM(SqlTransaction tr, Hashtable values) {
            throw new NotImplementedException();
        }

        public DataSet SelectTenderData(SqlConnection cn) {
            throw new NotImplementedException();
        }

        public void Update(DataSet ds, SqlConnection cn, SqlTransaction tr) {
            throw new NotImplementedException();
        }

        public void Delete(int id, SqlTransaction tr) {
            throw new NotImplementedException();
        }
    }

    /// <summary>POE_Accounting, the GL account setup.</summary>
    public class doGlAccount {

        public void Load(DataSet ds, int id, SqlConnection cn) {
            throw new NotImplementedException();
        }

        public DataSet SelectGLAccata(SqlConnection cn) {
            throw new NotImplementedException();
        }

        /// <summary>Returns the rows changed.</summary>
        public int UpdateGLAccount(SqlTransaction tr, DataSet ds) {
            throw new NotImplementedException();
        }

        public void InsertGLAccount(SqlTransaction tr, DataSet ds) {
            throw new NotImplementedException();
        }

        public void Update(DataSet ds, SqlConnection cn, SqlTransaction tr) {
            throw new NotImplementedException();
        }

        public void Delete(int id, SqlConnection cn, SqlTransaction tr) {
            throw new NotImplementedException();
        }
    }

    /// <summary>Finance export of posted invoices: POE_Invoice, POE_InvoiceDetail, POE_InvoiceTax.</summary>
    public class doFinanceApp {

        public void InsertInvoice(recFinInvoice rec, SqlTransaction tr) {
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
            SqlCommand cmd = new SqlCommand(string.Empty, tr.Connection, tr);
            string names = string.Empty, values = string.Empty;
            for (int i = 0; i < pairs.Length; i += 2) {
                names += (i == 0 ? "[" : ", [") + pairs[i] + "]";
                values += (i == 0 ? "@" : ", @") + pairs[i];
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
