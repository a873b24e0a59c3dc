/*
 * Expands a single template row into one sheet row per record of the template's data reader.
 * Printers are accepted only if they sit on the same row, and that row becomes RowIndex. PrintData
 * picks a path by LoopCount: an empty shell when there is no reader or no rows, one read and print
 * for a single row, and otherwise SyncLoopRow. SyncLoopRow shifts the lower rows down and prints
 * the first record into the template row. For each later record it builds a new row with cloned
 * styles, repeated merged regions and copied printers. PrintingSheet reports progress for each
 * added row and can cancel the run.
 */
using System;
using System.Collections.Generic;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;

using ExcelTemplatePrinter.Event;
using ExcelTemplatePrinter.Interfaces;
using ExcelTemplatePrinter.CellPrinters;

namespace ExcelTemplatePrinter.Contianers
{
  /// <summary>
  /// 循环行型CellPrinter容器
  /// </summary>
  class LoopRowCellPrinterContainer : ICellPrinterContainer, IDisposable
  {
    /// <summary>
    /// 循环行型Cell打印器列表
    /// </summary>
    private List<LoopRowCellPrinter> _loopRowCellPrinters = null;

    /// <summary>
    /// 打印sheet本事件（更新打印进度用）
    /// </summary>
    internal event PrintingSheetEventHandler PrintingSheet = null;

    /// <summary>
    /// 当前行索引
    /// </summary>
    private int _rowIndex = -1;
    /// <summary>
    /// 当前行索引
    /// </summary>
    public int RowIndex
    {
      get { return _rowIndex; }
    }

    /// <summary>
    /// 循环行型CellPrinter个数
    /// </summary>
    public int Count
    {
      get { return _loopRowCellPrinters.Count; }
    }

    /// <summary>
    /// 优先级
    /// </summary>
    int ICellPrinterContainer.Priority
    {
      // This container reports rank 30, between the label container (20) and the loop-data
      // container (40).
      get { return 3 * 10; }
    }

    /// <summary>
    /// 构造函数
    /// </summary>
    public LoopRowCellPrinterContainer()
    {
      this._loopRowCellPrinters = new List<LoopRowCellPrinter>();
    }

    /// <summary>
    /// 构造函数
    /// </summary>
    /// <param name="rowIndex">行索引</param>
    public LoopRowCellPrinterContainer(int rowIndex)
      : this()
    {
      // A value of -1 means no row yet; the first Add then takes the printer's row.
      this._rowIndex = rowIndex;
    }

    /// <summary>
    /// 打印空数据（当数据源不存在时打印空壳）
    /// </summary>
    /// <param name="context"></param>
    internal void PrintEmptyData(ExcelTemplateContext context)
    {
      foreach (LoopRowCellPrinter p in this._loopRowCellPrinters)
        p.PrintEmptyData(context);
    }

    /// <summary>
    /// 打印单行数据
    /// </summary>
    /// <param name="context"></param>
    /// <param name="loopRowCellPrinterContainer">当前循环行打印器容器</param>
    private static void PrintSingleRow(ExcelTemplateContext context, LoopRowCellPrinterContainer loopRowCellPrinterContainer)
    {
      foreach (ICellPrinter p in loopRowCellPrinterContainer._loopRowCellPrinters)
        p.PrintData(context);
    }

    /// <summary>
    /// 添加Cell打印器
    /// </summary>
    /// <param name="cellPrinter">Cell打印器</param>
    public void Add(LoopRowCellPrinter cellPrinter)
    {
      ((ICellPrinterContainer)this).Add(cellPrinter);
    }

    /// <summary>
    /// 添加Cell打印器
    /// </summary>
    /// <param name="cellPrinter">Cell打印器</param>
    void ICellPrinterContainer.Add(ICellPrinter cellPrinter)
    {
      // Only LoopRowCellPrinter instances are accepted, and a printer on a row other than the
      // first one added is rejected, so one container covers exactly one row.
      LoopRowCellPrinter p = (cellPrinter as LoopRowCellPrinter);
      if (p == null)
        throw new Exception("参数无法转成LoopRowCellPrinter");
      //行索引去重
      if (this._rowIndex == -1)
        this._rowIndex = p.RowIndex;
      else if (!this._rowIndex.Equals(p.RowIndex))
        throw new Exception("Excel模板不正确：同一个数据源不能存在多个循环行");
      this._loopRowCellPrinters.Add(p);
    }

