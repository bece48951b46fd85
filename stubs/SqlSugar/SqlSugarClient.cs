// Stand-in for the SqlSugar ORM (not served by the package registry here): only the members this
// project calls, storing rows in a SQLite file through Microsoft.Data.Sqlite.
using System.Globalization;
using System.Dynamic;
using System.Linq.Expressions;
using System.Reflection;
using Microsoft.Data.Sqlite;

namespace SqlSugar
{
    public enum DbType { Sqlite }

    public enum NavigateType { OneToMany }

    public class ConnectionConfig
    {
        public string ConnectionString { get; set; }
        public DbType DbType { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class SugarColumn : Attribute
    {
        public bool IsPrimaryKey { get; set; }
        public bool IsIdentity { get; set; }
    }

    /// <summary>Marks a list of child rows; the name is the child column that holds this row's key.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class Navigate : Attribute
    {
        private readonly string _name;
        /// <summary>
        /// The navigate type is ignored in this stub, which knows only one-to-many; in SqlSugar it
        /// decides how linked rows are matched, such as one-to-one or many-to-many.
        /// </summary>
        public Navigate(NavigateType navigateType, string name) { _name = name; }
        public string GetName() => _name;
    }

    /// <summary>One connection a client; every command runs inside the open transaction, if any.</summary>
    public class AdoProvider
    {
        private readonly SqliteConnection _connection;
        private SqliteTransaction _transaction;
        internal AdoProvider(SqliteConnection connection) { _connection = connection; }

        public void BeginTran() => _transaction = _connection.BeginTransaction();
        public void CommitTran() { _transaction?.Commit(); _transaction = null; }
        public void RollbackTran() { _transaction?.Rollback(); _transaction = null; }

        internal SqliteCommand Command(string sql, IList<object> args)
        {
            var command = _connection.CreateCommand();
            command.CommandText = sql;
            command.Transaction = _transaction;
            for (int i = 0; i < args.Count; i++) command.Parameters.AddWithValue("@p" + i, args[i] ?? DBNull.Value);
            return command;
        }

        internal List<Dictionary<string, object>> Query(string sql, IList<object> args)
        {
            using var reader = Command(sql, args).ExecuteReader();
            var rows = new List<Dictionary<string, object>>();
            while (reader.Read())
                rows.Add(Enumerable.Range(0, reader.FieldCount).ToDictionary(reader.GetName, i => reader.IsDBNull(i) ? null : reader.GetValue(i)));
            return rows;
        }
    }

    public class CodeFirstProvider
    {
        private readonly AdoProvider _ado;
        internal CodeFirstProvider(AdoProvider ado) { _ado = ado; }

        /// <summary>Creates the tables that do not exist yet, one column a plain public property.</summary>
        public void InitTables(params Type[] entityTypes)
        {
            foreach (var type in entityTypes)
            {
                var columns = SqlSugarClient.Columns(type).Select(p =>
                {
                    var column = p.GetCustomAttribute<SugarColumn>();
                    if (column?.IsPrimaryKey == true) return $"\"{p.Name}\" INTEGER PRIMARY KEY" + (column.IsIdentity ? " AUTOINCREMENT" : "");
                    var t = Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType;
                    return $"\"{p.Name}\" " + (t == typeof(string) || t == typeof(DateTime) ? "TEXT" : "NUMERIC");
                });
                // Tables that already exist are left unchanged here, so a property added later
                // gets no column, whereas SqlSugar's InitTables adds missing columns to an
                // existing table.
                _ado.Command($"CREATE TABLE IF NOT EXISTS \"{type.Name}\" ({string.Join(", ", columns)})", []).ExecuteNonQuery();
            }
        }
    }

    public class SugarCommand<T>
    {
        private readonly Func<int> _run;
        private readonly T _entity;
        internal SugarCommand(Func<int> run, T entity) { _run = run; _entity = entity; }

        public int ExecuteCommand() => _run();
        public T ExecuteReturnEntity() { _run(); return _entity; }
    }

    public class InsertNavProvider<T>
    {
        private readonly SqlSugarClient _db;
        private readonly T _root;
        private readonly List<PropertyInfo> _navigates = new();
        internal InsertNavProvider(SqlSugarClient db, T root) { _db = db; _root = root; }

        public InsertNavProvider<T> Include<TChild>(Expression<Func<T, List<TChild>>> navigate)
        {
            _navigates.Add((PropertyInfo)((MemberExpression)navigate.Body).Member);
            return this;
        }

        /// <summary>Inserts the root, then each child with its navigate column set to the root's key.</summary>
        public bool ExecuteCommand()
        {
            _db.Insert(_root);
            foreach (var navigate in _navigates)
            {
                var column = navigate.GetCustomAttribute<Navigate>().GetName();
                foreach (var child in (IEnumerable<object>)navigate.GetValue(_root) ?? [])
                {
                    child.GetType().GetProperty(column).SetValue(child, SqlSugarClient.Key(typeof(T)).GetValue(_root));
                    _db.Insert(child);
                }
            }
            return true;
        }
    }

    /// <summary>Table = class name; columns = public properties of plain types; key = SugarColumn(IsPrimaryKey).</summary>
    public class SqlSugarClient : IDisposable
    {
        private readonly SqliteConnection _connection;

        public SqlSugarClient(ConnectionConfig config)
        {
            _connection = new SqliteConnection(config.ConnectionString);
            _connection.Open();
            Ado = new AdoProvider(_connection);
            CodeFirst = new CodeFirstProvider(Ado);
        }

        public AdoProvider Ado { get; }
        public CodeFirstProvider CodeFirst { get; }

        public SugarQueryable<T> Queryable<T>() => new(this, $"\"{typeof(T).Name}\"");
        public SugarQueryable<ExpandoObject> Queryable(string tableName, string shortName) => new(this, $"\"{tableName}\" {shortName}");

        public SugarCommand<T> Insertable<T>(T entity) => new(() => Insert(entity), entity);
        public SugarCommand<T> Updateable<T>(T entity) => Updateable(new List<T> { entity });
        public SugarCommand<T> Updateable<T>(List<T> entities) => new(() => entities.Sum(x => Write(x, "UPDATE")), default);
        public SugarCommand<T> Deleteable<T>(List<T> entities) => new(() => entities.Sum(x => Write(x, "DELETE")), default);
        public InsertNavProvider<T> InsertNav<T>(T root) => new(this, root);

        public void Dispose() => _connection.Dispose();

        internal static PropertyInfo[] Columns(Type type) => type.GetProperties().Where(IsColumn).ToArray();

        internal static bool IsColumn(PropertyInfo property)
        {
            var t = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
            return t.IsPrimitive || t == typeof(string) || t == typeof(decimal) || t == typeof(DateTime);
        }

        internal static PropertyInfo Key(Type type) => type.GetProperties().FirstOrDefault(p => p.GetCustomAttribute<SugarColumn>()?.IsPrimaryKey == true);

        internal int Insert(object entity)
        {
            var key = Key(entity.GetType());
            var columns = Columns(entity.GetType()).Where(p => p != key).ToList();
            var sql = $"INSERT INTO \"{entity.GetType().Name}\" ({string.Join(", ", columns.Select(p => $"\"{p.Name}\""))}) " +
                      $"VALUES ({string.Join(", ", columns.Select((p, i) => "@p" + i))}); SELECT last_insert_rowid();";
            var id = Ado.Command(sql, columns.Select(p => p.GetValue(entity)).ToList()).ExecuteScalar();
            // This stub writes the new row id into the entity's key on every insert, so
            // Insertable(...).ExecuteCommand() fills it too; in SqlSugar that call returns the row
            // count and leaves the key unset.
            key?.SetValue(entity, Convert.ChangeType(id, key.PropertyType));
            return 1;
        }

        /// <summary>Updates every column of the row with the entity's key, or deletes that row.</summary>
        private int Write(object entity, string verb)
        {
            var key = Key(entity.GetType());
            var columns = verb == "UPDATE" ? Columns(entity.GetType()).Where(p => p != key).ToList() : new List<PropertyInfo>();
            var set = verb == "UPDATE" ? $"UPDATE \"{entity.GetType().Name}\" SET {string.Join(", ", columns.Select((p, i) => $"\"{p.Name}\" = @p{i}"))}" : $"DELETE FROM \"{entity.GetType().Name}\"";
            var args = columns.Select(p => p.GetValue(entity)).Append(key.GetValue(entity)).ToList();
            return Ado.Command($"{set} WHERE \"{key.Name}\" = @p{columns.Count}", args).ExecuteNonQuery();
        }

        internal List<T> Read<T>(string sql, IList<object> args) => Ado.Query(sql, args).Select(row =>
        {
            if (typeof(T) == typeof(ExpandoObject))
            {
                IDictionary<string, object> expando = new ExpandoObject();
                foreach (var column in row) expando[column.Key] = column.Value;
                return (T)expando;
            }
            var item = Activator.CreateInstance<T>();
            foreach (var p in Columns(typeof(T)))
                if (row.TryGetValue(p.Name, out var value) && value != null)
                    p.SetValue(item, Convert.ChangeType(value, Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType, CultureInfo.InvariantCulture));
            return item;
        }).ToList();
    }
}
