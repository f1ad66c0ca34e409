/*
 * Each call builds one SqlCommand through CreateCommand, runs it as a non-query, a scalar or a
 * DataSet fill, then clears its parameters. Clearing lets the caller's SqlParameter objects, which
 * ADO.NET allows in only one collection at a time, go to a later call. The overloads differ in who
 * owns the connection. A connection string gets a connection opened and disposed within the call.
 * A passed connection is opened and closed only if it came closed. A transaction lends its
 * connection, which is left open.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace MELDADEX.RMSPOP.DB {
    /// <summary>Data Access Application Block helpers: one SqlCommand per call, on a connection string, an open or closed connection, or a transaction.</summary>
    public static class SqlHelper {
        public static int ExecuteNonQuery(SqlTransaction transaction, CommandType commandType, string commandText, params SqlParameter[] commandParameters) {
            using (SqlCommand cmd = CreateCommand(transaction.Connection, transaction, commandType, commandText, commandParameters)) {
                int rows = cmd.ExecuteNonQuery();
                // Output and return-value parameters keep their Value after the clear, so the
                // caller reads them from its own SqlParameter objects.
                cmd.Parameters.Clear();
                return rows;
            }
        }

        public static object ExecuteScalar(string connectionString, CommandType commandType, string commandText, params SqlParameter[] commandParameters) {
            using (SqlConnection cn = new SqlConnection(connectionString)) {
                cn.Open();
                return ExecuteScalar(cn, commandType, commandText, commandParameters);
            }
        }

        public static object ExecuteScalar(SqlConnection connection, CommandType commandType, string commandText, params SqlParameter[] commandParameters) {
            // Only a connection that came closed is closed again in the finally block; an open one
            // stays open for the caller.
            bool mustClose = connection.State != ConnectionState.Open;
            if (mustClose)
                connection.Open();
            try {
                using (SqlCommand cmd = CreateCommand(connection, null, commandType, commandText, commandParameters)) {
                    return Scalar(cmd);
                }
            }
            finally {
                if (mustClose)
                    connection.Close();
            }
        }

        public static object ExecuteScalar(SqlTransaction transaction, CommandType commandType, string commandText, params SqlParameter[] commandParameters) {
            using (SqlCommand cmd = CreateCommand(transaction.Connection, transaction, commandType, commandText, commandParameters)) {
                return Scalar(cmd);
            }
        }

        public static DataSet ExecuteDataset(string connectionString, CommandType commandType, string commandText, params SqlParameter[] commandParameters) {
            using (SqlConnection cn = new SqlConnection(connectionString)) {
                cn.Open();
                using (SqlCommand cmd = CreateCommand(cn, null, commandType, commandText, commandParameters)) {
                    return Fill(cmd);
                }
            }
        }

        public static DataSet ExecuteDataset(SqlTransaction transaction, CommandType commandType, string commandText, params SqlParameter[] commandParameters) {
            using (SqlCommand cmd = CreateCommand(transaction.Connection, transaction, commandType, commandText, commandParameters)) {
                return Fill(cmd);
            }
        }

        private static SqlCommand CreateCommand(SqlConnection connection, SqlTransaction transaction, CommandType commandType, string commandText, SqlParameter[] commandParameters) {
            SqlCommand cmd = new SqlCommand(commandText, connection, transaction);
            cmd.CommandType = commandType;
            if (commandParameters != null) {
                foreach (SqlParameter p in commandParameters) {
                    // A null Value would make SqlClient treat the parameter as not supplied, so
                    // input values are set to DBNull.Value to send SQL NULL; this changes the
                    // caller's SqlParameter object itself.
                    if (p.Value == null && (p.Direction == ParameterDirection.Input || p.Direction == ParameterDirection.InputOutput))
                        p.Value = DBNull.Value;
                    cmd.Parameters.Add(p);
                }
            }
            return cmd;
        }

        private static object Scalar(SqlCommand cmd) {
            // ExecuteScalar gives the first column of the first row, null when the query returns
            // no rows and DBNull.Value when that cell is NULL.
            object value = cmd.ExecuteScalar();
            cmd.Parameters.Clear();
            return value;
        }

        private static DataSet Fill(SqlCommand cmd) {
            DataSet ds = new DataSet();
            using (SqlDataAdapter da = new SqlDataAdapter(cmd)) {
                // Fill adds one DataTable per result set, named Table, Table1 and so on.
                da.Fill(ds);
            }
            cmd.Parameters.Clear();
            return ds;
        }
    }
}
