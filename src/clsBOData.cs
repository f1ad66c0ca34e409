/*
 * Saves and deletes Ship Via and requisition batch records. Save checks that the current record's
 * code is unique, then writes the pending DataSet changes and commits, all in one transaction.
 * Delete refuses when other rows still reference the record and otherwise deletes it in a
 * transaction. Any failure inside a transaction rolls it back and rethrows the exception to the
 * caller.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using MELDADEX.RMSPOP.Common;
using MELDADEX.POP.BO;
using MELDADEX.POP.DB;
using MELDADEX.APP.Resources;

class ShipViaPersistence {
    private ShipViaPersistence() {
    }

    public static void Save(boShipVia pBO) {
        using (SqlConnection cn = new SqlConnection(((SessionRMS)pBO.BRule.Session).ConnectionString)) {
            cn.Open();
            using (SqlTransaction trans = cn.BeginTransaction()) {
                try {
                    // The uniqueness check runs only when the current row is added or modified. It
                    // passes the row's own ID so the record does not clash with itself; a nonzero
                    // result means another row already has the code.
                    bool blnCode = (pBO.Current.e_.RowState == DataRowState.Added || pBO.Current.e_.RowState == DataRowState.Modified) && pBO.BRule.DbRms.CheckTableCode("POA_ShipVia", "Code", pBO.Current.Code, cn, trans, pBO.Current.ID) != 0;
                    if (blnCode) throw new ValidationException(string.Format(AppResource.VAL_CODEUNIQUE));
                    pBO.BRule.DbApp.DO.ShipVia.Update(pBO.Storage, cn, trans);
                    trans.Commit();
                    // AcceptChanges runs only after a successful commit. On rollback the DataSet
                    // keeps its pending changes, so the save can be tried again.
                    pBO.Storage.AcceptChanges();
                }
                catch (Exception ex) {
                    trans.Rollback();
                    throw ex;
                }
            }
        }
    }

    public static void Delete(boShipVia pBO) {
        bool blnTestRelation;
        using (SqlConnection cn = new SqlConnection(((SessionRMS)pBO.BRule.Session).ConnectionString)) {
            cn.Open();
            // TestRelation returning false means an order still refers to this Ship Via through
            // ShipViaID. This check runs before the transaction starts.
            blnTestRelation = pBO.BRule.DbRms.TestRelation(cn, "POD_Order", null, pBO.Current.ID, new string[] { "ShipViaID" });
            bool blnReservation = !blnTestRelation;
            if (blnReservation) throw new ValidationException(ResAppText.ErrorRecReference("Shipping Code", pBO.Current.Code, "'Order'"));
            using (SqlTransaction trans = cn.BeginTransaction()) {
                try {
                    // Only the database row is removed; Storage is not changed here.
                    pBO.BRule.DbApp.DO.ShipVia.Delete(pBO.Current.ID, cn, trans);
                    trans.Commit();
                }
                catch (Exception ex) {
                    trans.Rollback();
                    throw ex;
                }
            }
        }
    }
}

class BatchPersistence {
    private BatchPersistence() {
    }

    public static void Save(boBatch pBO) {
        using (SqlConnection cn = new SqlConnection(((SessionRMS)pBO.BRule.Session).ConnectionString)) {
            cn.Open();
            using (SqlTransaction trans = cn.BeginTransaction()) {
                try {
                    // Same rule as the Ship Via save, checked against the POH_ReqBatch codes.
                    bool blnCode = (pBO.Current.e_.RowState == DataRowState.Added || pBO.Current.e_.RowState == DataRowState.Modified) && pBO.BRule.DbRms.CheckTableCode("POH_ReqBatch", "Code", pBO.Current.Code, cn, trans, pBO.Current.ID) != 0;
                    if (blnCode) throw new ValidationException(string.Format(AppResource.UNIQUE_MSG, AppResource.FRM_SELECT_CODE));

                    pBO.BRule.DbApp.DO.Batch.Update(pBO.Storage, cn, trans);
                    trans.Commit();
                    pBO.Storage.AcceptChanges();
                }
                catch (Exception ex) {
                    trans.Rollback();
                    throw ex;
                }
            }
        }
    }

    public static void Delete(boBatch pBO) {
        bool blnTestRelation;
        using (SqlConnection cn = new SqlConnection(((SessionRMS)pBO.BRule.Session).ConnectionString)) {
            cn.Open();
            // Deletion is blocked while any requisition worksheet row has this batch in BatchID.
            blnTestRelation = pBO.BRule.DbRms.TestRelation(cn, "POH_ReqWksh", null, pBO.Current.ID, new string[] { "BatchID" });
            bool blnReservation = !blnTestRelation;
            if (blnReservation) throw new ValidationException(((SessionRMS)pBO.BRule.Session).TextRms["CANT_DELETE_MESSAGE"]);
            using (SqlTransaction trans = cn.BeginTransaction()) {
                try {
                    pBO.BRule.DbApp.DO.Batch.Delete(pBO.Current.ID, cn, trans);
                    trans.Commit();
                }
                catch (Exception ex) {
                    trans.Rollback();
                    throw ex;
                }
            }
        }
    }
}
