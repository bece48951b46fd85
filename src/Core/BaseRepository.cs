/*
 * Generic data access: IUnitOfWorkManage supplies the SqlSugarClient, RepositoryBase runs
 * single-table reads, updates and deletes and a filtered two-table inner join on it, and
 * ServiceBase sits on one repository and turns its deletes into WebResponseContent results.
 * RepositoryBase asks the unit of work for the client on every operation rather than keeping one.
 * As a result, repositories built with the same IUnitOfWorkManage work on whatever client it hands
 * out at that moment.
 */
using System.Linq.Expressions;
using SqlSugar;

namespace DORDEBEX_Core.BaseRepository
{
    /// <summary>Hands every repository of a request the same client, so one transaction covers them.</summary>
    public interface IUnitOfWorkManage
    {
        SqlSugarClient GetDbClient();
    }

    public interface IRepository<T> where T : class, new()
    {
        SqlSugarClient Db { get; }
        T QueryFirst(Expression<Func<T, bool>> whereExpression);
        List<T> QueryData(Expression<Func<T, bool>> whereExpression);
        bool UpdateData(List<T> entities);
        bool DeleteData(List<T> entities);
        List<TResult> QueryTabs<T1, T2, TResult>(Expression<Func<T1, T2, bool>> joinExpression, Expression<Func<T1, T2, TResult>> selectExpression,
            Expression<Func<T1, bool>> whereExpressionT1, Expression<Func<T2, bool>> whereExpressionT2, Expression<Func<TResult, bool>> whereExpression);
    }

    public class RepositoryBase<T> : IRepository<T> where T : class, new()
    {
        private readonly IUnitOfWorkManage _unitOfWorkManage;

        public RepositoryBase(IUnitOfWorkManage unitOfWorkManage)
        {
            _unitOfWorkManage = unitOfWorkManage;
        }

        public SqlSugarClient Db => _unitOfWorkManage.GetDbClient();

        public T QueryFirst(Expression<Func<T, bool>> whereExpression) => Db.Queryable<T>().First(whereExpression);

        public List<T> QueryData(Expression<Func<T, bool>> whereExpression) => Db.Queryable<T>().Where(whereExpression).ToList();

        /// <summary>
        /// True only when at least one row changed; a list none of whose keys exist in the table
        /// gives false.
        /// </summary>
        public bool UpdateData(List<T> entities) => Db.Updateable(entities).ExecuteCommand() > 0;

        /// <summary>
        /// Same rule as UpdateData: false when no row was removed.
        /// </summary>
        public bool DeleteData(List<T> entities) => Db.Deleteable(entities).ExecuteCommand() > 0;

        public List<TResult> QueryTabs<T1, T2, TResult>(Expression<Func<T1, T2, bool>> joinExpression, Expression<Func<T1, T2, TResult>> selectExpression,
            Expression<Func<T1, bool>> whereExpressionT1, Expression<Func<T2, bool>> whereExpressionT2, Expression<Func<TResult, bool>> whereExpression)
        {
            // Each table is filtered first, and the filtered sets are inner joined on
            // joinExpression. Each matched pair is then projected by selectExpression, and only
            // after that does whereExpression filter the projected rows, so it can test fields
            // taken from both tables. Rows of either table without a partner are dropped.
            return Db.Queryable<T1>().Where(whereExpressionT1).InnerJoin(Db.Queryable<T2>().Where(whereExpressionT2), joinExpression)
                .Select(selectExpression).Where(whereExpression).ToList();
        }
    }
}

namespace DORDEBEX_Core.BaseServices
{
    using DORDEBEX_Core.BaseRepository;
    using DORDEBEX_Core.Utilities;

    public interface IService<T> where T : class, new()
    {
        WebResponseContent DeleteData(object[] keys);
        WebResponseContent DeleteData(List<T> entities);
    }

    /// <summary>
    /// Adds no data access of its own: Db is the repository's client, and every read or write goes
    /// through BaseDal.
    /// </summary>
    public class ServiceBase<T, TRepository> : IService<T> where T : class, new() where TRepository : IRepository<T>
    {
        public ServiceBase(TRepository BaseDal)
        {
            this.BaseDal = BaseDal;
        }

        public TRepository BaseDal { get; }

        public SqlSugarClient Db => BaseDal.Db;

        /// <summary>Deletes the rows whose key is one of the keys.</summary>
        public virtual WebResponseContent DeleteData(object[] keys)
        {
            // The key property is the one GetKeyName finds by its primary-key flag; the matching
            // rows are loaded and then deleted in one call. An entity type with no such property
            // gives a null name, and Type.GetProperty throws on a null name. The response is OK
            // even when nothing was deleted.
            var key = typeof(T).GetProperty(EntityProperties.GetKeyName(typeof(T)));
            BaseDal.DeleteData(BaseDal.QueryData(x => keys.Contains(key.GetValue(x))));
            return WebResponseContent.Instance.OK();
        }

        public virtual WebResponseContent DeleteData(List<T> entities)
        {
            // The repository's result is ignored, so the response is OK even when no row was
            // removed.
            BaseDal.DeleteData(entities);
            return WebResponseContent.Instance.OK();
        }
    }
}
