/*
 * Extends a data-bound form sheet with business rules for product detail rows, stock batches and
 * audits. When a product column changes, the column-change handler fills product fields from the
 * Product table and recomputes quantity from unit count and unit ratio, using a shared guard flag
 * so its own writes do not re-enter it. Batch helpers read outstanding quantities and batch fields
 * from the database and fill a batch combo box from the in-memory dataset. The two audit methods
 * and BatNoChange all save the current main row first, confirm with the user, write to the
 * database and then save and reposition again. BatNoChangeMain reads a text file of update rules
 * through GetTableNameList and passes the lines to BatNoChange.
 */
using System;
using System.Data;
using System.Windows.Forms;
using XmlForm.XForm;
using XmlForm.Common;
using System.Data.SqlClient;
using XmlForm.DataAccessProxy;
using System.IO;

namespace Business.Sheet
{
    public class Sheet : XmlForm.XSheet.XSheet
    {
        #region 构造函数
        /// <summary>
        /// Each constructor passes its arguments unchanged to the XSheet base constructor with the
        /// same signature and sets nothing else here.
        /// </summary>
        public Sheet()
        {
        }
        public Sheet(XForm ParentSheet, string XmlName)
            : base (ParentSheet, XmlName)
        {
        }
        public Sheet(XForm ParentSheet, string SheetName, string DatabaseName, string XmlName)
            : base(ParentSheet, SheetName, DatabaseName, XmlName)
        {
        }
        public Sheet(XForm ParentSheet, string SheetName, string DatabaseName, bool IsRed, string XmlName)
            : base(ParentSheet, SheetName, DatabaseName, IsRed, XmlName)               
        {
        }

        public Sheet(XForm ParentSheet, string SheetName, string DatabaseName, string XsdName, string XmlName)
            : base(ParentSheet, SheetName, DatabaseName, XsdName, XmlName)
        {
        }
        public Sheet(string XsdName, XForm ParentSheet, string SheetName, string DatabaseName, string XmlName)
            : base(XsdName, ParentSheet, SheetName, DatabaseName, XmlName)
        {
        }
        public Sheet(XForm ParentSheet, string SheetName, string DatabaseName, bool IsRed, string XsdName, string XmlName)
            : base(ParentSheet, SheetName, DatabaseName, IsRed, XsdName, XmlName)
        {
        }

        public Sheet(XForm ParentSheet, string SheetName, string DatabaseName, string XsdName, string XmlName, string RptName)
            : base(ParentSheet, SheetName, DatabaseName, XsdName, XmlName, RptName)
        {
        }

        public Sheet(XForm ParentSheet, string SheetName, string DatabaseName, bool IsRed, string XsdName, string XmlName, string RptName)
            : base(ParentSheet, SheetName, DatabaseName, IsRed, XsdName, XmlName, RptName)
        {
        }

        public Sheet(XForm ParentSheet, string SheetName, string DatabaseName, DataSet ds, string XmlName, string RptName)
            : base(ParentSheet, SheetName, DatabaseName, ds, XmlName, RptName)
        {
        }
        #endregion


