/*
 * Runs a backup of the session's database to a file path. It opens a SQL connection from the
 * session's connection string and passes it, with the session's database name and the path, to the
 * data-object backup call. It then closes the connection and returns that call's integer result.
 * Enumeration yields the values of a hashtable that starts empty.
 */
using MELDADEX.RMS.BO;
using MELDADEX.RMSPOP.Common;
using System.Collections;
using System.Data;
using System.Data.SqlClient;

namespace MELDADEX.POP.BO
{
    public class boBackupDatabase : hoBase, IEnumerable
    {
        private Hashtable _data;

        public boBackupDatabase(BusinessRule br) : base(br)
        {
            _data = new Hashtable();
        }

        public IEnumerator GetEnumerator()
        {
            return _data.Values.GetEnumerator();
        }

        public int BackupDatabase(string filePath)
        {
            int result;

            SqlConnection cSql = new SqlConnection(((SessionRMS)BRule.Session).ConnectionString);
            if (cSql.State == ConnectionState.Open) cSql.Close();
            cSql.Open();

            result = BRule.DbApp.DO.BackupDatabase.BackupDatabase(cSql, ((SessionRMS)BRule.Session).ConnectionParam.Database, filePath);
            cSql.Close();

            return result;
        }
    }
}
