/*
 * Loads unit-of-measure and tender data and writes unit-of-measure changes for a boBaseUom through
 * its DataAccess object. SaveUomRows and DeleteUomRows run inside a transaction the caller
 * supplies. SaveUom, DeleteUom and the loaders open their own connection from the session's
 * connection string. Row-by-row saving passes each row's values through the static rov table,
 * which pfTblAttri fills just before each update or insert.
 */
using System;
using System.Collections;
using System.Data.SqlClient;
using System.Data;
using MELDADEX.POP.BO;
using MELDADEX.POP.BO.Generic;
using MELDADEX.RMSPOP.Common;

internal class UomPersistence
{
    /// <summary>
    /// Holds the column values of the row being saved. pfTblAttri replaces it for each row and
    /// SaveUomRows reads it right after, so those two calls must stay paired in that order. Being
    /// static, it is shared by every caller of this class.
    /// </summary>
    private static Hashtable rov;

    private UomPersistence()
    {
    }
    
    #region "## GetStoreMethods ##"
        public static void LoadUomList(boBaseUom bo)
        {
            using (SqlConnection cn = new SqlConnection(((SessionRMS)bo.BRule.Session).ConnectionString))
            {
                cn.Open();
                try
                {
                    DataSet ds = bo.DataAccess.SelectUOMData(cn);
                    cn.Close();
                    bo.dsSelectUOM = ds;
                }
                catch (Exception e3)
                {
                    throw e3;
                }
            }
        }

        public static Boolean SaveUomRows(boBaseUom bo,DataSet ds, SqlTransaction ts)
        {
            int l;
            DataRow dr;
            Boolean sw1;
            Boolean sw = false;
            try
            {
                // An empty first table skips the loop and still returns true; any exception
                // propagates instead of producing false.
                Boolean sw2 = ds.Tables[0].Rows.Count > 0;
                if (sw2)
                {
                    l = 0;
                    while (l < ds.Tables[0].Rows.Count)
                    {
                        dr = ds.Tables[0].Rows[l];
                        pfTblAttri( dr);
                        // Each row is tried as an update first and is inserted when UpdateUOM
                        // reports zero rows. For example, three rows with one new among them give
                        // three updates and one insert.
                        int i = bo.DataAccess.UpdateUOM(ts, rov);
                        sw1 = i == 0;
                        if (sw1)
                        {
                            bo.DataAccess.InsertUOM(ts, rov);
                        }
                        l++;
                    }
                }
                sw = true;
            }
            catch (Exception e3)
            {
                throw e3;
            }
            return sw;
        }

        #region ##SetFieldMethods##
        private static void pfTblAttri(DataRow dr)
        {
            rov = new Hashtable();
            // Convert.ToInt32 throws on a DBNull ID, while Convert.ToString turns DBNull into an
            // empty string, so missing text columns are passed as empty. Inactive is passed as a
            // string as well.
            rov.Add("ID", Convert.ToInt32(dr["ID"]));
            rov.Add("Code", Convert.ToString(dr["Code"]));
            rov.Add("ExtCode", Convert.ToString(dr["ExtCode"]));
            rov.Add("Name", Convert.ToString(dr["Name"]));
            rov.Add("Inactive", Convert.ToString(dr["Inactive"]));
        }
        #endregion
    #endregion
    #region " Tender Code"
        public static DataSet LoadTenderData(boBaseUom bo)
        {
            DataSet ds = new DataSet();
            using (SqlConnection cn = new SqlConnection(((SessionRMS)bo.BRule.Session).ConnectionString))
            {
                cn.Open();
                // The returned DataSet is the one SelectTenderData produces; the empty DataSet
                // created above is discarded.
                ds = bo.DataAccess.SelectTenderData(cn);
                cn.Close();
            }
            return ds;
        }
    #endregion

        #region "## ReconcileMethods ##"
        public static void SaveUom(boBaseUom bo)
        {
            using (SqlConnection cn = new SqlConnection(((SessionRMS)bo.BRule.Session).ConnectionString))
            {
                cn.Open();
                using (SqlTransaction ts = cn.BeginTransaction())
                {
                    try
                    {
                        // Only added or modified rows are checked against POA_UOM.Code. A nonzero
                        // CheckTableCode result raises the duplicate message, and the catch rolls
                        // back.
                        Boolean sw1 = (((borBase)bo.Current).Row.RowState == DataRowState.Added || ((borBase)bo.Current).Row.RowState == DataRowState.Modified) &&
                            (bo.BRule.DbRms.CheckTableCode("POA_UOM", "Code", bo.Current.Code, cn, ts, bo.Current.ID) != 0);
                        if (sw1)
                            throw new ValidationException(((SessionRMS)bo.BRule.Session).TextRms["MSG_VAL_DUPLICATE"]);

                        bo.DataAccess.Update(bo.Storage, cn, ts);
                        ts.Commit();
                        bo.Storage.AcceptChanges();
                    }
                    catch (Exception e1)
                    {
                        ts.Rollback();
                        throw e1;
                    }
                }
            }
        }

        public static void DeleteUom(boBaseUom bo, Int32 i1)
        {
            using (SqlConnection cn = new SqlConnection(((SessionRMS)bo.BRule.Session).ConnectionString))
            {
                cn.Open();
                // Runs only the reference checks for i1. POA_Item's unit column and three
                // purchase-UOM columns are tested first, and POD_OrderEntry.UOMID is tested only
                // if that first check returned true. Any false result throws, and returning
                // normally means both checks passed; nothing is deleted here.
                Boolean sw0 = bo.BRule.DbRms.TestRelation(cn, "POA_Item", null, i1,
                    new String[] {"UnitOfMeasure", "PurchUOMID1", "PurchUOMID2", "PurchUOMID3"});
                Boolean sw1 = sw0;
                if (sw1) sw0 = bo.BRule.DbRms.TestRelation(cn, "POD_OrderEntry", null, i1, new String[] {"UOMID"});

                if (!sw0) throw new ValidationException("Can't be deleted.");
            }
        }

        public static void DeleteUomRows(boBaseUom bo, DataTable Dt, SqlTransaction ts)
        {
            try
            {
                int i = 0;
                while (i < Dt.Rows.Count)
                {
                    // The IDs come from the passed table, not from bo.Storage. A DBNull ID makes
                    // Convert.ToInt32 throw and stops the loop partway.
                    bo.DataAccess.Delete(Convert.ToInt32(Dt.Rows[i]["ID"]), ts);
                    i++;
                }
                // Storage changes are accepted once every ID has been deleted, before the caller's
                // transaction is committed.
                bo.Storage.AcceptChanges();

            }
            catch (Exception e1)
            {
                throw e1;
            }
        }
        #endregion
}
