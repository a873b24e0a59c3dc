/*
 * Fills an .xls template with data and saves it as a new file, using NPOI's HSSF workbook.
 * PrintData loads the template, raises the file events, serializes the result to memory and writes
 * it out, turning failures into a false result and a message. PrintDataToStream first hides sheets
 * no template info names, clones sheets shared by several copy-enabled infos, then prints each
 * matching sheet through a PrinterQueue of one cell printer per cell and renames it to its alias.
 * Sheet events report each step, and a BeginPrintSheet handler can abort the whole run.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using NPOI.SS.UserModel;
using NPOI.HSSF.UserModel;

using System.IO;
using System.Collections;

using ExcelTemplatePrinter.Event;
using ExcelTemplatePrinter.Interfaces;

namespace ExcelTemplatePrinter
{
    public class ExcelTemplatePrinter : IDisposable
    {
        public event BeginPrintFileEventHandler BeginPrintFile = null;

        public event BeginPrintSheetEventHandler BeginPrintSheet = null;

        /// <summary>
        /// Not raised here; it is handed to PrinterQueue.PrintData for each sheet.
        /// </summary>
        public event PrintingSheetEventHandler PrintingSheet = null;

        public event PrintSheetSuccessEventHandler PrintSheetSuccess = null;

        public event PrintSheetFailedEventHandler PrintSheetFailed = null;

        public event PrintFileSuccessEventHandler PrintFileSuccess = null;

        public event PrintFileFailedEventHandler PrintFileFailed = null;

        public ExcelTemplatePrinter()
        {
            // A sheet with exactly this name, compared case-sensitively unlike template names, is
            // never hidden by HideUnableTemplate.
            DecriptionSheetName = "说明";
        }

        /// <summary>
        /// Returns true when the file was written; on failure returns false with the error text in
        /// message and raises PrintFileFailed. The template stream is closed in every case, so it
        /// can't be reused afterwards.
        /// </summary>
        public bool PrintData(Stream templateStream,
                                       IEnumerable<ExcelTemplateInfo> excelTemplateInfoList,
                                       Hashtable globalVariables,
                                       string saveFile, out string message)
        {
            message = string.Empty;
            bool isSuccess = true;

            MemoryStream memoryStream = new MemoryStream();
            HSSFWorkbook wk = null;

            try
            {
                // Runs before BeginPrintFile, so an unreadable template raises PrintFileFailed
                // with the exception and no BeginPrintFile.
                wk = new HSSFWorkbook(templateStream);

                #region 打印开始前的操作

                OnBeginPrintFile();

                #endregion

                int printSheetCount;
                int firstVisible = 0;

                try
                {
                    printSheetCount = PrintDataToStream(wk, excelTemplateInfoList,globalVariables);

                    // Makes the first sheet that is not hidden the one shown and selected when the
                    // file opens.
                    while (firstVisible < wk.NumberOfSheets - 1 && wk.IsSheetHidden(firstVisible)) firstVisible++;
                    // If every sheet is hidden the loop stops at the last index, so these settings
                    // still name an existing sheet.
                    wk.FirstVisibleTab = firstVisible;
                    wk.SetActiveSheet(firstVisible);
                    wk.SetSelectedTab(firstVisible);
                }
                catch (Exception ex)
                {
                    // Sends every printing error to the first catch below; since this constructor
                    // copies the message, message still holds the original error's text even after
                    // two wraps.
                    throw new ExcelPrinterException(ex);
                }

                // printSheetCount counts every sheet visited, matched or not, so this holds
                // whenever the workbook has any sheet.
                if (printSheetCount > 0)
                    wk.SetActiveSheet(firstVisible);

                // The workbook is serialized to memory first, so the output file is only created
                // once serialization has succeeded.
                wk.Write(memoryStream);
                memoryStream.Flush();

                // SaveFile either returns true or throws; its errors reach the general catch
                // below, and it closes memoryStream.
                isSuccess = this.SaveFile(memoryStream, saveFile, out message);

                #region 打印成功后的操作
                OnPrintFileSuccess();
                #endregion
            }
            catch (ExcelPrinterException ex)
            {
                #region 打印失败后的操作
                isSuccess = false;
                message = ex.Message;
                // When the failure came from a sheet, PrintSheetFailed already carried its
                // exception; the file event here gets only an empty message.
                OnPrintFileFailed(string.Empty);
                #endregion
            }
            catch (Exception ex)
            {
                #region 打印失败后的操作
                isSuccess = false;
                message = ex.Message;
                OnPrintFileFailed(ex);
                #endregion
            }
            finally
            {
                try
                {
                    // If closing throws, its text replaces message but the result stays as set
                    // above.
                    templateStream.Close();

                    wk = null;
                }
                catch (Exception ex)
                {
                    message = ex.Message;
                }
            }

            return isSuccess;
        }

        /// <summary>
        /// Returns the number of sheets visited, including hidden and unmatched ones. Sheets are
        /// walked by index after hiding and cloning, so clones appended at the end are printed too;
        /// the first failing sheet stops the loop.
        /// </summary>
        private int PrintDataToStream(HSSFWorkbook workbook, IEnumerable<ExcelTemplateInfo> excelTemplateInfoList, Hashtable globalVariables)
        {
            int printedCount = 0;

            HideUnableTemplate(workbook, excelTemplateInfoList);

            CopySheetTemplate(workbook, excelTemplateInfoList);

            for (int index = 0; index < workbook.NumberOfSheets; index++)
            {
                printedCount++;

                ExcelTemplateInfo excelTemplateInfo = null;

                // The first info whose template name equals the sheet name, ignoring case, is
                // used; cloned infos already have unique names.
                foreach (ExcelTemplateInfo excelInfo in excelTemplateInfoList)
                {
                    if (workbook.GetSheetName(index).Equals(excelInfo.TemplateName, StringComparison.OrdinalIgnoreCase))
                    {
                        excelTemplateInfo = excelInfo;
                        break;
                    }
                }

                if (excelTemplateInfo == null)//隐藏的模板中找不到ExcelTemplateInfo，则不打印。
                    continue;

                try
                {
                    #region 打印Sheet开始前
                    // A Cancel from a BeginPrintSheet handler throws here and takes the failure
                    // path below.
                    OnBeginPrintSheet(excelTemplateInfo);
                    #endregion

                    PrintDataOnSheet(workbook,workbook.GetSheet(excelTemplateInfo.TemplateName),
                        excelTemplateInfo ,globalVariables);

                    #region 打印Sheet成功后
                    OnPrintSheetSuccess(excelTemplateInfo);
                    #endregion
                }
                catch (Exception ex)
                {
                    #region 打印Sheet失败后
                    OnPrintSheetFailed(excelTemplateInfo, ex);
                    #endregion

                    // Rethrowing ends the loop, so later sheets are neither printed nor renamed.
                    throw new ExcelPrinterException(ex);
                }
                finally
                {
                    // Runs on success and failure alike, advancing the reader through all its
                    // remaining result sets.
                    if (excelTemplateInfo.DataReader != null)
                    {
                        while (excelTemplateInfo.DataReader.NextResult())
                        {
                        }
                    }
                }

                // Only a printed sheet is renamed: it takes its alias, or the template name when
                // the alias is empty.
                workbook.SetSheetName(index,
                    string.IsNullOrEmpty(excelTemplateInfo.Alias) ? excelTemplateInfo.TemplateName : excelTemplateInfo.Alias);
            }

            return printedCount;
        }

        /// <summary>
        /// Hides every sheet, except the description sheet, whose name matches no info's template
        /// name, ignoring case; with sheets Order, the description sheet and Detail and one info
        /// named "order", only Detail is hidden. Sheets are never unhidden here.
        /// </summary>
        private void HideUnableTemplate(HSSFWorkbook workbook, IEnumerable<ExcelTemplateInfo> excelTemplateInfoList)
        {
            bool isHide = true;

            for (int index = 0; index < workbook.NumberOfSheets; index++)
            {
                if (workbook.GetSheetName(index) == DecriptionSheetName)
                    continue;

                isHide = true;

                foreach (ExcelTemplateInfo excelTemplateInfo in excelTemplateInfoList)
                {
                    if (workbook.GetSheetName(index).Equals(excelTemplateInfo.TemplateName, StringComparison.OrdinalIgnoreCase))
                    {
                        isHide = false;
                        break;
                    }
                }

                if (isHide)
                    workbook.SetSheetHidden(index, true);
            }
        }

        /// <summary>
        /// Groups copy-enabled infos by the sheet they name and copies only groups of two or more.
        /// Each info gets its own clone, appended as the last sheet, and both are renamed to
        /// "&lt;name&gt;_&lt;n&gt;"; the original sheet is then hidden. Three copy infos for
        /// Invoice produce Invoice_1, Invoice_2 and Invoice_3.
        /// </summary>
        private void CopySheetTemplate(HSSFWorkbook workbook, IEnumerable<ExcelTemplateInfo> excelTemplateInfoList)
        {
            string sheetName=string.Empty;

            Dictionary<string, IList<ExcelTemplateInfo>> needCopyExcellTemplateInfo = new Dictionary<string,IList<ExcelTemplateInfo>>();
            IList<ExcelTemplateInfo> needCopyExcelTemplateList = null;

            // All groups are collected before any clone is added, so the clones are not scanned
            // here.
            for (int index = 0; index < workbook.NumberOfSheets; index++)
            {
                sheetName = workbook.GetSheetName(index);

                needCopyExcelTemplateList = GetNeedCopyExcelTemplateList(excelTemplateInfoList, sheetName);

                if (needCopyExcelTemplateList.Count > 1)
                    needCopyExcellTemplateInfo.Add(sheetName, needCopyExcelTemplateList);
            }

            int sheetIndex = 0;
            ExcelTemplateInfo excelTemplateInfo = null;

            foreach (KeyValuePair<string, IList<ExcelTemplateInfo>> keyValue in needCopyExcellTemplateInfo)
            {
                sheetIndex = workbook.GetSheetIndex(keyValue.Key);

                for (int index = 0; index < keyValue.Value.Count; index++)
                {
                    workbook.CloneSheet(sheetIndex);

                    excelTemplateInfo = keyValue.Value[index];

                    // The numbered name is built from the info's own template name, so its case is
                    // kept: info "invoice" on sheet "Invoice" gives "invoice_1".
                    excelTemplateInfo.ResetTemplateName(string.Format("{0}_{1}", excelTemplateInfo.TemplateName, index + 1));

                    workbook.SetSheetName(workbook.NumberOfSheets - 1, excelTemplateInfo.TemplateName);
                }

                workbook.SetSheetHidden(sheetIndex, true);
            }
        }

        /// <summary>
        /// Returns every info with CopyTemplate set whose template name equals sheetName, ignoring
        /// case, in list order; empty when none.
        /// </summary>
        private IList<ExcelTemplateInfo> GetNeedCopyExcelTemplateList(IEnumerable<ExcelTemplateInfo> excelTemplateInfoList,string sheetName)
        {
            IList<ExcelTemplateInfo> needCopyExcelTemplateList = new List<ExcelTemplateInfo>();

            foreach (ExcelTemplateInfo excelTemplateInfo in excelTemplateInfoList) 
            {
                if (!excelTemplateInfo.CopyTemplate)
                    continue;

                if (sheetName.Equals(excelTemplateInfo.TemplateName,StringComparison.OrdinalIgnoreCase)) 
                {
                    needCopyExcelTemplateList.Add(excelTemplateInfo);
                }
            }

            return needCopyExcelTemplateList;
        }

        /// <summary>
        /// Creates a printer for every cell position of every existing row, then lets PrinterQueue
        /// run them with one shared context, so all printers are built from the sheet as it stood
        /// before any printing. Missing rows are skipped, while a gap between cells in a row yields
        /// a null cell, which PrinterFactory turns into a MissCellPrinter.
        /// </summary>
        private void PrintDataOnSheet(IWorkbook workbook, ISheet sheet, ExcelTemplateInfo excelDataInfo,
            Hashtable globalVariables)
        {
            PrinterQueue printerQueue = new PrinterQueue();

            try
            {
                ExcelTemplateContext context = new ExcelTemplateContext(workbook, sheet, excelDataInfo,globalVariables);

                IRow row = null;

                for (int index = sheet.FirstRowNum; index <= sheet.LastRowNum; index++)
                {
                    row = sheet.GetRow(index);

                    if (row == null)
                        continue;

                    ICellPrinter cellPrinter = null;

                    // LastCellNum is one past the last cell, hence the strict bound.
                    for (int colIndex = row.FirstCellNum; colIndex < row.LastCellNum; colIndex++)
                    {
                        cellPrinter = PrinterFactory.CreateCellPrinter(row.GetCell(colIndex), context);

                        printerQueue.Add(cellPrinter);
                    }
                }

                printerQueue.PrintData(context,this.PrintingSheet);
            }
            catch (Exception ex)
            {
               throw ex;
            }
        }

        /// <summary>
        /// Copies the whole memory stream into fileName, creating or overwriting it; a null stream
        /// writes nothing and returns true. Both streams are closed afterwards, and a write error
        /// sets message and is rethrown.
        /// </summary>
        private bool SaveFile(Stream stream, string fileName, out string message)
        {
            bool isSuccess = true;
            message = string.Empty;

            if (stream != null)
            {
                FileStream fs = new FileStream(fileName, FileMode.Create, FileAccess.Write);

                MemoryStream ms = stream as MemoryStream;

                byte[] bt = null;

                try
                {
                    bt = ms.ToArray();

                    fs.Write(bt, 0, bt.Length);
                    fs.Flush();

                    isSuccess = true;
                }
                catch (Exception ex)
                {
                    isSuccess = false;
                    message = ex.Message;
                    throw ex;
                }
                finally
                {
                    ms.Close();
                    fs.Close();

                    bt = null;
                    ms = null;
                    fs = null;
                }
            }

            return isSuccess;
        }

        #region 打印事件
        private void OnBeginPrintFile()
        {
            if (BeginPrintFile != null)
            {
                BeginPrintFileEventArgs e = new BeginPrintFileEventArgs();

                BeginPrintFile(this, e);
            }
        }

        private void OnPrintFileSuccess()
        {
            if (PrintFileSuccess != null)
            {
                PrintFileSuccessEventArgs e = new PrintFileSuccessEventArgs();

                PrintFileSuccess(this, e);
            }
        }

        private void OnPrintFileFailed(Exception ex)
        {
            if (PrintFileFailed != null)
            {
                PrintFileFailedEventArgs e = new PrintFileFailedEventArgs(ex);

                PrintFileFailed(this, e);
            }
        }

        /// <summary>
        /// Used for ExcelPrinterException failures, where PrintData passes an empty string.
        /// </summary>
        private void OnPrintFileFailed(string message)
        {
            if (PrintFileFailed != null)
            {
                PrintFileFailedEventArgs e = new PrintFileFailedEventArgs(message);

                PrintFileFailed(this, e);
            }
        }

        /// <summary>
        /// SheetName in every sheet event is the template's alias. A handler setting Cancel makes
        /// this throw, which PrintDataToStream reports as a sheet failure and PrintData as a failed
        /// file whose message is this exception's text.
        /// </summary>
        private void OnBeginPrintSheet(ExcelTemplateInfo excelTemplateInfo)
        {
            if (BeginPrintSheet != null)
            {
                BeginPrintSheetEventArgs e = new BeginPrintSheetEventArgs();
                e.TemplateName = excelTemplateInfo.TemplateName;
                e.SheetName = excelTemplateInfo.Alias;

                BeginPrintSheet(this, e);

                if (e.Cancel)
                    throw new Exception("打印程序终止！");
            }
        }

        private void OnPrintSheetSuccess(ExcelTemplateInfo excelTemplateInfo)
        {
            if (PrintSheetSuccess != null)
            {
                PrintSheetSuccessEventArgs e = new PrintSheetSuccessEventArgs();
                e.TemplateName = excelTemplateInfo.TemplateName;
                e.SheetName = excelTemplateInfo.Alias;
                e.Message = "打印完成！";

                PrintSheetSuccess(this, e);
            }
        }

        private void OnPrintSheetFailed(ExcelTemplateInfo excelTemplateInfo, Exception ex)
        {
            if (PrintSheetFailed != null)
            {
                PrintSheetFailedEventArgs e = new PrintSheetFailedEventArgs(ex);

                e.TemplateName = excelTemplateInfo.TemplateName;
                e.SheetName=excelTemplateInfo.Alias;

                PrintSheetFailed(this, e);
            }
        }
        #endregion

        private readonly string DecriptionSheetName = string.Empty;

        #region Dispose
        #region IDisposable Members
        private bool _disposedValue;
        public void Dispose()
        {
            this.Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!this._disposedValue)
            {
                if (disposing)
                {

                }
            }
            this._disposedValue = true;
        }

        ~ExcelTemplatePrinter()
        {
            Dispose(false);
        }
        #endregion

        #endregion
    }
}