        public override void GuidColumnChanged(object sender, DataColumnChangeEventArgs e)
        {
            DataTable currTable = (DataTable)sender;
            // While the flag is set, any nested call returns at once, so the writes to other
            // columns of the same row below do not run this logic again.
            if (bGuidColumnChangFlag) return;

            bGuidColumnChangFlag = true;
            e.Row.BeginEdit();
            // A detached row has not yet been added to its table, so this is the point where a new
            // row gets its key: a new Guid goes into the first primary key column if it is still
            // DBNull.
            if (e.Row.RowState == DataRowState.Detached)
            {
                DataColumn[] pks = e.Row.Table.PrimaryKey;
                if (e.Row[pks[0]].GetType() == typeof(DBNull)) e.Row[pks[0]] = Guid.NewGuid();
            }

            if (e.Column.ColumnName == "ProductID")
            {
                // The filter is built from the value being set, with single quotes doubled for the
                // SQL-style filter, so a ProductID of A'1 gives ProductID = 'A''1'.
                string filter = "ProductID = '" + Convert.ToString(e.ProposedValue).Replace("'", "''") + "'";
                try
                {
                    if (currTable.Columns.Contains("Name")) e.Row["Name"] = GetTableValue("Product", "Name", filter);
                    if (currTable.Columns.Contains("Unit")) e.Row["Unit"] = GetTableValue("Product", "Unit", filter);
                    // UnitName takes the product's base Unit and UnitRef is reset to 1. Because
                    // the guard blocks nested calls, these writes do not recompute Quantity; that
                    // happens only when the edited column is itself UnitName, UnitQuantity or
                    // UnitRef.
                    if (currTable.Columns.Contains("UnitName")) e.Row["UnitName"] = GetTableValue("Product", "Unit", filter);
                    if (currTable.Columns.Contains("UnitRef")) e.Row["UnitRef"] = 1;
                    if (currTable.Columns.Contains("Spec")) e.Row["Spec"] = GetTableValue("Product", "Spec", filter);
                    if (currTable.Columns.Contains("Grade")) e.Row["Grade"] = GetTableValue("Product", "Grade", filter);
                    if (currTable.Columns.Contains("Origion")) e.Row["Origion"] = GetTableValue("Product", "Origion", filter);
                    if (currTable.Columns.Contains("GenericName")) e.Row["GenericName"] = GetTableValue("Product", "GenericName", filter);
                    if (currTable.Columns.Contains("MediType")) e.Row["MediType"] = GetTableValue("Product", "MediType", filter);
                    if (currTable.Columns.Contains("Production")) e.Row["Production"] = GetTableValue("Product", "Production", filter);
                    if (currTable.Columns.Contains("Approve")) e.Row["Approve"] = GetTableValue("Product", "Approve", filter);
                    if (currTable.Columns.Contains("StoreCondition")) e.Row["StoreCondition"] = GetTableValue("Product", "StoreCondition", filter);
                    if (currTable.Columns.Contains("PackageRef")) e.Row["PackageRef"] = GetTableValue("Product", "PackageRef", filter);
                    if (currTable.Columns.Contains("Expiration")) e.Row["Expiration"] = GetTableValue("Product", "Expiration", filter);
                }
                catch { }
            }
            if (e.Column.ColumnName=="UnitName")
            {
                try
                {
                    // The unit ratio is looked up from the row's ProductID and new UnitName before
                    // the Quantity step below, so Quantity uses the new ratio in the same call.
                    e.Row["UnitRef"] = GetUnitRef(e.Row["ProductID"].ToString(),e.Row["UnitName"].ToString());
                }
                catch { }
            }

            if ((e.Column.ColumnName=="UnitName")||(e.Column.ColumnName=="UnitQuantity")||(e.Column.ColumnName=="UnitRef"))
            {
                try
                {
                    // Quantity is the count in the chosen unit times the unit ratio, e.g.
                    // UnitQuantity 3 with UnitRef 12 gives 36. A DBNull in either column makes
                    // Convert.ToDecimal throw, the catch swallows it, and Quantity keeps its old
                    // value.
                    e.Row["Quantity"] = Convert.ToDecimal(e.Row["UnitQuantity"])*Convert.ToDecimal(e.Row["UnitRef"]);
                }
                catch{}
            }
            // The flag is cleared only after EndEdit, so any column events raised while the edit
            // is committed are still blocked by the guard.
            e.Row.EndEdit();
            bGuidColumnChangFlag = false;
        }

