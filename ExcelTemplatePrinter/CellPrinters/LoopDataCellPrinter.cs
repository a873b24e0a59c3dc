/*
 * Fills a cell from named values in the context, where the template text marks each column name
 * between '<' and '>'. The constructor parses those markers once into LoopDataExpression objects
 * built with the context. PrintData replaces each marker with the context value for its column and
 * substitutes 1900-01-01 for an empty date column. It then raises PrintingCell so a handler may
 * change the text, and stores the result. When exactly one marker is present and its column is
 * numeric, the value is stored as a double.
 */
using System;
using System.Collections.Generic;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;

using ExcelTemplatePrinter.Event;
using ExcelTemplatePrinter.Interfaces;
using ExcelTemplatePrinter.Expressions;
using ExcelTemplatePrinter.Contianers;

namespace ExcelTemplatePrinter.CellPrinters
{
  /// <summary>
  /// 循环型DataCellPrinter
  /// </summary>
  class LoopDataCellPrinter : AbstractCellPrinter
  {
    /// <summary>
    /// Cell类型
    /// </summary>
    public override Type ContainerType
    {
      get
      {
        return typeof(LoopDataCellContainer);
      }
    }

    /// <summary>
    /// 变量列表
    /// </summary>
    private List<VariableExpression> variableExpressionList = new List<VariableExpression>();
    /// <summary>
    /// 循环列表
    /// </summary>
    private List<LoopDataExpression> loopDataExpressionList = new List<LoopDataExpression>();

    /// <summary>
    /// 构造函数
    /// </summary>
    private LoopDataCellPrinter() : base() { }

    /// <summary>
    /// 构造函数
    /// </summary>
    /// <param name="cell"></param>
    /// <param name="context"></param>
    public LoopDataCellPrinter(ICell cell, ExcelTemplateContext context)
    {
      this.Cell = cell;
      this.Analysis(cell, context);
    }

    /// <summary>
    /// 分析Cell
    /// </summary>
    /// <param name="cell"></param>
    private void Analysis(ICell cell, ExcelTemplateContext context)
    {
      // The scan matches the bracket scanners of the other printers: '<' empties the buffer and
      // '>' turns a non-empty buffer into an expression, so "Total <Amount>" collects only Amount.
      string body = cell.ToString() ?? string.Empty;//原始信息
      string printToken = string.Empty;//输出缓冲
      string token = string.Empty;//字符串
      int index = 0;//索引

      //分析body           
      while (index < body.Length)
      {
        token = body[index++].ToString();
        switch (token.ToLower().Trim())
        {
          case "<":
            token = string.Empty;//清空
            printToken = token;
            break;
          case ">":
            if (!string.IsNullOrEmpty(printToken))
            {
              this.loopDataExpressionList.Add(new LoopDataExpression(printToken, context));
              token = string.Empty;//清空
              printToken = token;
            }
            break;
          default:
            printToken += token;
            break;
        }
      }
    }

    /// <summary>
    /// 打印器打印
    /// </summary>
    /// <param name="context"></param>
    public override void PrintData(ExcelTemplateContext context)
    {
      if (context == null)
        throw new Exception("参数context不能为null");
      try
      {
        string body = this.Cell.ToString().Trim();//原始信息
        //变量替换
        foreach (VariableExpression varExpression in this.variableExpressionList)
          body = body.Replace(varExpression.GetFormatExpression(), context.GetVariableValue(varExpression.VariableName));
        //数据替换
        string data = null;
        foreach (LoopDataExpression lopExpression in this.loopDataExpressionList)
        {
          data = context.GetVariableValue(lopExpression.ColumnName);
          // An empty value for a date column becomes "1900-01-01" so the text can still be read as
          // a date; other columns keep whatever the context returned.
          if (lopExpression.IsDataTimeColumn && string.IsNullOrEmpty(data))//为空时，为防止执行常报错
            data = new DateTime(1900, 1, 1).ToString("yyyy-MM-dd");
          body = body.Replace(lopExpression.GetFormatExpression(), data.ToString());
        }
        #region 触发单元格打印事件
        //打印Cell事件
        PrintingCellEventArgs pce = new PrintingCellEventArgs(body);
        // The handler sees the substituted text and may replace it through NewValue, which is the
        // value written below.
        this.OnPrintingCell(pce);


        //赋值未考虑值不存在的情况    
        if (this.loopDataExpressionList.Count == 1)
        {
          // A numeric column goes through CoerceDouble, so text that does not parse as a double is
          // written as 0 rather than as a string.
          if (this.loopDataExpressionList[0].IsNumbericColumn)
            this.Cell.SetCellValue(this.CoerceDouble(pce.NewValue));
          else
            this.Cell.SetCellValue(pce.NewValue);
        }
        else
          this.Cell.SetCellValue(pce.NewValue);
        #endregion
      }
      catch (Exception ex)
      {
        throw ex;
      }
    }
  }
}
