using System;
using System.Collections;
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
