/*
 * Static persistence helpers for a charge business object; each call opens its own SQL connection
 * from the session connection string and hands the object's storage dataset or ID to the charge
 * data object. Saves check that the code is unique and deletes check for referencing order entries
 * before any change is made, and both writes run in a transaction that is rolled back and rethrown
 * on failure.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using MELDADEX.RMSPOP.Common;
using MELDADEX.APP.Resources;
using MELDADEX.POP.DB;

namespace MELDADEX.POP.BO
{
	internal class aoCharge
	{
        private aoCharge() {}

		public static void Load(boCharge bo, int ID)
		{
			using (SqlConnection cn = new SqlConnection(bo.BRule.Session.ConnectionString))
			{
				cn.Open();
				bo.BRule.DbApp.DO.Charge.Load(bo.Storage, ID, cn);
			}
		}

		public static void Update(boCharge bo)
		{
            using (SqlConnection cn = new SqlConnection(bo.BRule.Session.ConnectionString))
			{
				cn.Open();
				using( SqlTransaction tn = cn.BeginTransaction() )
				{
					try
					{
                        // Only added or modified rows get the code uniqueness check, and a nonzero
                        // result aborts the save before anything is written.
                        if(bo.Current.Row.RowState == DataRowState.Added || bo.Current.Row.RowState == DataRowState.Modified)
                        {                           
                            if(bo.BRule.DbRms.CheckTableCode("POA_Charge", "Code", bo.Current.Code, cn, tn, bo.Current.ID) != 0)
                                throw new ValidationException(String.Format(AppResource.UNIQUE_MSG, AppResource.FRM_SELECT_CODE));                                 
						}

                        bo.BRule.DbApp.DO.Charge.Update(bo.Storage, cn, tn);

						tn.Commit();
				        
						// AcceptChanges runs only after a successful commit, so after a rollback
						// the dataset keeps its pending changes.
						bo.Storage.AcceptChanges();
					}
					catch(Exception e)
					{
						tn.Rollback();
						throw e;
					}
				}        
			}
		}

		public static void Delete(boCharge bo)
		{
            using (SqlConnection cn = new SqlConnection(bo.BRule.Session.ConnectionString))
			{
				cn.Open();

                // A false result from the relation test against order entries with EntryType 3
                // blocks the delete before any transaction is opened.
                if (!bo.BRule.DbRms.TestRelation(cn, "POD_OrderEntry", "[EntryType] = 3", bo.Current.ID, "EntryID"))
                    throw new ValidationException("Can't be deleted.");	

				using( SqlTransaction tn = cn.BeginTransaction() )
				{
					try
					{
						bo.BRule.DbApp.DO.Charge.Delete(bo.Current.ID, cn, tn);
						tn.Commit();
					}
					catch(Exception e)
					{
						tn.Rollback();
						throw e;
					}
				}        
			}
		}
	}
}
