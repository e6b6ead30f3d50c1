/*
 * Builds an unopened MySQL connection from the ConnectionString setting, with the host filled into
 * {0} and the database into {1}; the parameterless constructor takes both from User.
 */
using System.Configuration;
using MySqlConnector;
using Business.Sys;

namespace XmlForm.DataAccessProxy
{
    public class DataAccess
    {
        public MySqlConnection Connection;

        public DataAccess()
            : this(User.HostName, User.DataBaseName)
        {
        }
        public DataAccess(string HostName, string DataBaseName)
        {
            Connection = new MySqlConnection(string.Format(ConfigurationManager.AppSettings["ConnectionString"], HostName, DataBaseName));
        }
    }
}
