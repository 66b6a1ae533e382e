// Stands in for SQLite.Net-PCL's SQLite.Net.Async.AsyncTableQuery<T>: a select on T's table, filtered by
// "property == value" conditions, read through sqlite-net-pcl on the connection's worker.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;

namespace SQLite.Net.Async
{
    public class AsyncTableQuery<T>
    {
        private readonly SQLiteAsyncConnection _conn;
        private readonly List<Expression> _conditions;

        internal AsyncTableQuery(SQLiteAsyncConnection conn, List<Expression> conditions)
        {
            _conn = conn;
            _conditions = conditions;
        }

        public AsyncTableQuery<T> Where(Expression<Func<T, bool>> predicate)
        {
            return new AsyncTableQuery<T>(_conn, new List<Expression>(_conditions) { predicate.Body });
        }

        public Task<List<T>> ToListAsync(CancellationToken ct)
        {
            return Select("", ct);
        }

        public async Task<T> FirstOrDefaultAsync(CancellationToken ct)
        {
            return (await Select(" limit 1", ct)).FirstOrDefault();
        }

        private Task<List<T>> Select(string tail, CancellationToken ct)
        {
            return _conn.Run(c =>
            {
                var map = c.Map(typeof(T));
                var args = new List<object>();
                var sql = "select * from \"" + map.TableName + "\"";
                if (_conditions.Count > 0)
                    sql += " where " + string.Join(" and ", _conditions.Select(e => Sql(e, map, args)));
                return c.Query(map, sql + tail, args.ToArray()).Cast<T>().ToList();
            }, ct);
        }

        // Only "x.Property == value", the condition GemDB writes.
        private static string Sql(Expression e, SQLite.TableMapping map, List<object> args)
        {
            // Any condition other than "member == value" throws NotSupportedException in this
            // stub, whereas SQLite.Net-PCL's query also translates other comparisons and && or ||
            // conditions.
            if (e.NodeType != ExpressionType.Equal)
                throw new NotSupportedException("Where: " + e);
            var b = (BinaryExpression)e;
            var left = b.Left.NodeType == ExpressionType.Convert ? ((UnaryExpression)b.Left).Operand : b.Left;
            var column = map.FindColumnWithPropertyName(((MemberExpression)left).Member.Name);
            args.Add(Expression.Lambda<Func<object>>(Expression.Convert(b.Right, typeof(object))).Compile()());
            return "\"" + column.Name + "\" = ?";
        }
    }
}
