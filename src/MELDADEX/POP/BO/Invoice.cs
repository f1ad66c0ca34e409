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
    public class aoInvoice
    {
        private aoInvoice() { }

        /// <summary>
        /// The caller owns the connection and must have opened it.
        /// </summary>
        public static void Load(boInvoice bo, int ID, SqlConnection cn)
        {
            bo.BRule.DbApp.DO.Invoice.Load(bo.Storage, ID, cn);
        }

        public static void Update(boInvoice bo, SqlConnection cn)
        {
           
            // BeginTransaction needs an open connection. This method never opens or closes it.
            using (SqlTransaction tran = cn.BeginTransaction())
            {

                try
                {
                    // Numbering rules apply only to new invoices. Edited ones keep their number
                    // unchecked.
                    bool flag = bo.Current.Row.RowState == DataRowState.Added;

                    if (flag)
                    {
                        // A number typed by the user is kept, but it must not already exist.
                        bool flag2 = bo.Current.Number.Length > 0;
                        if (flag2)
                        {
                            bool flag3 = bo.BRule.DbApp.DO.Invoice.CheckInvoiceNo(bo.Current.Number, cn, tran) != 0;
                            if (flag3)
                                throw new ValidationException(AppResource.INVOICECARD_DUPLICATE_INNUMBER, null);
                        }
                        else
                        {
                            // Supplier invoices draw from the Invoice mask. Every other
                            // DocType draws from the CreditInvoice mask.
                            bool flag5 = bo.Current.DocType == InvoiceType.Invoice;
                            if (flag5) {
                                // A generated number is written to the row before saving. If the
                                // save fails, the row keeps it, so a retry goes through the
                                // duplicate check instead.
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
            // Runs only after commit, so a failed save leaves the row's state and changes intact.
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
            // Runs outside the try, so a failure here does not call RejectChanges.
            bo.EnsureGLAccount();
            try
            {
                // Preparation and cost reading happen before any transaction opens. Only the
                // writes below are transactional.
                header.PreparePost();
                using (SqlConnection cn = new SqlConnection(((SessionRMS)bo.BRule.Session).ConnectionString))
                {
                    cn.Open();
                    //Cost Price to RMS price
                    ioInvoicePostBuffer utils = new ioInvoicePostBuffer(bo.BRule);
                    utils.CopyInvoice(header, cn);
                    //set status
                    header.userID = bo.BRule.Login.User.ID;
                    // The computed totals are stored as fixed amounts on the posted invoice.
                    header.totalAmount= header.TotalAmount ;
                    header.totalTax = header.TotalTax;
                    header.status = InvoiceStatus.Posted;

                    using (SqlTransaction tran = cn.BeginTransaction())
                    {

                        try
                        {
                            // Taxes are applied before the invoice is saved, inside the same
                            // transaction.
                            header.Taxes.SyncTaxEntries(true);
                            //save invoice
                            bo.BRule.DbApp.DO.Invoice.Update(bo.Storage, cn, tran);
                            // The cost update shares the invoice's transaction, so both commit or
                            // both roll back.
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
                bo.Storage.RejectChanges();
                throw ex;
            }
        }            
            
    }
}

internal class InvoiceWorksheetLoader
{
    private InvoiceWorksheetLoader() { }

    /// <summary>
    /// Keeps one worksheet row per item and supplier pair. A repeated pair folds its cost into the
    /// existing row's average instead of adding a row.
    /// </summary>
    internal static bool LoadItems(boInvoiceWksh bo, DataRow r)
    {
        bool flag = bo.Items.LoadByItemAndSupplier((int)r["ItemID"], (int)r["SupplierID"]);
        bool result;
        if (flag)
        {
            boInvoiceWksh.borInvWkshItem i2 = bo.Items.Current;
            // The quantity is converted to base units and made positive. For example, -2 units
            // with QtyPerUOM 12 gives 24. The columns must hold non-null doubles, or the unboxing
            // cast throws.
            i2.UpdateAverageCost(Math.Abs((double)r["Quantity"] * (double)r["QtyPerUOM"]), (decimal)r["UnitCostRMS"]);
            result = true;
        }
        else
        {
            // Returns false only when a new row cannot be added. A located row always returns
            // true.
            bool flag2 = !bo.Items.AddNew();
            if (flag2)
            {
                result = false;
            }
            else
            {
                boInvoiceWksh.borInvWkshItem i2 = bo.Items.Current;
                i2.Row.BeginEdit();
                i2.Row["ItemID"] = r["ItemID"];
                i2.Row["ItemLookupCode"] = r["ItemLookupCode"];
                i2.Row["ItemType"] = r["ItemType"];
                i2.Row["Description"] = r["Description"];
                i2.Row["DepartmentID"] = r["DepartmentID"];
                i2.Row["DepartmentCode"] = r["DepartmentCode"];
                i2.Row["DepartmentName"] = r["DepartmentName"];
                i2.Row["CategoryID"] = r["CategoryID"];
                i2.Row["CategoryCode"] = r["CategoryCode"];
                i2.Row["CategoryName"] = r["CategoryName"];
                i2.Row["SupplierID"] = r["SupplierID"];
                i2.Row["SupplierCode"] = r["SupplierCode"];
                i2.Row["SupplierName"] = r["SupplierName"];
                i2.Row["BinLocation"] = r["BinLocation"];
                i2.Row["Cost"] = r["Cost"];
                i2.Row["Price"] = r["Price"];
                // The average cost is set inside the edit, before EndNew adds the row.
                i2.UpdateAverageCost(Math.Abs((double)r["Quantity"] * (double)r["QtyPerUOM"]), (decimal)r["UnitCostRMS"]);
                i2.Row.EndEdit();
                result = bo.Items.Save();
            }
        }
        return result;
    }

    internal static bool LoadEntry(boInvoiceWksh.borInvWkshItem p, DataRow r)
    {
        // A null parent item yields false and adds nothing.
        bool flag = p == null;
        bool result;
        if (flag)
        {
            result = false;
        }
        else
        {
            bool flag2 = !p.Entries.AddNew();
            if (flag2)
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
                // This is the quantity still to invoice, in base units. For example, (10 - 4) × 6
                // = 36. Unlike LoadItems, no absolute value is taken.
                e.Row["Quantity"] = ((double)r["Quantity"] - (double)r["QtyInvoiced"]) * (double)r["QtyPerUOM"];
                e.Row["UnitCost"] = r["UnitCostInv"];
                e.Row.EndEdit();
                // The entry is ended with EndNew only when its cost differs from the item's
                // average cost. An equal cost returns false.
                bool flag3 = e.UnitCost != p.AvgCost;
                if (flag3)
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
    /// Always adds a new row without locating an existing one, so the caller must avoid duplicates.
    /// Currency columns are copied, and no average cost is set.
    /// </summary>
    internal static bool LoadItemFields(boInvoiceWksh bo, DataRow r)
    {
        bool flag = !bo.Items.AddNew();
        bool result;
        if (flag)
        {
            result = false;
        }
        else
        {
            boInvoiceWksh.borInvWkshItem i = bo.Items.Current;
            i.Row.BeginEdit();
            i.Row["ItemID"] = r["ItemID"];
            i.Row["ItemLookupCode"] = r["ItemLookupCode"];
            i.Row["ItemType"] = r["ItemType"];
            i.Row["Description"] = r["Description"];
            i.Row["DepartmentID"] = r["DepartmentID"];
            i.Row["DepartmentCode"] = r["DepartmentCode"];
            i.Row["DepartmentName"] = r["DepartmentName"];
            i.Row["CategoryID"] = r["CategoryID"];
            i.Row["CategoryCode"] = r["CategoryCode"];
            i.Row["CategoryName"] = r["CategoryName"];
            i.Row["SupplierID"] = r["SupplierID"];
            i.Row["SupplierCode"] = r["SupplierCode"];
            i.Row["SupplierName"] = r["SupplierName"];
            i.Row["CurrencyID"] = r["CurrencyID"];
            i.Row["CurrencyCode"] = r["CurrencyCode"];
            i.Row["BinLocation"] = r["BinLocation"];
            i.Row["Cost"] = r["Cost"];
            i.Row["Price"] = r["Price"];
            i.Row.EndEdit();
            result = bo.Items.Save();
        }
        return result;
    }

    /// <summary>
    /// Unlike LoadEntry, the quantity is copied unconverted and the entry is always ended. The
    /// given amount is stored as AdjCost.
    /// </summary>
    internal static bool LoadEntryWithCost(boInvoiceWksh.borInvWkshItem p, DataRow r, decimal d)
    {
        bool flag = p == null;
        bool result;
        if (flag)
        {
            result = false;
        }
        else
        {
            bool flag2 = !p.Entries.AddNew();
            if (flag2)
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
