/*
 * Runs one-off MySQL commands. Each public method has Command build a command on a new, opened
 * connection, runs it as a scalar or non-query call, and then disposes the connection. Host and
 * database come from the User settings when the caller does not pass them. Parameters arrive as a
 * flat list of name, value, name, value.
 */
using System;
using System.Data;
using MySqlConnector;
using Business.Sys;
using XmlForm.DataAccessProxy;

namespace XmlForm.Common
{
    public static class DAP
    {
        public static object GetFieldValue(string HostName, string Sql, params object[] Parameters)
        {
            // Callers may pass only the column part: "count(*) from T" becomes "select count(*)
            // from T", and a leading select in any letter case is left as is.
            if (!Sql.TrimStart().StartsWith("select ", StringComparison.OrdinalIgnoreCase)) Sql = "select " + Sql;
            using (MySqlCommand Cmd = Command(HostName, User.DataBaseName, Sql, Parameters))
            using (Cmd.Connection)
            {
                return Cmd.ExecuteScalar();
            }
        }

        public static void ExecuteSQL(string HostName, string Sql)
        {
            Execute(Command(HostName, User.DataBaseName, Sql, new object[0]));
        }

        public static void ExecuteSP(string HostName, string ProcedureName, params object[] Parameters)
        {
            MySqlCommand Cmd = Command(HostName, User.DataBaseName, ProcedureName, Parameters);
            Cmd.CommandType = CommandType.StoredProcedure;
            Execute(Cmd);
        }

        /// <summary>
        /// Unlike ExecuteSQL, the caller chooses the database here and the host comes from
        /// settings.
        /// </summary>
        public static void ExecSQL(string DataBaseName, string Sql)
        {
            Execute(Command(User.HostName, DataBaseName, Sql, new object[0]));
        }

        private static MySqlCommand Command(string HostName, string DataBaseName, string Sql, object[] Parameters)
        {
            MySqlCommand Cmd = new MySqlCommand(Sql, new DataAccess(HostName, DataBaseName).Connection);
            Cmd.Connection.Open();
            // Entries are read two at a time, and an odd trailing entry is ignored, so {"@a", 1,
            // "@b"} binds only @a.
            for (int i = 0; i + 1 < Parameters.Length; i += 2)
            {
                Cmd.Parameters.AddWithValue((string)Parameters[i], Parameters[i + 1]);
            }
            return Cmd;
        }

        private static void Execute(MySqlCommand Cmd)
        {
            // Disposing the connection as well as the command closes the connection that Command
            // opened.
            using (Cmd)
            using (Cmd.Connection)
            {
                Cmd.ExecuteNonQuery();
            }
        }
    }
}
