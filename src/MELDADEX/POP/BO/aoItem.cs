/*
 * Loads and saves item records for a business object. It reuses the business rule's shared
 * connection when CN is set and otherwise opens a short-lived one. A save first turns negative tax
 * group IDs into 0 and writes the storage dataset through the item data object in a transaction.
 * It then runs a second transaction that copies the costs in SuppArray into matching purchase
 * order entries. CalcStat returns item statistics and picks its connection the same way.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using MELDADEX.RMSPOP.Common;
using MELDADEX.APP.Resources;
using MELDADEX.POP.DB;
using MELDADEX.POP.DB.DC;
using MELDADEX.POP.Common;

namespace MELDADEX.POP.BO
{  
	internal class aoItem
	{
        private aoItem() {}

		public static void Load(boItem bo, int ID, boItemEditMode em)
		{
            // A null CN means there is no shared connection, so a new one is opened and disposed
            // here; otherwise the caller's connection is used and left open.
            if (bo.BRule.CN == null)
            {
                using (SqlConnection cn = new SqlConnection(bo.BRule.Session.ConnectionString))
                {
                    cn.Open();
                    bo.BRule.DbApp.DO.Item.Load(bo.Storage, ID, (int)em, cn);
                }
            }
            else
            {
                bo.BRule.DbApp.DO.Item.Load(bo.Storage, ID, (int)em, bo.BRule.CN);
            }
		}

		public static void Update(boItem bo, boItemEditMode em)
		{
            if (bo.BRule.CN == null)
            {
                using (SqlConnection cn = new SqlConnection(bo.BRule.Session.ConnectionString))
                {
                    cn.Open();
                    Update(bo, em, cn);
                }
            }
            else
            {
                Update(bo, em, bo.BRule.CN);
            }
            // The cost update runs after the item save has committed, on its own connection and
            // transaction, so a failure there does not undo the item save.
            ExecuteScriptsPOUpdate(bo);
		}

        #region ExecuteScriptsPOUpdate


        private static void ExecuteScriptsPOUpdate(boItem bo)
        {
            // This connection string comes from DbRms.Session, and the connection is disposed in
            // the finally block rather than by a using statement.
            SqlConnection cn = new SqlConnection(bo.BRule.DbRms.Session.ConnectionString);
            cn.Open();

            SqlTransaction tn = cn.BeginTransaction();
            try
            {
                // With an empty SuppArray nothing is executed and the transaction is disposed
                // without a commit.
                if (bo.SuppArray.Count > 0)
                {
                    // Both statements touch only order entries with BidPrice 0, matched by order,
                    // supplier and item, so entries that have a bid price keep their cost.
                    string updPoUp = @"Update OE set OE.UnitCost=@IUC  from POD_Orderentry OE  inner join POD_Order O On  O.Id=OE.OrderId Inner Join PurchaseOrderEntry POE On POE.ID = OE.RmsID where OE.OrderId=@OID and O.SupplierId=@SID  and POE.ItemId=@IID  and BidPrice =0 ";
                    string updPurUp = @" Update PE set PE.Price=@IUC FROM PurchaseOrderEntry  PE  inner join POD_Orderentry POE on PE.ID=POE.RMSID Inner Join POD_Order O on O.ID = POE.OrderID where POE.OrderId=@OID and O.SupplierId=@SID and PE.ItemId=@IID and POE.BidPrice=0 ";

                    // Each command's parameters are created once with placeholder zeros, and only
                    // their values change for each SuppArray entry, so both commands are reused
                    // across the loop.
                    SqlCommand upPoCmd = new SqlCommand(updPoUp, cn, tn);

                    SqlParameter pIUCost = upPoCmd.CreateParameter();
                    pIUCost.ParameterName = "@IUC";
                    pIUCost.DbType = DbType.Double;
                    pIUCost.Direction = ParameterDirection.Input;
                    pIUCost.Value = 0;

                    upPoCmd.Parameters.Add(pIUCost);

                    SqlParameter pPOP = upPoCmd.CreateParameter();
                    pPOP.ParameterName = "@OID";
                    pPOP.DbType = DbType.Int32;
                    pPOP.Direction = ParameterDirection.Input;
                    pPOP.Value = 0;

                    upPoCmd.Parameters.Add(pPOP);

                    SqlParameter pSuppID = upPoCmd.CreateParameter();
                    pSuppID.ParameterName = "@SID";
                    pSuppID.DbType = DbType.Int32;
                    pSuppID.Direction = ParameterDirection.Input;
                    pSuppID.Value = 0;

                    upPoCmd.Parameters.Add(pSuppID);

                    SqlParameter pIId = upPoCmd.CreateParameter();
                    pIId.ParameterName = "@IID";
                    pIId.DbType = DbType.Int32;
                    pIId.Direction = ParameterDirection.Input;
                    pIId.Value = 0;

                    upPoCmd.Parameters.Add(pIId);

                    SqlCommand upPurCmd = new SqlCommand(updPurUp, cn, tn);

                    
                    SqlParameter pIPurUCost = upPurCmd.CreateParameter();
                    pIPurUCost.ParameterName = "@IUC";
                    pIPurUCost.DbType = DbType.Double;
                    pIPurUCost.Direction = ParameterDirection.Input;
                    pIPurUCost.Value = 0;

                    upPurCmd.Parameters.Add(pIPurUCost);

                    SqlParameter pPurPOP = upPurCmd.CreateParameter();
                    pPurPOP.ParameterName = "@OID";
                    pPurPOP.DbType = DbType.Int32;
                    pPurPOP.Direction = ParameterDirection.Input;
                    pPurPOP.Value = 0;

                    upPurCmd.Parameters.Add(pPurPOP);

                    SqlParameter pPurSuppID = upPurCmd.CreateParameter();
                    pPurSuppID.ParameterName = "@SID";
                    pPurSuppID.DbType = DbType.Int32;
                    pPurSuppID.Direction = ParameterDirection.Input;
                    pPurSuppID.Value = 0;

                    upPurCmd.Parameters.Add(pPurSuppID);

                    SqlParameter pPurIId = upPurCmd.CreateParameter();
                    pPurIId.ParameterName = "@IID";
                    pPurIId.DbType = DbType.Int32;
                    pPurIId.Direction = ParameterDirection.Input;
                    pPurIId.Value = 0;

                    upPurCmd.Parameters.Add(pPurIId);
                

                    // For each entry, the POD_OrderEntry unit cost and the linked
                    // PurchaseOrderEntry price both get the same PoItemCost, and the item ID
                    // always comes from bo.Current.
                    foreach (clsSuppUp poEntry in bo.SuppArray)
                    {                      

                        upPoCmd.Parameters["@IUC"].Value = poEntry.PoItemCost;

                        upPoCmd.Parameters["@OID"].Value = poEntry.PoPOPID;

                        upPoCmd.Parameters["@SID"].Value = poEntry.PoSupplierId;

                        upPoCmd.Parameters["@IID"].Value = bo.Current.ID;

                        upPoCmd.ExecuteNonQuery();

                        upPurCmd.Parameters["@IUC"].Value = poEntry.PoItemCost;

                        upPurCmd.Parameters["@OID"].Value = poEntry.PoPOPID;

                        upPurCmd.Parameters["@SID"].Value = poEntry.PoSupplierId;

                        upPurCmd.Parameters["@IID"].Value = bo.Current.ID;

                        upPurCmd.ExecuteNonQuery();
                    }
                    // One commit covers every entry, so a failure on any row rolls back all the
                    // cost updates.
                    tn.Commit();                    
                }
            }
            catch (Exception ex)
            {                
                tn.Rollback();
                throw ex;
            }
            finally
            {
                tn.Dispose();
                cn.Dispose();
            }


        }

        #endregion



        private static void Update(boItem bo, boItemEditMode em, SqlConnection cn)
        {
            using (SqlTransaction tn = cn.BeginTransaction())
            {
                try
                {
                    // Tax group IDs are made non-negative in memory before the data object writes
                    // the dataset.
                    UpdateTaxGroupID(bo);

                    bo.BRule.DbApp.DO.Item.Update(bo.Storage, (int)em, cn, tn);

                    tn.Commit();

                    // AcceptChanges follows the commit, so after a rollback the dataset keeps its
                    // pending changes for another attempt.
                    bo.Storage.AcceptChanges();
                }
                catch (Exception e)
                {
                    tn.Rollback();
                    throw e;
                }
            }

        }

        private static void UpdateTaxGroupID(boItem bo)
        {
            foreach(DataRow dr in bo.Storage.Tables["PItem"].Rows)
            {
                // Deleted rows are skipped because reading the current values of a deleted DataRow
                // throws.
                if (dr.RowState == DataRowState.Deleted)
                    continue;

                // Any negative TaxGroupID, for example -1, is stored as 0.
                if (Convert.ToInt32(dr["TaxGroupID"]) < 0)
                    dr["TaxGroupID"] = "0";
            }
        }

		public static recItemStat CalcStat(BusinessRule br, int ID)
		{
            if (br.CN == null)
            {
                using (SqlConnection cn = new SqlConnection(br.Session.ConnectionString))
                {
                    cn.Open();
                    // Returning from inside the using block still disposes the temporary
                    // connection.
                    return br.DbApp.DO.Item.CalcStat(ID, cn);
                }
            }
            else
            {
                return br.DbApp.DO.Item.CalcStat(ID, br.CN);
            }
		}


    }
}
