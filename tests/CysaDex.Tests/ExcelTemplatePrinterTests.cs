/*
 * Checks how ExcelTemplatePrinter fills .xls templates. It covers [name] variables, <name>
 * single-record fields, and {name} loop rows that repeat with their style, merges and cell types.
 * It also covers formulas that widen over loop rows, copied and hidden sheets, and the events and
 * messages of a print. Template builds a workbook in memory from rows of cell texts, with an
 * optional callback for styles, merges and formulas. Print runs PrintData into a temporary file,
 * reads the result back as a workbook and deletes the file. Trucks supplies the data every test
 * fills from.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using ExcelTemplatePrinter;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using Xunit;
using Printer = ExcelTemplatePrinter.ExcelTemplatePrinter;

namespace CysaDex.Tests
{
    public class ExcelTemplatePrinterTests
    {
        /// <summary>Builds an .xls template: one sheet per name, each row a list of cell texts ("=..." stays text).</summary>
        internal static MemoryStream Template(Action<HSSFWorkbook> extra, params (string Name, string[][] Rows)[] sheets)
        {
            var wb = new HSSFWorkbook();
            foreach (var (name, rows) in sheets)
            {
                ISheet sheet = wb.CreateSheet(name);
                for (int r = 0; r < rows.Length; r++)
                {
                    IRow row = sheet.CreateRow(r);
                    for (int c = 0; c < rows[r].Length; c++)
                        if (rows[r][c] != null) row.CreateCell(c).SetCellValue(rows[r][c]);
                }
            }
            // The callback runs after the rows exist, so it can style, merge or add formula cells
            // to them.
            extra?.Invoke(wb);
            var ms = new MemoryStream();
            wb.Write(ms);
            // ToArray still works if Write has closed ms, and the new stream starts at position 0
            // for the printer to read.
            return new MemoryStream(ms.ToArray());
        }

        internal static HSSFWorkbook Print(Stream template, IEnumerable<ExcelTemplateInfo> infos, Hashtable globals, Printer printer = null)
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xls");
            printer ??= new Printer();
            // The printer's message becomes the assertion text, so a failed print shows why.
            Assert.True(printer.PrintData(template, infos, globals, file, out string message), message);
            var bytes = File.ReadAllBytes(file);
            File.Delete(file);
            // The bytes are in memory before the file is deleted, so the returned workbook does
            // not need the file.
            return new HSSFWorkbook(new MemoryStream(bytes));
        }

        static DataTable Trucks(int count)
        {
            var t = new DataTable();
            t.Columns.Add("Plate", typeof(string));
            t.Columns.Add("Net", typeof(double));
            t.Columns.Add("Day", typeof(DateTime));
            // Row i holds plate Ai, net i times 100.5 and day i of one month; Trucks(0) gives the
            // columns with no rows.
            for (int i = 1; i <= count; i++) t.Rows.Add("A" + i, i * 100.5, new DateTime(2026, 12, i));
            return t;
        }

        static string Text(ISheet s, int r, int c) => s.GetRow(r).GetCell(c).ToString();

        [Fact]
        public void VariablesComeFromInfoThenGlobalsThenFirstDataRow()
        {
            var tpl = Template(null, ("Ticket", new[] { new[] { "[title] [site] [plate] [net]" } }));
            var vars = new Hashtable { ["title"] = "Info" };
            var table = Trucks(2);
            var globals = new Hashtable { ["title"] = "Global", ["site"] = "North", ["plate"] = "G" };

            // [title] comes from the info's own table, so Info beats Global, and [site] and
            // [plate] come from the globals, so G beats the first row's A1. [net] is found only in
            // the first data row, matched to the column Net despite the lowercase.
            var wb = Print(tpl, new[] { new ExcelTemplateInfo("Ticket", null, table, 0, vars) }, globals);

            Assert.Equal("Info North G 100.5", Text(wb.GetSheet("Ticket"), 0, 0));
        }

        [Fact]
        public void LoopRowsShiftRowsBelowAndRepeatStyleMergesAndTypes()
        {
            var tpl = Template(wb =>
            {
                ISheet s = wb.GetSheet("List");
                ICellStyle bold = wb.CreateCellStyle();
                bold.FillForegroundColor = NPOI.HSSF.Util.HSSFColor.Yellow.Index;
                bold.FillPattern = FillPattern.SolidForeground;
                s.GetRow(1).GetCell(0).CellStyle = bold;
                // Only row 1, the loop row, gets the fill and the D:E merge, so finding them on
                // rows 1 to 3 shows both are copied for each record.
                s.AddMergedRegion(new CellRangeAddress(1, 1, 3, 4));
            }, ("List", new[] { new[] { "Plate", "Net", "Day" }, new[] { "{Plate}", "{Net}", "{Day}", "[who]: {Plate}" }, new[] { "Footer" } }));

            var wb2 = Print(tpl, new[] { new ExcelTemplateInfo("List", null, Trucks(3)) }, new Hashtable { ["who"] = "Ann" });
            ISheet sheet = wb2.GetSheet("List");

            // Three records turn the one loop row into rows 1 to 3, pushing the footer from row 2
            // down to row 4.
            Assert.Equal("Footer", Text(sheet, 4, 0));
            for (int r = 1; r <= 3; r++)
            {
                Assert.Equal("A" + r, Text(sheet, r, 0));
                // Net stays a number rather than text, while Day is written as yyyy-MM-dd text.
                Assert.Equal(CellType.Numeric, sheet.GetRow(r).GetCell(1).CellType);
                Assert.Equal(r * 100.5, sheet.GetRow(r).GetCell(1).NumericCellValue);
                Assert.Equal($"2026-12-0{r}", Text(sheet, r, 2));
                Assert.Equal("Ann: A" + r, Text(sheet, r, 3));
                Assert.Equal(FillPattern.SolidForeground, sheet.GetRow(r).GetCell(0).CellStyle.FillPattern);
                Assert.Contains(sheet.MergedRegions, m => m.FirstRow == r && m.LastRow == r && m.FirstColumn == 3 && m.LastColumn == 4);
            }
        }

        [Fact]
        public void LoopDataCellsAndEmptyShell()
        {
            // Row 0 holds <..> fields filled from one record, and row 1 holds a {..} loop row.
            var rows = new[] { new[] { "<plate>", "<net>" }, new[] { "{Plate}", "{Net}" } };
            // Index 0 selects the first record, A1 and 100.5, for the <..> fields.
            var filled = Print(Template(null, ("T", rows)), new[] { new ExcelTemplateInfo("T", null, Trucks(2), 0) }, null).GetSheet("T");
            Assert.Equal("A1", Text(filled, 0, 0));
            Assert.Equal("100.5", Text(filled, 0, 1));

            // With no records the loop row is still written once with empty values: the text
            // column gives an empty cell and the double column gives 0.
            var empty = Print(Template(null, ("T", rows)), new[] { new ExcelTemplateInfo("T", null, Trucks(0)) }, null).GetSheet("T");
            Assert.Equal("", Text(empty, 1, 0));
            Assert.Equal(0, empty.GetRow(1).GetCell(1).NumericCellValue);
        }

        [Fact]
        public void FormulasWidenOverLoopRowsAndTakeVariables()
        {
            // Row 2 holds formulas over F2:H2, which is the loop row in Excel's 1-based numbering;
            // row 0 holds formula text with two variables.
            var tpl = Template(wb => { IRow row = wb.GetSheet("F").CreateRow(2); row.CreateCell(5).SetCellFormula("SUM(F2:H2)"); row.CreateCell(6).SetCellFormula("SUM(F2:G2)+COUNT(F2:H2)"); },
                ("F", new[] { new[] { "=[a]*[b]" }, new[] { null, null, null, null, null, "{Net}", "{Net}", "{Net}" } }));

            ISheet sheet = Print(tpl, new[] { new ExcelTemplateInfo("F", null, Trucks(5)) }, new Hashtable { ["a"] = "6", ["b"] = "7" }).GetSheet("F");

            // After variable substitution the text =[a]*[b] becomes a real formula, 6*7.
            Assert.Equal("6*7", sheet.GetRow(0).GetCell(0).CellFormula);
            // Five records grow the loop row into rows 1 to 5, so the formula row moves to row 6.
            // Every range on the loop row now ends at its last copy, row 6 in Excel terms.
            Assert.Equal("SUM(F2:H6)", sheet.GetRow(6).GetCell(5).CellFormula);
            Assert.Equal("SUM(F2:G6)+COUNT(F2:H6)", sheet.GetRow(6).GetCell(6).CellFormula);

            // Filled from one record there are no loop rows: a one-row range stays as written.
            var one = Template(wb => wb.GetSheet("One").GetRow(0).CreateCell(2).SetCellFormula("SUM(A1:B1)"), ("One", new[] { new[] { "<Net>", "<Net>" } }));
            Assert.Equal("SUM(A1:B1)", Print(one, new[] { new ExcelTemplateInfo("One", null, Trucks(1), 0) }, null).GetSheet("One").GetRow(0).GetCell(2).CellFormula);
        }

        [Fact]
        public void CopiedTemplatesHiddenSheetsAndAliases()
        {
            var tpl = Template(null, ("Ticket", new[] { new[] { "[n]" } }), ("说明", new[] { new[] { "help" } }), ("Unused", new[] { new[] { "x" } }), ("Day", new[] { new[] { "{Plate}" } }));
            // Two infos for the same template, each with CopyTemplate set and no table, get their
            // own copies, Ticket_1 and Ticket_2, filled from their own variables.
            var copies = Enumerable.Range(1, 2).Select(i => new ExcelTemplateInfo("Ticket", null, (DataTable)null, 0, new Hashtable { ["n"] = "no" + i }) { CopyTemplate = true }).ToList();
            var started = new List<string>();
            var printer = new Printer();
            printer.BeginPrintSheet += (s, e) => started.Add(e.TemplateName);

            // The Day info carries an alias containing a slash, which Excel sheet names do not
            // allow.
            var wb = Print(tpl, copies.Append(new ExcelTemplateInfo("Day", "2026/12", Trucks(1))), null, printer);

            // The Day sheet starts before the copies, and BeginPrintSheet reports the copies'
            // names rather than Ticket.
            Assert.Equal(new[] { "Day", "Ticket_1", "Ticket_2" }, started);
            Assert.Equal("no1", Text(wb.GetSheet("Ticket_1"), 0, 0));
            Assert.Equal("no2", Text(wb.GetSheet("Ticket_2"), 0, 0));
            // The slash in the alias becomes an underscore in the sheet name.
            Assert.NotNull(wb.GetSheet("2026_12"));
            // Template sheets left after printing are hidden whether used or not, except 说明, which
            // stays visible.
            Assert.True(wb.IsSheetHidden(wb.GetSheetIndex("Ticket")));
            Assert.True(wb.IsSheetHidden(wb.GetSheetIndex("Unused")));
            Assert.False(wb.IsSheetHidden(wb.GetSheetIndex("说明")));
        }

        [Fact]
        public void EventsFireInOrderWithProgress()
        {
            var log = new List<string>();
            var printer = new Printer();
            printer.BeginPrintFile += (s, e) => log.Add("BeginFile");
            printer.BeginPrintSheet += (s, e) => log.Add("BeginSheet " + e.SheetName);
            printer.PrintingSheet += (s, e) => log.Add($"Printing {e.Index}/{e.Total}");
            printer.PrintSheetSuccess += (s, e) => log.Add("SheetOk");
            printer.PrintFileSuccess += (s, e) => log.Add("FileOk");

            Print(Template(null, ("L", new[] { new[] { "{Plate}" } })), new[] { new ExcelTemplateInfo("L", "Out", Trucks(3)) }, null, printer);

            // Printing is reported only for records 2 and 3 of 3, between the sheet's begin and
            // its success, and BeginPrintSheet reports the alias Out as SheetName.
            Assert.Equal(new[] { "BeginFile", "BeginSheet Out", "Printing 2/3", "Printing 3/3", "SheetOk", "FileOk" }, log);
        }

        [Theory]
        [InlineData("begin")]
        [InlineData("printing")]
        [InlineData("fail")]
        public void CancelOrFailureEndsTheFileWithoutWritingIt(string how)
        {
            var printer = new Printer();
            var failures = new List<string>();
            // Each case sets Cancel to true in at most one handler, so the other handler leaves it
            // false.
            printer.BeginPrintSheet += (s, e) => e.Cancel = how == "begin";
            printer.PrintingSheet += (s, e) => e.Cancel = how == "printing";
            printer.PrintSheetFailed += (s, e) => failures.Add("sheet " + e.Message);
            printer.PrintFileFailed += (s, e) => failures.Add("file");
            printer.PrintFileSuccess += (s, e) => failures.Add("success");
            // Two loop rows on one sheet fail the sheet when asked to.
            var rows = how == "fail" ? new[] { new[] { "{Plate}" }, new[] { "{Net}" } } : new[] { new[] { "{Plate}" } };
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xls");

            bool ok = printer.PrintData(Template(null, ("L", rows)), new[] { new ExcelTemplateInfo("L", null, Trucks(3)) }, null, file, out string message);

            Assert.False(ok);
            // A cancelled or failed print leaves no file. PrintSheetFailed carries the same
            // message PrintData returns, then PrintFileFailed follows, and PrintFileSuccess never
            // fires.
            Assert.False(File.Exists(file));
            // Cancelling gives one fixed message, whichever event set Cancel.
            Assert.Equal(how == "fail" ? "Excel模板不正确：同一个数据源不能存在多个循环行" : "打印程序终止！", message);
            Assert.Equal(new[] { "sheet " + message, "file" }, failures);
        }

        [Fact]
        public void TemplateManagerOpensNamedTemplateInCurrentDirectory()
        {
            string name = "tpl" + Guid.NewGuid().ToString("N");
            // GetTemplateSteam looks for the name plus .xls in the current directory, so the
            // template is written there.
            string path = Path.Combine(Environment.CurrentDirectory, name + ".xls");
            File.WriteAllBytes(path, Template(null, ("S", new[] { new[] { "x" } })).ToArray());
            try
            {
                // A shared template is often read-only.
                File.SetAttributes(path, FileAttributes.ReadOnly);
                // Opening succeeds although the file is read-only, so no write access is needed.
                using (Stream stream = ExcelTemplateManager.GetTemplateSteam(name))
                    Assert.Equal("S", new HSSFWorkbook(stream).GetSheetName(0));
                // A name with no file gives null rather than an exception.
                Assert.Null(ExcelTemplateManager.GetTemplateSteam(name + "missing"));
            }
            finally { File.Delete(path); }
        }
    }
}
