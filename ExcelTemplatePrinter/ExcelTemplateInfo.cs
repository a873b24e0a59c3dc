/*
 * Describes one template to print: the sheet it fills, the name the finished sheet gets, the data
 * source, how many rows repeat, and named variables. A positive loop count leaves the reader for
 * row-by-row printing, while zero or less reads only the first row at once into lower-case keyed
 * values that ExcelTemplateContext looks up. With CopyTemplate set, the printer may clone the
 * sheet and call ResetTemplateName to give this info a numbered copy.
 */
using System;
using System.Linq;

using System.Data;
using System.Collections;

namespace ExcelTemplatePrinter
{
    public class ExcelTemplateInfo
    {
        private IDataReader _dataReader;
        private string _templateName = string.Empty;
        private string _alias = string.Empty;
        private int _loopCount = 0;

        private Hashtable _variables = null;
        private Hashtable _dataVariables = null;

        private bool _copyTemplate = false;

        public ExcelTemplateInfo(string templateName, string alias,
            IDataReader dataReader, int loopCount)
            : this()
        {
            // Checks the loop count, then the name, then that a given reader is still open; a null
            // reader is accepted. An empty alias falls back to the template name.
            if (loopCount > ExcelTemplateContext.LOOP_MAXCOUNT)
                throw new Exception(string.Concat("循环体数据大于", ExcelTemplateContext.LOOP_MAXCOUNT, "，无法打印到Excel"));

            if (string.IsNullOrEmpty(templateName)) throw new Exception("模板名不能为空");

            if (dataReader != null && dataReader.IsClosed) throw new Exception("数据源已经关闭，无法打印到Excel");

            if (string.IsNullOrEmpty(alias)) alias = templateName;

            _templateName = templateName;
            _alias = alias;
            _dataReader = dataReader;
            _loopCount = loopCount;

            if (_loopCount <= 0)//读取数据库的一行数据
                SetDataVariables();
        }

        public ExcelTemplateInfo(string templateName, string alias,
            IDataReader dataReader, int loopCount,
            Hashtable variables)
            : this(templateName, alias, dataReader, loopCount)
        {
            // Set after the chained constructor has run; a null table is created empty when
            // Variables is first read.
            this._variables = variables;
        }

        /// <summary>
        /// Unlike the reader constructor, this checks the name before the loop count and turns each
        /// '/' in the alias into '_', so alias "a/b" becomes "a_b". A null table leaves DataReader
        /// null.
        /// </summary>
        public ExcelTemplateInfo(string templateName, string alias,
            DataTable table, int loopCount)
            : this()
        {
            if (string.IsNullOrEmpty(templateName)) throw new Exception("模板名不能为空");

            if (table != null)
            {
                _dataReader = table.CreateDataReader();
            }
            _loopCount = loopCount;
            if (_loopCount > ExcelTemplateContext.LOOP_MAXCOUNT)
                throw new Exception(string.Concat("循环体数据大于", ExcelTemplateContext.LOOP_MAXCOUNT, "，无法打印到Excel"));

            if (string.IsNullOrEmpty(alias)) alias = templateName;

            _templateName = templateName;
            _alias = alias.Replace('/','_');

            if (_loopCount <= 0)//读取数据库的一行数据
                SetDataVariables();
        }

        /// <summary>
        /// Takes the loop count from the row count, so a table with rows prints row by row, while
        /// an empty or null table gives 0 and a single-row read that finds nothing.
        /// </summary>
        public ExcelTemplateInfo(string templateName, string alias,
            DataTable table)
            : this(templateName, alias, table, table == null ? 0 : table.Rows.Count)
        {

        }

        public ExcelTemplateInfo(string templateName, string alias,
            DataTable table, int loopCount,
            Hashtable variables)
            : this(templateName, alias, table, loopCount)
        {
            this._variables = variables;
        }

        public ExcelTemplateInfo(string templateName, string alias,
            DataTable table,
            Hashtable variables)
            : this(templateName, alias, table, table == null ? 0 : table.Rows.Count, variables)
        {

        }

        private ExcelTemplateInfo()
        {
        }

        public string TemplateName
        {
            get { return _templateName; }
        }

        public string Alias
        {
            get { return _alias; }
        }

        public IDataReader DataReader
        {
            get { return _dataReader; }
        }

        public int LoopCount
        {
            get { return _loopCount; }
        }

        public Hashtable Variables
        {
            get
            {
                if (_variables == null)
                    _variables = new Hashtable();

                return _variables;
            }
        }

        internal Hashtable DataVariables
        {
            get
            {
                if (_dataVariables == null)
                    _dataVariables = new Hashtable();

                return _dataVariables;
            }
        }

        /// <summary>
        /// The printer copies only when two or more infos with this flag name the same sheet; a
        /// single flagged info prints into the original sheet.
        /// </summary>
        public bool CopyTemplate
        {
            get { return _copyTemplate; }
            set { _copyTemplate = value; }
        }

        internal void ResetTemplateName(string newTemplateName)
        {
            if (!CopyTemplate)
                throw new Exception("非复制模板无法调用ResetTemplateName方法！");

            // An alias that defaulted to the template name follows it, so the copy keeps its own name.
            if (_alias == _templateName) _alias = newTemplateName;
            _templateName = newTemplateName;
        }

        /// <summary>
        /// Reads one row: each column becomes an entry keyed by its lower-case name, DBNull becomes
        /// empty text, a DateTime column is reparsed and written in a fixed year-month-day form,
        /// and other values use ToString. Two columns whose names differ only in case make
        /// Hashtable.Add throw.
        /// </summary>
        private void SetDataVariables()
        {
            if (_dataReader == null)
                return;

            while (_dataReader.Read())
            {
                for (int index = 0; index < _dataReader.FieldCount; index++)
                {
                    if (_dataReader.IsDBNull(index))
                        this.DataVariables.Add(_dataReader.GetName(index).ToLower(), string.Empty);
                    else
                        this.DataVariables.Add(_dataReader.GetName(index).ToLower(), (_dataReader.GetFieldType(index).Name.Equals("DateTime")
                            ? DateTime.Parse(_dataReader.GetValue(index).ToString()).ToString("yyyy年MM月dd日") : _dataReader.GetValue(index).ToString()));

                }

                break;
            }
        }
    }
}
