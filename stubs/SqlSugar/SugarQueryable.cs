// Stand-in for the SqlSugar ORM (not served by the package registry here): queries read rows with
// SQL and apply the lambdas to them in memory.
using System.Linq.Expressions;
using System.Reflection;

namespace SqlSugar
{
    public class SugarQueryable<T>
    {
        private readonly SqlSugarClient _db;
        private readonly string _from;
        private readonly Func<List<T>> _source;
        private readonly List<string> _wheres = new();
        private readonly List<object> _args = new();
        private readonly List<Func<T, bool>> _filters = new();
        private readonly List<Action<T>> _includes = new();

        internal SugarQueryable(SqlSugarClient db, string from, Func<List<T>> source = null)
        {
            _db = db;
            _from = from;
            _source = source;
        }

        internal static string WhereSql(List<string> wheres) => wheres.Count > 0 ? " WHERE " + string.Join(" AND ", wheres) : "";

        public SugarQueryable<T> Where(Expression<Func<T, bool>> expression)
        {
            // The lambda is compiled and applied in memory to every row read, after the includes
            // have run. SqlSugar instead translates it into the SQL WHERE clause.
            _filters.Add(expression.Compile());
            return this;
        }

        public SugarQueryable<T> Where(string fieldName, string conditionalType, object fieldValue)
        {
            _wheres.Add($"\"{fieldName}\" {conditionalType} @p{_args.Count}");
            _args.Add(fieldValue);
            return this;
        }

        /// <summary>Loads the children whose navigate column holds the row's key.</summary>
        public SugarQueryable<T> Includes<TChild>(Expression<Func<T, List<TChild>>> navigate)
        {
            var property = (PropertyInfo)((MemberExpression)navigate.Body).Member;
            var column = property.GetCustomAttribute<Navigate>().GetName();
            _includes.Add(row => property.SetValue(row, _db.Read<TChild>($"SELECT * FROM \"{typeof(TChild).Name}\" WHERE \"{column}\" = @p0", [SqlSugarClient.Key(typeof(T)).GetValue(row)])));
            return this;
        }

        public List<T> ToList()
        {
            var rows = _source?.Invoke() ?? _db.Read<T>($"SELECT * FROM {_from}" + WhereSql(_wheres), _args);
            rows.ForEach(row => _includes.ForEach(include => include(row)));
            return rows.Where(row => _filters.All(filter => filter(row))).ToList();
        }

        public T First() => ToList().FirstOrDefault();

        public T First(Expression<Func<T, bool>> expression) => Where(expression).First();

        public List<T> ToPageList(int pageIndex, int pageSize, ref int totalNumber)
        {
            var rows = ToList();
            totalNumber = rows.Count;
            // Every matching row is read first and the page is cut in memory. SqlSugar pages in
            // the SQL itself, though the page and total come out the same.
            return rows.Skip((pageIndex - 1) * pageSize).Take(pageSize).ToList();
        }

        public JoinQueryable<T, T2> InnerJoin<T2>(SugarQueryable<T2> joinQueryable, Expression<Func<T, T2, bool>> joinExpression) => new(_db, this, joinQueryable, joinExpression);
    }

    /// <summary>
    /// Two tables joined in SQL as t0 and t1; the raw where text runs over the columns that Select names.
    /// </summary>
    public class JoinQueryable<T, T2>
    {
        private readonly SqlSugarClient _db;
        private readonly SugarQueryable<T> _left;
        private readonly SugarQueryable<T2> _right;
        private readonly LambdaExpression _joinExpression;
        private readonly List<string> _wheres = new();

        internal JoinQueryable(SqlSugarClient db, SugarQueryable<T> left, SugarQueryable<T2> right, LambdaExpression joinExpression)
        {
            _db = db;
            _left = left;
            _right = right;
            _joinExpression = joinExpression;
        }

        public JoinQueryable<T, T2> WhereIF(bool isWhere, string whereString)
        {
            if (isWhere) _wheres.Add(whereString);
            return this;
        }

        public SugarQueryable<TResult> Select<TResult>(Expression<Func<T, T2, TResult>> selectExpression)
        {
            var columns = ((MemberInitExpression)selectExpression.Body).Bindings.OfType<MemberAssignment>()
                .Where(b => b.Expression is MemberExpression { Expression: ParameterExpression } m && SqlSugarClient.IsColumn((PropertyInfo)m.Member))
                .Select(b => $", {Sql(b.Expression, selectExpression)} AS \"{b.Member.Name}\"");
            var sql = $"SELECT k0, k1 FROM (SELECT t0.\"{SqlSugarClient.Key(typeof(T)).Name}\" AS k0, t1.\"{SqlSugarClient.Key(typeof(T2)).Name}\" AS k1{string.Concat(columns)} " +
                      $"FROM \"{typeof(T).Name}\" t0 INNER JOIN \"{typeof(T2).Name}\" t1 ON {Sql(_joinExpression.Body, _joinExpression)})" + SugarQueryable<T>.WhereSql(_wheres);
            var select = selectExpression.Compile();
            return new SugarQueryable<TResult>(_db, null, () =>
            {
                var lefts = _left.ToList().ToDictionary(x => Convert.ToInt64(SqlSugarClient.Key(typeof(T)).GetValue(x)));
                var rights = _right.ToList().ToDictionary(x => Convert.ToInt64(SqlSugarClient.Key(typeof(T2)).GetValue(x)));
                return _db.Ado.Query(sql, []).Where(p => lefts.ContainsKey((long)p["k0"]) && rights.ContainsKey((long)p["k1"]))
                    .Select(p => select(lefts[(long)p["k0"]], rights[(long)p["k1"]])).ToList();
            });
        }

        private static string Sql(Expression expression, LambdaExpression lambda) => expression switch
        {
            BinaryExpression { NodeType: ExpressionType.Equal } b => $"{Sql(b.Left, lambda)} = {Sql(b.Right, lambda)}",
            MemberExpression { Expression: ParameterExpression p } m => $"t{lambda.Parameters.IndexOf(p)}.\"{m.Member.Name}\"",
            _ => throw new NotSupportedException(expression.ToString())
        };
    }
}
