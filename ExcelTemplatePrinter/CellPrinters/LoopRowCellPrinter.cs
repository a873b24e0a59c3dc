/*
 * Prints one cell of a repeated data row, taking values from the current record of the template's
 * data reader. The constructor keeps the cell's original text and parses '[name]' variables and
 * '{column}' loop markers from it. It then checks that every loop marker names a column the reader
 * has. LoopRowCellPrinterContainer calls PrintData once per record and PrintEmptyData when there
 * are no records. It calls Copy to make a printer for each extra row it creates. Every print
 * starts from the saved text, not from the cell's current content.
 */
using System;
using System.Collections.Generic;
using NPOI.HSSF.UserModel;
using NPOI.HSSF.Util;
using NPOI.SS.UserModel;

using ExcelTemplatePrinter.Event;
using ExcelTemplatePrinter.Interfaces;
using ExcelTemplatePrinter.Expressions;
using ExcelTemplatePrinter.Contianers;

namespace ExcelTemplatePrinter.CellPrinters
{
  /// <summary>
  /// 循环行型CellPrinter
  /// </summary>
  class LoopRowCellPrinter : AbstractCellPrinter
  {
    /// <summary>
    /// 即将打印第几行
    /// </summary>
    public int RowIndex
    {
      get
      {
        // Read from the cell, so a copy made for a new row reports that row's index; the container
        // uses it to keep all printers of one container on a single row.
        return this.Cell.RowIndex;
      }
    }

    /// <summary>
    /// Cell类型
    /// </summary>
    public override Type ContainerType
    {
      get
      {
        return typeof(LoopRowCellPrinterContainer);
      }
    }

    /// <summary>
    /// 变量列表
    /// </summary>
    private List<VariableExpression> variableExpressionList = new List<VariableExpression>();
    /// <summary>
    /// 循环列表
    /// </summary>
    private List<LoopRowExpression> loopRowExpressionList = new List<LoopRowExpression>();
    /// <summary>
    /// 原始Cell格式
    /// </summary>
    private string cellFormat = string.Empty;

    /// <summary>
    /// 构造函数
    /// </summary>
    private LoopRowCellPrinter() : base() { }

    /// <summary>
    /// 构造函数
    /// </summary>
    /// <param name="cell"></param>
    /// <param name="context">解析模板Context</param>
    public LoopRowCellPrinter(ICell cell, ExcelTemplateContext context)
    {
      this.Cell = cell;
      this.Analysis(cell, context);
      // Analysis must run first, because Validate walks the loop list that Analysis fills.
      this.Validate(context); //验证

    }

    /// <summary>
    /// 分析Cell
    /// </summary>
    /// <param name="cell"></param>
    /// <param name="context">解析模板Context</param>
    private void Analysis(ICell cell, ExcelTemplateContext context)
    {
      // The text is kept in cellFormat because PrintData overwrites the cell with values, and
      // later prints and copies still need the placeholders.
      this.cellFormat = cell.ToString() ?? string.Empty;//原始格式
      string printToken = string.Empty;//输出缓冲
      string token = string.Empty;//字符串
      int index = 0;//索引       

      while (index < this.cellFormat.Length)
      {
        // Both '[' and '{' empty the buffer, and the closing sign decides the kind: in "[Name]:
        // {Qty}" Name becomes a variable and Qty a loop column, and "[Qty}" is also taken as a
        // loop column.
        token = this.cellFormat[index++].ToString();
        switch (token.ToLower().Trim())
        {
          case "["://开始标识(变量)
            token = string.Empty;//清空
            printToken = token;
            continue;
          case "]"://结束标识(变量)
            if (!string.IsNullOrEmpty(printToken))
            {
              this.variableExpressionList.Add(new VariableExpression(printToken));
              token = string.Empty;//清空
              printToken = token;
            }
            continue;
          case "{"://开始标识（循环）
            token = string.Empty;//清空
            printToken = token;
            continue;
          case "}"://结束标识（循环）
            if (!string.IsNullOrEmpty(printToken))
            {
              this.loopRowExpressionList.Add(new LoopRowExpression(printToken, context));
              token = string.Empty;//清空
              printToken = token;
            }
            continue;
          default: //常规字符串
            printToken += token;
            break;
        }
      }
    }

    /// <summary>
    /// 验证Cell
    /// </summary>
    private void Validate(ExcelTemplateContext context)
    {
      foreach (LoopRowExpression temp in this.loopRowExpressionList)
      {
        if (string.IsNullOrEmpty(temp.ColumnName))
          throw new Exception("Excel模板不正确：循环体单元格公式未配置列名");
        // Every loop column is checked against the reader once, at construction, so PrintData can
        // look columns up by name without further checks.
        if (context.ExcelTemplateInfo.DataReader.GetOrdinal(temp.ColumnName) < 0)
          throw new Exception("Excel数据源不包含列：" + temp.ColumnName);
      }
    }

