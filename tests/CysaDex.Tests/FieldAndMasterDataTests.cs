/*
 * Tests the weigh-field, master-data, operation-log, voice and language services. Each database
 * test first calls Db.Fresh, so it starts from the seeded tables. The field tests add, stop,
 * re-enable, edit and reorder WeighField rows. They check both the field table and what is derived
 * from it: WeighRecord columns and the SQL column lists. The voice and language tests set an
 * environment variable and the static Lang.Language, and put both back in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using CysaDex.Business;
using CysaDex.EntityModel;
using CysaDex.EntityModel.OperationLogParam;
using CysaDex.Utility;
using Xunit;

namespace CysaDex.Tests
{
    [Collection("Shared")]
    public class FieldAndMasterDataTests
    {
        [Fact]
        public void AddedFieldBecomesAWeighRecordColumn()
        {
            Db.Fresh();
            var fields = new WeighFieldService();
            Assert.Equal(1, fields.AddEntity(new WeighField { FieldName = "Axles", ShowName = "轴数", FieldType = 2, DataType = "整数", MaxLength = 2, Must = "否", IsUsed = 1 }));
            Assert.Contains(Weighbridge.Query("PRAGMA table_info(WeighRecord)").Rows.Cast<DataRow>(), r => (string)r["name"] == "Axles" && (string)r["type"] == "INTEGER");
            Assert.Equal("轴数", fields.GetEntityByFieldName("Axles").ShowName);

            // A name that is not a plain identifier is refused with 0 and logged. A second Axles
            // is refused as a duplicate, and the count shows one Axles row remains.
            Assert.Equal(0, fields.AddEntity(new WeighField { FieldName = "2 Axles; drop table WeighRecord", DataType = "整数" }));
            Assert.Equal(0, fields.AddEntity(new WeighField { FieldName = "Axles", DataType = "整数" }));
            Assert.Equal(1, fields.GetList(null).Count(f => f.FieldName == "Axles"));
            Assert.Contains("【添加称重字段】字段名无效：2 Axles", DeviceTests.TodayLog);
        }

        [Fact]
        public void FieldsAreStoppedUsedEditedAndSorted()
        {
            Db.Fresh();
            var fields = new WeighFieldService();
            WeighField goods = fields.GetEntityByFieldName("GoodsName"), plate = fields.GetEntityByFieldName("PlateNumber"), tare = fields.GetEntityByFieldName("PWeigh");
            // StopUsed takes several fields. Stopped ones move into GetAddFieldList in the order
            // shown and leave GetWeighFields. Used puts goods back, leaving only the plate there.
            Assert.True(fields.StopUsed(goods, plate));
            Assert.Equal(new[] { "PlateNumber", "GoodsName" }, fields.GetAddFieldList().Select(f => f.FieldName));
            Assert.DoesNotContain(fields.GetWeighFields(), f => f.FieldName == "GoodsName");
            Assert.True(fields.Used(goods));
            Assert.Single(fields.GetAddFieldList());

            // A form field and the plate stay used, and only their order and formula change.
            plate.OrderIndex = 99; plate.ShowName = "车号";
            tare.OrderIndex = 98; tare.Formula = "[MWeigh]-[NetWeight]"; tare.IsUsed = 0;
            Assert.True(fields.EditEntity(plate));
            Assert.True(fields.EditEntity(tare));
            // The plate reads back as 车牌号, not the 车号 just set. Both IsUsed values stay 1, though
            // tare was sent with 0.
            Assert.Equal((1, 99, "车牌号"), (fields.GetEntityByFieldName("PlateNumber").IsUsed, fields.GetEntityByFieldName("PlateNumber").OrderIndex, fields.GetEntityByFieldName("PlateNumber").ShowName));
            Assert.Equal((1, "[MWeigh]-[NetWeight]"), (fields.GetEntityByFieldName("PWeigh").IsUsed, fields.GetEntityByFieldName("PWeigh").Formula));
            goods.ShowName = "货名"; goods.IsAutoField = 1; goods.IsUsed = 0;
            Assert.True(fields.EditEntity(goods));
            // An ordinary field keeps a new show name and can be stopped by an edit, but
            // IsAutoField reads back 0 although 1 was sent.
            Assert.Equal(("货名", 0, 0), (fields.GetEntityByFieldName("GoodsName").ShowName, fields.GetEntityByFieldName("GoodsName").IsAutoField, fields.GetEntityByFieldName("GoodsName").IsUsed));

            var two = fields.GetWeighFields().Take(2).ToList();
            two[0].OrderIndex = 50; two[0].ListSort = 60;
            // With true, OrderIndex 50 is saved but ListSort reads back 1, not the 60 sent.
            Assert.True(fields.EditEntitys(two, true));
            Assert.Equal((50, 1), (fields.GetEntityByFieldName(two[0].FieldName).OrderIndex, fields.GetEntityByFieldName(two[0].FieldName).ListSort));
            // With false, the submitted ListSort 60 is kept.
            Assert.True(fields.EditEntitys(two, false));
            Assert.Equal(60, fields.GetEntityByFieldName(two[0].FieldName).ListSort);
            // The list-view order follows ListSort, so 60 puts this field last.
            Assert.Equal(two[0].FieldName, fields.GetAllUsedFieldListForList().Last().FieldName);
        }

        [Fact]
        public void FieldListsAndSelectLists()
        {
            Db.Fresh();
            var fields = new WeighFieldService();
            // The weight form always has these eight fields in this order. A fresh database has 16
            // used form fields.
            Assert.Equal(new[] { "PlateNumber", "PWeigh", "MWeigh", "NetWeight", "GoodsName", "InCompany", "OutCompany", "TransCompany" }, fields.GetWeightFormFieldList().Select(f => f.FieldName));
            Assert.Equal(16, fields.GetAllUsedFieldListForForm().Count);
            Assert.Equal(new[] { "PWeigh", "MWeigh", "NetWeight", "DataSource" }, fields.GetFormulaFieldList().Select(f => f.FieldName));
            Assert.Equal(new[] { "PZTime", "MZTime", "OutTime", "CreateTime" }, fields.GetAllWeightFormFieldList("时间").Select(f => f.FieldName));

            // Columns are comma-joined from WeighNO. Time columns are cast through SQLite
            // datetime(), or time() when HH:mm:ss is passed, and keep their own names as aliases.
            string list = fields.GetAllUsedFieldSql();
            Assert.StartsWith("WeighNO,PlateNumber,PWeigh,", list);
            Assert.Contains("cast(datetime(PZTime)  as varchar(20)) as PZTime,", list);
            Assert.Contains("cast(time(PZTime)  as varchar(20)) as PZTime,", fields.GetAllUsedFieldSql("HH:mm:ss"));
            Assert.EndsWith("DataSource", list);
            string print = fields.GetAllUsedFieldSqlForPrint();
            // For printing, each column is aliased to its lower-cased name between $ signs, time
            // columns included.
            Assert.StartsWith("WeighNO  as '$weighno$',PlateNumber  as '$platenumber$'", print);
            Assert.Contains("cast(datetime(OutTime)  as varchar(20)) as '$outtime$' ", print);

            var pound = fields.GetAllPoundReportFileds();
            // The pound report gets the 15 used fields other than DataSource. NetWeight sits at
            // index 4, typed as string.
            Assert.Equal(15, pound.Count);
            Assert.DoesNotContain(pound, p => p.Key == "DataSource");
            Assert.Equal(("NetWeight", "净重", typeof(string)), (pound[4].Key, pound[4].DisplayName, pound[4].DataType));
        }

        [Fact]
        public void GoodsCamerasInstrumentsPhotosAndHistory()
        {
            Db.Fresh();
            var goods = new GoodsService();
            Assert.True(goods.Add(new Goods { GoodsName = "煤", GoodsSource = "收货" }));
            Assert.True(goods.Add(new Goods { GoodsName = "煤", GoodsSource = "发货" }));
            Assert.True(goods.Add(new Goods { GoodsName = "砂" }));
            // Two 煤 rows with different sources both save, yet GetGoods lists 煤 once, with 收货. 砂
            // has a null source, which concatenation turns into "", giving "砂 ".
            Assert.Equal(new[] { "煤 收货", "砂 " }, goods.GetGoods().Select(g => g.GoodsName + " " + g.GoodsSource));

            var cameras = new CameraSetService();
            foreach (var (bridge, used, sort) in new[] { ("1号", 1, 2), ("1号", 1, 1), ("1号", 0, 0), ("2号", 1, 3) })
                cameras.AddEntity(new CameraSet { WeighBidge = bridge, IsUsed = used, SortNo = sort });
            // The camera with IsUsed 0 is not counted. GetUsedCameraList also filters by bridge
            // and sorts SortNo ascending, so 1号 gives 1, 2.
            Assert.Equal(3, cameras.GetCameraCount());
            Assert.Equal(new[] { 1, 2 }, cameras.GetUsedCameraList("1号").Select(c => c.SortNo));

            var instruments = new InstrumentSetService();
            InstrumentSet row = instruments.GetEntityByInstrumentNo("1");
            Assert.Equal(("COM1", "02", "03", 12, 1d), (row.SerialPortName, row.StartFlag, row.EndFlag, row.ReportDataByteCount, row.DotPercent));
            row.SerialPortName = "/dev/ttyUSB0";
            Assert.True(instruments.Update(row));
            // Update on an instrument number with no row adds one, which is why the list then
            // holds two.
            Assert.True(instruments.Update(new InstrumentSet { InstrumentNo = "2", SerialPortName = "COM2", DotPercent = 0.01 }));
            Assert.Equal("/dev/ttyUSB0", instruments.GetEntityByInstrumentNo("1").SerialPortName);
            Assert.Equal(0.01, instruments.GetEntityByInstrumentNo("2").DotPercent);
            Assert.Equal(2, instruments.GetList(null).Count);

            var photos = new WeighPhotosService();
            Assert.True(photos.SaveWeighPhotos("CZ1", "入口", new byte[] { 1, 2, 3 }));
            // Keeps the two CZ1 saves apart in time, so the order asserted below does not rest on
            // equal timestamps.
            Thread.Sleep(20);
            Assert.True(photos.SaveWeighPhotos("CZ1", "出口", new byte[] { 4 }));
            Assert.True(photos.SaveWeighPhotos("CZ2", "入口", new byte[] { 5 }));
            Assert.Equal(new[] { "入口:010203", "出口:04" }, photos.GetWeighPhotosByWeighNO("CZ1").Select(p => p.PointName + ":" + Convert.ToHexString(p.ResData)));

            var history = new WeighFieldHisDataService();
            Assert.True(history.Add(new WeighFieldHisData { FieldName = "Driver", FieldValue = "老王", CreateTime = DateTime.Now }));
            Assert.True(history.Add(new WeighFieldHisData { FieldName = "Driver", FieldValue = "老王", CreateTime = DateTime.Now }));
            Assert.True(history.Add(new WeighFieldHisData { FieldName = "Remark", FieldValue = "老王", CreateTime = DateTime.Now }));
            // Add returns true for the repeated Driver/老王 pair, yet only two rows exist. A
            // repeated field and value is not stored twice, while the same value under Remark is.
            Assert.Equal(2, history.GetList(null).Count);
        }

        [Fact]
        public void BaseServiceListsPagesAndEdits()
        {
            Db.Fresh();
            var goods = new GoodsService();
            int id = 0;
            foreach (var name in new[] { "原煤", "精煤", "砂", "石子", "煤矸石" })
                id = goods.AddEntity(new Goods { GoodsName = name, GoodsSource = "收货" });
            // AddEntity returns the new ID, so id ends as that of 煤矸石. id + 1 has no row, and
            // GetEntity returns null.
            Assert.Equal("煤矸石", goods.GetEntity(id).GoodsName);
            Assert.Null(goods.GetEntity(id + 1));

            // A string value without an operator matches as a substring. 煤 hits 原煤, 精煤 and 煤矸石, so
            // AllCount is 3 and page 2 of size 2 holds only the third.
            var page = goods.GetPageList(new QueryParam { QueryCols = new[] { "GoodsName" }, QueryColsValue = new object[] { "煤" }, Orders = "ID", PageSize = 2, PageIndex = 2 });
            Assert.Equal((true, 3, "煤矸石"), (page.Result, page.AllCount, page.Data.Single().GoodsName));
            var list = goods.GetList(new QueryParam { QueryCols = new[] { "ID", "GoodsName" }, QueryOperate = new[] { ">", "!=" }, QueryColsValue = new object[] { 1, "砂" }, Orders = "ID desc", TopNum = 2, ShowCols = "GoodsName" });
            // Operators pair with columns by position. ID > 1 and GoodsName != 砂 leave 精煤, 石子,
            // 煤矸石, and ID desc with TopNum 2 keeps the last two.
            Assert.Equal(new[] { "煤矸石", "石子" }, list.Select(g => g.GoodsName));
            Assert.False(goods.GetPageList(new QueryParam { Orders = "NoSuchColumn" }).Result);

            var entity = goods.GetEntity(id);
            entity.GoodsName = "煤泥";
            Assert.True(goods.EditEntity(entity));
            Assert.Equal("煤泥", goods.GetEntity(id).GoodsName);
            Assert.Equal(1, goods.AddEntity2(new Goods { GoodsName = "土" }));
            // DeleteEntity takes several IDs and returns false once the ID is gone. Five goods
            // plus 土, minus two, leaves 4.
            Assert.True(goods.DeleteEntity(id, id - 1));
            Assert.False(goods.DeleteEntity(id));
            Assert.Equal(4, goods.GetGoods().Count);
            // A table with only its identity still takes a row.
            Assert.Equal(1, new MenuService().AddEntity(new Menu()));
        }

        [Fact]
        public void OperationLogsByDayAndSearch()
        {
            Db.Fresh();
            var logs = new OperationLogService();
            logs.InsertOLog("admin", "登录成功", "登录");
            logs.InsertOLog("ann", "导出报表", "明细");
            Weighbridge.Query("select 1");
            // This row, dated two days back, is inserted straight through the helper, so only the
            // widened range below finds it.
            new CysaDex.DbHelper.SqlSugarHelper().db.Ado.ExecuteCommand("insert into OperationLog (CreateTime, UserName, EventName) values (@t, 'old', 'x')", new { t = DateTime.Today.AddDays(-2) });

            OperationLogParam Param(string search) => new OperationLogParam { StartTime = DateTime.Today, EndTime = DateTime.Today, Orders = "ID", PageSize = 10, PageIndex = 1, QueryCols = new[] { "UserName" }, QueryColsValue = new object[] { search } };
            var today = logs.GetOperationLogExtendPageList(Param(""));
            // A range from today to today covers the whole day. An empty search matches every
            // user, and nn matches ann as a substring.
            Assert.Equal(new[] { "admin", "ann" }, today.Data.Select(l => l.UserName));
            Assert.Equal("ann", logs.GetOperationLogExtendPageList(Param("nn")).Data.Single().UserName);
            var all = Param("");
            all.StartTime = DateTime.Today.AddDays(-2);
            Assert.Equal(3, logs.GetOperationLogExtendPageList(all).AllCount);
        }

        [Fact]
        public void WeightIsAnnouncedOnlyWhenVoiceIsEnabled()
        {
            Db.Fresh();
            string dir = Path.Combine(Path.GetTempPath(), "voice" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("SPEECH_STANDIN_WAV_DIR", dir);
            try
            {
                new MainService().PlayWeight("京A1", "25000");
                string wav = null;
                // PlayWeight's file may appear later, so this polls up to 50 times at 100 ms for a
                // file DeviceTests.HasSound accepts.
                for (int i = 0; i < 50 && wav == null; i++, Thread.Sleep(100))
                    wav = Directory.Exists(dir) ? Directory.GetFiles(dir).FirstOrDefault(DeviceTests.HasSound) : null;
                Assert.NotNull(wav);

                Weighbridge.SetConfig("VoiceEnabled", "0");
                new MainService().PlayWeight("京A2", "26000");
                Thread.Sleep(1000);
                // With VoiceEnabled set to 0, a second of waiting adds no file beside the first
                // announcement's.
                Assert.Single(Directory.GetFiles(dir));
            }
            finally { Environment.SetEnvironmentVariable("SPEECH_STANDIN_WAV_DIR", null); }
        }

        [Fact]
        public void TextIsTranslatedUnlessLanguageIsChinese()
        {
            var list = new List<KeyValueData> { new KeyValueData { Key = "1", Value = "净重" }, new KeyValueData { Key = "2", Value = "京A1" } };
            // In the default language, text comes back unchanged.
            Assert.Equal("净重", Lang.LangText("净重"));
            Assert.Equal("净重", Lang.LangByKeyValueData(list)[0].Value);
            try
            {
                Lang.Language = "en";
                // With en, known text is translated, and unknown text such as a plate passes
                // through as is.
                Assert.Equal("Net weight", Lang.LangText("净重"));
                Assert.Equal("京A1", Lang.LangText("京A1"));
                Assert.Equal(new[] { "Net weight", "京A1" }, Lang.LangByKeyValueData(list).Select(x => x.Value));
            }
            finally { Lang.Language = "cn"; }
        }
    }
}
