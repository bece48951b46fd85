/*
 * Repository contracts for stock headers, details and their history tables; only the header
 * repository adds a query, and IStockRepository exposes the detail repository alone.
 */
using DORDEBEX_Core.BaseRepository;
using DORDEBEX_Model.Models;

namespace DORDEBEX_IStockRepository
{
    public interface IStockInfoRepository : IRepository<Dt_StockInfo>
    {
        List<Dt_StockInfo> GetStockInfos(string materielCode, List<string> locationCodes);
    }

    public interface IStockInfoDetailRepository : IRepository<Dt_StockInfoDetail>
    {
    }

    public interface IStockInfo_HtyRepository : IRepository<Dt_StockInfo_Hty>
    {
    }

    public interface IStockInfoDetail_HtyRepository : IRepository<Dt_StockInfoDetail_Hty>
    {
    }

    public interface IStockRepository
    {
        IStockInfoDetailRepository StockInfoDetailRepository { get; }
    }
}
