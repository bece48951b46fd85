using AutoMapper;
using DORDEBEX_Core.BaseServices;
using DORDEBEX_IStockRepository;
using DORDEBEX_IStockService;
using DORDEBEX_Model.Models;


namespace ZalteNix
{
    /// <summary>
    /// History service for stock headers; the mapper is injected but not used.
    /// </summary>
    public class StockInfo_HtyService : ServiceBase<Dt_StockInfo_Hty, IStockInfo_HtyRepository>, IStockInfo_HtyService
    {
        readonly IMapper _mapper;
        public IStockInfo_HtyRepository Repository=>BaseDal;
        public StockInfo_HtyService(IStockInfo_HtyRepository BaseDal,IMapper mapper) : base(BaseDal)
        {
            _mapper = mapper;
        }
    }
}
