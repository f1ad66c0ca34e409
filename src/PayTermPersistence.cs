/*
 * Saves and deletes payment-term records for a boPayTerm, each call on its own connection from the
 * session's connection string and in its own transaction. Saving rejects the change when
 * CheckTableCode reports a nonzero result for the Code in POA_PayTerm. Deleting is refused when
 * the relation test on POD_Order's PayTermID column fails.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using MELDADEX.POP.BO;
using MELDADEX.POP.BO.Generic;
using MELDADEX.RMSPOP.Common;

internal class PayTermPersistence
{
    private PayTermPersistence()
    {
    }

    #region "## ReconcileMethods ##"
        public static void SavePayTerm(boPayTerm bo)
        {
            using (SqlConnection cn = new SqlConnection(((SessionRMS) bo.BRule.Session).ConnectionString))
            {
                cn.Open();

                using (SqlTransaction ts = cn.BeginTransaction())
                {
                    try
                    {
                        // The short-circuit runs the Code lookup only for added or modified rows,
                        // inside the transaction. A nonzero result throws UNIQUE_MSG, and the
                        // catch rolls back.
                        Boolean sw1 = (bo.Current.Row.RowState == DataRowState.Added || bo.Current.Row.RowState == DataRowState.Modified) &&
                            (bo.BRule.DbRms.CheckTableCode("POA_PayTerm", "Code", bo.Current.Code, cn, ts, bo.Current.ID) != 0);
                        if (sw1)
                            throw new ValidationException(string.Format(MELDADEX.APP.Resources.AppResource.UNIQUE_MSG, MELDADEX.APP.Resources.AppResource.FRM_SELECT_CODE));

                        bo.BRule.DbApp.DO.PayTerm.Update(bo.Storage, cn, ts);
                        ts.Commit();
                        // Accepting changes only after Commit keeps the pending row states if the
                        // write or the commit fails.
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

        public static void DeletePayTerm(boPayTerm bo)
        {
            using (SqlConnection cn = new SqlConnection(((SessionRMS) bo.BRule.Session).ConnectionString))
            {
                cn.Open();

                // A false TestRelation result means the term may not be deleted; sw1 inverts it
                // only to drive the throw. This check runs before, and outside, the transaction
                // opened below.
                Boolean sw0 = bo.BRule.DbRms.TestRelation(cn, "POD_Order", null, bo.Current.ID, new[] { "PayTermID" });
                Boolean sw1 = !sw0;
                if (sw1) throw new ValidationException("Can't be deleted.");

                using (SqlTransaction ts = cn.BeginTransaction())
                {
                    try
                    {
                        bo.BRule.DbApp.DO.PayTerm.Delete(bo.Current.ID, cn, ts);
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
    #endregion
}
