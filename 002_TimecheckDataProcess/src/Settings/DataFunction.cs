using System;
using System.Data;
using System.Data.OleDb;
using Npgsql;
using NpgsqlTypes;
using Cryptographys;

namespace Settings
{
    /// <summary>
    /// Runs the service's stored procedures, each a PostgreSQL function of the same name, on the
    /// decrypted ConnectionString. Parameters are bound by position, as OleDb does, and each value
    /// goes as untyped text so the server converts it to the function's parameter type. Errors
    /// propagate to the callers.
    /// </summary>
    public class DataFunction
    {
        public DataTable ExeQuery(string procName, string tableName)
        {
            DataTable dt = SelectDatas(new OleDbParameter[] { }, procName);
            dt.TableName = tableName;
            return dt;
        }

        public DataTable SelectCompanyDetails(string procName)
        {
            return SelectDatas(new OleDbParameter[] { }, procName);
        }

        public DataTable SelectDatas(OleDbParameter[] param, string procName)
        {
            DataTable dt = new DataTable();
            using (NpgsqlConnection con = new NpgsqlConnection(Cryptography.GetDecryptedConnectionString()))
            using (NpgsqlDataAdapter da = new NpgsqlDataAdapter(CreateCommand(con, param, procName)))
            {
                da.Fill(dt);
            }
            return dt;
        }

        public void SP_Execute(OleDbParameter[] param, string procName)
        {
            using (NpgsqlConnection con = new NpgsqlConnection(Cryptography.GetDecryptedConnectionString()))
            {
                con.Open();
                CreateCommand(con, param, procName).ExecuteNonQuery();
            }
        }

        private NpgsqlCommand CreateCommand(NpgsqlConnection con, OleDbParameter[] param, string procName)
        {
            NpgsqlCommand cmd = new NpgsqlCommand(string.Empty, con);
            string[] names = new string[param.Length];
            for (int i = 0; i < param.Length; i++)
            {
                names[i] = "@p" + i;
                NpgsqlParameter prm = new NpgsqlParameter(names[i], NpgsqlDbType.Unknown);
                prm.Value = param[i].Value == null ? (object)DBNull.Value : Convert.ToString(param[i].Value);
                cmd.Parameters.Add(prm);
            }
            cmd.CommandText = "SELECT * FROM " + procName + "(" + string.Join(", ", names) + ")";
            return cmd;
        }
    }
}
