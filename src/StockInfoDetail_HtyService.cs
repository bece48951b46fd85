/*
 * Provides the generic service operations of ServiceBase for Dt_StockInfoDetail_Hty records, and
 * exposes the repository it passes to the base as Repository.
 */
using DORDEBEX_Core.BaseServices;
using DORDEBEX_IStockRepository;
using DORDEBEX_IStockService;
using DORDEBEX_Model.Models;


namespace ZalteNix
{
    public class StockInfoDetail_HtyService : ServiceBase<Dt_StockInfoDetail_Hty, IStockInfoDetail_HtyRepository>, IStockInfoDetail_HtyService
    {        
        public StockInfoDetail_HtyService(IStockInfoDetail_HtyRepository BaseDal) : base(BaseDal)
        {
        }

        public IStockInfoDetail_HtyRepository Repository=>BaseDal;
    }
}
