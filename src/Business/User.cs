/*
 * Holds the host, database and user name read from app settings, and today's date as yyyy-MM-dd,
 * all set once when the class is first used.
 */
using System;
using System.Configuration;

namespace Business.Sys
{
    public static class User
    {
        public static string HostName = ConfigurationManager.AppSettings["HostName"];
        public static string DataBaseName = ConfigurationManager.AppSettings["DataBaseName"];
        public static string Name = ConfigurationManager.AppSettings["UserName"];
        public static string Date = DateTime.Today.ToString("yyyy-MM-dd");
    }
}
