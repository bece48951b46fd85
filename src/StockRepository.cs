/*
 * Repositories for stock headers, details and their history tables, all on RepositoryBase and the
 * request's unit of work. Only StockInfoRepository adds a query of its own, and StockRepository
 * just exposes the detail repository.
 */
using DORDEBEX_Core.BaseRepository;
using DORDEBEX_IStockRepository;
using DORDEBEX_Model.Models;

namespace ZalteNix
{
    public class StockInfoRepository : RepositoryBase<Dt_StockInfo>, IStockInfoRepository
    {
        public StockInfoRepository(IUnitOfWorkManage unitOfWorkManage) : base(unitOfWorkManage)
        {
        }

        /// <summary>
        /// The stocks at those locations that hold a detail of the material, with their details.
        /// </summary>
        public List<Dt_StockInfo> GetStockInfos(string materielCode, List<string> locationCodes)
        {
            // A stock qualifies when its location is listed and any of its details has the
            // material. All of its details are loaded, including those of other materials, so a
            // pallet holding A and B that is returned for A carries both. An empty locationCodes
            // gives no stocks.
            return Db.Queryable<Dt_StockInfo>().Includes(x => x.Details)
                .Where(x => locationCodes.Contains(x.LocationCode) && x.Details.Any(v => v.MaterielCode == materielCode)).ToList();
        }
    }

    public class StockInfoDetailRepository : RepositoryBase<Dt_StockInfoDetail>, IStockInfoDetailRepository
    {
        public StockInfoDetailRepository(IUnitOfWorkManage unitOfWorkManage) : base(unitOfWorkManage)
        {
        }
    }

    public class StockInfo_HtyRepository : RepositoryBase<Dt_StockInfo_Hty>, IStockInfo_HtyRepository
    {
        public StockInfo_HtyRepository(IUnitOfWorkManage unitOfWorkManage) : base(unitOfWorkManage)
        {
        }
    }

    public class StockInfoDetail_HtyRepository : RepositoryBase<Dt_StockInfoDetail_Hty>, IStockInfoDetail_HtyRepository
    {
        public StockInfoDetail_HtyRepository(IUnitOfWorkManage unitOfWorkManage) : base(unitOfWorkManage)
        {
        }
    }

    public class StockRepository : IStockRepository
    {
        public StockRepository(IStockInfoDetailRepository stockInfoDetailRepository)
        {
            StockInfoDetailRepository = stockInfoDetailRepository;
        }

        public IStockInfoDetailRepository StockInfoDetailRepository { get; }
    }
}
