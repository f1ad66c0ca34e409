/*
 * Saves and deletes charge records through a short-lived SQL connection and one transaction per
 * call. The session on the business object supplies the connection string, and its data-access
 * objects do the actual writes. Each method checks a rule first and stops with a
 * ValidationException when it fails. It commits on success and rolls back and rethrows on any
 * error.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using MELDADEX.POP.BO;
using MELDADEX.RMSPOP.Common;
using MELDADEX.RMS.BO;
using MELDADEX.RMS.DB;
using MELDADEX.APP.Resources;
using MELDADEX.APP.Core.Shared.Contracts;

internal class ChargeOperations
{
    private ChargeOperations() { }

    public static void Save(boCharge bo)
    {
        using (SqlConnection cn = new SqlConnection(((SessionRMS)bo.BRule.Session).ConnectionString))
        {
            cn.Open();
            using (SqlTransaction tran = cn.BeginTransaction())
            {
                try
                {
                    // The unique-code check runs only for new or edited rows. It passes the
                    // current ID along with the code, and any nonzero result is a duplicate.
                    if (bo.Current.Row.RowState == DataRowState.Added || bo.Current.Row.RowState == DataRowState.Modified)
                    {
                        //check unique Code
                        bool flag = bo.BRule.DbRms.CheckTableCode("POA_Charge", "Code", bo.Current.Code, cn, tran, bo.Current.ID) != 0;
                        if (flag)
                            throw new ValidationException(string.Format(AppResource.UNIQUE_MSG, AppResource.FRM_SELECT_CODE), null);
                    }
                    //save
                    bo.BRule.DbApp.DO.Charge.Update(bo.Storage, cn, tran);

                    tran.Commit();
                }
                catch (Exception ex)
                {
                    tran.Rollback();
                    throw ex;
                }
            }

            // Reached only after a commit, so on failure the storage keeps its pending changes and
            // the save can be retried.
            bo.Storage.AcceptChanges();
        }
    }

    //Delete
    public static void Delete(boCharge bo)
    {
        using (SqlConnection cn = new SqlConnection(((SessionRMS)bo.BRule.Session).ConnectionString))
        {
            cn.Open();

            //check if charge in use
            bool flag = bo.BRule.DbRms.TestRelation(cn, "POD_OrderEntry", "[EntryType] = 3", bo.Current.ID, "EntryID");
            if (!flag)
                throw new ValidationException("Can't be deleted.", null);

            using (SqlTransaction tran = cn.BeginTransaction())
            {
                try
                {
                    // Deletes by the current ID. The in-memory storage is not accepted or changed
                    // here.
                    bo.BRule.DbApp.DO.Charge.Delete(bo.Current.ID, cn, tran);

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
}
