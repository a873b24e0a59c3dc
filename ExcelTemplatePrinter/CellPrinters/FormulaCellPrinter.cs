/*
 * Turns a template cell into a spreadsheet formula when the sheet is printed. The constructor
 * parses the cell once. A cell that already holds a formula is wrapped in a FormulaExpression
 * built with the template's LoopCount, and any other cell is scanned for bracketed variable names.
 * PrintData then writes a formula back into the same cell. It uses either the formatted
 * FormulaExpression or the cell text with each variable replaced by its context value and the
 * first character removed. Printers of this kind are grouped under FormulaCellPrinterContainer.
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
  /// 公式型CellPrinter
  /// </summary>
  class FormulaCellPrinter : AbstractCellPrinter
  {
    /// <summary>
    /// 构造函数
    /// </summary>
    private FormulaCellPrinter() : base() { }

    /// <summary>
    /// 构造函数
    /// </summary>
    /// <param name="cell"></param>
    /// <param name="context"></param>
    public FormulaCellPrinter(ICell cell, ExcelTemplateContext context)
    {
      // The cell is stored before parsing because PrintData later reads and rewrites this same
      // cell.
      this.Cell = cell;
      this.Analysis(cell, context);
    }

    /// <summary>
    /// 分析Cell
    /// </summary>
    /// <param name="cell"></param>
    private void Analysis(ICell cell, ExcelTemplateContext context)
    {
      // Only one parsed form is kept: formulaExpression stays null unless the cell is a formula,
      // and PrintData branches on that null check.
      if (cell.CellType == CellType.Formula)
      {
        this.formulaExpression = new FormulaExpression(cell.CellFormula, context.ExcelTemplateInfo.LoopCount);
      }
      else
      {
        string body = cell.ToString() ?? string.Empty;//原始信息
        string printToken = string.Empty;//输出缓冲
        string token = string.Empty;//字符串
        int index = 0;//索引

        //分析body
        while (index < body.Length)
        {
          // Each character is a one-character token, and '[' discards whatever was buffered, so
          // for "=A[x]+[y]" the list gets x and y while "=A" and "+" are dropped.
          token = body[index++].ToString();
          switch (token.ToLower().Trim())
          {
            case "[":
              token = string.Empty;//清空
              printToken = token;
              break;
            case "]":
              // An empty pair "[]" adds nothing, and the ']' itself is never kept in the buffer.
              if (!string.IsNullOrEmpty(printToken))
              {
                this.variableExpressionList.Add(new VariableExpression(printToken));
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
    }

    /// <summary>
    /// Cell类型
    /// </summary>
    public override Type ContainerType
    {
      get
      {
        return typeof(FormulaCellPrinterContainer);
      }
    }

    /// <summary>
    /// 变量列表
    /// </summary>
    private List<VariableExpression> variableExpressionList = new List<VariableExpression>();
    /// <summary>
    /// 公式表达式
    /// </summary>
    private FormulaExpression formulaExpression = null;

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
        if (this.formulaExpression != null)
        {
          //使用原公式进行计算
          this.Cell.SetCellFormula(this.formulaExpression.GetFormatExpression());
        }
        else
        {
          //变量替换进行计算
          try
          {
            string body = this.Cell.ToString().Trim();//原始信息
            foreach (VariableExpression varExpression in this.variableExpressionList)
            {
              // Every occurrence of the expression's formatted text is replaced by the value the
              // context returns for its variable name.
              body = body.Replace(varExpression.GetFormatExpression(), context.GetVariableValue(varExpression.VariableName));
            }
            // Drops the first character, the leading '=' of the template text, because
            // SetCellFormula takes the formula without it; for "=1+2" (length 4), Substring(1, 3)
            // gives "1+2".
            this.Cell.SetCellFormula(body.Substring("=".Length, (body.Length - 1)));
          }
          catch (Exception ex)
          {
            throw ex;
          }
        }
      }
      catch (Exception ex)
      {
        throw ex;
      }
    }
  }
}
