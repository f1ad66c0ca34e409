/*
 * Static helpers that move unit-of-measure data between business objects and the data-access
 * layer. LoadData, LoadTender, Load, Update and checkRelation each open their own connection from
 * the session's connection string. Save and Delete only issue commands inside a transaction that
 * the caller owns and commits. Update is the one method that checks the current row's Code for
 * duplicates in POA_UOM before writing bo.Storage.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections;
using System.Windows.Forms;
using MELDADEX.RMSPOP.Common;
using MELDADEX.RMSPOP.DB;
using MELDADEX.APP.Core.Shared;
using MELDADEX.POP.DB;

namespace MELDADEX.POP.BO
{
	internal class aoBaseUom
	{
		/// <summary>
		/// Parameter set that AssignUOM replaces for each row and that Save then hands to UpdateUOM
		/// and InsertUOM. Being static, it is one buffer shared by every call.
		/// </summary>
		static Hashtable hsUOM;
		private aoBaseUom()
		{
		}

		public static void LoadData(boBaseUom bo)
		{  
			using(SqlConnection cn = new SqlConnection(((SessionRMS)bo.BRule.Session).ConnectionString))
			{
				cn.Open();
				try 
				{
					DataSet ds = bo.DataAccess.SelectUOMData(cn);
					cn.Close();
					bo.dsSelectUOM = ds;
				} 
				catch (Exception ex)
				{
					throw ex;
				}
			}
		}

		/// <summary>
		/// Upserts each row of the first table within tran, calling InsertUOM only when UpdateUOM
		/// returns 0. An empty table writes nothing and still returns true. Failures are rethrown,
		/// so false is never returned.
		/// </summary>
		public static bool Save(boBaseUom bo,DataSet dsUOM, SqlTransaction tran)
		{
			bool ret = false;
			try
			{
				if(dsUOM.Tables[0].Rows.Count > 0)
				{
					for(int i = 0; i < dsUOM.Tables[0].Rows.Count;i++)
					{
						AssignUOM(dsUOM.Tables[0].Rows[i]);					
						if(bo.DataAccess.UpdateUOM(tran, hsUOM) == 0)
							bo.DataAccess.InsertUOM(tran, hsUOM);					
					}				
				}
				ret = true;
			}
			catch(Exception ex)
			{
				throw ex;
			}
			return ret;
		}

		/// <summary>
		/// Convert.ToInt32 throws when ID is DBNull. Inactive is passed as a string like the other
		/// text columns.
		/// </summary>
		private static void AssignUOM(DataRow drUOM)
		{
			hsUOM = new Hashtable();
			hsUOM.Add("ID" , Convert.ToInt32(drUOM["ID"]));
			hsUOM.Add("Code" , Convert.ToString(drUOM["Code"]));
			hsUOM.Add("ExtCode" , Convert.ToString(drUOM["ExtCode"]));
			hsUOM.Add("Name" , Convert.ToString(drUOM["Name"]));
			hsUOM.Add("Inactive" , Convert.ToString(drUOM["Inactive"]));
		}

		public static DataSet LoadTender(boBaseUom bo)
		{  
			DataSet ds = new DataSet();
			
			using(SqlConnection cn = new SqlConnection(((SessionRMS)bo.BRule.Session).ConnectionString))
			{
				cn.Open();
				ds = bo.DataAccess.SelectTenderData(cn);
				cn.Close();
			}
			return ds;
		}

		public static void Load(boBaseUom bo, int ID)
		{ 
			using(SqlConnection cn = new SqlConnection(((SessionRMS)bo.BRule.Session).ConnectionString))
			{ 
				cn.Open();

				bo.DataAccess.Load(bo.Storage, ID, cn);
			}
		}
		public static void Update(boBaseUom bo)
		{
			using(SqlConnection cn = new SqlConnection(((SessionRMS)bo.BRule.Session).ConnectionString))
			{
				cn.Open();
				using(SqlTransaction tran = cn.BeginTransaction())
				{
					try 
					{
						// Only added or modified rows are checked. The row's own ID goes to
						// CheckTableCode, and any nonzero result aborts before anything is
						// written.
						if(bo.Current.Row.RowState == DataRowState.Added ||	bo.Current.Row.RowState == DataRowState.Modified)
						{
							if(bo.BRule.DbRms.CheckTableCode("POA_UOM", "Code", bo.Current.Code, cn, tran, bo.Current.ID) != 0)
							{
								throw new ValidationException(((SessionRMS)bo.BRule.Session).TextRms["MSG_VAL_DUPLICATE"], null);
							}
						}
						bo.DataAccess.Update(bo.Storage, cn, tran);
						tran.Commit();
						// Accepting only after Commit keeps the rows pending if the transaction
						// rolls back.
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
		public static void checkRelation(boBaseUom bo, int ID)
		{
			using(SqlConnection cn = new SqlConnection(((SessionRMS)bo.BRule.Session).ConnectionString))
			{
				cn.Open();

				// The POD_OrderEntry test runs only when the POA_Item test returned true. A false
				// from either blocks the delete with an exception.
				bool ret = bo.BRule.DbRms.TestRelation(cn,"POA_Item",null,ID,"UnitOfMeasure","PurchUOMID1","PurchUOMID2","PurchUOMID3");
				if(ret)
					ret = bo.BRule.DbRms.TestRelation(cn, "POD_OrderEntry",null, ID, "UOMID");
				if(!ret)
					throw new ValidationException("Can't be deleted.", null);
			}
		}

		/// <summary>
		/// Deletes each row's ID through the caller's transaction and accepts bo.Storage changes,
		/// but leaves the commit to the caller.
		/// </summary>
		public static void Delete(boBaseUom bo,DataTable dt,SqlTransaction tran)
		{
			try
			{
				for(int i = 0; i < dt.Rows.Count;i++)
				{	
					bo.DataAccess.Delete(Convert.ToInt32(dt.Rows[i]["ID"]), tran);
				}

				bo.Storage.AcceptChanges();
			}
			catch(Exception ex)
			{
				throw ex;
			}
		}
	}
}