    /// <summary>
    /// 复制一个LoopRowCellPrinter实例
    /// </summary>
    /// <param name="cell"></param>
    /// <param name="context"></param>
    /// <returns></returns>
    public LoopRowCellPrinter Copy(ICell cell, ExcelTemplateContext context)
    {
      // The copy skips parsing and validation and shares the very same expression lists with this
      // printer, so only the target cell differs and any change to a list affects every copy.
      LoopRowCellPrinter copy = new LoopRowCellPrinter();
      copy.cellFormat = this.cellFormat;
      copy.Cell = cell;
      copy.variableExpressionList = this.variableExpressionList;
      copy.loopRowExpressionList = this.loopRowExpressionList;
      return copy;
    }

    /// <summary>
    /// 打印器打印
    /// </summary>
    /// <param name="context"></param>
    public override void PrintData(ExcelTemplateContext context)
    {
      if (context == null)
        throw new Exception("参数context不能为null");

      string body = this.cellFormat;//原始信息
      //变量替换
      foreach (var varExpression in this.variableExpressionList)
      {
        body = body.Replace(varExpression.GetFormatExpression(), context.GetVariableValue(varExpression.VariableName));
      }
      //数据替换
      foreach (var lopExpression in this.loopRowExpressionList)
      {
        if (lopExpression.IsDataTimeColumn)
        {
          // A DBNull date is written as 1900-01-01, and any date is written in yyyy-MM-dd form, so
          // the time part is dropped.
          DateTime date = context.ExcelTemplateInfo.DataReader.IsDBNull(context.ExcelTemplateInfo.DataReader.GetOrdinal(lopExpression.ColumnName))//是否为空
              ? new DateTime(1900, 1, 1)
              : context.ExcelTemplateInfo.DataReader.GetDateTime(context.ExcelTemplateInfo.DataReader.GetOrdinal(lopExpression.ColumnName));
          body = body.Replace(lopExpression.GetFormatExpression(), date.ToString("yyyy-MM-dd"));
        }
        else
        {
          // Other columns use the value's ToString text; numbers are parsed back to doubles below.
          object o = context.ExcelTemplateInfo.DataReader.GetValue(context.ExcelTemplateInfo.DataReader.GetOrdinal(lopExpression.ColumnName));
          body = body.Replace(lopExpression.GetFormatExpression(), o == null ? string.Empty : o.ToString());
        }
      }
      #region 触发单元格打印事件
      //打印Cell事件
      PrintingCellEventArgs pce = new PrintingCellEventArgs(body);
      this.OnPrintingCell(pce);
      //Cell赋值     
      //赋值未考虑值不存在的情况
      if (this.loopRowExpressionList.Count == 1)
      {
        // With a single numeric loop column the text is parsed back, so "12.5" is stored as the
        // number 12.5; two or more markers, or a non-numeric column, store the text as is.
        if (this.loopRowExpressionList[0].IsNumbericColumn)
          this.Cell.SetCellValue(this.CoerceDouble(pce.NewValue));
        else
          this.Cell.SetCellValue(pce.NewValue);
      }
      else
        this.Cell.SetCellValue(pce.NewValue);
      #endregion
    }

    /// <summary>
    /// 打印没有数据源时的空壳
    /// </summary>
    /// <param name="context"></param>
    internal void PrintEmptyData(ExcelTemplateContext context)
    {
      if (context == null)
        throw new Exception("参数context不能为null");

      string body = this.cellFormat;//原始信息
      //变量替换
      foreach (var varExpression in this.variableExpressionList)
      {
        body = body.Replace(varExpression.GetFormatExpression(), context.GetVariableValue(varExpression.VariableName));
      }
      //数据替换
      foreach (var lopExpression in this.loopRowExpressionList)
      {
        // Without data every loop marker becomes empty, while variables are still filled from the
        // context.
        body = body.Replace(lopExpression.GetFormatExpression(), string.Empty);
      }
      #region 触发单元格打印事件
      //打印Cell事件
      PrintingCellEventArgs pce = new PrintingCellEventArgs(body);
      this.OnPrintingCell(pce);
      //Cell赋值     
      //赋值未考虑值不存在的情况
      if (this.loopRowExpressionList.Count == 1)
      {
        // A single numeric column gets 0 instead of empty text, so the shell cell still holds a
        // number.
        if (this.loopRowExpressionList[0].IsNumbericColumn)
          this.Cell.SetCellValue(0);
        else
          this.Cell.SetCellValue(pce.NewValue);
      }
      else
        this.Cell.SetCellValue(pce.NewValue);
      #endregion
    }
  }
}
