/*
 * Handles loading, saving, deleting and posting of invoices, and fills invoice worksheets from
 * data rows. aoInvoice wraps the data-access calls in transactions and accepts the in-memory
 * storage only after a commit. Update numbers new invoices that have no number, and Post writes
 * the invoice and its posting buffer together. InvoiceWorksheetLoader adds worksheet items and
 * their document entries from query rows and reports through its return value whether a save took
 * place.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using MELDADEX.POP.BO;
using MELDADEX.RMS.BO;
using MELDADEX.RMSPOP.Common;
using MELDADEX.RMS.DB;
using MELDADEX.POP.Common;
using MELDADEX.APP.Resources;
using MELDADEX.POP.DB;
using MELDADEX.APP.Core.Shared.Contracts;
using MELDADEX.RMSPOP.Forms;

namespace MELDADEX.POP.BO
{
    /// <summary>
    /// Static invoice operations that act on a boInvoice's storage and current row.
    /// </summary>
    public class aoInvoice
    {
        private aoInvoice() { }

        public static void Load(boInvoice bo, int ID, SqlConnection cn)
        {
            // Fills the storage from the caller's connection. No transaction is used.
            bo.BRule.DbApp.DO.Invoice.Load(bo.Storage, ID, cn);
        }

        /// <summary>
        /// The caller must pass an open connection, because a transaction is started on it at once.
        /// </summary>
        public static void Update(boInvoice bo, SqlConnection cn)
        {
           
            using (SqlTransaction tran = cn.BeginTransaction())
            {

                try
                {
                    // Numbering and the duplicate check apply only to added rows. Edited invoices
                    // are saved without either step.
                    if (bo.Current.Row.RowState == DataRowState.Added)
                    {
                        if (bo.Current.Number.Length > 0)
                        {
                            // A number typed in by the user is checked inside the transaction, and
                            // any nonzero result is a duplicate.
                            if (bo.BRule.DbApp.DO.Invoice.CheckInvoiceNo(bo.Current.Number, cn, tran) != 0)
                                throw new ValidationException(AppResource.INVOICECARD_DUPLICATE_INNUMBER, null);
                        }
                        else
                        {
                            // Supplier invoices draw from the Invoice mask. Every other
                            // DocType draws from the CreditInvoice mask.
                            if (bo.Current.DocType == InvoiceType.Invoice) {
                                // The transaction is passed along, so the new number is drawn
                                // within the same transaction that saves the invoice.
                                bo.Current.number = bo.BRule.Configuration.GetNewOrderNumber(MaskOrderType.Invoice, cn, tran, true);
                            } else {
                                bo.Current.number = bo.BRule.Configuration.GetNewOrderNumber(MaskOrderType.CreditInvoice, cn, tran, true);
                            }
                        }
                    }                    
                    //save
                    bo.BRule.DbApp.DO.Invoice.Update(bo.Storage, cn, tran);

                    tran.Commit();
                }
                catch (Exception ex)
                {
                    tran.Rollback();
                    throw ex;
                }
            }
            // Runs only when the commit succeeded, because a failure rethrows before it.
            bo.Storage.AcceptChanges();
        }

        /// <summary>
        /// Removes the current invoice with its lines and taxes.
        /// </summary>
        public static void Delete(boInvoice bo)
        {
            using (SqlConnection cn = new SqlConnection(((SessionRMS)bo.BRule.Session).ConnectionString))
            {
                cn.Open();
                using (SqlTransaction tran = cn.BeginTransaction())
                {
                    try
                    {
                        // One data-access call does the whole delete within the transaction. The
                        // in-memory storage is left as it was.
                        bo.BRule.DbApp.DO.Invoice.Delete(bo.Current.ID, cn, tran);
                        tran.Commit();
                    }
                    catch (Exception ex)
                    {
                        tran.Rollback();
                        throw ex;
                    }
                }
            }
        }

        //Post
        public static void Post(boInvoice bo)
        {
            boInvoice.borInvoice header = bo.Current;
            // Called before the try block, so a failure here does not reject the storage's pending
            // changes.
            bo.EnsureGLAccount();
            try
            {
                header.PreparePost();
                using (SqlConnection cn = new SqlConnection(((SessionRMS)bo.BRule.Session).ConnectionString))
                {
                    cn.Open();
                    //Cost Price to RMS price
                    ioInvoicePostBuffer utils = new ioInvoicePostBuffer(bo.BRule);
                    // The invoice is copied into the posting buffer on the bare connection, before
                    // the transaction opens.
                    utils.CopyInvoice(header, cn);
                    //set status
                    header.userID = bo.BRule.Login.User.ID;
                    // The computed totals are stored in the header fields so they are saved with
                    // the posted invoice.
                    header.totalAmount= header.TotalAmount ;
                    header.totalTax = header.TotalTax;
                    // The status changes only in memory until the update below commits. If any
                    // step fails, the outer catch reverts it.
                    header.status = InvoiceStatus.Posted;

                    using (SqlTransaction tran = cn.BeginTransaction())
                    {

                        try
                        {
                            header.Taxes.SyncTaxEntries(true);
                            //save invoice
                            bo.BRule.DbApp.DO.Invoice.Update(bo.Storage, cn, tran);
                            // The buffer is posted in the same transaction as the invoice update,
                            // so both are committed or both are rolled back.
                            utils.PostBuffer(tran);
                            tran.Commit();
                        }
                        catch (Exception ex)
                        {
                            tran.Rollback();
                            throw ex;
                        }
                    }
                     bo.Storage.AcceptChanges();
                }

               
            }
            catch (Exception ex)
            {
                // Rejects changes after any failure from PreparePost onward, which also undoes the
                // status and totals set above.
                bo.Storage.RejectChanges();
                throw ex;
            }
        }            
            
    }
}

/// <summary>
/// Builds worksheet items and entries from query rows. The casts on ItemID, SupplierID, Quantity,
/// QtyPerUOM and the cost columns unbox to exact types, so a null or different type there throws.
/// </summary>
internal class InvoiceWorksheetLoader
{
    private InvoiceWorksheetLoader() { }

    internal static bool LoadItems(boInvoiceWksh bo, DataRow r)
    {
        bool result;
        // For an existing item and supplier, only the average cost is updated. The method returns
        // true without calling Save.
        if (bo.Items.LoadByItemAndSupplier((int)r["ItemID"], (int)r["SupplierID"]))
        {
            boInvoiceWksh.borInvWkshItem item = bo.Items.Current;
            // Uses the absolute base quantity. For example, Quantity -4 with QtyPerUOM 6 gives 24,
            // so negative rows count by size alone.
            item.UpdateAverageCost(Math.Abs((double)r["Quantity"] * (double)r["QtyPerUOM"]), (decimal)r["UnitCostRMS"]);
            result = true;
        }
        else
        {
            if (!bo.Items.AddNew())
            {
                result = false;
            }
            else
            {
                boInvoiceWksh.borInvWkshItem item = bo.Items.Current;
                item.Row.BeginEdit();
                item.Row["ItemID"] = r["ItemID"];
                item.Row["ItemLookupCode"] = r["ItemLookupCode"];
                item.Row["ItemType"] = r["ItemType"];
                item.Row["Description"] = r["Description"];
                item.Row["DepartmentID"] = r["DepartmentID"];
                item.Row["DepartmentCode"] = r["DepartmentCode"];
                item.Row["DepartmentName"] = r["DepartmentName"];
                item.Row["CategoryID"] = r["CategoryID"];
                item.Row["CategoryCode"] = r["CategoryCode"];
                item.Row["CategoryName"] = r["CategoryName"];
                item.Row["SupplierID"] = r["SupplierID"];
                item.Row["SupplierCode"] = r["SupplierCode"];
                item.Row["SupplierName"] = r["SupplierName"];
                item.Row["BinLocation"] = r["BinLocation"];
                item.Row["Cost"] = r["Cost"];
                item.Row["Price"] = r["Price"];
                item.UpdateAverageCost(Math.Abs((double)r["Quantity"] * (double)r["QtyPerUOM"]), (decimal)r["UnitCostRMS"]);
                item.Row.EndEdit();
                result = bo.Items.Save();
            }
        }
        return result;
    }

    /// <summary>
    /// Returns false when the parent item is null, when no entry can be added, or when the entry's
    /// cost equals the item's average cost.
    /// </summary>
    internal static bool LoadEntry(boInvoiceWksh.borInvWkshItem p, DataRow r)
    {
        bool result;
        if (p == null)
        {
            result = false;
        }
        else
        {
            if (!p.Entries.AddNew())
            {
                result = false;
            }
            else
            {
                boInvoiceWksh.borInvWkshEntry e = p.Entries.Current;
                e.Row.BeginEdit();
                e.Row["ID"] = r["ID"];
                e.Row["DocumentID"] = r["ReceiptID"];
                e.Row["DocType"] = r["DocType"];
                e.Row["DocNumber"] = r["Number"];
                e.Row["ExternalDocNo"] = r["SupplierDelNo"];
                e.Row["OrderDate"] = r["OrderDate"];
                e.Row["DatePosted"] = r["DatePosted"];
                e.Row["SupplierID"] = r["SupplierID"];
                e.Row["ItemID"] = r["ItemID"];
                // Gives the quantity still to invoice in base units. For example, (10 - 4) * 12 =
                // 72.
                e.Row["Quantity"] = ((double)r["Quantity"] - (double)r["QtyInvoiced"]) * (double)r["QtyPerUOM"];
                e.Row["UnitCost"] = r["UnitCostInv"];
                e.Row.EndEdit();
                // An entry whose cost matches the average cost is not saved, and the method
                // returns false.
                if (e.UnitCost != p.AvgCost)
                {
                    result = p.Entries.Save();
                }
                else
                {
                    result = false;
                }
            }
        }
        return result;
    }
    /// <summary>
    /// Always adds a new item, with no lookup for an existing one. Unlike LoadItems, it copies the
    /// currency columns and does not touch the average cost.
    /// </summary>
    internal static bool LoadItemFields(boInvoiceWksh bo, DataRow r)
    {
        bool result;
        if (!bo.Items.AddNew())
        {
            result = false;
        }
        else
        {
            boInvoiceWksh.borInvWkshItem item = bo.Items.Current;
            item.Row.BeginEdit();
            item.Row["ItemID"] = r["ItemID"];
            item.Row["ItemLookupCode"] = r["ItemLookupCode"];
            item.Row["ItemType"] = r["ItemType"];
            item.Row["Description"] = r["Description"];
            item.Row["DepartmentID"] = r["DepartmentID"];
            item.Row["DepartmentCode"] = r["DepartmentCode"];
            item.Row["DepartmentName"] = r["DepartmentName"];
            item.Row["CategoryID"] = r["CategoryID"];
            item.Row["CategoryCode"] = r["CategoryCode"];
            item.Row["CategoryName"] = r["CategoryName"];
            item.Row["SupplierID"] = r["SupplierID"];
            item.Row["SupplierCode"] = r["SupplierCode"];
            item.Row["SupplierName"] = r["SupplierName"];
            item.Row["CurrencyID"] = r["CurrencyID"];
            item.Row["CurrencyCode"] = r["CurrencyCode"];
            item.Row["BinLocation"] = r["BinLocation"];
            item.Row["Cost"] = r["Cost"];
            item.Row["Price"] = r["Price"];
            item.Row.EndEdit();
            result = bo.Items.Save();
        }
        return result;
    }

    /// <summary>
    /// Unlike LoadEntry, it copies the quantity unchanged, stores the given adjusted cost and
    /// always saves once the entry is added.
    /// </summary>
    internal static bool LoadEntryWithCost(boInvoiceWksh.borInvWkshItem p, DataRow r, decimal d)
    {
        bool result;
        if (p == null)
        {
            result = false;
        }
        else
        {
            if (!p.Entries.AddNew())
            {
                result = false;
            }
            else
            {
                boInvoiceWksh.borInvWkshEntry e = p.Entries.Current;
                e.Row.BeginEdit();
                e.Row["ID"] = r["ID"];
                e.Row["DocumentID"] = r["OrderID"];
                e.Row["DocType"] = r["DocType"];
                e.Row["DocNumber"] = r["Number"];
                e.Row["ExternalDocNo"] = r["SupplierDocNo"];
                e.Row["OrderDate"] = r["OrderDate"];
                e.Row["SupplierID"] = r["SupplierID"];
                e.Row["ItemID"] = r["ItemID"];
                e.Row["UOMID"] = r["UOMID"];
                e.Row["UOMCode"] = r["UOMCode"];
                e.Row["Quantity"] = r["Quantity"];
                e.Row["CurrencyID"] = r["CurrencyID"];
                e.Row["CurrencyCode"] = r["CurrencyCode"];
                e.Row["UnitCost"] = r["UnitCost"];
                e.Row["AdjCost"] = d;
                e.Row.EndEdit();
                result = p.Entries.Save();
            }
        }
        return result;
    }
}
