/*
 * Loads, saves and deletes supplier records for a boSupplier and fills two lookup tables for the
 * supplier screen. Load and Update reuse bo.BRule.CN when it is set; otherwise they open a
 * connection from the session's connection string, which is disposed when the call ends. Writes go
 * through pfReconcile or Delete, and each of those wraps its write in its own transaction. Saving
 * checks the supplier Code through CheckTableCode before writing, and deleting first tests the
 * supplier's references from orders and items.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using MELDADEX.RMSPOP.Common;
using MELDADEX.RMSPOP.Forms;
using MELDADEX.POP.Common.View;

namespace MELDADEX.POP.BO
{
    public class aoSupplier
    {
        private aoSupplier()
        {
        }

        public static void Load(boSupplier bo, Int32 ID, boSupplierEditMode em)
        {
            // A non-null shared connection is used as given and is not disposed here, because the
            // caller owns it.
            if (bo.BRule.CN != null)
            {
                bo.BRule.DbApp.DO.Supplier.Load(bo.Storage, ID, (Int32)em, bo.BRule.CN);
                return;
            }

            using (SqlConnection cn = new SqlConnection(((SessionRMS) bo.BRule.Session).ConnectionString))
            {
                cn.Open();
                bo.BRule.DbApp.DO.Supplier.Load(bo.Storage, ID, (Int32)em, cn);
            }
        }

        public static DataSet Load_SupplierByRONum(boSupplier bo, String ReorderNumber)
        {
            DataSet ds = new DataSet();
            using (SqlConnection cn = new SqlConnection(((SessionRMS) bo.BRule.Session).ConnectionString))
            {
                cn.Open();
                ds = new DataSet();
                // The empty DataSet created above is always replaced by whatever
                // GetSupplierByReorderNum returns, and that result is handed back unchanged.
                ds = bo.BRule.DbApp.DO.Supplier.GetSupplierByReorderNum(cn, ReorderNumber);
            }

            return ds;
            
        }

        public static void Update(boSupplier bo, boSupplierEditMode em)
        {
            if (bo.BRule.CN != null)
            {
                aoSupplier.pfReconcile(bo, em, bo.BRule.CN);
                return;
            }

            using (SqlConnection cn = new SqlConnection(((SessionRMS) bo.BRule.Session).ConnectionString))
            {
                cn.Open();
                aoSupplier.pfReconcile(bo, em, cn);
            }
        }

        private static void pfReconcile(boSupplier bo, boSupplierEditMode em, SqlConnection cn)
        {
            using (SqlTransaction ts = cn.BeginTransaction())
            {
                try
                {
                    // The Code check runs only for added or modified rows and inside the same
                    // transaction as the update. A nonzero CheckTableCode result on Supplier.Code,
                    // given the current ID, raises UNIQUE_MSG formatted with the supplier label.
                    if (((borBase) bo.Current).Row.RowState == DataRowState.Added ||
                        ((borBase) bo.Current).Row.RowState == DataRowState.Modified)
                    {
                        if (bo.BRule.DbRms.CheckTableCode("Supplier", "Code", bo.Current.Code, cn, ts, bo.Current.ID) != 0)
                        {
                            throw new ValidationException(string.Format(MELDADEX.APP.Resources.AppResource.UNIQUE_MSG, MELDADEX.APP.Resources.AppResource.INV_SUPPLIER));
                        }
                    }

                    // The edit mode is passed as its integer value, so the enum value the caller
                    // chose decides what DO.Supplier.Update writes.
                    bo.BRule.DbApp.DO.Supplier.Update(bo.Storage, (Int32) em, cn, ts);
                    ts.Commit();
                    // AcceptChanges runs only after Commit, so a failed save keeps the row states
                    // intact for another attempt.
                    bo.Storage.AcceptChanges();
                }
                catch (Exception e)
                {
                    // On failure the transaction is rolled back and cn is closed before the
                    // exception is rethrown. This also closes a shared bo.BRule.CN when Update
                    // passed it in.
                    if (ts != null) ts.Rollback();
                    cn.Close();
                    throw e;
                }
            }
        }

        public static void Delete(boSupplier bo)
        {
            Boolean sw;
            Boolean sw1;
            using (SqlConnection cn = new SqlConnection(((SessionRMS) bo.BRule.Session).ConnectionString))
            {
                cn.Open();

                // Both reference checks run on the open connection before any transaction starts.
                // A false TestRelation result raises a validation error that names the supplier
                // and the referring table, with Order checked before Item.
                sw = bo.BRule.DbRms.TestRelation(cn, "POD_Order", null, bo.Current.ID, new [] { "SupplierID" });
                if (!sw) throw new ValidationException(MELDADEX.APP.Resources.ResAppText.ErrorRecReference("Supplier", bo.Current.SupplierName, "'Order'"));

                sw1 = bo.BRule.DbRms.TestRelation(cn, "Item", null, bo.Current.ID, new [] { "SupplierID" });
                if (!sw1) throw new ValidationException(MELDADEX.APP.Resources.ResAppText.ErrorRecReference("Supplier", bo.Current.SupplierName, "'Item'"));

                using (SqlTransaction ts = cn.BeginTransaction())
                {
                    try
                    {
                        // Only the database row for bo.Current.ID is deleted; bo.Storage is not
                        // touched in this method.
                        bo.BRule.DbApp.DO.Supplier.Delete(bo.Current.ID, cn, ts);
                        ts.Commit();
                    }
                    catch (Exception e1)
                    {
                        ts.Rollback();
                        throw e1;
                    }
                }
            }


            
        }
        #region ##Added for Supplier Screen##

        //This function will be used to fill the currency combo box in supplier screen.
        public static DataTable FillCurrrency(boSupplier bo)
        {
            SqlConnection cn = null;
            SqlCommand cmd = null;
            SqlDataAdapter da = null;
            DataSet ds = null;
            DataTable dtbl = null;
            try
            {
                //Select query to be used in order to fill combo box for currency
                String SelectCommandText = "select 0 as ID, 'Default Currency' as description union select ID,description from Currency";

                cn = new SqlConnection(((SessionRMS)bo.BRule.Session).ConnectionString);
                cmd = new SqlCommand();
                cmd.Connection = cn;
                cmd.CommandType = CommandType.Text;
                // The union adds a row with ID 0 and the text Default Currency to the Currency
                // rows. UNION also drops duplicate rows, and with no ORDER BY the row order is
                // left to the server.
                cmd.CommandText = SelectCommandText;

                cn.Open();
                da = new SqlDataAdapter(cmd);
                ds = new DataSet();
                da.Fill(ds);
                dtbl = ds.Tables[0];
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // The finally block releases the command and connection whether the fill succeeds
                // or throws. The returned DataTable stays usable after the connection is closed.
                if (cmd != null) cmd.Dispose();
                if (cn != null) cn.Dispose();
            }
            return dtbl;
        }

        public static DataTable GetCustomCaption(boSupplier bo)
        {
            SqlDataAdapter da = null;
            DataSet ds = null;
            DataTable dtbl = null;
            try
            {
                //Select query to be used in order to get all custom captions for demographic fields
                String SelectCommandText = "select ID,Style,Caption from CustomCaption where Style>=19 and Style <=33";

                // Captions with Style from 19 through 33 inclusive are selected. The using blocks
                // close the connection before the detached table is returned.
                using (SqlConnection cn = new SqlConnection(((SessionRMS)bo.BRule.Session).ConnectionString))
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.Connection = cn;
                        cmd.CommandType = CommandType.Text;
                        cmd.CommandText = SelectCommandText;

                        cn.Open();
                        da = new SqlDataAdapter(cmd);
                        ds = new DataSet();
                        da.Fill(ds);
                        dtbl = ds.Tables[0];
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return dtbl;
        }
        #endregion
    }
}
