/*
 * Reads items and suppliers for purchasing by combining a base record from the RMS data layer with
 * purchase-specific fields from the module's own data layer. Each reader either reuses
 * BusinessRule's shared connection, when one is set, or creates a connection from the session's
 * connection string and disposes it after that call. Rejected items come back with ID 0 rather
 * than null, so callers test the ID. It also lists the suppliers for an item, looks up payment
 * terms by prefix, and checks inside a transaction whether a column exists.
 */
using System;
using System.Collections.Generic;
using System.Data;
using MELDADEX.POP.Common;
using MELDADEX.RMSPOP.Common;
using System.Data.SqlClient;
using MELDADEX.POP.DB;
using MELDADEX.RMSPOP.DB;

namespace MELDADEX.POP.BO {
    public class DataAccess {

        private BusinessRule brule;
        private DbRecord dbRecord;

        public DataAccess(BusinessRule brule) {
            this.brule = brule;
            this.dbRecord = new DbRecord(brule);
        }

        public DbRecord Record {
            get { return this.dbRecord; }
        }

        /// <summary>
        /// Runs on the transaction's own connection, so it can be called inside an open
        /// transaction. It counts INFORMATION_SCHEMA rows matching the table and column names,
        /// whatever the schema.
        /// </summary>
        public static bool IsColumnExists(SqlTransaction tran, string column, string table) {
            SqlCommand cmd = new SqlCommand("SELECT COUNT(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = @Table AND COLUMN_NAME = @Column", tran.Connection, tran);
            cmd.Parameters.AddWithValue("@Table", table);
            cmd.Parameters.AddWithValue("@Column", column);
            return Convert.ToInt32(cmd.ExecuteScalar()) > 0;
        }
    }

    public class DbRecord {

        private BusinessRule brule;

        internal DbRecord(BusinessRule brule) {
            this.brule = brule;
        }

        /// <summary>
        /// Picks the connection and delegates to the overload that takes one.
        /// </summary>
        public recItemPO GetItem(int ID, bool Inactive, bool allowDoNotOrder) {

            if (this.brule.CN == null) {
                using (SqlConnection cn = new SqlConnection(((SessionRMS)this.brule.Session).ConnectionString)) {
                    return GetItem(ID, Inactive, allowDoNotOrder, cn);
                }
            }
            else {
                return GetItem(ID, Inactive, allowDoNotOrder, this.brule.CN);
            }
        }

        public recItemPO GetItem(string Code,bool Inactive,bool allowDoNotOrder = false) {
            if (this.brule.CN == null) {
                using (SqlConnection cn = new SqlConnection(((SessionRMS)this.brule.Session).ConnectionString)) {
                    return GetItem(Code, Inactive,cn, allowDoNotOrder);
                }
            }
            else {
                return GetItem(Code, Inactive, this.brule.CN, allowDoNotOrder);
            }
        }

        /// <summary>
        /// The count comes from the RMS layer; no DoNotOrder filtering is applied.
        /// </summary>
        public int GetItemCount(string Code, bool Inactive) {
            int ItemCount =0;

            if (this.brule.CN != null) {
                ItemCount = brule.DbRms.Record.GetItemCount(Code, Inactive, this.brule.CN);
            }

            else {
                using (SqlConnection cn = new SqlConnection(((SessionRMS)this.brule.Session).ConnectionString)) {
                    ItemCount = brule.DbRms.Record.GetItemCount(Code, Inactive, cn);
                }
            }

            return ItemCount;
        }

        /// <summary>
        /// When Inactive is false, an item flagged DoNotOrder is rejected unless allowDoNotOrder is
        /// set; when Inactive is true, DoNotOrder is not checked. Example: Inactive=false,
        /// allowDoNotOrder=false and DoNotOrder=true give ID 0. Accepted items get their purchasing
        /// fields filled on the same connection.
        /// </summary>
        public recItemPO GetItem(int ID, bool Inactive, bool allowDoNotOrder, SqlConnection conn) {
            recItemPO rec = new recItemPO(this.brule.DbRms.Record.GetItem(ID,Inactive, conn));
            if (rec != null && rec.ID != 0) {
                if (!Inactive && (!allowDoNotOrder && rec.DoNotOrder)) {
                    rec.ID = 0;
                }
                else {
                    this.brule.DbApp.Record.FillItemPurch(rec, conn);
                }
            }
            return rec;
        }
        public recItemPO GetItem(string Code, bool Inactive, SqlConnection conn, bool allowDoNotOrder=false) {
            recItemPO rec = new recItemPO(this.brule.DbRms.Record.GetItem(Code, Inactive, conn));
            if (rec != null && rec.ID!=0) {
                // Unlike the ID lookup, the DoNotOrder check here does not depend on Inactive.
                if (!allowDoNotOrder && rec.DoNotOrder) {
                    rec.ID = 0;
                }
                else {
                    this.brule.DbApp.Record.FillItemPurch(rec,conn);
                }
            }
            return rec;
        }

