/*
 * Fills a cell whose text contains '[name]' variables with values from the context. The
 * constructor scans the text once and keeps one VariableExpression per bracketed name. PrintData
 * reads the cell text, replaces each expression with the context value, and raises PrintingCell so
 * a handler can change the result. It then writes the final text as a string cell value.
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
  /// 变量型CellPrinter
  /// </summary>
  class VariableleCellPrinter : AbstractCellPrinter
  {
    /// <summary>
    /// Cell类型
    /// </summary>
    public override Type ContainerType
    {
      get
      {
        return typeof(VariableCellPrinterContainer);
      }
    }


    /// <summary>
    /// 变量列表
    /// </summary>
    private List<VariableExpression> variableExpressionList = new List<VariableExpression>();


    /// <summary>
    /// 构造函数
    /// </summary>
    private VariableleCellPrinter() : base() { }

    /// <summary>
    /// 构造函数
    /// </summary>
    /// <param name="cell"></param>
    /// <param name="context"></param>
    public VariableleCellPrinter(ICell cell, ExcelTemplateContext context)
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
      // A '[' drops any buffered characters and a ']' with an empty buffer does nothing, so "Dear
      // [Name]," yields only Name and the text outside brackets is never collected.
      string body = cell.ToString() ?? string.Empty;//原始信息
      string printToken = string.Empty;//输出缓冲
      string token = string.Empty;//字符串
      int index = 0;//索引
      while (index < body.Length)
      {
        token = body[index++].ToString();
        switch (token.ToLower().Trim())
        {
          case "["://开始标识
            token = string.Empty;//清空
            printToken = token;
            break;
          case "]"://结束标识
            if (!string.IsNullOrEmpty(printToken))
            {
              this.variableExpressionList.Add(new VariableExpression(printToken));
              token = string.Empty;//清空
              printToken = token;
            }
            break;
          default: //常规字符串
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
        // The text is taken from the live cell at print time and trimmed, and the replacements are
        // made in that text.
        string body = this.Cell.ToString().Trim();//原始信息
        //变量替换
        foreach (VariableExpression varExpression in this.variableExpressionList)
        {
          body = body.Replace(varExpression.GetFormatExpression(), context.GetVariableValue(varExpression.VariableName));
        }
        #region 触发单元格打印事件
        //打印Cell事件
        PrintingCellEventArgs pce = new PrintingCellEventArgs(body);
        // The value is always written as text, even when it looks like a number.
        this.OnPrintingCell(pce);
        //Cell赋值          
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
