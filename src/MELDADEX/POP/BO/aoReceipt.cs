using System;
using System.Data.SqlClient;
using MELDADEX.POP.DB.DC;
using MELDADEX.POP.Common;
using MELDADEX.APP.Core.Shared.Contracts;

namespace MELDADEX.POP.BO
{
	internal class aoReceipt
	{
        private aoReceipt() {}

        /// <summary>
        /// Load the receipt.
        /// </summary>
        /// <param name="bo">The business object instance BO.</param>
        /// <param name="ID">The receipt ID to load.</param>
        public static void Load(boReceipt bo, int ID)
		{
  			using (SqlConnection cn = new SqlConnection(bo.BRule.Session.ConnectionString))
			{
				cn.Open();
				bo.BRule.DbApp.DO.Receipt.Load(bo.Storage, ID, cn);
			}
		}

       /// <summary>
        /// Complete the receipt.
        /// </summary>
        /// <param name="bo">The business object instance BO.</param>
        public static void Complete(boReceipt bo)
		{
  			// The change to Completed runs in its own transaction. On failure it is rolled back
  			// and the exception is rethrown, so the stored status is left as it was.
  			using (SqlConnection cn = new SqlConnection(bo.BRule.Session.ConnectionString))
			{
				cn.Open();
				using (SqlTransaction tn = cn.BeginTransaction())
				{
					try
					{
						// Only the transaction is passed; the connection is reached through it.
						bo.BRule.DbApp.DO.Receipt.SetReceiptStatus
							(bo.Current.ID, ReceiptStatus.Completed, tn);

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
