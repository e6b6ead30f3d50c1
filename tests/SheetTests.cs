/*
 * End-to-end tests open sheets the way Program does, drive them through bound CurrencyManagers and
 * buttons, and then check the results with SQL through DAP against the configured database.
 * Parallel runs are turned off because the tests share that database and the open forms. Answer
 * starts a timer that closes message boxes and records each box's text in Texts, so tests can
 * assert on the prompts.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Business;
using Business.Sys;
using XmlForm.Common;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test gets a new instance with its own Timer and Texts list; Dispose stops the timer.
/// </summary>
public class SheetTests : IDisposable
{
    Timer Timer = new Timer();
    List<string> Texts = new List<string>();

    public void Dispose()
    {
        Timer.Dispose();
    }

    // 按启动程序的方式打开单据，并定位到 SheetID
    static Business.Sheet.Sheet Open(string SheetName, string SheetID)
    {
        Business.Sheet.Sheet Sheet = Program.Open(SheetName);
        Sheet.Show();
        // The main table is bound under the sheet's own name, so its rows are found through this
        // manager.
        CurrencyManager Manager = (CurrencyManager)Sheet.BindingContext[Sheet.DataSet, SheetName];
        // A null SheetID matches no row and the position stays on the first row; when several rows
        // match, the last one wins.
        for (int i = 0; i < Manager.Count; i++)
        {
            if (((DataRowView)Manager.List[i])["SheetID"].ToString() == SheetID) Manager.Position = i;
        }
        return Sheet;
    }

    static T Find<T>(Form Sheet, string Text) where T : Control
    {
        // Only controls inside the form's first child are searched, and First throws when none has
        // that Text or Name.
        return Sheet.Controls[0].Controls.OfType<T>().First(c => c.Text == Text || c.Name == Text);
    }

    // 像在表格的新行里输入那样，加一行并返回它
    static DataRowView NewRow(Business.Sheet.Sheet Sheet, string DataMember)
    {
        CurrencyManager Manager = (CurrencyManager)Sheet.BindingContext[Sheet.DataSet, DataMember];
        // The new row stays pending in the view until it is ended, for example by EndEdit or by
        // Save's EndCurrentEdit.
        Manager.AddNew();
        return (DataRowView)Manager.Current;
    }

    static string Value(string Sql, params object[] Parameters)
    {
        // Null and DBNull both become an empty string, so results are compared as plain text.
        return Convert.ToString(DAP.GetFieldValue(User.HostName, Sql, Parameters));
    }

    // 逐个回答弹出的消息框，记下其文字
    void Answer(params DialogResult[] Answers)
    {
        // On each 100 ms tick, at most one open message box that still has no result is answered.
        Timer.Interval = 100;
        Timer.Tick += delegate
        {
            foreach (Form Box in Application.OpenForms)
            {
                // Forms without the non-public msgbox_text field are skipped, so only message
                // boxes are answered.
                FieldInfo Text = Box.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
                if (Text == null || Box.DialogResult != DialogResult.None) continue;
                Texts.Add((string)Text.GetValue(Box));
                // Answers are used in order and the last one repeats: with (Yes, OK), the first
                // box gets Yes and every later box gets OK.
                Box.DialogResult = Answers[Math.Min(Texts.Count, Answers.Length) - 1];
                return;
            }
        };
        // The WinForms timer ticks on the UI thread's message loop, which keeps running while a
        // modal box is shown.
        Timer.Start();
    }

    [Theory]
    [InlineData("SplSheet")]
    [InlineData("GSP首营企业审批表")]
    [InlineData("GSP首营品种审批表")]
    [InlineData("BatNoSheet")]
    public void OpenSheetShowsItsRows(string SheetName)
    {
        using (Form Sheet = Open(SheetName, null))
        {
            DataGrid Grid = Find<DataGrid>(Sheet, "Grid");
            Assert.Equal(SheetName, Sheet.Text);
            // The number of rows the grid sees through its own binding must equal the table's row
            // count in the database.
            Assert.Equal(Value("select count(*) from " + SheetName), Grid.BindingContext[Grid.DataSource, Grid.DataMember].Count.ToString());
            // A non-zero count keeps the check from passing on an empty table.
            Assert.NotEqual("0", Value("select count(*) from " + SheetName));
        }
    }

    [Fact]
    public void ProductEntryFillsTheRow()
    {
        using (Business.Sheet.Sheet Sheet = Open("SplSheet", null))
        {
            DataRowView Row = NewRow(Sheet, "SplSheet");
            Row["ProductID"] = "1001";
            Row["UnitQuantity"] = 3;
            // SheetID must already hold a GUID string, or Guid.Parse throws.
            Guid.Parse(Row["SheetID"].ToString());
            // Product 1001 with 3 units is expected to fill these columns in this order; Quantity
            // 3 is UnitRef 1 times UnitQuantity 3.
            Assert.Equal("阿莫西林胶囊,盒,盒,1,0.25g*24粒,合格,广州,阿莫西林,胶囊剂,白云山制药,国药准字H44021351,阴凉,50.0000,24,3",
                string.Join(",", new[] { "Name", "Unit", "UnitName", "UnitRef", "Spec", "Grade", "Origion", "GenericName", "MediType", "Production", "Approve", "StoreCondition", "PackageRef", "Expiration", "Quantity" }.Select(c => Row[c])));
            Sheet.Save(false);
            Assert.Equal("阿莫西林胶囊", Value("select Name from SplSheet where SheetID = @SheetID", "@SheetID", Row["SheetID"]));
        }
    }

    [Fact]
    public void UnitChangeSetsUnitRefAndUnknownProductFillsNothing()
    {
        using (Business.Sheet.Sheet Sheet = Open("SplSheet", null))
        {
            DataRowView Row = NewRow(Sheet, "SplSheet");
            Row["ProductID"] = "1001";
            Row["UnitQuantity"] = 2;
            Row["UnitName"] = "件";
            // Changing the unit gives UnitRef 50, so Quantity becomes 2 × 50 = 100.
            Assert.Equal("50.0000,100.0000", Row["UnitRef"] + "," + Row["Quantity"]);
            Row = NewRow(Sheet, "SplSheet");
            Row["ProductID"] = "9999";
            // An unknown product leaves Name as DBNull instead of filling the row.
            Assert.Equal(DBNull.Value, Row["Name"]);
        }
    }

    [Fact]
    public void BatchPickListListsTheRecordsBatchesAndWritesThePick()
    {
        using (Business.Sheet.Sheet Sheet = Open("SplSheet", "SP1"))
        {
            ComboBox Combo = Find<ComboBox>(Sheet, "ComSplSheetBatNoComboBox");
            Sheet.ActiveControl = Combo;
            Assert.Equal(new object[] { "2401", "2402" }, Combo.Items.Cast<object>());
            Combo.SelectedIndex = 1;
            // Answer is set up before the click, because the result box blocks inside PerformClick
            // until the timer answers it.
            Answer(DialogResult.OK);
            Find<Button>(Sheet, "保存").PerformClick();
            Assert.Equal(new[] { "保存成功" }, Texts);
            Assert.Equal("2402", Value("select BatNo from SplSheet where SheetID = 'SP1'"));
        }
    }

    [Theory]
    [InlineData("GSP首营企业审批表", "S1", "select concat_ws(',', IsAudit, IsFirst, AuditDate = curdate()) from Supplier where SupplierID = '2001'", "1,0,1")]
    [InlineData("GSP首营品种审批表", "P1", "select concat_ws(',', IsAudit, IsFirst) from Product where ProductID = '1002'", "1,0")]
    public void AuditMarksSheetAndItsSupplierOrProduct(string SheetName, string SheetID, string Sql, string Expected)
    {
        using (Business.Sheet.Sheet Sheet = Open(SheetName, SheetID))
        {
            Answer(DialogResult.Yes, DialogResult.OK);
            Find<Button>(Sheet, "审核").PerformClick();
            Assert.Equal(new[] { "您确定要审核吗？", "审核完成" }, Texts);
            // The sheet row must record IsAudit 1 and the configured user name as the operator.
            Assert.Equal("1," + User.Name, Value("select concat_ws(',', IsAudit, AuditOperator) from " + SheetName + " where SheetID = @SheetID", "@SheetID", SheetID));
            Assert.Equal(Expected, Value(Sql));
            // The row bound in memory must show the audit too, not only the database.
            Assert.Equal(true, ((DataRowView)Sheet.BindingContext[Sheet.DataSet, SheetName].Current)["IsAudit"]);
        }
    }

    [Fact]
    public void AuditAnsweredNoOrAlreadyAuditedChangesNothing()
    {
        using (Business.Sheet.Sheet Sheet = Open("GSP首营企业审批表", "S2"))
        {
            Answer(DialogResult.No, DialogResult.OK);
            // The first call is declined with No, so nothing is audited.
            Sheet.GSPFirstSupplierAuditing();
            // The third row is expected to be audited already, so the second call only reports
            // that and changes nothing.
            Sheet.BindingContext[Sheet.DataSet, "GSP首营企业审批表"].Position = 2;
            Sheet.GSPFirstSupplierAuditing();
            Assert.Equal(new[] { "您确定要审核吗？", "该单已经审核" }, Texts);
            // For rows other than S1, SheetID, IsAudit and operator are joined: S2 stays 0 with an
            // empty operator, and S3 keeps its earlier audit.
            Assert.Equal("S20,S31张三", Value("select group_concat(SheetID, IsAudit, ifnull(AuditOperator, '') order by SheetID) from GSP首营企业审批表 where SheetID <> 'S1'"));
        }
    }

    [Fact]
    public void BatNoChangePostsNewLinesToBalancesAndListedTables()
    {
        using (Business.Sheet.Sheet Sheet = Open("BatNoSheet", null))
        {
            DataRowView Row = NewRow(Sheet, "BatNoSheet");
            Row["IsAcc"] = false;
            // The header row is ended first, so the detail line can be added under it through the
            // relation member.
            Row.EndEdit();
            DataRowView Line = NewRow(Sheet, "BatNoSheet.Relation");
            Line["ProductID"] = "1003";
            Line["BatNo"] = "2301";
            Line["NewBatNo"] = "2311";
            Line["NewExpiryDateStr"] = "2027-01";
            Line["NewExpiryDate"] = new DateTime(2027, 1, 31);
            Line["NewProductionDate"] = new DateTime(2024, 2, 1);
            Line["IsStop"] = true;
            Answer(DialogResult.Yes, DialogResult.OK);
            Find<Button>(Sheet, "入账").PerformClick();
            Assert.Equal(new[] { "您确定要入账吗？", "入账成功" }, Texts);
            // Name is expected to be filled from product 1003 once the posting has run.
            Assert.Equal("维生素C片", Line["Name"]);
            Assert.Equal("True", Value("select IsAcc from BatNoSheet where SheetID = @SheetID", "@SheetID", Line["SheetID"]));
            // The new batch 2311 must reach both balance tables, and detail line D5, with the new
            // dates.
            Assert.Equal("2027-01-31,2024-02-01,1", Value("select concat_ws(',', ExpiryDate, ProductionDate, IsStop) from ProductBatNoBalance where ProductID = '1003' and BatNo = '2311'"));
            Assert.Equal("2027-01-31,2024-02-01,1", Value("select concat_ws(',', ExpiryDate, ProductionDate, IsStop) from StorehouseBatNoBalance where ProductID = '1003' and BatNo = '2311'"));
            Assert.Equal("2311,2027-01,2024-02-01", Value("select concat_ws(',', BatNo, ExpiryDate, ProductionDate) from OutSheetDetail where ID = 'D5'"));
            // The other batch of product 1003 keeps its own number and expiry date.
            Assert.Equal("2302,2026-03-31", Value("select concat_ws(',', BatNo, ExpiryDate) from ProductBatNoBalance where ProductID = '1003' and BatNo <> '2311'"));
        }
    }

    [Fact]
    public void BatNoChangeOfPostedSheetIsRefused()
    {
        using (Business.Sheet.Sheet Sheet = Open("BatNoSheet", "B2"))
        {
            Answer(DialogResult.Yes, DialogResult.OK);
            Find<Button>(Sheet, "入账").PerformClick();
            Assert.Equal(new[] { "您确定要入账吗？", "该单已经入账" }, Texts);
            // A refused posting adds no balance row for that sheet's batch.
            Assert.Equal("0", Value("select count(*) from StorehouseBatNoBalance where BatNo = '2392'"));
        }
    }

    [Fact]
    public void BatNoChangeWithoutConfigurationFileChangesNothing()
    {
        using (Business.Sheet.Sheet Sheet = Open("BatNoSheet", "B1"))
        {
            Answer(DialogResult.OK);
            // A file name that does not exist drives the error path, so nothing is posted.
            Sheet.BatNoChangeMain("Missing.Txt");
            Assert.StartsWith("读取文件时出错", Texts[0]);
            // IsAcc stays 0 and no balance row for batch 2312 appears.
            Assert.Equal("0,0", Value("select concat_ws(',', IsAcc, (select count(*) from StorehouseBatNoBalance where BatNo = '2312')) from BatNoSheet where SheetID = 'B1'"));
        }
    }

    [Fact]
    public void BatNoPrepaidQuantitySumsUnpostedOutLines()
    {
        using (Business.Sheet.Sheet Sheet = Open("SplSheet", null))
        {
            // For K2, unposted out lines of batch 2401 are expected to total 20, and batch 2402 or
            // a blank batch gives 0.
            Assert.Equal(20m, Sheet.GetBatNoPrepaidQuantity("K2", "1001", "2401", 0));
            Assert.Equal(0, Sheet.GetBatNoPrepaidQuantity("K2", "1001", "2402", 0));
            Assert.Equal(0, Sheet.GetBatNoPrepaidQuantity("K2", "1001", " ", 0));
        }
    }

    [Fact]
    public void BatNoPrepaidQuantityLeavesPostedOutAndCountsRedNegative()
    {
        using (Business.Sheet.Sheet Sheet = Open("SplSheet", null))
        {
            // The expected 7 leaves out posted lines and counts red lines as negative.
            Assert.Equal(7m, Sheet.GetBatNoPrepaidQuantity("K1", "1001", "2401", 0));
        }
    }

    [Fact]
    public void BatNoDateAnswersFromProductBatNoBalance()
    {
        using (Business.Sheet.Sheet Sheet = Open("SplSheet", null))
        {
            Assert.Equal(new DateTime(2027, 6, 30), Sheet.GetBatNoDate("1001", "2401", "ExpiryDate"));
            // A blank batch or an unknown field name gives null instead of throwing.
            Assert.Null(Sheet.GetBatNoDate("1001", "", "ExpiryDate"));
            Assert.Null(Sheet.GetBatNoDate("1001", "2401", "NoSuchField"));
        }
    }

    [Fact]
    public void StorehouseBatNoIsTheFirstBatchBeginningWithBatNo()
    {
        using (Business.Sheet.Sheet Sheet = Open("SplSheet", null))
        {
            Assert.Equal("2402", Sheet.GetStorehouseBatNo("1001", "2402"));
            // Batches are matched by prefix, so "24" finds 2401 first, while "9" and "024" find
            // nothing and return an empty string.
            Assert.Equal("2401", Sheet.GetStorehouseBatNo("1001", "24"));
            Assert.Equal("", Sheet.GetStorehouseBatNo("1001", "9"));
            Assert.Equal("", Sheet.GetStorehouseBatNo("1001", "024"));
        }
    }
}
