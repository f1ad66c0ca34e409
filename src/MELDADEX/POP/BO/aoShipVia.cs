/*
 * Static helpers that load, save and delete a shipping-method record for a boShipVia object, each
 * on its own connection from the session's connection string. Update refuses a code already
 * present in POA_ShipVia, writes the storage, commits, and then accepts in-memory changes. Delete
 * stops when the test on POD_Order.ShipViaID fails, with a message naming the shipping code, and
 * otherwise deletes inside a transaction that rolls back and rethrows on any error.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using MELDADEX.RMSPOP.Common;
using MELDADEX.APP.Resources;

namespace MELDADEX.POP.BO
{
	internal class aoShipVia
	{
		private aoShipVia()
		{
		}

		public static void Load(boShipVia bo, int ID)
		{
			using(SqlConnection cn = new SqlConnection(bo.BRule.Session.ConnectionString))
			{
				cn.Open();
                bo.BRule.DbApp.DO.ShipVia.Load(bo.Storage, ID, cn);
			}
		}

		public static void Update(boShipVia bo)
		{
			using(SqlConnection cn = new SqlConnection(bo.BRule.Session.ConnectionString))
			{
				cn.Open();
				using(SqlTransaction tr = cn.BeginTransaction())
				{
					try
					{
                        // Only added or modified rows go through the uniqueness check, and a
                        // nonzero result from CheckTableCode is treated as a duplicate code.
                        if (bo.Current.Row.RowState == DataRowState.Added || bo.Current.Row.RowState == DataRowState.Modified)
                        {
                            if (bo.BRule.DbRms.CheckTableCode("POA_ShipVia", "Code", bo.Current.Code, cn, tr, bo.Current.ID) != 0)
                            {
                                throw new ValidationException(string.Format(AppResource.VAL_CODEUNIQUE));
                            }
                        }

						bo.BRule.DbApp.DO.ShipVia.Update(bo.Storage, cn, tr);
						tr.Commit();
						// AcceptChanges follows the commit so a failed save keeps the pending row
						// states.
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


		public static void Delete(boShipVia bo)
		{
			using(SqlConnection cn = new SqlConnection(bo.BRule.Session.ConnectionString))
			{
				cn.Open();

                //Check reference from another record
                if (!bo.BRule.DbRms.TestRelation(cn, "POD_Order", null, bo.Current.ID, "ShipViaID"))
                    throw new ValidationException(ResAppText.ErrorRecReference("Shipping Code", bo.Current.Code, "'Order'"));

				// The reference check already ran outside this transaction; only the delete is
				// inside it.
				using(SqlTransaction tr = cn.BeginTransaction())
				{
					try
					{						
                        bo.BRule.DbApp.DO.ShipVia.Delete(bo.Current.ID, cn, tr);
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
