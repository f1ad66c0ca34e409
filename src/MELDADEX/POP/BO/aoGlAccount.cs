/*
 * Static helpers that load, save, update and delete GL account data held in a boGlAccount. Load,
 * LoadGLAccountData, Update and Delete each open a connection from the session's connection
 * string. SaveGLAcc instead joins the caller's transaction. Update and Delete run in their own
 * transaction and call AcceptChanges on bo.Storage only after Commit succeeds, rolling back and
 * rethrowing otherwise.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;
using MELDADEX.RMSPOP.Common;
using MELDADEX.RMSPOP.DB;
using MELDADEX.APP.Core.Shared;
using MELDADEX.POP.DB;

namespace MELDADEX.POP.BO
{
	internal class aoGlAccount
	{
		#region  Constructor

		private aoGlAccount(){}

		#endregion
		#region Load GLAccount
		public static void Load(boGlAccount bo, int ID)
		{
			using(SqlConnection cn = new SqlConnection(((SessionRMS)bo.BRule.Session).ConnectionString))
			{ 
				cn.Open();
				bo.DataAccess.Load(bo.Storage, ID, cn);
			}
		}
		#endregion
		#region LoadGLAccountData

		/// <summary>
		/// Stores the selected DataSet on bo.dsSelectGLAcc. The connection is closed right after
		/// the query, before the assignment.
		/// </summary>
		public static void LoadGLAccountData(boGlAccount bo)
		{  
			using(var cn = new SqlConnection(((SessionRMS)bo.BRule.Session).ConnectionString))
			{
				cn.Open();
				try 
				{
                    var ds = bo.DataAccess.SelectGLAccata(cn);
					cn.Close();
                    bo.dsSelectGLAcc = ds;
				} 
				catch (Exception ex)
				{
					throw ex;
				}
			}
		}

		#endregion
		#region Saving GL Account details
		/// <summary>
		/// Upserts within the caller's transaction, inserting only when the update changes no row.
		/// Storage changes stay pending, for the caller to accept once it has committed.
		/// </summary>
		public static void SaveGLAcc(boGlAccount bo, SqlTransaction tran)
		{
			try
			{
				if(bo.DataAccess.UpdateGLAccount(tran, bo.Storage) == 0)
					bo.DataAccess.InsertGLAccount(tran, bo.Storage);
			}
			catch(Exception ex)
			{
				throw ex;
			}
		}


		#endregion
		public static void Update(boGlAccount bo)
		{
			using(var cn = new SqlConnection(((SessionRMS)bo.BRule.Session).ConnectionString))
			{
				cn.Open();
				using(var tran = cn.BeginTransaction())
				{
					try 
					{
						// AccountType must be unique in POE_Accounting, checked only for added or
						// modified rows. The current ID is passed so the row can match itself, and
						// a nonzero result throws a duplicate message taken from the session
						// texts.
						if(bo.Current.Row.RowState == DataRowState.Added ||	bo.Current.Row.RowState == DataRowState.Modified)
						{
							if(bo.BRule.DbRms.CheckTableCode("POE_Accounting", "AccountType", bo.Current.AccountType, cn, tran, bo.Current.ID) != 0)
							{
								throw new ValidationException(((SessionRMS)bo.BRule.Session).TextRms["MSG_VAL_DUPLICATE"], null);
							}
						}
						bo.DataAccess.Update(bo.Storage, cn, tran);
						tran.Commit();
						bo.Storage.AcceptChanges();
					} 
					catch( Exception ex )
					{
						tran.Rollback();
						throw ex;
					}
				}
			}
		}

        /// <summary>
        /// Removes only the current account, by bo.Current.ID, committing before the storage
        /// changes are accepted.
        /// </summary>
        public static void Delete(boGlAccount bo)
		{
			using(var cn = new SqlConnection(((SessionRMS)bo.BRule.Session).ConnectionString))
			{
				cn.Open();
				using(var tran = cn.BeginTransaction())
				{
					try 
					{
						bo.DataAccess.Delete(bo.Current.ID, cn, tran);
						tran.Commit();
						bo.Storage.AcceptChanges();
					} 
					catch( Exception ex )
					{
						tran.Rollback();
						throw ex;
					}
				}
			}
		}
	}
}