    /// <summary>
    /// 打印器打印数据集
    /// </summary>
    /// <param name="context"></param>
    void IPrinter.PrintData(ExcelTemplateContext context)
    {
      if (context == null)
        throw new Exception("参数context不能为null");
      // An empty container prints nothing, not even an empty shell.
      if (this.Count > 0)
      {
        if (context.ExcelTemplateInfo.DataReader == null)
          this.PrintEmptyData(context);
        else
        {
          switch (context.ExcelTemplateInfo.LoopCount)
          {
            case 0://当行数为0时，打印空壳
              this.PrintEmptyData(context);
              break;
            case 1://当行数为1时，打印单行
              // One record is read and its fields copied into DataVariables before the row's
              // printers run.
              context.ExcelTemplateInfo.DataReader.Read();
              this.SetVariablesOnDataReader(context);
              LoopRowCellPrinterContainer.PrintSingleRow(context, this);
              break;
            default://当行数大于1时，打印多行
              this.SyncLoopRow(context);
              break;
          }
        }
      }
    }

    /// <summary>
    /// 同步循环行
    /// </summary>
    /// <param name="context"></param>
    private void SyncLoopRow(ExcelTemplateContext context)
    {
      // 同步应该生成的行数（模板少的行数）
      if (RowIndex + 1 <= context.Sheet.LastRowNum)
        context.Sheet.ShiftRows(this.RowIndex + 1, context.Sheet.LastRowNum, context.ExcelTemplateInfo.LoopCount - 1);

      // 保存相应列的样式
      IDictionary<int, ICellStyle> styles = new Dictionary<int, ICellStyle>(); //保存列的样式
      // Each column's style is cloned into a new workbook style before any row is written, so
      // every new row gets the template formatting keyed by column index.
      ICellStyle style = null;
      foreach (ICellPrinter printer in this._loopRowCellPrinters)
      {
        style = context.Workbook.CreateCellStyle();
        style.CloneStyleFrom(context.Sheet.GetRow(printer.Cell.RowIndex).GetCell(printer.Cell.ColumnIndex).CellStyle);
        styles.Add(printer.Cell.ColumnIndex, style);
      }

      //获取当前循环分区中的合并列
      IList<NPOI.SS.Util.CellRangeAddress> rangeList = GetRegionList(context);

      //实施一次循环行打印
      IRow newLoopRow = null;
      LoopRowCellPrinterContainer newLoopRowCellPrinterContainer = null;
      bool isPrinted = false; //标志是否首次
      // rowIndex tracks the row just written. Example: template row 5 and LoopCount 4; the shift
      // above moved rows 6 onward down by 3. The first record fills row 5 and the next three
      // create rows 6, 7 and 8. At row 9 the check 9 - 5 >= 4 returns, so further records are not
      // printed.
      int rowIndex = RowIndex; //当前行索引
      while (context.ExcelTemplateInfo.DataReader.Read())
      {
        if (!isPrinted)
        {
          // Fields are copied into DataVariables only for this first record; loop columns of later
          // rows are read by the printers straight from the reader.
          this.SetVariablesOnDataReader(context);
          LoopRowCellPrinterContainer.PrintSingleRow(context, this);
          isPrinted = true;
        }
        else
        {
          rowIndex++; //移动指针
          if ((rowIndex - RowIndex) >= context.ExcelTemplateInfo.LoopCount)
            return;
          // Each new row gets a short-lived container; disposing it after printing only clears its
          // printer list, and the written cells stay in the sheet.
          using (newLoopRowCellPrinterContainer = new LoopRowCellPrinterContainer(rowIndex))
          {
            //复制行
            newLoopRow = context.Sheet.CreateRow(rowIndex);
            //复制单元格
            ICell newCell = null;
            foreach (ICellPrinter printer in this._loopRowCellPrinters)
            {
              newCell = newLoopRow.CreateCell(printer.Cell.ColumnIndex); //创建单元格
              newCell.CellStyle = styles[printer.Cell.ColumnIndex]; //设置样式
              // The copy shares the template printer's parsed expressions but writes to the new
              // cell.
              newLoopRowCellPrinterContainer.Add((printer as LoopRowCellPrinter).Copy(newCell, context));
            }
            //设置合并的列
            foreach (var item in rangeList)
            {
              // Merged areas that lay within the template row are repeated on the new row with the
              // same column span.
              context.Sheet.AddMergedRegion(new NPOI.SS.Util.CellRangeAddress(rowIndex, rowIndex, item.FirstColumn, item.LastColumn));
            }
            // The event fires before each added row is printed, not for the first record, and a
            // cancel stops the whole run with an exception.
            this.OnPrintingSheet(context, rowIndex);
            LoopRowCellPrinterContainer.PrintSingleRow(context, newLoopRowCellPrinterContainer);
          }
        }
      }
    }