        /// <summary>
        /// 取批号已经出库数量
        /// </summary>
        public object GetBatNoPrepaidQuantity(string StorehouseID, string ProductID, string BatNo, decimal Quan)
        {
            // Null or blank ProductID or BatNo, or a null StorehouseID, returns a boxed int 0,
            // while a found sum comes back as a boxed decimal, so callers should convert the
            // result rather than cast it. An empty StorehouseID is not rejected and just matches
            // ''.
            if ((StorehouseID==null) || (BatNo==null) || (BatNo.Trim()=="") || (ProductID==null) || (ProductID.Trim()=="")) return 0;
            StorehouseID = StorehouseID.Trim();
            ProductID = ProductID.Trim();
            BatNo = BatNo.Trim();
            object PrepaidQuantity = 0;
            // Sums detail quantities over out sheets with IsAcc = 0 for one storehouse, product
            // and batch, counting red sheets (IsRed = 1) as negative: two sheets of 10 and a red
            // sheet of 3 give 10 + 10 - 3 = 17.
            string sql = "SELECT SUM(OutSheetDetail.Quantity * (CASE IsRed WHEN 1 THEN - 1 ELSE 1 END)) AS Expr1 FROM OutSheetDetail INNER JOIN OutSheet ON OutSheetDetail.SheetID = OutSheet.SheetID";
            sql += " WHERE (OutSheet.IsAcc = 0 AND OutSheet.StorehouseID= '" + StorehouseID.Replace("'", "''") + "'";
            sql += " AND OutSheetDetail.ProductID ='" + ProductID.Replace("'", "''") + "'";
            sql += " AND OutSheetDetail.BatNo = '" + BatNo.Replace("'", "''") + "')";
            sql += " GROUP BY OutSheet.StorehouseID, OutSheetDetail.ProductID, OutSheetDetail.BatNo";

            try
            {
                object obj = DAP.GetFieldValue(Business.Sys.User.HostName, sql);
                // With no matching rows the grouped query returns no row; a null result gives 0,
                // and a DBNull or any other failure is caught below and also gives 0.
                if (obj == null) return PrepaidQuantity;
                PrepaidQuantity = Convert.ToDecimal(obj);
            }
            catch { }
            return PrepaidQuantity;

        }

        /// <summary>
        /// 取批号
        /// </summary>
        public string GetStorehouseBatNo(string ProductID, string BatNo)
        {
            // The query text is a call expression, with ProductID and BatNo passed as named
            // parameters rather than joined into the text. A null result makes ToString throw, and
            // nothing here catches it.
            object obj = DAP.GetFieldValue(Business.Sys.User.HostName, "GetBatNo(@ProductID, @BatNo)", "@ProductID", ProductID, "@BatNo", BatNo);
            return obj.ToString();
        }

        public object GetBatNoDate(string ProductID, string BatNo, string FieldName)
        {
            // Null or blank arguments, after trimming, return null without querying.
            if (ProductID==null || BatNo==null || FieldName==null) return null;
            ProductID = ProductID.Trim();
            BatNo = BatNo.Trim();
            FieldName = FieldName.Trim();
            if (ProductID=="" || BatNo=="" || FieldName=="") return null;
            object obj;
            try
            {
                // FieldName goes into the select list as given, so it must be a column of
                // ProductBatNoBalance. Key values are quoted with single quotes doubled. Any
                // failure returns null; otherwise the raw field value is returned.
                obj = DAP.GetFieldValue(Business.Sys.User.HostName, "select " + FieldName + " from ProductBatNoBalance where ProductID='" + ProductID.Replace("'", "''") + "' And BatNo = '" + BatNo.Replace("'", "''") + "'");
            }
            catch
            {
                return null;
            }
            return obj;
        }

        /// <summary>
        /// 批号信息窗口控制
        /// </summary>
        public void ComSplSheetBatNoComboBox_Enter(object sender, System.EventArgs e)
        {
            try
            {
                ComboBox ComboBoxSender = (ComboBox)sender;
                // The current row of the main table through the form's BindingContext supplies the
                // product and storehouse that select the batches.
                DataRowView drv = (DataRowView)BindingContext[DataSet,MainTableName].Current;
                //批号信息窗口控制
                string ProductID = drv["ProductID"].ToString();
                string Storehouse = drv["StorehouseID"].ToString();

                //StorehouseBatNoBalance
                DataTable dt = DataSet.Tables["StorehouseBatNoBalance"];
                // Batches come from the StorehouseBatNoBalance table already loaded in the
                // dataset, not from a new query. If that table is missing, this line throws before
                // the list is cleared, and the catch leaves the old items in place.
                DataRow[] drArry = dt.Select("ProductID='" + ProductID.Replace("'", "''") + "' and StorehouseID='" + Storehouse.Replace("'", "''") + "'");

                // Items are cleared on each entry so that repeated focus does not pile up
                // duplicate batch numbers.
                ComboBoxSender.Items.Clear();
                //combox 绑定                  
                foreach (DataRow dr in drArry)
                {
                    ComboBoxSender.Items.Add(dr["BatNo"]);
                }
            }
            catch { }
        }
        /// <summary>
        /// Copies the combo box text into BatNo of the current main row, so a typed value is stored
        /// as well as a picked one. Any failure is ignored.
        /// </summary>
        private void ComSplSheetBatNoComboBox_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            try
            {
                ComboBox ComboBoxSender = (ComboBox)sender;
                DataRowView drv = (DataRowView)BindingContext[DataSet,MainTableName].Current;
                drv["BatNo"] = ComboBoxSender.Text;                
            }
            catch { }
        }

