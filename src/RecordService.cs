/*
 * Stock quantity change logging over the request's client. RecordService only exposes the
 * change-record service. StockQuantityChangeRecordService inserts one Dt_StockQuantityChangeRecord
 * per detail through the client that UnitOfWorkManage hands out. UnitOfWorkManage returns the
 * single client it was built with, so within a request this service and every repository share
 * that client and any transaction opened on it.
 */
using DORDEBEX_Core.BaseRepository;
using DORDEBEX_Core.Enums;
using DORDEBEX_Core.Helper;
using DORDEBEX_IRecordService;
using DORDEBEX_Model.Models;
using SqlSugar;

namespace ZalteNix
{
    public class RecordService : IRecordService
    {
        public RecordService(IStockQuantityChangeRecordService stockQuantityChangeRecordService)
        {
            StockQuantityChangeRecordService = stockQuantityChangeRecordService;
        }

        public IStockQuantityChangeRecordService StockQuantityChangeRecordService { get; }
    }

    public class StockQuantityChangeRecordService : IStockQuantityChangeRecordService
    {
        private readonly IUnitOfWorkManage _unitOfWorkManage;

        public StockQuantityChangeRecordService(IUnitOfWorkManage unitOfWorkManage)
        {
            _unitOfWorkManage = unitOfWorkManage;
        }

        /// <summary>Writes one change record a detail.</summary>
        public void AddStockChangeRecord(Dt_StockInfo stockInfo, List<Dt_StockInfoDetail> stockInfoDetails, decimal beforeQuantity, decimal afterQuantity, StockChangeType changeType)
        {
            // Each detail gets its own row, and each insert is executed at once. Details of 5 and
            // 3 with before 0 and after 8 give rows (5, 0, 8) and (3, 0, 8), with MaterielGroup
            // stored as 0; an empty list writes nothing.
            foreach (var detail in stockInfoDetails)
            {
                _unitOfWorkManage.GetDbClient().Insertable(new Dt_StockQuantityChangeRecord
                {
                    StockId = stockInfo.Id,
                    MaterielCode = detail.MaterielCode,
                    BatchNo = detail.BatchNo,
                    ChangeQuantity = detail.StockQuantity,
                    BeforeQuantity = beforeQuantity,
                    AfterQuantity = afterQuantity,
                    ChangeType = changeType.ObjToInt()
                }).ExecuteCommand();
            }
        }
    }

    public class UnitOfWorkManage : IUnitOfWorkManage
    {
        private readonly SqlSugarClient _sqlSugarClient;

        public UnitOfWorkManage(SqlSugarClient sqlSugarClient)
        {
            _sqlSugarClient = sqlSugarClient;
        }

        /// <summary>
        /// Returns the client it was constructed with, the same one on every call; it neither opens
        /// nor ends a transaction.
        /// </summary>
        public SqlSugarClient GetDbClient() => _sqlSugarClient;
    }
}
