/*
 * Starts the program: Main passes the first command-line argument to Open, which sets the zh-CN
 * culture and the working directory, then builds the sheet window that Application.Run shows.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Business.Sys;

namespace Business
{
    public static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Application.Run(Open(args[0]));
        }

        /// <summary>
        /// 按单据名打开单据窗口：中文区域，工作目录为程序目录
        /// </summary>
        public static Sheet.Sheet Open(string SheetName)
        {
            Thread.CurrentThread.CurrentCulture = CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("zh-CN");
            // The relative Forms/ paths below resolve from the program folder, whatever directory
            // the program was started from.
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            return new Sheet.Sheet(null, SheetName, User.DataBaseName, "Forms/" + SheetName + ".xsd", "Forms/" + SheetName + ".xml");
        }
    }
}
