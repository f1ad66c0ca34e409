/*
 * Loads, saves and summarizes items for a business object whose data lives in a DataSet held in
 * Storage. Each public method reuses the rule's existing connection when one is set; otherwise it
 * opens a short-lived connection from the session's connection string and disposes it when the
 * call returns. The save path first normalizes the PItem rows, then writes the DataSet inside one
 * transaction, and only then accepts the DataSet's pending changes. A separate routine pushes
 * supplier-specific unit costs into purchase order lines in its own connection and transaction.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Microsoft.VisualBasic;

using MELDADEX.RMSPOP.Common;
using MELDADEX.POP.DB;
using MELDADEX.POP.Common;

namespace MELDADEX.POP.BO
{
    internal static class ItemPersistence
    {
        /// <summary>
        /// Fills poItem.Storage for the given item ID through the data layer. With a shared
        /// connection the data layer uses it as is, so that connection must already be open; the
        /// fallback connection is opened here and closed on leaving the using block.
        /// </summary>
        public static void Load(boItem poItem, int pnItemID,
            boItemEditMode peEditMode)
        {
            if (poItem.BRule.Connection != null)
            {
                poItem.BRule.DbApp.DO.Item.Load(poItem.Storage, pnItemID, (int)(peEditMode), poItem.BRule.Connection);
                return;
            }
            using (SqlConnection cn = new SqlConnection(((SessionRMS)poItem.BRule.Session).ConnectionString))
            {
                cn.Open();
                poItem.BRule.DbApp.DO.Item.Load(poItem.Storage, pnItemID, (int)(peEditMode), cn);
            }
        }

        /// <summary>
        /// Despite the name, this writes poItem.Storage back to the database through LoadItem,
        /// picking the connection the same way as the overload above.
        /// </summary>
        public static void Load(boItem poItem, boItemEditMode peEditMode)
        {
            if (poItem.BRule.Connection != null)
            {
                ItemPersistence.LoadItem(poItem, peEditMode, poItem.BRule.Connection);
                return;
            }
            using (SqlConnection cn = new SqlConnection(((SessionRMS)poItem.BRule.Session).ConnectionString))
            {
                cn.Open();
                ItemPersistence.LoadItem(poItem, peEditMode, cn);
            }
        }

        /// <summary>
        /// For each supplier entry in SuppArray, sets the item's cost on matching purchase order
        /// lines. It uses its own connection from the DbRms session rather than the rule's
        /// connection, so its transaction is independent of any other save.
        /// </summary>
        private static void _UpdateUnitcostPO(MELDADEX.POP.BO.boItem poItem)
        {
            using (SqlConnection cn = new SqlConnection(poItem.BRule.DbRms.Session.ConnectionString))
            {
                cn.Open();
                using (SqlTransaction transaction = cn.BeginTransaction())
                {
                    try
                    {
                        // When SuppArray is empty nothing runs and Commit is never reached; the
                        // transaction is disposed with no work done, which is harmless.
                        if ((poItem.SuppArray.Count > 0))
                        {
                            // Both updates match on order, supplier and item, and touch only lines
                            // whose BidPrice is 0. The first sets UnitCost on POD_Orderentry; the
                            // second sets Price on the PurchaseOrderEntry row linked by RmsID.
                            string Query1 = "Update OE set OE.UnitCost=@IUC "
                            + " from POD_Orderentry OE "
                            + " inner join POD_Order O On "
                            + " O.Id=OE.OrderId Inner Join PurchaseOrderEntry POE On POE.ID = OE.RmsID "
                            + " where OE.OrderId=@OID and O.SupplierId=@SID " +
                            " and POE.ItemId=@IID  and BidPrice =0 ";

                            string Query2 =
                            " Update PE set PE.Price=@IUC "
                            + " FROM PurchaseOrderEntry  PE  inner join POD_Orderentry POE on PE.ID=POE.RMSID "
                            + " Inner Join POD_Order O on O.ID = POE.OrderID where POE.OrderId=@OID and O.SupplierId=@SID "
                            + " and PE.ItemId=@IID and POE.BidPrice=0 ";


                            SqlCommand cmd = new SqlCommand(Query1, cn, transaction);

                            // The parameters are created once with placeholder values of 0, and
                            // the loop below overwrites them for each entry, so the same two
                            // commands are reused for every supplier.
                            SqlParameter parameter = cmd.CreateParameter();
                            parameter.ParameterName = "@IUC";
                            parameter.DbType = DbType.Double;
                            parameter.Direction = ParameterDirection.Input;
                            parameter.Value = 0;
                            cmd.Parameters.Add(parameter);
                            parameter = cmd.CreateParameter();
                            parameter.ParameterName = "@OID";
                            parameter.DbType = DbType.Int32;
                            parameter.Direction = ParameterDirection.Input;
                            parameter.Value = 0;
                            cmd.Parameters.Add(parameter);
                            parameter = cmd.CreateParameter();
                            parameter.ParameterName = "@SID";
                            parameter.DbType = DbType.Int32;
                            parameter.Direction = ParameterDirection.Input;
                            parameter.Value = 0;
                            cmd.Parameters.Add(parameter);
                            parameter = cmd.CreateParameter();
                            parameter.ParameterName = "@IID";
                            parameter.DbType = DbType.Int32;
                            parameter.Direction = ParameterDirection.Input;
                            parameter.Value = 0;
                            cmd.Parameters.Add(parameter);

                            SqlCommand cmd1 = new SqlCommand(Query2, cn, transaction);

                            parameter = cmd1.CreateParameter();
                            parameter.ParameterName = "@IUC";
                            parameter.DbType = DbType.Double;
                            parameter.Direction = ParameterDirection.Input;
                            parameter.Value = 0;
                            cmd1.Parameters.Add(parameter);
                            parameter = cmd1.CreateParameter();
                            parameter.ParameterName = "@OID";
                            parameter.DbType = DbType.Int32;
                            parameter.Direction = ParameterDirection.Input;
                            parameter.Value = 0;
                            cmd1.Parameters.Add(parameter);
                            parameter = cmd1.CreateParameter();
                            parameter.ParameterName = "@SID";
                            parameter.DbType = DbType.Int32;
                            parameter.Direction = ParameterDirection.Input;
                            parameter.Value = 0;
                            cmd1.Parameters.Add(parameter);
                            parameter = cmd1.CreateParameter();
                            parameter.ParameterName = "@IID";
                            parameter.DbType = DbType.Int32;
                            parameter.Direction = ParameterDirection.Input;
                            parameter.Value = 0;
                            cmd1.Parameters.Add(parameter);

                            // Example: two entries for orders 10 and 11 give four updates in the
                            // same transaction. If any of them throws, all four are undone.
                            foreach (MELDADEX.POP.Common.clsSuppUp Obj in poItem.SuppArray)
                            {
                                {
                                    cmd.Parameters["@IUC"].Value = Obj.PoItemCost;
                                    cmd.Parameters["@OID"].Value = Obj.PoPOPID;
                                    cmd.Parameters["@SID"].Value = Obj.PoSupplierId;
                                    cmd.Parameters["@IID"].Value = poItem.Current.ID;
                                    int i = cmd.ExecuteNonQuery();

                                    cmd1.Parameters["@IUC"].Value = Obj.PoItemCost;
                                    cmd1.Parameters["@OID"].Value = Obj.PoPOPID;
                                    cmd1.Parameters["@SID"].Value = Obj.PoSupplierId;
                                    cmd1.Parameters["@IID"].Value = poItem.Current.ID;
                                    int j = cmd1.ExecuteNonQuery();
                                }
                            }

                            transaction.Commit();
                        }

                    }

                    catch (System.Exception ex)
                    {
                        // Rolling back before rethrowing keeps partial cost updates from being
                        // left in either table.
                        transaction.Rollback();
                        throw (ex);

                    }
                }

            }
        }



        /// <summary>
        /// Runs normalization and then the update inside one transaction on the given connection,
        /// which must already be open.
        /// </summary>
        private static void LoadItem(boItem poItem, boItemEditMode peEditMode, System.Data.SqlClient.SqlConnection cn)
        {
            using (SqlTransaction transaction = cn.BeginTransaction())
            {
                try
                {
                    _SaveIssue1701(poItem);
                    poItem.BRule.DbApp.DO.Item.Update(poItem.Storage, (int)peEditMode, cn, transaction);
                    transaction.Commit();
                    // AcceptChanges runs only after a successful commit. If the update or commit
                    // fails, the rows keep their Added, Modified or Deleted states, so a retry
                    // sends the same changes again.
                    poItem.Storage.AcceptChanges();
                }
                catch (System.Exception ex)
                {
                    transaction.Rollback();
                    throw (ex);
                }
            }
        }

        /// <summary>
        /// Replaces any negative TaxGroupID in the PItem rows with 0 before saving. Rows already
        /// marked deleted are left alone.
        /// </summary>
        private static void _SaveIssue1701(boItem poItem)
        {
            bool lbIsDelete = default(bool);
            foreach (DataRow poRow in poItem.Storage.Tables["PItem"].Rows)
            {
                // lbIsDelete is true when the row is not deleted. Reading a field of a deleted
                // row's current version throws, so those rows must be skipped.
                lbIsDelete = !(poRow.RowState == DataRowState.Deleted);
                if (lbIsDelete)
                {
                    bool lbIsInvalidTaxGroupID = default(bool);
                    // TaxGroupID must convert to an int. For example, -1 is below 0 and becomes
                    // "0", while 5 is kept as it is.
                    lbIsInvalidTaxGroupID = (Convert.ToInt32(poRow["TaxGroupID"]) < 0);
                    if (lbIsInvalidTaxGroupID)
                    {
                        // The string "0" is stored in the column; the DataRow converts it to the
                        // column's own type on assignment.
                        poRow["TaxGroupID"] = "0";
                    }
                }
            }
        }


        /// <summary>
        /// Returns the item's statistics from the data layer, with the same connection choice as
        /// Load.
        /// </summary>
        public static recItemStat CalcStat(BusinessRule poRule, int pnItemID)
        {
            if (poRule.Connection != null)
            {
                return poRule.DbApp.DO.Item.CalcStat(pnItemID, poRule.Connection);
            }
            using (SqlConnection cn = new SqlConnection(((SessionRMS)poRule.Session).ConnectionString))
            {
                cn.Open();
                // The result is captured before the using block ends, so the connection is closed
                // only after CalcStat has finished with it.
                recItemStat recItemStat = poRule.DbApp.DO.Item.CalcStat(pnItemID, cn);
                return recItemStat;
            }
        }
    }
}
