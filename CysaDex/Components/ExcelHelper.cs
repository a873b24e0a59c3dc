/*
 * Writes a DataTable to an Excel file with NPOI. The title row and the footer row are each merged
 * across all columns, with a row of column names and then one row per data row between them. The
 * workbook type follows the path's extension, and column widths are set last, after all cells
 * exist.
 */
using System.Data;
using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel;

namespace CysaDex.Components
{
    /// <summary>
    /// Excel导出
    /// </summary>
    public static class ExcelHelper
    {
        /// <summary>
        /// 导出DataTable：标题行、列名行、数据行和合计行；按扩展名写.xls或.xlsx
        /// </summary>
        /// <param name="table">数据</param>
        /// <param name="path">文件路径</param>
        /// <param name="title">标题</param>
        /// <param name="sheetName">工作表名，为空时为Sheet1</param>
        /// <param name="autoSizeColumns">是否按内容调整列宽</param>
        /// <param name="footer">合计行</param>
        /// <param name="columnWidth">列宽（字符数），0为默认</param>
        public static void TableToExcel(DataTable table, string path, string title, string sheetName, bool autoSizeColumns, string footer, int columnWidth)
        {
            // Only an .xlsx extension, in any letter case, gives the newer format; every other
            // extension, including .xls, gives the binary HSSF workbook.
            IWorkbook workbook = Path.GetExtension(path).ToLower() == ".xlsx" ? new XSSFWorkbook() : (IWorkbook)new HSSFWorkbook();
            ISheet sheet = workbook.CreateSheet(string.IsNullOrEmpty(sheetName) ? "Sheet1" : sheetName);
            // With one column or none this is 0, and the title and footer rows are then not merged
            // because the region would cover a single cell.
            int lastColumn = System.Math.Max(table.Columns.Count - 1, 0);
            int rowIndex = 0;

            sheet.CreateRow(rowIndex).CreateCell(0).SetCellValue(title);
            if (lastColumn > 0) sheet.AddMergedRegion(new CellRangeAddress(rowIndex, rowIndex, 0, lastColumn));
            IRow header = sheet.CreateRow(++rowIndex);
            for (int i = 0; i < table.Columns.Count; i++)
                header.CreateCell(i).SetCellValue(table.Columns[i].ColumnName);
            foreach (DataRow dataRow in table.Rows)
            {
                IRow row = sheet.CreateRow(++rowIndex);
                for (int i = 0; i < table.Columns.Count; i++)
                {
                    object value = dataRow[i];
                    // Numeric values are stored as numbers so Excel can calculate with them. Dates
                    // become text in a fixed format, and anything else uses ToString, which leaves
                    // DBNull cells empty.
                    if (value is double || value is decimal || value is float || value is int || value is long || value is short)
                        row.CreateCell(i).SetCellValue(System.Convert.ToDouble(value));
                    else
                        row.CreateCell(i).SetCellValue(value is System.DateTime ? ((System.DateTime)value).ToString("yyyy-MM-dd HH:mm:ss") : value.ToString());
                }
            }
            // Rows follow on without gaps: with three data rows they take indexes 2 to 4, and the
            // footer lands on row 5.
            sheet.CreateRow(++rowIndex).CreateCell(0).SetCellValue(footer);
            if (lastColumn > 0) sheet.AddMergedRegion(new CellRangeAddress(rowIndex, rowIndex, 0, lastColumn));

            for (int i = 0; i < table.Columns.Count; i++)
            {
                // Auto-sizing takes precedence over a fixed width. NPOI widths are in 1/256 of a
                // character, so a columnWidth of 12 becomes 3072.
                if (autoSizeColumns)
                    sheet.AutoSizeColumn(i);
                else if (columnWidth > 0)
                    sheet.SetColumnWidth(i, columnWidth * 256);
            }
            // FileMode.Create overwrites any existing file at the path.
            using (FileStream fs = new FileStream(path, FileMode.Create, FileAccess.Write))
            {
                workbook.Write(fs);
            }
        }
    }
}
