/*
 * Builds a day of weighings through Weighbridge, then checks the detail list and its filters,
 * paging, corrections and supplementary saves. It also checks the Excel exports and grouped
 * reports built from the same records. Trucks resets the database, leaving four finished trucks
 * and one open record. Records queries today's CreateTime range, ordered by WeighNO, two rows a
 * page. The asserted totals come from the four trucks: net 65000, gross 108000, tare 43000.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using CysaDex.Business;
using CysaDex.EntityModel;
using CysaDex.EntityModel.Record;
using CysaDex.EntityModel.Report;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using Xunit;

namespace CysaDex.Tests
{
    [Collection("Shared")]
    public class RecordAndReportTests
    {
        /// <summary>Four finished trucks and one open record, all weighed today.</summary>
        static Weighbridge Trucks()
        {
            Db.Fresh();
            var bridge = new Weighbridge();
            // Each truck is weighed twice. Gross alone opens the record, then tare, gross and
            // their difference as net complete it: 30000 - 10000 gives 20000.
            void Truck(string plate, string goods, string receiver, string tare, string gross, int mode = 0, bool com = true)
            {
                var more = new[] { ("GoodsName", goods), ("InCompany", receiver), ("OutCompany", "矿"), ("TransCompany", "车队") };
                bridge.Weigh(Weighbridge.Form(plate, "", gross, "", more), comEnable: com);
                bridge.Weigh(Weighbridge.Form(plate, tare, gross, (double.Parse(gross) - double.Parse(tare)).ToString(), more), comEnable: com);
            }
            Truck("京A1", "煤", "电厂", "10000", "30000");
            Truck("京A2", "煤", "电厂", "11000", "31000");
            // comEnable false stores this record as DataSource 1, shown as 手动称重.
            Truck("京A3", "砂", "工地", "12000", "22000", com: false);
            Truck("京A1", "煤", "工地", "10000", "25000");
            // A single weighing, so 京A9 stays open and never counts as finished.
            bridge.Weigh(Weighbridge.Form("京A9", "", "40000"));
            return bridge;
        }

        /// <summary>
        /// Null filters leave their condition out, and the empty plate matches every record because
        /// plates match as substrings.
        /// </summary>
        static RecordParam Records(string dataSource = null, string flowState = null, string isDelete = null, string weighMode = null, string plate = "", int page = 1) => new RecordParam
        {
            StartTime = DateTime.Today, EndTime = DateTime.Today, TimeStr = "CreateTime", Orders = "WeighNO", PageSize = 2, PageIndex = page,
            DataSource = dataSource, FlowState = flowState, IsDelete = isDelete, WeighMode = weighMode,
            QueryCols = new[] { "PlateNumber" }, QueryColsValue = new object[] { plate }
        };

        static string[] Plates(ResultEntity<DataTable> result) => result.Data.Rows.Cast<DataRow>().Select(r => (string)r["PlateNumber"]).ToArray();

        [Fact]
        public void DetailListFiltersAndPages()
        {
            var bridge = Trucks();
            var details = new WeighDetailService();
            // Five records in pages of two put the third and fourth, 京A3 and the second 京A1, on
            // page 2.
            var page2 = details.GetWeighDetailPageList(Records(page: 2));
            Assert.Equal(5, page2.AllCount);
            Assert.Equal(new[] { "京A3", "京A1" }, Plates(page2));
            Assert.Equal("过磅称重", page2.Data.Rows[1]["DataSourceText"]);
            Assert.Equal("手动称重", page2.Data.Rows[0]["DataSourceText"]);

            // Four are finished, one is manual, A1 matches both 京A1 trips, and none uses weigh
            // mode 1.
            Assert.Equal(4, details.GetWeighDetailPageList(Records(flowState: "1")).AllCount);
            Assert.Equal(1, details.GetWeighDetailPageList(Records(dataSource: "1")).AllCount);
            Assert.Equal(2, details.GetWeighDetailPageList(Records(plate: "A1")).AllCount);
            Assert.Equal(0, details.GetWeighDetailPageList(Records(weighMode: "1")).AllCount);
            // Invalidating the open record is what the IsDelete filter then finds.
            bridge.Records.InvalidWeighRecord(bridge.Records.GetDoingWeightByPlateNumber("京A9")["WeighNO"].ToString());
            Assert.Equal(1, details.GetWeighDetailPageList(Records(isDelete: "1")).AllCount);

            // A correction of a weighed record becomes DataSource 3 and still counts as weighed.
            string no = (string)details.GetWeighDetailPageList(Records(plate: "A2")).Data.Rows[0]["WeighNO"];
            string msg = "";
            Assert.True(details.Save(no, "Ann", Weighbridge.Form("京A2", "11000", "31500", "20500"), new WeighFieldService().GetWeightFormFieldList(), bridge.History, bridge.Goods, bridge.Companies, bridge.Vehicles, ref msg));
            var corrected = details.GetWeightByWeighNO(no);
            Assert.False(corrected.ContainsKey("DataSource"));
            Assert.Equal(20500d, Convert.ToDouble(corrected["NetWeight"]));
            var weighed = details.GetWeighDetailPageList(Records(dataSource: "0"));
            Assert.Equal(4, weighed.AllCount);
            Assert.Equal(1, details.GetWeighDetailPageList(Records(dataSource: "3")).AllCount);
            // Four records in pages of two may put 修正称重 on either page, so both pages are
            // searched.
            Assert.Contains("修正称重", weighed.Data.Rows.Cast<DataRow>().Select(r => (string)r["DataSourceText"]).Concat(details.GetWeighDetailPageList(Records(dataSource: "0", page: 2)).Data.Rows.Cast<DataRow>().Select(r => (string)r["DataSourceText"])));
            // The export takes the same records.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xls");
            Assert.True(details.ExportForRecordReport(Records(dataSource: "0"), path).Result);
            ISheet sheet = new HSSFWorkbook(File.OpenRead(path)).GetSheetAt(0);
            // The export ends with a totals row counting the same four records.
            Assert.StartsWith("合计:  总车次 : 4 ", sheet.GetRow(sheet.LastRowNum).GetCell(0).StringCellValue);
        }

        [Fact]
        public void SupplementaryRecordIsSavedAfterItsChecks()
        {
            var bridge = Trucks();
            var details = new WeighDetailService();
            var fields = new WeighFieldService().GetAllUsedFieldListForForm();
            string msg = "";
            var form = Weighbridge.Form("京B1", "9000", "19000", "10000", ("OutTime", "2026-13-01"));
            // Month 13 fails the time check, so Save returns false with the reason in msg.
            Assert.False(details.Save("", "Ann", form, fields, bridge.History, bridge.Goods, bridge.Companies, bridge.Vehicles, ref msg));
            Assert.Equal("出厂时间只能输入正确时间", msg);

            form["OutTime"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            // An empty WeighNO makes Save add a record, stored as DataSource 2 (a long from
            // SQLite), and add its plate to the vehicles.
            Assert.True(details.Save("", "Ann", form, fields, bridge.History, bridge.Goods, bridge.Companies, bridge.Vehicles, ref msg));
            var added = details.GetWeighDetailPageList(Records(plate: "B1"));
            Assert.Equal(("补录称重", 2L), ((string)added.Data.Rows[0]["DataSourceText"], (long)added.Data.Rows[0]["DataSource"]));
            Assert.Contains(bridge.Vehicles.GetList(null), v => v.PlateNumber == "京B1");
            // The save is logged with the new number and its tare at the start of DoWhat.
            Assert.StartsWith("单号：" + added.Data.Rows[0]["WeighNO"] + "  皮重：9000", (string)Weighbridge.Query("select DoWhat from OperationLog where EventName = '保存重量成功'").Rows[0][0]);
        }

        [Fact]
        public void ExportsHaveTotalsOrNoData()
        {
            Trucks();
            var details = new WeighDetailService();
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xls");
            var param = Records(flowState: "1");
            Assert.True(details.ExportForRecordReport(param, path).Result);
            ISheet sheet = new HSSFWorkbook(File.OpenRead(path)).GetSheetAt(0);
            Assert.Equal("称重明细报表", sheet.GetRow(0).GetCell(0).StringCellValue);
            Assert.Equal("单号", sheet.GetRow(1).GetCell(0).StringCellValue);
            // Row 0 is the title and row 1 the headers, so the four trucks fill rows 2 to 5 and
            // the totals sit in row 6.
            Assert.Equal(6, sheet.LastRowNum);
            // Net 20000+20000+10000+15000=65000, gross 30000+31000+22000+25000=108000, tare
            // 10000+11000+12000+10000=43000.
            Assert.Equal("合计:  总车次 : 4    总净重 : 65000    总毛重 : 108000    总皮重 : 43000    单位 : kg", sheet.GetRow(6).GetCell(0).StringCellValue);

            param = Records(plate: "nobody");
            var none = details.ExportForRecordReport(param, path + "x");
            // With no matching rows, the export returns false and writes no file.
            Assert.Equal((false, "没有数据"), (none.Result, none.Msg));
            Assert.False(File.Exists(path + "x"));

            var weights = new WeighFieldService().GetAllWeightFormFieldList("小数");
            var report = new ReportParam { StartTime = DateTime.Today, EndTime = DateTime.Today, CountType = 1, PageSize = 10, PageIndex = 1 };
            Assert.True(new WeighRecordService().ExportForReport(report, path, weights).Result);
            sheet = new HSSFWorkbook(File.OpenRead(path)).GetSheetAt(0);
            Assert.Equal(new[] { "名称", "总皮重", "总毛重", "总净重", "总车次" }, sheet.GetRow(1).Cells.Select(c => c.StringCellValue));
            Assert.Equal("合计:   总 皮重 : 43000    总 毛重 : 108000    总 净重 : 65000    总车次 : 4   ", sheet.GetRow(sheet.LastRowNum).GetCell(0).StringCellValue);

            var service = new MonthDayWeighDataService();
            var dayParam = new DayMonthWeighRecordParam { DayMonthMode = "0", Time = DateTime.Today, OrderByType = "GoodsName", TimeType = "OutTime", ShowCols = "*", PageSize = 1, PageIndex = 2 };
            Assert.True(service.ExportForMonDayReport(dayParam, path).Result);
            sheet = new HSSFWorkbook(File.OpenRead(path)).GetSheetAt(0);
            Assert.Equal("客户名称", sheet.GetRow(1).GetCell(0).StringCellValue);
            // Totals sit in row 4, after two group rows. So the export takes every group, although
            // the param asks for page 2 of size 1.
            Assert.Equal("合计：  总净重：65000    总皮重：43000   总毛重：108000    总车次：4", sheet.GetRow(4).GetCell(0).StringCellValue);

            dayParam.TimeType = "OutTime; drop table WeighRecord";
            // A time column that is not a plain name is refused with ArgumentException.
            Assert.Throws<ArgumentException>(() => service.GetPageListForMonDayReport(dayParam));
        }

        [Theory]
        [InlineData(1, "煤:3:55000", "砂:1:10000")]
        [InlineData(2, "京A1:2:35000", "京A2:1:20000", "京A3:1:10000")]
        [InlineData(3, "矿:4:65000")]
        [InlineData(4, "电厂:2:40000", "工地:2:25000")]
        [InlineData(5, "车队:4:65000")]
        public void ReportGroupsByCountType(int countType, params string[] expected)
        {
            Trucks();
            var records = new WeighRecordService();
            var weights = new WeighFieldService().GetAllWeightFormFieldList("小数");
            var param = new ReportParam { StartTime = DateTime.Today, EndTime = DateTime.Today, CountType = countType, PageSize = 10, PageIndex = 1 };
            var page = records.GetPageListForReport(param, weights);
            var rows = page.Data.Rows.Cast<DataRow>().Select(r => $"{r["CName"]}:{r["TotalVehicle"]}:{r["TotalNetWeight"]}").ToList();
            // Rows are compared as sets because ties such as 电厂 and 工地, at two trucks each, may
            // come in either order. Only the first row's truck count is checked.
            Assert.Equal(expected.OrderBy(x => x), rows.OrderBy(x => x));
            Assert.Equal(expected[0].Split(':')[1], rows[0].Split(':')[1]);
        }

        [Theory]
        [InlineData("0", "yyyy-MM-dd")]
        [InlineData("1", "yyyy-MM")]
        [InlineData("2", "yyyy")]
        public void DayMonthYearTotals(string mode, string format)
        {
            Trucks();
            var service = new MonthDayWeighDataService();
            var param = new DayMonthWeighRecordParam { DayMonthMode = mode, Time = DateTime.Today, OrderByType = "GoodsName", TimeType = "OutTime", ShowCols = "*", PageSize = 1, PageIndex = 2 };
            var page = service.GetPageListForMonDayReport(param);
            Assert.Equal(2, page.AllCount);
            // Grouped by goods, page 2 of size 1 holds 砂, with 京A3's single trip.
            Assert.Equal(("砂", 10000m, 12000m, 22000m, 1), (page.Data[0].CName, page.Data[0].TotalNetWeight, page.Data[0].TotalPWeigh, page.Data[0].TotalMWeigh, page.Data[0].TotalVehicle));

            // Yesterday falls in the same period unless the period is a day or has just begun.
            param.Time = DateTime.Today.AddDays(-1);
            // For example, in mode 1 on the first of a month, yesterday lies in the previous
            // month, so the count is 0. Mode 0 always gives 0.
            Assert.Equal(param.Time.Value.ToString(format) == DateTime.Today.ToString(format) ? 2 : 0, service.GetPageListForMonDayReport(param).AllCount);
        }
    }
}
