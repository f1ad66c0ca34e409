using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace MELDADEX.POP.DB {

    /// <summary>
    /// Reads and writes one DataTable of a business object's DataSet against its database table, in the caller's
    /// transaction. Rows keep their changes (the caller accepts them after the commit); an inserted row takes the
    /// new identity (or the ID it was given), which the DataSet's cascading keys carry to its child rows, and its timestamp.
    /// Load, Update and Delete serve a master-data object whose DataSet holds the table alone (DbApp.DO.Purchaser ...).
    /// </summary>
    public class doTable {

        private readonly string table;
        private readonly string[] columns;
        private readonly bool timeStamp;

        /// <param name="table">The database table.</param>
        /// <param name="columns">The columns written, each "Column" or "Column=SourceColumn" when the DataTable names it otherwise.</param>
        /// <param name="timeStamp">The table has a DBTimeStamp column to read back.</param>
        public doTable(string table, bool timeStamp, params string[] columns) {
            this.table = table;
            this.timeStamp = timeStamp;
            this.columns = columns;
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
            DataRow[] rows = dt.Select(null, null, states);
            if (rows.Length == 0)
                return;
            SqlDataAdapter da = new SqlDataAdapter();
            da.AcceptChangesDuringUpdate = false;
            da.ContinueUpdateOnError = false;
            string refresh = timeStamp ? "; SELECT [DBTimeStamp] FROM [" + table + "] WHERE [ID] = @ID" : "";

            List<string> names = new List<string>(), values = new List<string>(), sets = new List<string>();
            SqlCommand insert = new SqlCommand { Connection = cn, Transaction = tr };
            SqlCommand update = new SqlCommand { Connection = cn, Transaction = tr };
            foreach (string column in columns) {
                string[] pair = column.Split('=');
                string name = pair[0], source = pair.Length > 1 ? pair[1] : pair[0];
                names.Add("[" + name + "]");
                values.Add("@" + name);
                insert.Parameters.Add(new SqlParameter { ParameterName = "@" + name, SourceColumn = source });
                if (name == "ID") continue;
                sets.Add("[" + name + "] = @" + name);
                update.Parameters.Add(new SqlParameter { ParameterName = "@" + name, SourceColumn = source });
            }
            insert.CommandText = "INSERT INTO [" + table + "] (" + string.Join(", ", names) + ") VALUES (" + string.Join(", ", values) + "); " +
                "SELECT [ID]" + (timeStamp ? ", [DBTimeStamp]" : "") + " FROM [" + table + "] WHERE [ID] = " + (names.Contains("[ID]") ? "@ID" : "SCOPE_IDENTITY()");
            insert.UpdatedRowSource = UpdateRowSource.FirstReturnedRecord;
            update.CommandText = "UPDATE [" + table + "] SET " + string.Join(", ", sets) + " WHERE [ID] = @ID" + refresh;
            update.Parameters.Add(new SqlParameter { ParameterName = "@ID", SourceColumn = "ID", SourceVersion = DataRowVersion.Original });
            update.UpdatedRowSource = timeStamp ? UpdateRowSource.FirstReturnedRecord : UpdateRowSource.None;
            SqlCommand delete = new SqlCommand("DELETE FROM [" + table + "] WHERE [ID] = @ID", cn, tr);
            delete.Parameters.Add(new SqlParameter { ParameterName = "@ID", SourceColumn = "ID", SourceVersion = DataRowVersion.Original });
            da.InsertCommand = insert;
            da.UpdateCommand = update;
            da.DeleteCommand = delete;
            da.Update(rows);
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
