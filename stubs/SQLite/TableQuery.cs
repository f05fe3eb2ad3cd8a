// Stand-in for the sqlite-net library the app used (a customised fork the registry does not serve):
// LINQ-like queries over one table, turned into SQL with the values as parameters.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;

namespace SQLite
{
    public class TableQuery<T> : IEnumerable<T>
    {
        private readonly SQLiteConnection _connection;
        private Expression _where;
        private List<(LambdaExpression Key, bool Ascending)> _orderBy = new List<(LambdaExpression, bool)>();
        private int? _limit;
        private int? _offset;

        public TableQuery(SQLiteConnection connection)
        {
            _connection = connection;
            Table = connection.GetMapping(typeof(T));
        }

        public SQLiteConnection Connection => _connection;
        public TableMapping Table { get; }

        public TableQuery<T> Where(Expression<Func<T, bool>> predicate)
        {
            var query = Clone();
            query._where = _where == null ? predicate.Body : Expression.AndAlso(_where, predicate.Body);
            return query;
        }

        public TableQuery<T> OrderBy<TKey>(Expression<Func<T, TKey>> key) => Order(key, true, true);
        public TableQuery<T> OrderByDescending<TKey>(Expression<Func<T, TKey>> key) => Order(key, false, true);
        public TableQuery<T> ThenBy<TKey>(Expression<Func<T, TKey>> key) => Order(key, true, false);
        public TableQuery<T> ThenByDescending<TKey>(Expression<Func<T, TKey>> key) => Order(key, false, false);

        public TableQuery<T> Take(int count)
        {
            var query = Clone();
            query._limit = count;
            return query;
        }

        public TableQuery<T> Skip(int count)
        {
            var query = Clone();
            query._offset = count;
            return query;
        }

        public int Count()
        {
            var args = new List<object>();
            return _connection.ExecuteScalar<int>("select count(*) from (" + Sql(args) + ")", args.ToArray());
        }

        public int Count(Expression<Func<T, bool>> predicate) => Where(predicate).Count();

        public bool Any() => Take(1).ToList().Count > 0;

        public T First()
        {
            var rows = Take(1).ToList();
            return rows.Count > 0 ? rows[0] : throw new InvalidOperationException("Sequence contains no elements");
        }

        public T First(Expression<Func<T, bool>> predicate) => Where(predicate).First();

        public T FirstOrDefault() => Take(1).ToList().FirstOrDefault();

        public T FirstOrDefault(Expression<Func<T, bool>> predicate) => Where(predicate).FirstOrDefault();

        /// <summary>Deletes the rows the Where clauses select; returns how many.</summary>
        public int Delete()
        {
            if (_limit != null || _offset != null)
            {
                throw new NotSupportedException("Delete with Take/Skip");
            }

            var args = new List<object>();
            var sql = "delete from " + SQLiteConnection.Quote(Table.TableName);
            // Without a Where every row is deleted, where sqlite-net's Delete throws
            // InvalidOperationException; Take or Skip give NotSupportedException here instead of
            // sqlite-net's InvalidOperationException.
            if (_where != null)
            {
                sql += " where " + Translate(_where, args);
            }

            return _connection.Execute(sql, args.ToArray());
        }

        public List<T> ToList()
        {
            var args = new List<object>();
            return _connection.Query<T>(Sql(args), args.ToArray());
        }

        public IEnumerator<T> GetEnumerator() => ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        private TableQuery<T> Clone()
        {
            var query = (TableQuery<T>)MemberwiseClone();
            query._orderBy = new List<(LambdaExpression, bool)>(_orderBy);
            return query;
        }

        private TableQuery<T> Order(LambdaExpression key, bool ascending, bool first)
        {
            var query = Clone();
            if (first)
            {
                // OrderBy and OrderByDescending drop earlier keys here; in sqlite-net they append
                // to them just as ThenBy does.
                query._orderBy.Clear();
            }

            query._orderBy.Add((key, ascending));
            return query;
        }

        private string Sql(List<object> args)
        {
            var sql = new StringBuilder("select * from ").Append(SQLiteConnection.Quote(Table.TableName));
            if (_where != null)
            {
                sql.Append(" where ").Append(Translate(_where, args));
            }

            if (_orderBy.Count > 0)
            {
                sql.Append(" order by ").Append(string.Join(", ", _orderBy.Select(o => Translate(o.Key.Body, args) + (o.Ascending ? "" : " desc"))));
            }

            if (_limit != null || _offset != null)
            {
                sql.Append(" limit ?");
                args.Add(_limit ?? -1);
            }

            if (_offset != null)
            {
                sql.Append(" offset ?");
                args.Add(_offset.Value);
            }

            return sql.ToString();
        }