        //供应商首营审核
        public void GSPFirstSupplierAuditing()
        {
            try
            {
                // Saving first writes pending edits before the audit flag is read.
                Save(false);
                DataRowView drv = (DataRowView)BindingContext[DataSet,MainTableName].Current;
                // This first check reads the local row; the database flag is checked again after
                // confirmation at 232.
                if (Convert.ToBoolean(drv["IsAudit"])) 
                {
                    MessageBox.Show("该单已经审核","提示",MessageBoxButtons.OK,MessageBoxIcon.Information);
                }
                else 
                {
                    DialogResult dr = MessageBox.Show("您确定要审核吗？","ralsavia.NET",MessageBoxButtons.YesNo,MessageBoxIcon.Question);
                    // Returning here happens before the wait cursor is set, so the cursor needs no
                    // reset on this path.
                    if (dr==DialogResult.No) return;
                    this.Cursor=Cursors.WaitCursor;
                    try 
                    {
                        DataAccess da = new DataAccess();
                        object obj = null;
                        //判断企业首营单是否已经审核，未审核则改为已审核
                        obj = DAP.GetFieldValue(Business.Sys.User.HostName, "select IsAudit from GSP首营企业审批表 where SheetID = '"+drv["SheetID"].ToString().Replace("'", "''")+"'");
                        // Convert.ToBoolean turns a null result into false, so a sheet not found
                        // in the audit table counts as not audited; a DBNull throws and reaches
                        // the general catch below.
                        if (!(Convert.ToBoolean(obj)))
                        {
                            drv.BeginEdit();
                            drv["IsAudit"] = true;
                            drv["AuditOperator"] = Business.Sys.User.Name;
                            drv.EndEdit();
                            // The sheet's audit flag and operator are saved before the Supplier
                            // update runs, so if that update fails the sheet stays marked audited
                            // while the supplier row does not.
                            Save(false);
                            PositionChanged();
                            // Marks the supplier audited and no longer first-time, stamping
                            // AuditDate with the user's date as text.
                            DAP.ExecuteSQL(Business.Sys.User.HostName, "update Supplier set IsAudit = 1,IsFirst = 0, AuditDate = '" + Business.Sys.User.Date + "' where SupplierID = '" + drv["SupplierID"].ToString().Replace("'", "''") + "'");
                            MessageBox.Show("审核完成", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        }
                        else
                        {
                            MessageBox.Show("该单已经审核", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        }
                    } 
                    catch(SqlException SqlError)
                    {
                        MessageBox.Show(SqlError.Message,"警告",MessageBoxButtons.OK,MessageBoxIcon.Information);
                    }
                    catch(Exception exp) 
                    {
                        MessageBox.Show(exp.Message,"警告",MessageBoxButtons.OK,MessageBoxIcon.Information);
                    }
                }
            } 
            catch(Exception exp) 
            {
                MessageBox.Show(exp.Message,"提示",MessageBoxButtons.OK,MessageBoxIcon.Information);                    
            }
            // Runs after both the success and error paths, so the wait cursor set at 225 is always
            // restored once past confirmation.
            this.Cursor=Cursors.Default;
        }

        //药品首营审核
        public void GSPFirstProductAuditing()
        {
            try
            {
                // Same flow as GSPFirstSupplierAuditing, but checks the product approval table and
                // updates the Product row, with no audit date.
                Save(false);
                DataRowView drv = (DataRowView)BindingContext[DataSet,MainTableName].Current;
                if (Convert.ToBoolean(drv["IsAudit"])) 
                {
                    MessageBox.Show("该单已经审核","提示",MessageBoxButtons.OK,MessageBoxIcon.Information);
                }
                else 
                {
                    DialogResult dr = MessageBox.Show("您确定要审核吗？","ralsavia.NET",MessageBoxButtons.YesNo,MessageBoxIcon.Question);
                    if (dr==DialogResult.No) return;
                    this.Cursor=Cursors.WaitCursor;
                    try 
                    {
                        DataAccess da = new DataAccess();
                        object obj = null;
                        //判断药品首营单是否已经审核，未审核则改为已审核
                        obj = DAP.GetFieldValue(Business.Sys.User.HostName, "select IsAudit from GSP首营品种审批表 where SheetID = '"+drv["SheetID"].ToString().Replace("'", "''")+"'");
                        // A null result counts as not audited here too; a DBNull throws and is
                        // shown by the general catch.
                        if (!(Convert.ToBoolean(obj)))
                        {
                            drv.BeginEdit();
                            drv["IsAudit"] = true;
                            drv["AuditOperator"] = Business.Sys.User.Name;
                            drv.EndEdit();
                            Save(false);
                            PositionChanged();
                            // This update runs after the sheet has been saved as audited, so a
                            // failure leaves the sheet audited and the product row unchanged.
                            DAP.ExecuteSQL(Business.Sys.User.HostName, "update Product set IsAudit = 1,IsFirst = 0 where ProductID = '" + drv["ProductID"].ToString().Replace("'", "''") + "'");
                            MessageBox.Show("审核完成", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        }
                        else
                        {
                            MessageBox.Show("该单已经审核", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        }
                    } 
                    catch(SqlException SqlError)
                    {
                        MessageBox.Show(SqlError.Message,"警告",MessageBoxButtons.OK,MessageBoxIcon.Information);
                    }
                    catch(Exception exp) 
                    {
                        MessageBox.Show(exp.Message,"警告",MessageBoxButtons.OK,MessageBoxIcon.Information);
                    }
                }
            } 
            catch(Exception exp) 
            {
                MessageBox.Show(exp.Message,"提示",MessageBoxButtons.OK,MessageBoxIcon.Information);                    
            }
            this.Cursor=Cursors.Default;
        }

        /// <summary>
        /// Each entry of TableNameList is one rule: table;batch field;expiry field:type;production
        /// date field;stop field. Only the first two parts are required, and any further part needs
        /// all the parts before it.
        /// </summary>
        public void BatNoChange(string[] TableNameList)
        {
            // The sheet is saved before the dataset check and the confirmation, so edits are
            // stored even if the user then cancels.
            Save(false);
            if (!(DataSet.Tables.Contains("BatNoSheetDetail")))
            {
                System.Windows.Forms.MessageBox.Show("数据集不存在", "提示", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                return;
            }
            if (System.Windows.Forms.MessageBox.Show("您确定要入账吗？", "ralsavia.NET", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question) != System.Windows.Forms.DialogResult.Yes)
            {
                return;
            }
            string sql = "";
            string sqlUpdate = "";
            string[] sList = null;
            string tableName = null ;
            string fieldName = null ;
            string ExDateField = "";
            string ProductionDateField = "";
            string StopField = "";
            string ExDateType = "D";
            string[] ExArray;
            XmlForm.DataAccessProxy.DataAccess da = new XmlForm.DataAccessProxy.DataAccess();
            DataRowView drv = (DataRowView)BindingContext[DataSet,MainTableName].Current;
            // Collects the detail rows of the current sheet from the in-memory BatNoSheetDetail
            // table.
            DataRow[] drArry = DataSet.Tables["BatNoSheetDetail"].Select("SheetID='" + drv["SheetID"].ToString()+"'");
            int Count = drArry.Length;
            string[] ProductIDArry = new string[Count];
            string[] BatNoArry = new string[Count];
            string[] NewBatNoArry = new string[Count];
            string[] ExDateArry = new string[Count];
            string[] ProductionDateArry= new string[Count];
            string[] ExDateDatetimeArry = new string[Count];
            int[] StopArry = new int[Count];
            int i;
            for (i=0;i<Count;i++)
            {
                ProductIDArry[i] = drArry[i]["ProductID"].ToString();
                BatNoArry[i]= drArry[i]["BatNo"].ToString();
                NewBatNoArry[i]= drArry[i]["NewBatNo"].ToString();
                ExDateArry[i]= drArry[i]["NewExpiryDateStr"].ToString();
                ProductionDateArry[i]= drArry[i]["NewProductionDate"].ToString();
                ExDateDatetimeArry[i] = drArry[i]["NewExpiryDate"].ToString();
                // Stop flags become 0 or 1 here and are written later as quoted '0' or '1'.
                if (Convert.ToBoolean(drArry[i]["IsStop"])) StopArry[i] = 1;
                else StopArry[i] = 0;
                // A blank original batch only raises a warning; the row stays in the arrays and is
                // skipped when statements are built.
                if (BatNoArry[i] == "")
                {
                    System.Windows.Forms.MessageBox.Show("药品("+ProductIDArry[i]+","+drArry[i]["Name"].ToString()+")的原批号为空", "提示", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                }
            }
            // The two built-in rules for ProductBatNoBalance and StorehouseBatNoBalance take slots
            // 0 and 1, and the file's rules follow from slot 2, so the balance tables come first
            // in the batch.
            string[] StrArray= new String[TableNameList.Length+2];
            TableNameList.CopyTo(StrArray,2);
            StrArray[0]= "ProductBatNoBalance;BatNo;ExpiryDate:D;ProductionDate;IsStop";
            StrArray[1] = "StorehouseBatNoBalance;BatNo;ExpiryDate:D;ProductionDate;IsStop";
            foreach (string Str in StrArray )
            {
                sList = Str.Split(';');
                // Optional fields are reset for each rule so that fields of the previous rule do
                // not carry over to a shorter one.
                ExDateField = "";
                ProductionDateField = "";
                StopField = "";
                ExDateType = "D";
                // A rule with fewer than two parts, such as a bare table name, is skipped without
                // a message.
                if (sList.Length < 2)
                {
                    continue;
                }
                tableName = sList[0];
                fieldName = sList[1];
                if (sList.Length > 2)
                {
                    ExArray = sList[2].Split(':');
                    // An expiry part without ":type" warns and skips the whole rule, including its
                    // batch number change.
                    if (ExArray.Length < 2 )
                    {
                        System.Windows.Forms.MessageBox.Show("配置文件BatNoChange.Txt中(" + Str + ")有效期没定义类型", "提示", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                        continue;
                    }
                    ExDateField = ExArray[0];
                    // Only "S" (any case) selects the text expiry column NewExpiryDateStr; any
                    // other letter uses NewExpiryDate. For both types the update is made only when
                    // NewExpiryDateStr is non-empty.
                    if (ExArray[1].ToUpper()=="S" ) ExDateType = "S";
                    else ExDateType = "D";
                    if (sList.Length > 3)
                    {
                        ProductionDateField = sList[3];
                        if (sList.Length > 4) StopField = sList[4];
                    }
                    
                }
                for (i = 0; i < Count; i++)
                {
                    sqlUpdate = "";
                    if (BatNoArry[i] == "") continue;
                    //需要修改批号
                    if (NewBatNoArry[i] != "" && fieldName != "")
                    {
                        sqlUpdate += fieldName + "='" + NewBatNoArry[i].Replace("'", "''") + "',";
                    }
                    //需要修改效期
                    if (ExDateArry[i] != "" && ExDateField != "")
                    {
                        if (ExDateType == "D")
                        {
                            sqlUpdate += ExDateField + "='" + ExDateDatetimeArry[i].Replace("'", "''") + "',";
                        }
                        else
                        {
                            sqlUpdate += ExDateField + "='" + ExDateArry[i].Replace("'", "''") + "',";
                        }
                    }
                    //需要修改生产日期
                    if (ProductionDateArry[i] != "" && ProductionDateField != "")
                    {
                        sqlUpdate += ProductionDateField + "='" + ProductionDateArry[i].Replace("'", "''") + "',";
                    }
                    //需要修改是否停用
                    if (StopField != "")
                    {
                        // The stop field is written whenever the rule names it, even if nothing
                        // else changed for the row.
                        sqlUpdate += StopField + "='" + StopArry[i] + "',";
                    }
                    if (sqlUpdate != "")
                    {
                        sqlUpdate = sqlUpdate.TrimEnd(',');
                        // The where clause matches on the old batch number in the same field. For
                        // example, rule "InSheetDetail;BatNo" with ProductID P1, BatNo B1 and
                        // NewBatNo B2 gives update InSheetDetail set BatNo='B2' where ProductID =
                        // 'P1' and BatNo = 'B1';
                        sqlUpdate = "update " + tableName + " set " + sqlUpdate + " where ProductID = '" + ProductIDArry[i].Replace("'", "''") + "' and " + fieldName + " = '" + BatNoArry[i].Replace("'", "''") + "';";
                    }
                    sql += sqlUpdate;
                }
            }
            // Statements are joined with semicolons into one batch; if no row needs any change the
            // user is told and nothing is run.
            if (sql!="")
            {
                try
                {
                    // The BatNoChange procedure runs against HostName first, then the batch runs
                    // against the user's DataBaseName. If the batch fails after the procedure
                    // succeeded, the error is shown and IsAcc stays false.
                    DAP.ExecuteSP(Business.Sys.User.HostName,"BatNoChange","@SheetID",drv["SheetID"].ToString());
                    DAP.ExecSQL(Business.Sys.User.DataBaseName, sql);
                    // IsAcc is set and saved only after both database calls succeed.
                    drv["IsAcc"]=true;
                   Save(false);
                   PositionChanged();
                }
                catch (Exception e)
                {
                    System.Windows.Forms.MessageBox.Show(e.Message, "提示", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                    return;
                }
                System.Windows.Forms.MessageBox.Show("入账成功", "提示", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
            }
            else
            {
                System.Windows.Forms.MessageBox.Show("没有发现可更新的数据", "提示", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
            }
        }

        public string[] GetTableNameList(string FilePath)
        {
            System.Collections.ArrayList TableNameArrayList = new System.Collections.ArrayList();
            string s = null ;
            string[] FinalTableNameList = null;
            try
            {
                // Lines are read with the system default encoding, trimmed, and blank lines
                // dropped.
                using (FileStream fs = new FileStream(FilePath,System.IO.FileMode.Open,System.IO.FileAccess.Read))
                using (StreamReader str = new StreamReader(fs,System.Text.Encoding.Default))
                {
                    while(str.Peek()>=0)
                    {
                        s = str.ReadLine().Trim();
                        if (s!="") TableNameArrayList.Add(s);
                    }
                }
                // An empty file gives an empty array, not null, so BatNoChange still runs with
                // only its two built-in rules.
                FinalTableNameList = new string[TableNameArrayList.Count];
                for(int i =0;i<TableNameArrayList.Count;i++)
                {
                    FinalTableNameList[i] = TableNameArrayList[i].ToString();
                }
                return FinalTableNameList;
            }
            catch (Exception E)
            {
                // A failure while reading returns null after the message, since the array is only
                // created once the whole file has been read.
                MessageBox.Show("读取文件时出错：" + E.Message, "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return FinalTableNameList;
            }
	    }
        public void BatNoChangeMain(string FilePath)
        {
            try
            {
                string[] TableNameList = GetTableNameList(FilePath);
                // A null list means the read failed and was already reported, so BatNoChange,
                // which would otherwise save and ask to post, is not called.
                if (TableNameList != null) BatNoChange (TableNameList);

            }
            catch (Exception E)
            {
                MessageBox.Show(E.Message,"提示",MessageBoxButtons.OK,MessageBoxIcon.Warning);
            }
        }
    }
}
