/*
 * A form that holds one sheet's DataSet, loads it from MySQL and writes edits back. Every
 * constructor calls Init. Init fills the DataSet, hooks each table's ColumnChanged to the
 * overridable GuidColumnChanged, and then lays out the XML form bound to that DataSet. Save ends
 * pending binding edits and updates each table through a command-builder adapter.
 */
using System.Data;
using System.Windows.Forms;
using MySqlConnector;
using Business.Sys;
using XmlForm.Common;
using XmlForm.DataAccessProxy;

namespace XmlForm.XSheet
{
    public class XSheet : XmlForm.XForm.XForm
    {
        protected bool bGuidColumnChangFlag;
        protected string RptName;
        private string DatabaseName;
        public DataSet DataSet = new DataSet();
        public string MainTableName;

        #region 构造函数
        public XSheet()
        {
        }
        public XSheet(XmlForm.XForm.XForm ParentSheet, string XmlName)
        {
            Init(ParentSheet, null, null, false, null, null, XmlName, null);
        }
        public XSheet(XmlForm.XForm.XForm ParentSheet, string SheetName, string DatabaseName, string XmlName)
        {
            Init(ParentSheet, SheetName, DatabaseName, false, null, null, XmlName, null);
        }
        public XSheet(XmlForm.XForm.XForm ParentSheet, string SheetName, string DatabaseName, bool IsRed, string XmlName)
        {
            Init(ParentSheet, SheetName, DatabaseName, IsRed, null, null, XmlName, null);
        }
        public XSheet(XmlForm.XForm.XForm ParentSheet, string SheetName, string DatabaseName, string XsdName, string XmlName)
        {
            Init(ParentSheet, SheetName, DatabaseName, false, XsdName, null, XmlName, null);
        }
        public XSheet(string XsdName, XmlForm.XForm.XForm ParentSheet, string SheetName, string DatabaseName, string XmlName)
        {
            Init(ParentSheet, SheetName, DatabaseName, false, XsdName, null, XmlName, null);
        }
        public XSheet(XmlForm.XForm.XForm ParentSheet, string SheetName, string DatabaseName, bool IsRed, string XsdName, string XmlName)
        {
            Init(ParentSheet, SheetName, DatabaseName, IsRed, XsdName, null, XmlName, null);
        }
        public XSheet(XmlForm.XForm.XForm ParentSheet, string SheetName, string DatabaseName, string XsdName, string XmlName, string RptName)
        {
            Init(ParentSheet, SheetName, DatabaseName, false, XsdName, null, XmlName, RptName);
        }
        public XSheet(XmlForm.XForm.XForm ParentSheet, string SheetName, string DatabaseName, bool IsRed, string XsdName, string XmlName, string RptName)
        {
            Init(ParentSheet, SheetName, DatabaseName, IsRed, XsdName, null, XmlName, RptName);
        }
        public XSheet(XmlForm.XForm.XForm ParentSheet, string SheetName, string DatabaseName, DataSet ds, string XmlName, string RptName)
        {
            Init(ParentSheet, SheetName, DatabaseName, false, null, ds, XmlName, RptName);
        }
        #endregion

        private void Init(XmlForm.XForm.XForm ParentSheet, string SheetName, string DatabaseName, bool IsRed, string XsdName, DataSet ds, string XmlName, string RptName)
        {
            if (ParentSheet != null) Owner = ParentSheet;
            MainTableName = SheetName;
            this.DatabaseName = DatabaseName;
            this.RptName = RptName;
            // A supplied DataSet takes priority, then an XSD, then the sheet name alone; with none
            // of these the DataSet stays empty.
            if (ds != null)
            {
                DataSet = ds;
            }
            else if (XsdName != null)
            {
                DataSet.ReadXmlSchema(XsdName);
                // Each table named in the schema is filled by select * from the table with the
                // same name.
                foreach (DataTable dt in DataSet.Tables) Adapter(dt.TableName).Fill(dt);
            }
            else if (SheetName != null)
            {
                MySqlDataAdapter da = Adapter(SheetName);
                // AddWithKey also copies the primary key and column constraints into the new
                // table.
                da.MissingSchemaAction = MissingSchemaAction.AddWithKey;
                da.Fill(DataSet, SheetName);
            }
            DataTable Main = SheetName == null ? null : DataSet.Tables[SheetName];
            // When the main table has an IsRed column, the IsRed argument becomes the default
            // value for new rows.
            if (Main != null && Main.Columns.Contains("IsRed")) Main.Columns["IsRed"].DefaultValue = IsRed;
            // The handler is hooked after filling and before the layout binds controls, so loading
            // does not reach it but later edits do.
            foreach (DataTable dt in DataSet.Tables) dt.ColumnChanged += GuidColumnChanged;
            LoadXml(XmlName, DataSet);
        }

        private MySqlDataAdapter Adapter(string TableName)
        {
            // Each call builds a new connection for the host in settings and the database given to
            // this sheet.
            return new MySqlDataAdapter("select * from " + TableName, new DataAccess(User.HostName, DatabaseName).Connection);
        }

        /// <summary>
        /// Empty here; it is virtual so that a derived form can react to column edits in any table.
        /// </summary>
        public virtual void GuidColumnChanged(object sender, DataColumnChangeEventArgs e)
        {
        }

        /// <summary>
        /// 取表中符合条件的第一个值
        /// </summary>
        public object GetTableValue(string TableName, string FieldName, string Filter)
        {
            // Filter is raw condition text: Name, Product and "ProductID='1'" run select Name from
            // Product where ProductID='1', and the result is null when no row matches.
            return DAP.GetFieldValue(User.HostName, "select " + FieldName + " from " + TableName + " where " + Filter);
        }

        public object GetUnitRef(string ProductID, string UnitName)
        {
            return DAP.GetFieldValue(User.HostName, "select UnitRef from ProductUnit where ProductID = @ProductID and UnitName = @UnitName", "@ProductID", ProductID, "@UnitName", UnitName);
        }

        /// <summary>
        /// 结束编辑，把每个表的改动写回数据库
        /// </summary>
        public void Save(bool ShowMessage)
        {
            foreach (DataTable dt in DataSet.Tables)
            {
                // Ends the pending bound edit, so uncommitted cell values reach the rows before
                // Update.
                BindingContext[DataSet, dt.TableName].EndCurrentEdit();
                // Child rows are bound through a parent.relation member, so their pending edit has
                // to be ended through that path as well.
                foreach (DataRelation dr in dt.ParentRelations) BindingContext[DataSet, dr.ParentTable.TableName + "." + dr.RelationName].EndCurrentEdit();
                MySqlDataAdapter da = Adapter(dt.TableName);
                // The builder attaches to the adapter and supplies insert, update and delete
                // commands based on its select.
                new MySqlCommandBuilder(da);
                da.Update(dt);
            }
            if (ShowMessage) MessageBox.Show("保存成功", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Makes controls bound to the main table re-read the values of the current row.
        /// </summary>
        public void PositionChanged()
        {
            ((CurrencyManager)BindingContext[DataSet, MainTableName]).Refresh();
        }
    }
}
