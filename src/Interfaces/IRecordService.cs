/*
 * Contract for stock change logging: one call records a stock's details, the quantities before and
 * after, and the kind of change.
 */
using DORDEBEX_Core.Enums;
using DORDEBEX_Model.Models;

namespace DORDEBEX_IRecordService
{
    public interface IRecordService
    {
        IStockQuantityChangeRecordService StockQuantityChangeRecordService { get; }
    }

    public interface IStockQuantityChangeRecordService
    {
        void AddStockChangeRecord(Dt_StockInfo stockInfo, List<Dt_StockInfoDetail> stockInfoDetails, decimal beforeQuantity, decimal afterQuantity, StockChangeType changeType);
    }
}