        private string Translate(Expression expression, List<object> args)
        {
            if (!UsesParameter(expression))
            {
                var value = Evaluate(expression);
                if (value == null)
                {
                    return "null";
                }

                args.Add(value);
                return "?";
            }

            switch (expression)
            {
                case BinaryExpression binary:
                    var equal = binary.NodeType == ExpressionType.Equal;
                    if (equal || binary.NodeType == ExpressionType.NotEqual)
                    {
                        // A comparison with null becomes "is [not] null".
                        var other = IsNull(binary.Right) ? binary.Left : IsNull(binary.Left) ? binary.Right : null;
                        if (other != null)
                        {
                            return "(" + Translate(other, args) + (equal ? " is null)" : " is not null)");
                        }
                    }

                    return "(" + Translate(binary.Left, args) + " " + Operator(binary.NodeType) + " " + Translate(binary.Right, args) + ")";
                case UnaryExpression unary when unary.NodeType == ExpressionType.Not:
                    return "not (" + Translate(unary.Operand, args) + ")";
                case UnaryExpression unary when unary.NodeType == ExpressionType.Convert || unary.NodeType == ExpressionType.ConvertChecked:
                    return Translate(unary.Operand, args);
                case MemberExpression member when member.Expression is ParameterExpression:
                    var column = Table.FindColumnWithPropertyName(member.Member.Name)
                        ?? throw new NotSupportedException(member.Member.Name + " is not a column of " + Table.TableName);
                    return SQLiteConnection.Quote(column.Name);
            }

            // Method calls on columns, such as string Contains, StartsWith, EndsWith or ToLower,
            // end here as NotSupportedException, though sqlite-net turns them into SQL.
            throw new NotSupportedException("Cannot translate " + expression + " to SQL");
        }

        private static string Operator(ExpressionType type)
        {
            switch (type)
            {
                case ExpressionType.Equal: return "=";
                case ExpressionType.NotEqual: return "<>";
                case ExpressionType.LessThan: return "<";
                case ExpressionType.LessThanOrEqual: return "<=";
                case ExpressionType.GreaterThan: return ">";
                case ExpressionType.GreaterThanOrEqual: return ">=";
                case ExpressionType.AndAlso: return "and";
                case ExpressionType.OrElse: return "or";
                case ExpressionType.And: return "&";
                case ExpressionType.Or: return "|";
                default: throw new NotSupportedException("Cannot translate the operator " + type + " to SQL");
            }
        }

        private static bool IsNull(Expression expression) => !UsesParameter(expression) && Evaluate(expression) == null;

        private static bool UsesParameter(Expression expression)
        {
            var finder = new ParameterFinder();
            finder.Visit(expression);
            return finder.Found;
        }

        /// <summary>The value of an expression that does not use the lambda's parameter (constants, captured variables).</summary>
        private static object Evaluate(Expression expression)
        {
            switch (expression)
            {
                case ConstantExpression constant:
                    return constant.Value;
                case MemberExpression member when member.Member is FieldInfo field:
                    return field.GetValue(member.Expression == null ? null : Evaluate(member.Expression));
                case MemberExpression member when member.Member is PropertyInfo property:
                    return property.GetValue(member.Expression == null ? null : Evaluate(member.Expression));
                case UnaryExpression unary when unary.NodeType == ExpressionType.Convert && (unary.Type.IsAssignableFrom(unary.Operand.Type)
                        || Nullable.GetUnderlyingType(unary.Type) == unary.Operand.Type || unary.Operand.Type.IsEnum || unary.Type.IsEnum):
                    // Widening, nullable and enum conversions keep the value (enums are stored as integers).
                    return Evaluate(unary.Operand);
            }

            return Expression.Lambda(expression).Compile().DynamicInvoke();
        }

        private sealed class ParameterFinder : ExpressionVisitor
        {
            public bool Found { get; private set; }

            protected override Expression VisitParameter(ParameterExpression node)
            {
                Found = true;
                return node;
            }
        }
    }
}
