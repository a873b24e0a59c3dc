// Stand-in for the SqlSugar ORM: entity queries, inserts, updates and deletes. A table is named
// after the class, columns after the properties; properties without a column are left out.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace SqlSugar
{
    public class QueryableProvider<T> where T : class, new()
    {
        private readonly SqlSugarClient m_client;
        private readonly SqlBuilder m_builder;
        private readonly List<string> m_where = new List<string>();
        private readonly List<string> m_orders = new List<string>();

        internal QueryableProvider(SqlSugarClient client)
        {
            m_client = client;
            m_builder = new SqlBuilder(client, "w");
        }

        public QueryableProvider<T> Where(Expression<Func<T, bool>> expression)
        {
            m_where.Add(m_builder.Condition(expression.Body));
            return this;
        }

        public QueryableProvider<T> OrderBy(Expression<Func<T, object>> expression, OrderByType type = OrderByType.Asc)
        {
            // The order is always ascending and the type argument is ignored, whereas SqlSugar
            // sorts descending for OrderByType.Desc.
            m_orders.Add(m_builder.Column(expression.Body) + " asc");
            return this;
        }

        public List<T> ToList()
        {
            return Query(null);
        }

        /// <summary>
        /// The first row, or null when none match.
        /// </summary>
        public T First()
        {
            return Query(1).FirstOrDefault();
        }

        private List<T> Query(int? top)
        {
            // The table is always named after the class. SqlSugar would use a SugarTable
            // attribute's name or a mapping table instead.
            string sql = "select " + (top.HasValue && m_client.IsSqlServer ? "top " + top + " " : "") + "* from " + m_client.Quote(typeof(T).Name)
                + (m_where.Count > 0 ? " where " + string.Join(" and ", m_where) : "")
                + (m_orders.Count > 0 ? " order by " + string.Join(", ", m_orders) : "")
                + (top.HasValue && !m_client.IsSqlServer ? " limit " + top : "");
            return m_client.Ado.SqlQuery<T>(sql, m_builder.Parameters);
        }
    }

    public class InsertableProvider<T> where T : class, new()
    {
        private readonly SqlSugarClient m_client;
        private readonly List<T> m_entities;

        internal InsertableProvider(SqlSugarClient client, List<T> entities)
        {
            m_client = client;
            m_entities = entities;
        }

        public int ExecuteCommand()
        {
            TableSchema schema = m_client.GetSchema(typeof(T));
            return m_entities.Sum(x => m_client.Ado.ExecuteCommand(InsertSql(schema, x, out List<SugarParameter> parameters), parameters));
        }

        /// <summary>
        /// Inserts the entity and gives the identity the database assigned to it.
        /// </summary>
        public int ExecuteReturnIdentity()
        {
            TableSchema schema = m_client.GetSchema(typeof(T));
            string sql = InsertSql(schema, m_entities.Single(), out List<SugarParameter> parameters)
                + (m_client.IsSqlServer ? "; select SCOPE_IDENTITY();" : "; select last_insert_rowid();");
            object identity = m_client.Ado.GetScalar(sql, parameters);
            return identity is DBNull ? 0 : Convert.ToInt32(identity);
        }

        private string InsertSql(TableSchema schema, T entity, out List<SugarParameter> parameters)
        {
            List<PropertyInfo> properties = SqlBuilder.ColumnProperties(typeof(T), schema.Columns.Where(c => c != schema.Identity));
            parameters = properties.Select((p, i) => new SugarParameter("@c" + i, p.GetValue(entity))).ToList();
            if (properties.Count == 0)
                return "insert into " + m_client.Quote(schema.Name) + " default values";
            return "insert into " + m_client.Quote(schema.Name) + " (" + string.Join(", ", properties.Select(p => m_client.Quote(p.Name)))
                + ") values (" + string.Join(", ", parameters.Select(p => p.ParameterName)) + ")";
        }
    }

    public class UpdateableProvider<T> where T : class, new()
    {
        private readonly SqlSugarClient m_client;
        private readonly List<T> m_entities;
        private List<string> m_updateColumns;
        private List<string> m_whereColumns;
        private Func<string, bool> m_ignore = x => false;

        internal UpdateableProvider(SqlSugarClient client, List<T> entities)
        {
            m_client = client;
            m_entities = entities;
        }

        /// <summary>
        /// Only these columns are written, e.g. it => new { it.IsUsed }.
        /// </summary>
        public UpdateableProvider<T> UpdateColumns(Expression<Func<T, object>> columns)
        {
            m_updateColumns = SqlBuilder.MemberNames(columns.Body);
            return this;
        }

        /// <summary>
        /// Columns named so are not written, e.g. it => it == "IsAutoField".
        /// </summary>
        public UpdateableProvider<T> IgnoreColumns(Expression<Func<string, bool>> columns)
        {
            m_ignore = columns.Compile();
            return this;
        }

        /// <summary>
        /// Rows are found by these columns instead of the primary key.
        /// </summary>
        public UpdateableProvider<T> WhereColumns(Expression<Func<T, object>> columns)
        {
            m_whereColumns = SqlBuilder.MemberNames(columns.Body);
            return this;
        }

        public int ExecuteCommand()
        {
            TableSchema schema = m_client.GetSchema(typeof(T));
            List<string> keys = m_whereColumns ?? schema.KeysOrThrow();
            IEnumerable<string> columns = (m_updateColumns ?? schema.Columns.Where(c => c != schema.Identity && !keys.Contains(c, StringComparer.OrdinalIgnoreCase)))
                .Where(c => !m_ignore(c));
            List<PropertyInfo> setProperties = SqlBuilder.ColumnProperties(typeof(T), schema.Columns.Intersect(columns, StringComparer.OrdinalIgnoreCase));
            List<PropertyInfo> whereProperties = SqlBuilder.ColumnProperties(typeof(T), keys);
            int count = 0;
            foreach (T entity in m_entities)
            {
                List<SugarParameter> parameters = new List<SugarParameter>();
                string set = string.Join(", ", setProperties.Select((p, i) => Assign(p, "@s" + i, entity, parameters)));
                string where = string.Join(" and ", whereProperties.Select((p, i) => Assign(p, "@k" + i, entity, parameters)));
                count += m_client.Ado.ExecuteCommand("update " + m_client.Quote(schema.Name) + " set " + set + " where " + where, parameters);
            }
            return count;
        }

        private string Assign(PropertyInfo property, string name, T entity, List<SugarParameter> parameters)
        {
            parameters.Add(new SugarParameter(name, property.GetValue(entity)));
            return m_client.Quote(property.Name) + " = " + name;
        }
    }

    public class DeleteableProvider<T> where T : class, new()
    {
        private readonly SqlSugarClient m_client;
        private readonly SqlBuilder m_builder;
        private readonly List<string> m_where = new List<string>();

        internal DeleteableProvider(SqlSugarClient client)
        {
            m_client = client;
            m_builder = new SqlBuilder(client, "d");
        }

        /// <summary>
        /// Rows whose primary key is one of these values.
        /// </summary>
        public DeleteableProvider<T> In<PkType>(params PkType[] primaryKeyValues)
        {
            string key = m_client.Quote(m_client.GetSchema(typeof(T)).KeysOrThrow().Single());
            m_where.Add(primaryKeyValues.Length == 0 ? "1 = 0" : key + " in (" + string.Join(", ", primaryKeyValues.Select(v => m_builder.Parameter(v))) + ")");
            return this;
        }

        public DeleteableProvider<T> Where(Expression<Func<T, bool>> expression)
        {
            m_where.Add(m_builder.Condition(expression.Body));
            return this;
        }

        internal DeleteableProvider<T> ByEntity(T entity)
        {
            foreach (PropertyInfo property in SqlBuilder.ColumnProperties(typeof(T), m_client.GetSchema(typeof(T)).KeysOrThrow()))
                m_where.Add(m_client.Quote(property.Name) + " = " + m_builder.Parameter(property.GetValue(entity)));
            return this;
        }

        public int ExecuteCommand()
        {
            return m_client.Ado.ExecuteCommand("delete from " + m_client.Quote(typeof(T).Name) + " where " + string.Join(" and ", m_where), m_builder.Parameters);
        }
    }

    public class SimpleClient<T> where T : class, new()
    {
        private readonly SqlSugarClient m_client;

        internal SimpleClient(SqlSugarClient client)
        {
            m_client = client;
        }

        public bool DeleteById(object id)
        {
            return m_client.Deleteable<T>().In(id).ExecuteCommand() > 0;
        }
    }

    /// <summary>
    /// Turns the lambdas the callers write into SQL with parameters.
    /// </summary>
    internal class SqlBuilder
    {
        private static readonly Dictionary<ExpressionType, string> m_s_operators = new Dictionary<ExpressionType, string>
        {
            { ExpressionType.Equal, "=" }, { ExpressionType.NotEqual, "<>" }, { ExpressionType.LessThan, "<" },
            { ExpressionType.GreaterThan, ">" }, { ExpressionType.LessThanOrEqual, "<=" }, { ExpressionType.GreaterThanOrEqual, ">=" }
        };

        private readonly SqlSugarClient m_client;
        private readonly string m_prefix;

        public SqlBuilder(SqlSugarClient client, string prefix)
        {
            m_client = client;
            m_prefix = prefix;
        }

        public List<SugarParameter> Parameters { get; } = new List<SugarParameter>();

        public string Parameter(object value)
        {
            SugarParameter parameter = new SugarParameter("@" + m_prefix + Parameters.Count, value);
            Parameters.Add(parameter);
            return parameter.ParameterName;
        }

        /// <summary>
        /// ==, !=, &lt;, &gt;, &lt;=, &gt;=, &amp;&amp;, || and .Equals(..), between columns and values.
        /// </summary>
        public string Condition(Expression expression)
        {
            expression = StripConvert(expression);
            BinaryExpression binary = expression as BinaryExpression;
            MethodCallExpression call = expression as MethodCallExpression;
            if (binary != null && (binary.NodeType == ExpressionType.AndAlso || binary.NodeType == ExpressionType.OrElse))
                return "(" + Condition(binary.Left) + (binary.NodeType == ExpressionType.AndAlso ? " and " : " or ") + Condition(binary.Right) + ")";
            if (binary != null && m_s_operators.ContainsKey(binary.NodeType))
                return Compare(binary.Left, m_s_operators[binary.NodeType], binary.Right);
            if (call != null && call.Method.Name == "Equals")
                return Compare(call.Object, "=", call.Arguments[0]);
            // Only comparisons, and/or and Equals are translated. SqlSugar also turns calls such
            // as a string Contains or StartsWith into LIKE, which throw here.
            throw new NotSupportedException("不支持的条件：" + expression);
        }

        public string Column(Expression expression)
        {
            expression = StripConvert(expression);
            if (!IsColumn(expression))
                throw new NotSupportedException("不是列：" + expression);
            return m_client.Quote(((MemberExpression)expression).Member.Name);
        }

        private string Compare(Expression left, string op, Expression right)
        {
            string leftSql = Operand(left), rightSql = Operand(right);
            if (rightSql == null || leftSql == null)
            {
                string other = rightSql ?? leftSql ?? "null";
                return other + (op == "=" ? " is null" : op == "<>" ? " is not null" : " " + op + " null");
            }
            return leftSql + " " + op + " " + rightSql;
        }

        /// <summary>
        /// A column of the lambda's parameter, or a parameter holding the value; null for a null value.
        /// </summary>
        private string Operand(Expression expression)
        {
            if (IsColumn(StripConvert(expression)))
                return Column(expression);
            object value = Expression.Lambda<Func<object>>(Expression.Convert(expression, typeof(object))).Compile(true)();
            return value == null ? null : Parameter(value);
        }

        private static bool IsColumn(Expression expression)
        {
            MemberExpression member = expression as MemberExpression;
            return member != null && member.Expression is ParameterExpression;
        }

        private static Expression StripConvert(Expression expression)
        {
            while (expression.NodeType == ExpressionType.Convert || expression.NodeType == ExpressionType.ConvertChecked)
                expression = ((UnaryExpression)expression).Operand;
            return expression;
        }

        /// <summary>
        /// The entity's properties read by new { it.A, B = it.B } or a single it.A.
        /// </summary>
        public static List<string> MemberNames(Expression expression)
        {
            expression = StripConvert(expression);
            NewExpression created = expression as NewExpression;
            IEnumerable<Expression> members = created != null ? created.Arguments : (IEnumerable<Expression>)new[] { expression };
            return members.Select(x => ((MemberExpression)StripConvert(x)).Member.Name).ToList();
        }

        /// <summary>
        /// The entity's properties for these columns, in column order; columns without a property are left out.
        /// </summary>
        public static List<PropertyInfo> ColumnProperties(Type type, IEnumerable<string> columns)
        {
            // A column is matched to a property by name alone. Unlike SqlSugar, a SugarColumn
            // attribute that renames or ignores a property has no effect.
            return columns.Select(c => type.GetProperty(c, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase))
                .Where(p => p != null && p.CanRead).ToList();
        }
    }
}
