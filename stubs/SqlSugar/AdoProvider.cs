// Stand-in for the SqlSugar ORM: raw SQL, transactions, and rows mapped to objects by column name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace SqlSugar
{
    public class AdoProvider
    {
        private readonly SqlSugarClient m_client;
        private DbConnection m_tranConnection;
        private DbTransaction m_transaction;

        internal AdoProvider(SqlSugarClient client)
        {
            m_client = client;
        }

        /// <summary>
        /// Holds one connection until CommitTran or RollbackTran; every call in between uses it.
        /// </summary>
        public void BeginTran()
        {
            m_tranConnection = m_client.CreateConnection();
            m_tranConnection.Open();
            m_transaction = m_tranConnection.BeginTransaction();
        }

        public void CommitTran()
        {
            if (m_transaction != null) m_transaction.Commit();
            EndTran();
        }

        /// <summary>
        /// Without an open transaction this does nothing.
        /// </summary>
        public void RollbackTran()
        {
            if (m_transaction != null) m_transaction.Rollback();
            EndTran();
        }

        /// <summary>
        /// parameters: an object whose properties name the values, a SugarParameter, or a
        /// collection of SugarParameter.
        /// </summary>
        public int ExecuteCommand(string sql, object parameters = null)
        {
            return Run(sql, parameters, c => c.ExecuteNonQuery());
        }

        public object GetScalar(string sql, object parameters = null)
        {
            return Run(sql, parameters, c => c.ExecuteScalar());
        }

        public DataTable GetDataTable(string sql, object parameters = null)
        {
            return Run(sql, parameters, c =>
            {
                using (DbDataReader reader = c.ExecuteReader())
                    return ReadTable(reader);
            });
        }

        public List<T> SqlQuery<T>(string sql, object parameters = null) where T : new()
        {
            return ToList<T>(GetDataTable(sql, parameters));
        }

        internal T Run<T>(string sql, object parameters, Func<DbCommand, T> action)
        {
            DbConnection connection = m_tranConnection ?? m_client.CreateConnection();
            try
            {
                if (connection.State != ConnectionState.Open) connection.Open();
                using (DbCommand command = connection.CreateCommand())
                {
                    command.CommandText = sql;
                    command.Transaction = m_transaction;
                    foreach (SugarParameter parameter in ToParameters(parameters))
                    {
                        DbParameter dbParameter = command.CreateParameter();
                        dbParameter.ParameterName = parameter.ParameterName;
                        dbParameter.Value = ToDbValue(parameter.Value);
                        command.Parameters.Add(dbParameter);
                    }
                    return action(command);
                }
            }
            finally
            {
                if (m_tranConnection == null) connection.Dispose();
            }
        }

        private void EndTran()
        {
            if (m_tranConnection != null) m_tranConnection.Dispose();
            m_transaction = null;
            m_tranConnection = null;
        }

        private static IEnumerable<SugarParameter> ToParameters(object parameters)
        {
            if (parameters == null) return Enumerable.Empty<SugarParameter>();
            if (parameters is SugarParameter) return new[] { (SugarParameter)parameters };
            // SqlSugar also takes a Dictionary<string, object> of values. Here a dictionary goes
            // down the collection branch, and the cast to SugarParameter throws.
            if (parameters is IEnumerable) return ((IEnumerable)parameters).Cast<SugarParameter>();
            return parameters.GetType().GetProperties().Select(p => new SugarParameter(p.Name, p.GetValue(parameters)));
        }

        private object ToDbValue(object value)
        {
            if (value == null) return DBNull.Value;
            // Microsoft.Data.Sqlite would store decimals as text.
            if (value is decimal && !m_client.IsSqlServer) return Convert.ToDouble(value);
            return value;
        }

        /// <summary>
        /// Each column takes the type its values share, or object when they differ or are all null.
        /// </summary>
        private static DataTable ReadTable(DbDataReader reader)
        {
            List<object[]> rows = new List<object[]>();
            while (reader.Read())
            {
                object[] values = new object[reader.FieldCount];
                reader.GetValues(values);
                rows.Add(values);
            }
            DataTable table = new DataTable();
            for (int i = 0; i < reader.FieldCount; i++)
            {
                List<Type> types = rows.Select(r => r[i]).Where(v => !(v is DBNull)).Select(v => v.GetType()).Distinct().ToList();
                string name = reader.GetName(i);
                // Repeated names get a suffix, as a data adapter does.
                for (int n = 1; table.Columns.Contains(name); n++) name = reader.GetName(i) + n;
                table.Columns.Add(name, types.Count == 1 ? types[0] : typeof(object));
            }
            foreach (object[] row in rows) table.Rows.Add(row);
            return table;
        }

        internal static List<T> ToList<T>(DataTable table) where T : new()
        {
            // Columns map to properties by name only, ignoring case. SqlSugar also honours a
            // SugarColumn attribute's ColumnName and IsIgnore, which this stub does not read.
            List<PropertyInfo> properties = table.Columns.Cast<DataColumn>()
                .Select(c => typeof(T).GetProperty(c.ColumnName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase))
                .ToList();
            List<T> list = new List<T>();
            foreach (DataRow row in table.Rows)
            {
                T item = new T();
                for (int i = 0; i < properties.Count; i++)
                {
                    if (properties[i] != null && properties[i].CanWrite)
                        properties[i].SetValue(item, ChangeType(row[i], properties[i].PropertyType));
                }
                list.Add(item);
            }
            return list;
        }

        /// <summary>
        /// Converts a column value to a property's type: null and empty text become null (or the
        /// type's default), text is parsed, numbers are converted.
        /// </summary>
        internal static object ChangeType(object value, Type type)
        {
            Type target = Nullable.GetUnderlyingType(type) ?? type;
            bool isEmpty = value == null || value is DBNull || (target != typeof(string) && value is string && ((string)value).Trim() == "");
            if (isEmpty) return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
            if (target.IsInstanceOfType(value)) return value;
            if (target == typeof(string)) return Convert.ToString(value, CultureInfo.InvariantCulture);
            if (target == typeof(DateTime) && value is string) return DateTime.Parse((string)value, CultureInfo.InvariantCulture);
            return Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
        }
    }
}
