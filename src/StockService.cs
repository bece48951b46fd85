/*
 * Groups the stock detail service and the stock header service behind one object; both are
 * supplied through the constructor and exposed as read-only properties.
 */
using DORDEBEX_Core.BaseServices;
using DORDEBEX_IStockService;

namespace ZalteNix
{
    public class StockService : IStockService
    {
        public IStockInfoDetailService StockInfoDetailService { get; }

        public IStockInfoService StockInfoService { get; }

        public StockService(IStockInfoDetailService stockInfoDetailService,IStockInfoService stockInfoService)
        {
            StockInfoDetailService = stockInfoDetailService;
            StockInfoService = stockInfoService;
        }
    }
}