    /// <summary>
    /// 触发打印sheet事件
    /// </summary>
    /// <param name="context"></param>
    /// <param name="rowIndex"></param>
    private void OnPrintingSheet(ExcelTemplateContext context, int rowIndex)
    {
      PrintingSheetEventHandler h = this.PrintingSheet;
      if (h != null)
      {
        PrintingSheetEventArgs e = new PrintingSheetEventArgs();
        e.Total = context.ExcelTemplateInfo.LoopCount; //总行数
        // Index counts from 1 at the template row, so row 7 under a template at row 5 reports 3 of
        // Total.
        e.Index = rowIndex - RowIndex + 1; //当前行数
        e.TemplateName = context.ExcelTemplateInfo.TemplateName; //模板名
        e.SheetName = context.ExcelTemplateInfo.Alias; //模板Sheet名

        h(this, e); //通知外部打印进度
        if (e.Cancel)
          throw new Exception("打印程序终止！"); //退出整个打印程序
      }
    }

    /// <summary>
    /// 获取分区列表
    /// </summary>
    /// <param name="context"></param>
    /// <returns></returns>
    private IList<NPOI.SS.Util.CellRangeAddress> GetRegionList(ExcelTemplateContext context)
    {
      List<NPOI.SS.Util.CellRangeAddress> rangeList = new List<NPOI.SS.Util.CellRangeAddress>();
      NPOI.SS.Util.CellRangeAddress rangeAddress = null;
      for (int i = 0; i < context.Sheet.NumMergedRegions; i++)
      {
        rangeAddress = context.Sheet.GetMergedRegion(i);
        // Only regions that cover a single row, and that row is the template row, are returned;
        // regions spanning several rows are left out.
        if (rangeAddress != null
          && rangeAddress.FirstRow == rangeAddress.LastRow
          && rangeAddress.FirstRow == this.RowIndex)//同一行
        {
          rangeList.Add(rangeAddress);
        }
      }
      return rangeList;
    }

    /// <summary>
    /// 设置变量
    /// </summary>
    /// <param name="context"></param>
    private void SetVariablesOnDataReader(ExcelTemplateContext context)
    {
      // A DBNull field is stored as an empty string and any other field as its ToString text,
      // keyed by the column name.
      for (int i = 0; i < context.ExcelTemplateInfo.DataReader.FieldCount; i++)
      {
        if (context.ExcelTemplateInfo.DataReader.IsDBNull(i))//是否为空
          context.ExcelTemplateInfo.DataVariables.Add(context.ExcelTemplateInfo.DataReader.GetName(i), string.Empty);
        else
          context.ExcelTemplateInfo.DataVariables.Add(context.ExcelTemplateInfo.DataReader.GetName(i), context.ExcelTemplateInfo.DataReader.GetValue(i).ToString());
      }
    }

    #region destroy
    private bool _disposedValue = false;

    /// <summary>
    /// 释放资源
    /// </summary>
    /// <param name="disposing"></param>
    protected virtual void Dispose(bool disposing)
    {
      // Disposing only drops the printer list; the finalizer path changes nothing but the flag.
      if (!this._disposedValue)
      {
        if (disposing)
        {
          this._loopRowCellPrinters = null;
        }
      }
      this._disposedValue = true;
    }

    /// <summary>
    /// 释放资源
    /// </summary>
    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    ~LoopRowCellPrinterContainer()
    {
      Dispose(false);
    }
    #endregion
  }
}
