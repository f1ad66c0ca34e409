/*
 * Static helpers that load, save and delete a requisition batch record for a boBatch object, each
 * opening its own connection from the session's connection string and delegating the SQL work to
 * the batch data object. Update checks that the batch code is unique in POH_ReqBatch and writes
 * the storage, both inside one transaction. Delete first tests POH_ReqWksh for rows pointing at
 * the batch through BatchID and refuses when that test fails, then deletes inside its own
 * transaction.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using MELDADEX.RMSPOP.Common;
using MELDADEX.APP.Resources;

namespace MELDADEX.POP.BO
{
    /// <summary>
    /// Requisition batch microlevel class
    /// </summary>
    internal class aoBatch
    {
        /// <summary>
        /// Private constructor: the class is used only through its static methods.
        /// </summary>
        private aoBatch()
        {
        }

        /// <summary>
        /// Load POH_ReqBatch
        /// </summary>
        public static void Load(boBatch bo, int ID)
        {
            using (SqlConnection cn = new SqlConnection(bo.BRule.Session.ConnectionString))
            {
                cn.Open();
                // The connection is closed when the using block ends, so the data object must
                // finish reading before Load returns.
                bo.BRule.DbApp.DO.Batch.Load(bo.Storage, ID, cn);
            }
        }


        /// <summary>
        /// Update POH_ReqBatch
        /// </summary>
        public static void Update(boBatch bo)
        {
            using (SqlConnection cn = new SqlConnection(bo.BRule.Session.ConnectionString))
            {
                cn.Open();
                using (SqlTransaction tr = cn.BeginTransaction())
                {
                    try
                    {
                        // The uniqueness check runs only for added or modified rows; an unchanged
                        // current row is written without it. The current ID is passed with the
                        // code, and any nonzero result is treated as a duplicate.
                        if (bo.Current.Row.RowState == DataRowState.Added || bo.Current.Row.RowState == DataRowState.Modified)
                        {
                            if (bo.BRule.DbRms.CheckTableCode("POH_ReqBatch", "Code", bo.Current.Code, cn, tr, bo.Current.ID) != 0)
                            {
                                throw new ValidationException(string.Format(AppResource.UNIQUE_MSG, AppResource.FRM_SELECT_CODE));
                            }
                        }

                        bo.BRule.DbApp.DO.Batch.Update(bo.Storage, cn, tr);
                        tr.Commit();
                        // AcceptChanges runs only after the commit succeeds, so a failed write
                        // leaves the rows Added or Modified and the same save can be retried.
                        bo.Storage.AcceptChanges();
                    }
                    catch (Exception ex)
                    {
                        tr.Rollback();
                        throw ex;
                    }
                }
            }
        }


        public static void Delete(boBatch bo)
        {
            using (SqlConnection cn = new SqlConnection(bo.BRule.Session.ConnectionString))
            {
                cn.Open();

                //Check reference from another record
                if (!bo.BRule.DbRms.TestRelation(cn, "POH_ReqWksh", null, bo.Current.ID, "BatchID"))
                    throw new ValidationException(bo.BRule.Session.TextRms["CANT_DELETE_MESSAGE"]);

                // The reference test runs on the open connection before the transaction starts, so
                // a refused delete never opens a transaction.
                using (SqlTransaction tr = cn.BeginTransaction())
                {
                    try
                    {
                        bo.BRule.DbApp.DO.Batch.Delete(bo.Current.ID, cn, tr);
                        tr.Commit();
                    }
                    catch (Exception ex)
                    {
                        tr.Rollback();
                        throw ex;
                    }
                }
            }
        }
    }
}
