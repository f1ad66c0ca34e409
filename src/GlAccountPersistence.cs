/*
 * Loads, saves and deletes general-ledger account rows for a boGlAccount through its DataAccess
 * object. LoadGlAccounts, SaveGlAccountWithCheck and DeleteGlAccount open their own connection
 * from the session's connection string. SaveGlAccount works inside a transaction the caller owns.
 * The self-managed save and delete commit first and only then call AcceptChanges on bo.Storage, so
 * a failure leaves the pending row changes in place for another attempt.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using MELDADEX.POP.BO;
using MELDADEX.POP.BO.Generic;
using MELDADEX.RMSPOP.Common;

internal class GlAccountPersistence
{
    private GlAccountPersistence()
    {
    }

    #region "## GetStoreMethods ##"
    public static void LoadGlAccounts(boGlAccount bo)
    {
        using (SqlConnection cn = new SqlConnection(((SessionRMS)bo.BRule.Session).ConnectionString))
        {
            cn.Open();
            try
            {
                // The dataset is assigned to bo.dsSelectGLAcc only after the select succeeds; if
                // it throws, the previous value stays as it was.
                DataSet ds = bo.DataAccess.SelectGLAccata(cn);
                cn.Close();
                bo.dsSelectGLAcc = ds;
            }
            catch (Exception e3)
            {
                throw e3;
            }
        }
    }

    /// <summary>
    /// Updates first and inserts when no row was updated, inside the caller's transaction. Storage
    /// changes stay pending, for the caller to accept once it has committed.
    /// </summary>
    public static void SaveGlAccount(boGlAccount bo, SqlTransaction ts)
    {
        Int32 i;
        try
        {
            // UpdateGLAccount's return is treated as an affected-row count. Zero means no existing
            // row matched, which triggers the insert below, so a brand-new account costs two
            // statements.
            i = bo.DataAccess.UpdateGLAccount(ts, bo.Storage);
            if (i == 0)
            {
                bo.DataAccess.InsertGLAccount(ts, bo.Storage);
            }

        }
        catch (Exception e)
        {
            throw e;
        }
    }



    #endregion

    #region "## ReconcileMethods ##"
    public static void SaveGlAccountWithCheck(boGlAccount bo)
    {
        using (SqlConnection cn = new SqlConnection(((SessionRMS)bo.BRule.Session).ConnectionString))
        {
            cn.Open();
            using (SqlTransaction ts = cn.BeginTransaction())
            {
                try
                {
                    // Only added or modified rows are checked, and the && short-circuits, so
                    // deleted or unchanged rows skip the database lookup. A nonzero CheckTableCode
                    // result for AccountType in POE_Accounting, given the current ID, raises the
                    // duplicate message, and the catch rolls back.
                    Boolean sw1 = (((borBase)bo.Current).Row.RowState == DataRowState.Added || ((borBase)bo.Current).Row.RowState == DataRowState.Modified) &&
                        (bo.BRule.DbRms.CheckTableCode("POE_Accounting", "AccountType", bo.Current.AccountType, cn, ts, bo.Current.ID) != 0);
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

    public static void DeleteGlAccount(boGlAccount bo)
    {
        using (SqlConnection cn = new SqlConnection(((SessionRMS)bo.BRule.Session).ConnectionString))
        {
            cn.Open();

            using (SqlTransaction ts = cn.BeginTransaction())
            {
                try
                {
                    // Only bo.Current.ID is removed from the database, but the AcceptChanges call
                    // below applies to all of bo.Storage.
                    bo.DataAccess.Delete(bo.Current.ID, cn, ts);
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
    #endregion
}
