using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace MELDADEX.POP.DB {

    /// <summary>
    /// Reads and writes one DataTable of a business object's DataSet against its database table, in the caller's
    /// transaction. Rows keep their changes (the caller accepts them after the commit, and may retry after a
    /// rollback); an inserted row takes the new identity, which the DataSet's cascading keys carry to its child
    /// rows, and its timestamp (or keeps the ID it was given when "ID" is among the columns).
    /// Load, Update and Delete serve a master-data object whose DataSet holds the table alone (DbApp.DO.Purchaser ...).
    /// </summary>
    public class doTable {

        private readonly string table;
        private readonly string[] names;
        private readonly string[] sources;
        private readonly bool timeStamp;

        /// <param name="table">The database table.</param>
        /// <param name="columns">The columns written, each "Column" or "Column=SourceColumn" when the DataTable names it otherwise.</param>
        /// <param name="timeStamp">The table has a DBTimeStamp column to read back.</param>
        public doTable(string table, bool timeStamp, params string[] columns) {
            this.table = table;
            this.timeStamp = timeStamp;
            names = new string[columns.Length];
            sources = new string[columns.Length];
            for (int i = 0; i < columns.Length; i++) {
                string[] pair = columns[i].Split('=');
                names[i] = pair[0];
                sources[i] = pair.Length > 1 ? pair[1] : pair[0];
            }
        }

        /// <summary>The table as T, with the columns it refers to.</summary>
        protected virtual string Select {
            get { return "SELECT T.* FROM [" + table + "] T"; }
        }

        /// <summary>The row of that ID into the DataSet's first table.</summary>
        public void Load(DataSet ds, int id, SqlConnection cn) {
            SqlCommand cmd = new SqlCommand(Select + " WHERE T.[ID] = @ID", cn);
            cmd.Parameters.AddWithValue("@ID", id);
            Fill(ds.Tables[0], cmd);
        }

        public void Update(DataSet ds, SqlConnection cn, SqlTransaction tr) {
            UpdateAll(ds, cn, tr, Tuple.Create(ds.Tables[0].TableName, this));
        }

        public void Delete(int id, SqlConnection cn, SqlTransaction tr) {
            SqlCommand cmd = new SqlCommand("DELETE FROM [" + table + "] WHERE [ID] = @ID", cn, tr);
            cmd.Parameters.AddWithValue("@ID", id);
            cmd.ExecuteNonQuery();
        }

        /// <summary>Fills dt from the select; columns the DataTable does not have are left out.</summary>
        public static void Fill(DataTable dt, SqlCommand cmd) {
            SqlDataAdapter da = new SqlDataAdapter(cmd);
            da.MissingSchemaAction = MissingSchemaAction.Ignore;
            da.Fill(dt);
        }

        /// <summary>Writes the rows of dt in the given states (Added, ModifiedCurrent or Deleted).</summary>
        public void Update(DataTable dt, DataViewRowState states, SqlConnection cn, SqlTransaction tr) {
            string refresh = " FROM [" + table + "] WHERE [ID] = ";
            foreach (DataRow row in dt.Select(null, null, states)) {
                SqlCommand cmd = new SqlCommand("", cn, tr);
                if (row.RowState == DataRowState.Deleted) {
                    cmd.CommandText = "DELETE FROM [" + table + "] WHERE [ID] = @ID";
                    cmd.Parameters.AddWithValue("@ID", row["ID", DataRowVersion.Original]);
                    cmd.ExecuteNonQuery();
                    continue;
                }
                bool added = row.RowState == DataRowState.Added, givenId = Array.IndexOf(names, "ID") >= 0;
                List<string> sets = new List<string>();
                for (int i = 0; i < names.Length; i++) {
                    if (names[i] == "ID" && !added)
                        continue;
                    cmd.Parameters.AddWithValue("@" + names[i], row[sources[i]]);
                    sets.Add("[" + names[i] + "] = @" + names[i]);
                }
                if (added) {
                    cmd.CommandText = "INSERT INTO [" + table + "] ([" + string.Join("], [", names) + "]) VALUES (@" + string.Join(", @", names) + "); " +
                        "SELECT [ID]" + (timeStamp ? ", [DBTimeStamp]" : "") + refresh + (givenId ? "@ID" : "SCOPE_IDENTITY()");
                }
                else {
                    cmd.CommandText = "UPDATE [" + table + "] SET " + string.Join(", ", sets) + " WHERE [ID] = @ID; SELECT [ID]" +
                        (timeStamp ? ", [DBTimeStamp]" : "") + refresh + "@ID";
                    cmd.Parameters.AddWithValue("@ID", row["ID", DataRowVersion.Original]);
                }
                using (SqlDataReader reader = cmd.ExecuteReader()) {
                    if (!reader.Read())
                        throw new DBConcurrencyException("The row " + row["ID"] + " of " + table + " no longer exists.", null, new[] { row });
                    object id = reader[0], stamp = timeStamp ? reader[1] : null;
                    reader.Close();
                    SetReadOnly(row, "ID", id);
                    if (timeStamp)
                        SetReadOnly(row, "DBTimeStamp", stamp);
                }
            }
        }

        private static void SetReadOnly(DataRow row, string column, object value) {
            DataColumn col = row.Table.Columns[column];
            if (col == null || Equals(row[col], value))
                return;
            bool readOnly = col.ReadOnly;
            col.ReadOnly = false;
            row[col] = value;
            col.ReadOnly = readOnly;
        }

        /// <summary>Writes a DataSet's tables in key order: parents before children, deletes children first.</summary>
        public static void UpdateAll(DataSet ds, SqlConnection cn, SqlTransaction tr, params Tuple<string, doTable>[] tables) {
            foreach (var t in tables)
                t.Item2.Update(ds.Tables[t.Item1], DataViewRowState.Added | DataViewRowState.ModifiedCurrent, cn, tr);
            for (int i = tables.Length - 1; i >= 0; i--)
                tables[i].Item2.Update(ds.Tables[tables[i].Item1], DataViewRowState.Deleted, cn, tr);
        }
    }
}
