/*
 * Saves weighings through WeighRecordService.Save the same way the host program does, then checks
 * the records, the master data and the config-driven numbering that result. The Weighbridge helper
 * keeps one instance of each master-data service, so every save feeds the same services, and it
 * keeps the Message and print flag from the last save. A plate's first weighing opens a record
 * with FlowState 0 and WeighTimes 1, and the next weighing of that plate completes it under the
 * same number; single-weighing mode completes it in one save. Other tests cover field checks,
 * print settings, number generation and voiding, completing and deleting records.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using CysaDex.Business;
using CysaDex.DbHelper;
using CysaDex.EntityModel;
using CysaDex.EntityModel.Record;
using NPOI.HSSF.UserModel;
using Xunit;

namespace CysaDex.Tests
{
    /// <summary>Weighs trucks through WeighRecordService as the host program does.</summary>
    internal class Weighbridge
    {
        /// <summary>
        /// The same service instances are handed to every Save, so the goods, companies, vehicles
        /// and field history saved by one weighing are what the next weighing and GetBaseDataWeight
        /// see.
        /// </summary>
        public readonly WeighRecordService Records = new WeighRecordService();
        public readonly WeighFieldHisDataService History = new WeighFieldHisDataService();
        public readonly GoodsService Goods = new GoodsService();
        public readonly CompanyService Companies = new CompanyService();
        public readonly VehicleService Vehicles = new VehicleService();
        /// <summary>
        /// Message and IsPrint are filled by reference on every Save, so they only ever hold the
        /// outcome of the latest weighing.
        /// </summary>
        public string Message = "";
        public bool IsPrint;

        /// <summary>
        /// PWeigh is the tare and MWeigh the gross; an empty string means that side has not been
        /// weighed yet. Any extra key-value pairs are added to the form, and a later pair with the
        /// same key replaces an earlier one.
        /// </summary>
        public static Dictionary<string, string> Form(string plate, string tare, string gross, string net = "", params (string Key, string Value)[] more)
        {
            var form = new Dictionary<string, string> { ["PlateNumber"] = plate, ["PWeigh"] = tare, ["MWeigh"] = gross, ["NetWeight"] = net };
            foreach (var (key, value) in more) form[key] = value;
            return form;
        }

        /// <summary>Saves one weighing and gives its number, or null when the save fails.</summary>
        public string Weigh(Dictionary<string, string> form, int weighMode = 0, int cpzmzMode = 0, List<WeighField> fields = null, bool comEnable = true)
        {
            string no = "";
            // The operator is always "Ann"; when no field list is given, the configured weighing
            // form fields decide what is checked and stored.
            bool ok = Records.Save(comEnable, weighMode, cpzmzMode, "Ann", form, fields ?? new WeighFieldService().GetWeightFormFieldList(), History, Goods, Companies, Vehicles, ref Message, ref no, ref IsPrint);
            return ok ? no : null;
        }

        /// <summary>
        /// The keyword must already exist in SystemConfig, because its row is loaded and then
        /// edited in place.
        /// </summary>
        public static void SetConfig(string keyword, string value)
        {
            var configs = new SystemConfigService();
            var config = configs.GetEntityByKeyword(keyword);
            config.Value = value;
            Assert.True(configs.EditEntity(config));
        }

        public static DataTable Query(string sql) => new SqlSugarHelper().db.Ado.GetDataTable(sql);
    }

    [Collection("Shared")]
    public class WeighingTests
    {
        /// <summary>
        /// The same date format that day-mode weighing numbers use, e.g. "CZ" + "20240105" +
        /// "0001".
        /// </summary>
        static string Today => DateTime.Now.ToString("yyyyMMdd");

        [Fact]
        public void FirstAndSecondWeighingCompleteTheRecord()
        {
            Db.Fresh();
            var bridge = new Weighbridge();
            string no = bridge.Weigh(Weighbridge.Form("京A1", "", "30000", "", ("GoodsName", "煤"), ("InCompany", "电厂")));
            Assert.Equal("CZ" + Today + "0001", no);
            var open = bridge.Records.GetDoingWeightByPlateNumber("京A1");
            // SQLite returns integer columns as long, so FlowState and WeighTimes are compared as
            // long.
            Assert.Equal((no, 0L, 1L), ((string)open["WeighNO"], (long)open["FlowState"], (long)open["WeighTimes"]));
            Assert.Equal(1, bridge.Records.GetUnFinishedWeight().Rows.Count);

            // The second weighing of the same plate finds the open record and returns that
            // record's number instead of creating a new one.
            Assert.Equal(no, bridge.Weigh(Weighbridge.Form("京A1", "12000", "30000", "18000")));
            Assert.Null(bridge.Records.GetDoingWeightByPlateNumber("京A1"));
            var done = bridge.Records.GetTodayFinishedWeight();
            Assert.Equal(1, done.Rows.Count);
            Assert.Equal((12000d, 30000d, 18000d, "Ann"), (Convert.ToDouble(done.Rows[0]["PWeigh"]), Convert.ToDouble(done.Rows[0]["MWeigh"]), Convert.ToDouble(done.Rows[0]["NetWeight"]), (string)done.Rows[0]["PZOperator"]));
            // In the list of today's finished weighings, CreateTime holds only the time of day.
            Assert.Matches(@"^\d\d:\d\d:\d\d$", (string)done.Rows[0]["CreateTime"]);
            Assert.Equal(0, bridge.Records.GetUnFinishedWeight().Rows.Count);
        }

        [Fact]
        public void TareHeavierThanGrossIsSwappedWithItsTimeAndOperator()
        {
            Db.Fresh();
            var bridge = new Weighbridge();
            string no = bridge.Weigh(Weighbridge.Form("京B2", "", "9000"));
            // The first weighing's MZTime is kept so the test can check that it moves over to
            // PZTime after the swap.
            var first = bridge.Query(no);
            var records = new WeighRecordService();
            // The second weighing, on the tare side, reads more than the first.
            string second = "";
            bool print = false;
            string msg = "";
            // Waiting over a second gives the second weighing a later time even at one-second
            // resolution, so the strict comparison below can pass.
            System.Threading.Thread.Sleep(1100);
            // Bob records a tare of 25000 against the earlier gross of 9000, so the tare is
            // heavier than the gross.
            Assert.True(records.Save(true, 0, 0, "Bob", Weighbridge.Form("京B2", "25000", "9000", "16000"), new WeighFieldService().GetWeightFormFieldList(), bridge.History, bridge.Goods, bridge.Companies, bridge.Vehicles, ref msg, ref second, ref print));

            var record = new WeighDetailService().GetWeightByWeighNO(no);
            // The heavier reading becomes the gross, and the first weighing's operator and time
            // move with its 9000 onto the tare side.
            Assert.Equal((9000d, 25000d), (Convert.ToDouble(record["PWeigh"]), Convert.ToDouble(record["MWeigh"])));
            Assert.Equal(("Ann", "Bob"), ((string)record["PZOperator"], (string)record["MZOperator"]));
            Assert.Equal(first["MZTime"].ToString(), record["PZTime"].ToString());
            Assert.True(DateTime.Parse(record["MZTime"].ToString()) > DateTime.Parse(record["PZTime"].ToString()));
        }

        [Fact]
        public void SingleWeighingCompletesAndFeedsMasterData()
        {
            Db.Fresh();
            var bridge = new Weighbridge();
            // A custom Driver field is added to the form field list, so its value is kept in the
            // field history.
            new WeighFieldService().AddEntity(new WeighField { FieldName = "Driver", ShowName = "司机", FieldType = 2, DataType = "文本", MaxLength = 20, Must = "否", IsUsed = 1 });
            // With weighMode 1 a single tare reading of 8000 completes the record at once and
            // records the vehicle's tare.
            string no = bridge.Weigh(Weighbridge.Form("京C3", "8000", "", "", ("GoodsName", "砂"), ("InCompany", "甲"), ("OutCompany", "乙"), ("TransCompany", "丙"), ("Driver", "老王")), weighMode: 1);

            Assert.Null(bridge.Records.GetDoingWeightByPlateNumber("京C3"));
            Assert.Equal(1, bridge.Records.GetTodayFinishedWeight().Rows.Count);
            Assert.Equal(8000d, bridge.Vehicles.GetList(null).Single().CarWeigh);
            // Each company field adds one company, and each is stored with its own company type.
            Assert.Equal(new[] { "甲 收货单位", "乙 发货单位", "丙 运输单位" }, bridge.Companies.GetList(new QueryParam { Orders = "ID" }).Select(c => c.CompanyName + " " + c.CompanyType));
            Assert.Equal("砂 收货", bridge.Goods.GetGoods().Select(g => g.GoodsName + " " + g.GoodsSource).Single());
            Assert.Equal("老王", bridge.History.GetList(null).Single(h => h.FieldName == "Driver").FieldValue);

            // Weighing again changes the vehicle's tare and adds nothing twice.
            bridge.Weigh(Weighbridge.Form("京C3", "8100", "", "", ("GoodsName", "砂"), ("InCompany", "甲"), ("Driver", "老王")), weighMode: 1);
            // The vehicle's stored tare is replaced (8000 becomes 8100), while the repeated goods,
            // company and driver values add no new rows: still 3 companies, 1 goods and 1 history
            // row.
            Assert.Equal(8100d, bridge.Vehicles.GetList(null).Single().CarWeigh);
            Assert.Equal((3, 1, 1), (bridge.Companies.GetList(null).Count, bridge.Goods.GetGoods().Count, bridge.History.GetList(null).Count));
            // A first weighing in WeighMode 0 gives no tare and leaves the stored one.
            bridge.Weigh(Weighbridge.Form("京C3", "", "30000"));
            Assert.Equal(8100d, bridge.Vehicles.GetList(null).Single().CarWeigh);

            // For a form field, the base-data lookup offers pairs whose key and value are the same
            // saved text.
            var Values = (Func<string, string[]>)(field => bridge.Records.GetBaseDataWeight(field, bridge.History, bridge.Goods, bridge.Companies, bridge.Vehicles).Select(k => k.Key + "=" + k.Value).ToArray());
            Assert.Equal(new[] { "京C3=京C3" }, Values("PlateNumber"));
            Assert.Equal(new[] { "甲=甲" }, Values("InCompany"));
            Assert.Equal(new[] { "乙=乙" }, Values("OutCompany"));
            Assert.Equal(new[] { "丙=丙" }, Values("TransCompany"));
            Assert.Equal(new[] { "砂=砂" }, Values("GoodsName"));
            Assert.Equal(new[] { "老王=老王" }, Values("Driver"));
        }

        [Theory]
        [InlineData("PlateNumber", "", "车牌号不能为空")]
        [InlineData("PlateNumber", "京A1234567890123456789", "车牌号超过最大长度20")]
        [InlineData("PWeigh", "12a", "皮重只能输入实数")]
        [InlineData("Axles", "2.5", "轴数只能输入整数")]
        public void SaveChecksFormFields(string field, string value, string message)
        {
            Db.Fresh();
            var bridge = new Weighbridge();
            var fields = new WeighFieldService().GetWeightFormFieldList();
            // Axles is only added to this in-memory field list as a whole-number field, so the 2.5
            // case can check integer validation.
            fields.Add(new WeighField { FieldName = "Axles", ShowName = "轴数", FieldType = 1, DataType = "整数", MaxLength = 5, Must = "否" });
            var form = Weighbridge.Form("京D4", "", "20000");
            form[field] = value;

            // Each row breaks a single field; the save returns no number and reports that field's
            // message.
            Assert.Null(bridge.Weigh(form, fields: fields));
            Assert.Equal(message, bridge.Message);
            // Nothing may be written; a count that is not a long gives -1 and fails the assertion.
            Assert.Equal(0, Weighbridge.Query("select count(*) from WeighRecord").Rows[0][0] is long n ? (int)n : -1);
        }

        [Theory]
        [InlineData("0", "1", false, true)]
        [InlineData("1", "0", true, true)]
        [InlineData("0", "0", false, false)]
        public void PrintFollowsEveryTimeOrFinishedSettings(string everyTime, string finished, bool afterFirst, bool afterSecond)
        {
            Db.Fresh();
            Weighbridge.SetConfig("EveTimesPrint", everyTime);
            Weighbridge.SetConfig("WeightFinPrint", finished);
            var bridge = new Weighbridge();
            bridge.Weigh(Weighbridge.Form("京E5", "", "20000"));
            Assert.Equal(afterFirst, bridge.IsPrint);
            bridge.Weigh(Weighbridge.Form("京E5", "9000", "20000", "11000"));
            Assert.Equal(afterSecond, bridge.IsPrint);
        }

        [Fact]
        public void NumbersArePaddedAndRestartEachPeriod()
        {
            Db.Fresh();
            var records = new WeighRecordService();
            // With length 6 the sequence part is padded to six digits.
            Weighbridge.SetConfig("WeighNOLength", "6");
            Assert.Equal("CZ" + Today + "000001", records.GetWeighNO());
            // GetWeighNO advances the sequence by itself, so two calls give 000001 and 000002
            // without any record being saved.
            Assert.Equal("CZ" + Today + "000002", records.GetWeighNO());
            Weighbridge.SetConfig("WeighNOMode", "month");
            Weighbridge.SetConfig("WeighNOCode", "BD");
            // Month mode uses a yyyyMM date part and the sequence starts again at 000001; the code
            // prefix now comes from WeighNOCode.
            Assert.Equal("BD" + DateTime.Now.ToString("yyyyMM") + "000001", records.GetWeighNO());
            Weighbridge.SetConfig("WeighNOMode", "year");
            // Year mode uses only yyyy and again starts at 000001, then counts on from there.
            Assert.Equal("BD" + DateTime.Now.ToString("yyyy") + "000001", records.GetWeighNO());
            Assert.Equal("BD" + DateTime.Now.ToString("yyyy") + "000002", records.GetWeighNO());
        }

        [Fact]
        public void NoNumberNoRecord()
        {
            Db.Fresh();
            // Without the WeighNOCode setting no number can be made, and both save paths must then
            // refuse to write a record.
            new SqlSugarHelper().db.Ado.ExecuteCommand("delete from SystemConfig where Keyword = 'WeighNOCode'");
            var bridge = new Weighbridge();
            Assert.Null(bridge.Weigh(Weighbridge.Form("京J1", "", "20000")));
            Assert.Equal("生成称重单号失败", bridge.Message);
            string msg = "";
            Assert.False(new WeighDetailService().Save("", "Ann", Weighbridge.Form("京J1", "9000", "20000", "11000"), new WeighFieldService().GetWeightFormFieldList(), bridge.History, bridge.Goods, bridge.Companies, bridge.Vehicles, ref msg));
            Assert.Equal("生成称重单号失败", msg);
            // The count cell is a long, so it is compared with 0L.
            Assert.Equal(0L, Weighbridge.Query("select count(*) from WeighRecord").Rows[0][0]);
        }

        [Fact]
        public void RecordsArePrintedVoidedCompletedAndDeleted()
        {
            Db.Fresh();
            var bridge = new Weighbridge();
            string a = bridge.Weigh(Weighbridge.Form("京F6", "", "20000"));
            string b = bridge.Weigh(Weighbridge.Form("京G7", "", "21000"));
            string c = bridge.Weigh(Weighbridge.Form("京H8", "", "22000"));

            Assert.True(bridge.Records.UpdatePrintTime(a));
            // After UpdatePrintTime, PrintTime holds a string value.
            Assert.NotNull(bridge.Query(a)["PrintTime"] as string);
            Assert.True(bridge.Records.InvalidWeighRecord(a));
            Assert.True(bridge.Records.CompletedWeighRecord(b));
            Assert.True(bridge.Records.DeleteWeighRecord(c));
            Assert.False(bridge.Records.DeleteWeighRecord(c));

            // Voiding sets both IsDelete and FlowState to 1, while completing only sets FlowState
            // to 1.
            Assert.Equal((1L, 1L), ((long)bridge.Query(a)["IsDelete"], (long)bridge.Query(a)["FlowState"]));
            Assert.Equal((0L, 1L), ((long)bridge.Query(b)["IsDelete"], (long)bridge.Query(b)["FlowState"]));
            // Deleting removes the row, so the lookup returns null and a second delete returns
            // false.
            Assert.Null(bridge.Query(c));
            // Only the completed record counts among today's finished weighings; the voided one
            // does not.
            Assert.Equal(1, bridge.Records.GetTodayFinishedWeight().Rows.Count);
            // A completed plate starts a new record.
            Assert.NotEqual(b, bridge.Weigh(Weighbridge.Form("京G7", "", "21000")));
        }
    }

    internal static class WeighbridgeExtensions
    {
        /// <summary>
        /// Looks a record up by its weighing number; it gives null when no row has that number.
        /// </summary>
        public static Dictionary<string, object> Query(this Weighbridge bridge, string weighNO) => new WeighDetailService().GetWeightByWeighNO(weighNO);
    }
}
