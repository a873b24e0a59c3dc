/*
 * Bundles what a cell printer needs while filling one sheet: the workbook, the sheet, the
 * template's data and the caller's global variables. ExcelTemplatePrinter builds one per printed
 * sheet, and PrinterFactory passes it into each printer it creates. GetVariableValue resolves a
 * name against three tables in a fixed order and always returns text.
 */
using System;
using System.Linq;

using NPOI.SS.UserModel;
using NPOI.HSSF.UserModel;
using System.Collections;

namespace ExcelTemplatePrinter
{
    /// <summary>
    /// 打印模板时的上下文对象
    /// </summary>
    public class ExcelTemplateContext
    {
        /// <summary>
        /// 打印行的最大限度
        /// </summary>
        internal const int LOOP_MAXCOUNT = 65000;

        private IWorkbook _workbook = null;

        private ISheet _sheet = null;

        private ExcelTemplateInfo _excelTemplateInfo = null;

        private Hashtable _globalVariables=null;

        /// <summary>
        /// 创建ExcelTemplateContext的实例
        /// </summary>
        /// <param name="workbook">Workbook</param>
        /// <param name="sheet">sheet</param>
        /// <param name="excelDataInfo">excelDataInfo</param>
        /// <param name="globalVariables">全局变量</param>
        [CLSCompliant(false)]
        public ExcelTemplateContext( IWorkbook workbook, ISheet sheet, ExcelTemplateInfo excelDataInfo,
            Hashtable globalVariables)
        {
            // Workbook, sheet and template info must be non-null; global variables may be null and
            // are created empty on first read.
            if (workbook == null) throw new Exception("参数workbook不能为null");

            if (sheet == null) throw new Exception("参数sheet不能为null");

            if (excelDataInfo == null) throw new Exception("参数excelDataInfo不能为null");

            _workbook = workbook;
            _sheet = sheet;
            _excelTemplateInfo = excelDataInfo;
            _globalVariables = globalVariables;
        }

        /// <summary>
        /// Workbook
        /// </summary>
        [CLSCompliant(false)]
        public IWorkbook Workbook
        {
            get { return _workbook; }
        }

        /// <summary>
        /// Sheet
        /// </summary>
        [CLSCompliant(false)]
        public ISheet Sheet
        {
            get { return _sheet; }
        }

        /// <summary>
        /// excelDataInfo
        /// </summary>
        public ExcelTemplateInfo ExcelTemplateInfo
        {
            get { return _excelTemplateInfo; }
        }

        public Hashtable GlobalVariables
        {
            get
            {
                if (_globalVariables == null)
                    _globalVariables = new Hashtable();

                return _globalVariables;
            }
        }

        public string GetVariableValue(string variableName)
        {
            return GetVariableValue(variableName, string.Empty);
        }

        /// <summary>
        /// Looks first in the template's own Variables, then in the global variables, then in the
        /// values read from a single data row; the first table holding the key wins even if its
        /// value is null, which gives empty text. Data-row keys are lower-case, so a lookup of
        /// "Name" misses a column called Name there.
        /// </summary>
        public string GetVariableValue(string variableName,string defaultValue)
        {
            object obj = null;
                if (this.ExcelTemplateInfo.Variables.Contains(variableName))
                    obj = this.ExcelTemplateInfo.Variables[variableName];
                else if (GlobalVariables.ContainsKey(variableName))
                    obj = GlobalVariables[variableName];
                else if (this.ExcelTemplateInfo.DataVariables.ContainsKey(variableName))
                    obj = this.ExcelTemplateInfo.DataVariables[variableName];
                else
                    obj = defaultValue;

            // A null defaultValue also comes back as empty text.
            return obj == null ? string.Empty : obj.ToString();
        }

        private ExcelTemplateContext()
        {

        }
    }
}
