// The libraries' example: does a host program's part for one weighing on the standalone edition.
// usage: CysaDex.Example <serial port> <plate> <user> <password>
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using CysaDex.Business;
using CysaDex.DbHelper;
using CysaDex.Device.Camera;
using CysaDex.Device.Instrument;
using CysaDex.EntityModel;
using CysaDex.EntityModel.Report;
using ExcelTemplatePrinter;

if (args.Length != 4)
{
    Console.Error.WriteLine("usage: CysaDex.Example <serial port> <plate> <user> <password>");
    return 2;
}
string port = args[0], plate = args[1], user = args[2], password = args[3];
string message = "";

void Step(string name, bool ok, string result)
{
    Console.WriteLine("{0}: {1}", name, result);
    if (!ok)
        Environment.Exit(1);
}

// 1. Standalone database from the shipped schema and initial rows.
Step("数据库", new UpdateDBService().UpdataSqliteDb(ref message), string.IsNullOrEmpty(message) ? "已更新" : message);

// 2. Login.
Step("登录", new UserService().CheckLogin(new User { UserName = user, PassWord = password }, ref message), message);

// 3. Weight from the scale on the given port.
InstrumentSet instrument = new InstrumentSetService().GetEntityByInstrumentNo("1");
instrument.SerialPortName = port;
InstrumentService scale = new InstrumentService();
double weight = 0;
bool hasWeight = scale.Open(instrument);
if (hasWeight)
{
    scale.BeginReceiveData();
    hasWeight = false;
    for (int i = 0; i < 30 && !hasWeight; i++)
    {
        Thread.Sleep(100);
        hasWeight = scale.GetINum(ref weight);
    }
    scale.StopReceiveData();
    scale.Close();
}
Step("仪表", hasWeight, hasWeight ? weight + " kg" : "串口" + port + "没有重量数据");

// 4. The weighing: the first one opens the record, the second completes it.
WeighRecordService records = new WeighRecordService();
Dictionary<string, object> open = records.GetDoingWeightByPlateNumber(plate);
Dictionary<string, string> form = new Dictionary<string, string> { ["PlateNumber"] = plate, ["PWeigh"] = "", ["MWeigh"] = weight.ToString(), ["NetWeight"] = "" };
if (open != null)
{
    double first = Convert.ToDouble(open["MWeigh"]);
    form["PWeigh"] = weight.ToString();
    form["MWeigh"] = first.ToString();
    form["NetWeight"] = Math.Abs(first - weight).ToString();
}
string weighNO = "";
bool isPrint = false;
bool saved = records.Save(true, 0, 0, user, form, new WeighFieldService().GetWeightFormFieldList(), new WeighFieldHisDataService(),
    new GoodsService(), new CompanyService(), new VehicleService(), ref message, ref weighNO, ref isPrint);
Dictionary<string, object> record = new WeighDetailService().GetWeightByWeighNO(weighNO);
Step("称重", saved, saved ? string.Format("{0} {1} 皮重{2} 毛重{3} 净重{4}", weighNO, Convert.ToInt32(record["FlowState"]) == 1 ? "已完成" : "第一次称重",
    record["PWeigh"], record["MWeigh"], record["NetWeight"]) : message);

// 5. Announcement.
new MainService().PlayWeight(plate, weight.ToString());
Step("语音", true, string.Format("{0}，重量{1}千克", plate, weight));

// 6. Photo from the camera, kept with the record.
CameraService camera = new CameraService("入口", 1);
camera.Load(IntPtr.Zero, "localhost", 8000, "admin", "camera");
byte[] picture = null;
uint size = 0;
bool captured = camera.CaptureToMemory(ref picture, ref size);
if (captured)
{
    picture = picture.Take((int)size).ToArray();
    camera.SaveCapture(weighNO + ".jpg", picture);
    captured = new WeighPhotosService().SaveWeighPhotos(weighNO, camera.CameraName, picture);
}
Step("抓拍", captured, captured ? Path.Combine("cap", DateTime.Now.ToString("yyyyMMdd"), weighNO + ".jpg") + "，" + size + "字节" : "没有照片（HCNETSDK_STANDIN_JPEG）");

// 7. The day's report by plate, and the ticket filled from the record.
string reportFile = Path.GetFullPath("report-" + DateTime.Now.ToString("yyyyMMdd") + ".xls");
ReportParam param = new ReportParam { StartTime = DateTime.Today, EndTime = DateTime.Today, CountType = 2 };
ResultEntity<string> report = records.ExportForReport(param, reportFile, new WeighFieldService().GetAllWeightFormFieldList("小数"));
// Before any weighing is completed today, the report has nothing to show; that is no failure.
Step("报表", report.Result || report.Msg == Lang.LangText("没有数据"), report.Result ? reportFile : report.Msg);

string ticketFile = Path.GetFullPath("ticket-" + weighNO + ".xls");
var ticketData = new SqlSugarHelper().GetDataTable("WeighRecord", new WeighFieldService().GetAllUsedFieldSqlForPrint(), null, 1, "WeighNO = {0}", weighNO);
var printer = new ExcelTemplatePrinter.ExcelTemplatePrinter();
bool printed = printer.PrintData(File.OpenRead(Path.Combine(AppContext.BaseDirectory, "ticket.xls")),
    new[] { new ExcelTemplateInfo("Ticket", plate, ticketData, 0) }, new Hashtable { ["user"] = user }, ticketFile, out message);
Step("磅单", printed, printed ? ticketFile : message);
return 0;
