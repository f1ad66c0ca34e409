/*
 * Static helpers that load, save and delete a purchaser record for a boPurchaser object, each
 * opening its own connection from the session's connection string. Update refuses a code already
 * found in POA_Purchaser, then writes the storage and commits in one transaction, accepting
 * in-memory changes afterwards. Delete stops when the test on POD_Order.PurchaserID fails, and
 * otherwise removes the purchaser in a transaction that rolls back and rethrows on error.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using MELDADEX.RMSPOP.Common;
using MELDADEX.APP.Resources;
using MELDADEX.APP.Core.Shared;

namespace MELDADEX.POP.BO
{
	internal class aoPurchaser
	{
		private aoPurchaser()
		{
		}

		public static void Load(boPurchaser bo, int ID)
		{
			using(SqlConnection cn = new SqlConnection(bo.BRule.Session.ConnectionString))
			{			
				cn.Open();				
                bo.BRule.DbApp.DO.Purchaser.Load(bo.Storage, ID, cn);
			}
		}

		public static void Update(boPurchaser bo)
		{
			using(SqlConnection cn = new SqlConnection(bo.BRule.Session.ConnectionString))
			{
				cn.Open();
				using(SqlTransaction tr = cn.BeginTransaction())
				{
					try
					{
                        // The duplicate-code check applies only to added or modified rows; any
                        // nonzero result from CheckTableCode, given this code and ID, raises a
                        // validation error.
                        if (bo.Current.Row.RowState == DataRowState.Added || bo.Current.Row.RowState == DataRowState.Modified)
                        {
                            if (bo.BRule.DbRms.CheckTableCode("POA_Purchaser", "Code", bo.Current.Code, cn, tr, bo.Current.ID) != 0)
                            {
                                throw new ValidationException(string.Format(AppResource.UNIQUE_MSG, AppResource.FRM_SELECT_CODE));
                            }
                        }

						bo.BRule.DbApp.DO.Purchaser.Update(bo.Storage, cn, tr);
						tr.Commit();
						// Changes are accepted only after commit, so after a failure the rows
						// still carry their Added or Modified state for another attempt.
						bo.Storage.AcceptChanges();
					}
					catch(Exception ex)
					{
						tr.Rollback(); 
						throw ex;
					}
				}
			}
		}


		public static void Delete(boPurchaser bo)
		{
			using(SqlConnection cn = new SqlConnection(bo.BRule.Session.ConnectionString))
			{
				cn.Open();				

                //Check reference from another record
                if (!bo.BRule.DbRms.TestRelation(cn, "POD_Order", null, bo.Current.ID, "PurchaserID"))
                    throw new ValidationException("Can't be deleted.");

				// The relation test ran before this point, outside the transaction; only the
				// delete is rolled back on error.
				using(SqlTransaction tr = cn.BeginTransaction())
				{
					try
					{						
                        bo.BRule.DbApp.DO.Purchaser.Delete(bo.Current.ID, cn, tr);
                        tr.Commit();
					}
					catch(Exception ex)
					{
						tr.Rollback(); 
						throw ex;
					}
				}
			}
		}



	}
}
