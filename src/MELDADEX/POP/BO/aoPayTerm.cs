/*
 * Static helpers that load, save and delete a payment-term record for a boPayTerm object, each on
 * a fresh connection from the session's connection string. Update rejects a code already present
 * in POA_PayTerm and writes the storage in one transaction, accepting in-memory changes only after
 * commit. Delete refuses when the test on POD_Order.PayTermID fails, and otherwise deletes the row
 * inside a transaction that is rolled back and rethrown on any error.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using MELDADEX.RMSPOP.Common;
using MELDADEX.APP.Resources;

namespace MELDADEX.POP.BO
{
	internal class aoPayTerm
	{
		private aoPayTerm()
		{
		}

        public static void Load(boPayTerm bo, int ID)
		{
			using(SqlConnection cn = new SqlConnection(bo.BRule.Session.ConnectionString))
			{			
				cn.Open();				
                bo.BRule.DbApp.DO.PayTerm.Load(bo.Storage, ID, cn);
			}
		}

        public static void Update(boPayTerm bo)
		{
			using(SqlConnection cn = new SqlConnection(bo.BRule.Session.ConnectionString))
			{
				cn.Open();
				using(SqlTransaction tr = cn.BeginTransaction())
				{
					try
					{
                        // Only added or modified rows are checked; a nonzero count from
                        // CheckTableCode for this code and ID stops the save before anything is
                        // written.
                        if (bo.Current.Row.RowState == DataRowState.Added || bo.Current.Row.RowState == DataRowState.Modified)
                        {
                            if (bo.BRule.DbRms.CheckTableCode("POA_PayTerm", "Code", bo.Current.Code, cn, tr, bo.Current.ID) != 0)
                            {
                                throw new ValidationException(string.Format(AppResource.UNIQUE_MSG, AppResource.FRM_SELECT_CODE));
                            }
                        }

						bo.BRule.DbApp.DO.PayTerm.Update(bo.Storage, cn, tr);
						tr.Commit();
						// Accepting changes after commit keeps the row states intact if the update
						// or commit throws, so the caller can save again.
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


		public static void Delete(boPayTerm bo)
		{
			using(SqlConnection cn = new SqlConnection(bo.BRule.Session.ConnectionString))
			{
				cn.Open();				

                //Check reference from another record
                if (!bo.BRule.DbRms.TestRelation(cn, "POD_Order", null, bo.Current.ID, "PayTermID"))
                    throw new ValidationException("Can't be deleted.");

				// The relation test runs outside the transaction; only the delete itself is
				// transactional.
				using(SqlTransaction tr = cn.BeginTransaction())
				{
					try
					{						
                        bo.BRule.DbApp.DO.PayTerm.Delete(bo.Current.ID, cn, tr);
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