        /// <summary>The suppliers that supply the item: its own (supplierID) and those of its SupplierList rows.</summary>
        public int[] GetItemForSelectedSupplier(int itemID, int supplierID) {
            DataSet ds = SqlHelper.ExecuteDataset(((SessionRMS)this.brule.Session).ConnectionString, CommandType.Text,
                "SELECT [SupplierID] FROM [SupplierList] WHERE [ItemID] = @ItemID", new SqlParameter("@ItemID", itemID));
            List<int> ids = new List<int>();
            // The given supplier comes first and duplicates are dropped. For example, supplierID 5
            // with rows 7, 5, 9 gives [5, 7, 9]; a supplierID of 0 is left out. This query uses
            // the connection string, not CN.
            if (supplierID != 0) ids.Add(supplierID);
            foreach (DataRow row in ds.Tables[0].Rows) {
                if (!ids.Contains((int)row["SupplierID"])) ids.Add((int)row["SupplierID"]);
            }
            return ids.ToArray();
        }

        public recSupplierPO GetSupplier(object Key, int Mode) {

            if (this.brule.CN == null) {
                using (SqlConnection cn = new SqlConnection(((SessionRMS)this.brule.Session).ConnectionString)) {
                    return GetSupplier(Key, Mode, cn);
                }
            }
            else {
                return GetSupplier(Key, Mode, this.brule.CN);
            }
        }

        public recSupplierPO GetSupplier(object Key, int Mode, SqlConnection conn) {
            recSupplierPO rec = new recSupplierPO(this.brule.DbRms.Record.GetSupplier(Key, Mode, conn));
            // Purchasing fields are added only when the base supplier was found (ID not 0).
            if (rec != null && rec.ID != 0) {
                this.brule.DbApp.Record.FillSupplierPurch(rec, conn);
            }
            return rec;
        }

        /// <summary>
        /// Matches the text as a prefix of an active term's Code and, if none matches, as a prefix
        /// of its Name. It returns (ID, Code, Name), or null when neither matches. Example: "NET"
        /// finds a term whose Code starts with NET before any Name is checked. Characters such as %
        /// and _ in the input act as LIKE wildcards.
        /// </summary>
        public Tuple<int, string, string> ExtractPaymentTerm(string payTerms) {
            Tuple<int, string, string> payTerm = null;

            using (SqlConnection cn = new SqlConnection(((SessionRMS)this.brule.Session).ConnectionString)) {
                cn.Open();

                SqlCommand cmd = new SqlCommand(@"SELECT TOP 1 [ID],[Code],[Name] FROM [POA_PayTerm] WHERE
                [Inactive]=0 AND [Code] Like @Code", cn);
                cmd.Parameters.AddWithValue("@Code", string.Format("{0}%", payTerms));
                SqlDataReader dr = cmd.ExecuteReader();

                if (dr.Read()) {
                    payTerm = Tuple.Create(Convert.ToInt32(dr["ID"]), Convert.ToString(dr["Code"]), Convert.ToString(dr["Name"]));
                    dr.Close();
                    return payTerm;
                }
                dr.Close();

                // The same @Code parameter, already holding the text plus %, is reused for the
                // Name match.
                cmd.CommandText = @"SELECT TOP 1 [ID],[Code],[Name] FROM [POA_PayTerm] WHERE
                    [Inactive]=0 AND [NAME] Like @Code";
                dr = cmd.ExecuteReader();

                if (dr.Read()) {
                    payTerm = Tuple.Create(Convert.ToInt32(dr["ID"]), Convert.ToString(dr["Code"]), Convert.ToString(dr["Name"]));
                    dr.Close();
                }
                return payTerm;
            }
        }
    }
}
