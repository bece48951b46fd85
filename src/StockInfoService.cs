/*
 * Builds and stores pallet stock records and picks stock for outbound. AddStockEmpty and
 * AddStockInfo build a Dt_StockInfo header with detail rows in memory. AddStockEmpty then calls
 * AddMaterielGroup, which inserts the new rows and logs a quantity change through the record
 * service. AddStockInfo writes nothing to the database itself. GetUseableStocks limits stock to
 * locations that can be shipped from, and GetOutboundStocks picks pallets from such a list by
 * location and entry date. GetStockByPalletCode and GetStockSelectViews read stock together with
 * its detail rows.
 */
using AutoMapper;
using DORDEBEX_IBasicRepository;
using DORDEBEX_IRecordService;
using DORDEBEX_IStockRepository;
using DORDEBEX_IStockService;
using DORDEBEX_Model.Models;
using System.Linq.Expressions;
using DORDEBEX_DTO.WCSInfo;
using DORDEBEX_Core;
using DORDEBEX_Core.BaseServices;
using DORDEBEX_Core.Enums;
using DORDEBEX_Core.Helper;
using DORDEBEX_DTO.Stock;


namespace ZalteNix
{
    public class StockInfoService : ServiceBase<Dt_StockInfo, IStockInfoRepository>, IStockInfoService
    {
        readonly IMapper _mapper;
        readonly IBasicRepository _basicRepository;
        private readonly IStockRepository _stockRepository;
        private readonly IRecordService _recordService;
        public IStockInfoRepository Repository=>BaseDal;
        public StockInfoService(IStockInfoRepository BaseDal, IMapper mapper, IBasicRepository basicRepository,IStockRepository stockRepository, IRecordService recordService) : base(BaseDal)
        {
            _mapper = mapper;
            _basicRepository = basicRepository;
            _stockRepository = stockRepository;
            _recordService = recordService;
        }

        /// <summary>
        /// Returns null when no header has the pallet code; otherwise the detail rows are loaded by
        /// a second query on StockId and set on Details.
        /// </summary>
        public Dt_StockInfo GetStockByPalletCode(string palletCode)
        {
            var result=base.BaseDal.QueryFirst(x=>x.PalletCode== palletCode);
            if (result!=null)
            {
                result.Details = _stockRepository.StockInfoDetailRepository.QueryData(x=>x.StockId==result.Id);
            }
            return result;
        }

        public WebResponseContent AddStockEmpty(string palletCode)
        {
            try
            {
                // The empty pallet is booked as the material with code Empty000, so that material
                // record must exist; if it does not, the exception becomes an error response
                // below.
                var materiel = _basicRepository.MaterielInfoRepository.QueryFirst(x => x.MaterielCode == "Empty000");
                if (materiel == null) throw new Exception("未找到空托盘信息,物料编号【Empty000】");
                var stockInfo = new Dt_StockInfo
                {
                    PalletCode = palletCode,
                    StockStatus = StockStatusEnum.InStock.ObjToInt(),
                    Creater = "System",
                    Details = new List<Dt_StockInfoDetail>()
                };
                // StockId copies the header's Id while it is still zero, so AddMaterielGroup takes
                // its navigation-insert path for the header and this detail. Order number and
                // batch both come from today's date in yyMMdd form, and the batch has an E
                // appended.
                var stockDetail = new Dt_StockInfoDetail
                {
                    Status = StockStatusEnum.InStock.ObjToInt(),
                    OrderNo = DateTime.Now.ToString("yyMMdd"),
                    StockId = stockInfo.Id,
                    MaterielName = materiel.MaterielName,
                    MaterielCode = materiel.MaterielCode,
                    BatchNo = DateTime.Now.ToString("yyMMdd") + "E",
                    StockQuantity = 1,
                    SerialNumber = "",
                    Creater = "System",
                };
                stockInfo.Details.Add(stockDetail);

                AddMaterielGroup(stockInfo);
                return WebResponseContent.Instance.OK();
            }
            catch (Exception ex)
            {
                // Any failure, including the missing material and database errors from
                // AddMaterielGroup, comes back as an error response instead of being thrown.
                return WebResponseContent.Instance.Error(ex.Message);
            }
        }
        /// <summary>
        /// 生成库存数据
        /// </summary>
        /// <param name="stockInfo">库存数据</param>
        /// <param name="inboundOrder"></param>
        /// <param name="productionlineDTO"></param>
        /// <returns></returns>
        public WebResponseContent AddStockInfo(ref Dt_StockInfo stockInfo, ref Dt_InboundOrder inboundOrder, ProductionlineDTO productionlineDTO )
        {
            // The response starts as success and is switched to error only in the catch block;
            // inboundOrder and stockInfo are changed in place through ref.
            var webResponseContent = new WebResponseContent().OK();
            try
            {
                // This tray-type value is replaced a few lines down by the material code of the
                // matching order detail, so the detail's code decides which material is looked up.
                var materielCode = productionlineDTO.traytype.ToString();
                //修改入库单 入库数量+1，入库单状态
                var inboundOrderDetail = inboundOrder.Details.FirstOrDefault(x => x.BatchNo == productionlineDTO.batchNo);
                materielCode=inboundOrderDetail.MaterielCode;
                // Each call counts one received pallet against the order detail whose batch number
                // matches the production line's; for example, ordered 3 with 2 received becomes 3,
                // and the detail turns HaveFinished.
                inboundOrderDetail.ReceiptQuantity++;
                // Completion compares the ReceiptQuantity just incremented with the ordered quantity.
                inboundOrderDetail.OrderDetailStatus = inboundOrderDetail.ReceiptQuantity == inboundOrderDetail.OrderQuantity ? OrderDetailStatusEnum.HaveFinished.ObjToInt() : OrderDetailStatusEnum.Receiving.ObjToInt();

                // The order becomes completed only when no detail is left unfinished; otherwise
                // only an order still waiting for receipt moves to inbounding, and any other
                // status stays as it is.
                if (inboundOrder.Details.FirstOrDefault(x => x.OrderDetailStatus != OrderDetailStatusEnum.HaveFinished.ObjToInt()) == null)
                {
                    //修改入库单状态为完成
                    inboundOrder.OrderStatus = InboundStatusEnum.InboundCompleted.ObjToInt();
                }
                else
                {
                    //修改入库单状态为入库中
                    if(inboundOrder.OrderStatus==InboundStatusEnum.WaitForReceipt.ObjToInt())
                    {
                        inboundOrder.OrderStatus = InboundStatusEnum.inbounding.ObjToInt();
                    }
                }
                // The order counters above have already changed when this lookup fails, and those
                // in-memory changes stay on the ref arguments after the error is returned.
                var materiel = _basicRepository.MaterielInfoRepository.QueryFirst(x => x.MaterielCode == materielCode);
                if (materiel == null) throw new Exception("未找到物料信息,物料编码【" + materielCode + "】");
                var stockDetail = new Dt_StockInfoDetail
                {
                    OrderNo =  inboundOrder?.OrderNo,
                    StockId =stockInfo.Id,
                    MaterielName = materiel.MaterielName,
                    MaterielCode = materiel.MaterielCode,
                    BatchNo = inboundOrderDetail.BatchNo,
                    StockQuantity = 1,
                    SerialNumber = "",
                    Creater = "System",
                    Status = StockStatusEnum.In.ObjToInt()
                };
                // Header fields are filled only for a header not yet saved (Id zero): the pallet
                // code comes from the production line barcode, and the product quantity is kept in
                // Remark. An existing header keeps its values.
                if (stockInfo.Id == 0)
                {
                    stockInfo.PalletCode = productionlineDTO.Barcode;
                    stockInfo.StockStatus = StockStatusEnum.In.ObjToInt();
                    stockInfo.Creater = "System";
                    stockInfo.Remark = productionlineDTO.productQty;
                }

                // The detail is appended to the header's Details, so that list must already exist.
                stockInfo.Details.Add(stockDetail);
            }
            catch (Exception ex)
            {
                webResponseContent.Error(ex.Message);
            }
            return webResponseContent;
        }
        /// <summary>
        /// 添加库存明细
        /// </summary>
        /// <param name="stockInfo"></param>
        public void AddMaterielGroup(Dt_StockInfo stockInfo)
        {
            // beforeQuantity stays zero for a new header, so the recorded change runs from zero to
            // the sum of all its details.
            decimal beforeQuantity = 0;
            var details = new List<Dt_StockInfoDetail>();
            if (stockInfo.Id == 0)
            {
                // A header with Id zero is inserted together with its Details in one navigation
                // insert, and all of those details count as added.
                Repository.Db.InsertNav(stockInfo).Include(x => x.Details).ExecuteCommand();
                details = stockInfo.Details;
            }
            else
            {
                // For a saved header, details with a nonzero Id count as already stored and give
                // the quantity before the change. Each detail with Id zero is inserted on its own,
                // and the returned entity is collected.
                beforeQuantity = stockInfo.Details.Where(x => x.Id != 0).Sum(x => x.StockQuantity);
                for (int i = 0; i < stockInfo.Details.Count; i++)
                {
                    if (stockInfo.Details[i].Id == 0)
                    {
                        var newDetail = _stockRepository.StockInfoDetailRepository.Db.Insertable(stockInfo.Details[i])
                           .ExecuteReturnEntity();
                        details.Add(newDetail);
                    }
                }
            }

            if (details.Count > 0)
            {
                stockInfo.Details = details;
                // Details is replaced by just the inserted rows, so the caller's object no longer
                // holds the stored ones. For example, two stored details of 1 plus one new detail
                // of 1 record a change from 2 to 3.
                _recordService.StockQuantityChangeRecordService.AddStockChangeRecord(stockInfo, stockInfo.Details, beforeQuantity, stockInfo.Details.Sum(x => x.StockQuantity) + beforeQuantity, StockChangeType.MaterielGroup);
            }
            else
            {
                details = stockInfo.Details;
                // When nothing was inserted, every detail in the list is updated instead, and no
                // change record is written.
                _stockRepository.StockInfoDetailRepository.UpdateData(details);
            }
        }

        /// <summary>
        /// 获取可用的库存信息
        /// </summary>
        /// <param name="materielCode"></param>
        /// <returns></returns>
        public List<Dt_StockInfo> GetUseableStocks(string materielCode)
        {
            //获取可用的出库巷道
            var roadwayNos = _basicRepository.RoadwayInfoRepository.CanOutRoadwayNos;
            //获取可用的仓库Id
            var canUseWarehouses = _basicRepository.WarehouseRepository.EnableWarehouseIds;
            //获取可用的库区
            var canUseAreas = _basicRepository.AreaInfoRepository.GetEnableAreaIds(canUseWarehouses);
            //获取可出库的库位
            var canUseLocations= _basicRepository.LocationInfoRepository.GetCanOutLocationCodes(roadwayNos, canUseAreas);

            // Each filter feeds the next: enabled warehouses give enabled areas, and those areas
            // together with the outbound roadways give the location codes the repository limits
            // the material's stock to.
            return BaseDal.GetStockInfos(materielCode, canUseLocations);
        }
        /// <summary>
        /// 获取可用库存视图信息
        /// </summary>
        /// <param name="materielCode"></param>
        /// <returns></returns>
        public List<StockSelectViewDTO> GetStockSelectViews(string materielCode)
        {
            // Both header and detail must be Sealed, and the detail must carry the requested
            // material. Rows are then grouped by location; each group takes the first row's
            // material and batch, comma-joins its pallet codes and sums quantities. For example,
            // pallets P1 and P2 of 1 each at one location give "P1,P2" and 2.
            var result = Repository.QueryTabs<Dt_StockInfo, Dt_StockInfoDetail, StockSelectViewDTO>((stockInfo, detail) => stockInfo.Id == detail.StockId,
                            (stockInfo, detail) => new StockSelectViewDTO
                            {
                                LocationCode = stockInfo.LocationCode,
                                MaterielCode = detail.MaterielCode,
                                MaterielName = detail.MaterielName,
                                PalletCode = stockInfo.PalletCode,
                                UseableQuantity = detail.StockQuantity,
                                BatchNo = detail.BatchNo
                            },
                            a => a.StockStatus == StockStatusEnum.Sealed.ObjToInt(),
                            b => b.Status == StockStatusEnum.Sealed.ObjToInt() && b.MaterielCode == materielCode,
                            x => true).GroupBy(x => x.LocationCode).Select(x => new StockSelectViewDTO
                            {
                                LocationCode = x.FirstOrDefault()?.LocationCode ?? "",
                                MaterielCode = x.FirstOrDefault()?.MaterielCode ?? "",
                                MaterielName = x.FirstOrDefault()?.MaterielName ?? "",
                                PalletCode = string.Join(",", x.Select(x => x.PalletCode).ToList()),
                                UseableQuantity = x.Sum(x => x.UseableQuantity),
                                BatchNo = x.FirstOrDefault()?.BatchNo ?? "",
                            }).ToList();
            return result;
        }
        /// <summary>
        /// 获取可出库的库存信息
        /// </summary>
        /// <param name="stockInfos"></param>
        /// <param name="materielCode"></param>
        /// <param name="needQuantity"></param>
        /// <param name="residueQuantity"></param>
        /// <returns></returns>
        public List<Dt_StockInfo> GetOutboundStocks(List<Dt_StockInfo> stockInfos, string materielCode,decimal needQuantity,out decimal residueQuantity)
        {
            var outboundStocks = new List<Dt_StockInfo>();
            // needQuantity counts pallets, not material quantity: each stock in the list counts as
            // one.
            if(stockInfos.Count>=needQuantity)
            {
                // Stocks are ordered oldest first before grouping by location, and the groups keep
                // the order in which each location first appears, so the location holding the
                // oldest stock is served first.
                var groupStocks = (from item in stockInfos
                                   orderby item.InDate
                                   select item).ToList().GroupBy(x => x.LocationCode);
                foreach (var item in groupStocks)
                {
                    // A location whose whole group fits in what is still needed is emptied
                    // completely; a larger group gives only its newest stock.
                    if (item.Count() <= needQuantity && needQuantity > 0)
                    {
                        outboundStocks.AddRange(item);
                        needQuantity -= item.Count();
                    }
                    else if (needQuantity > 0)
                    {

                        // For example, with need 3 and locations A and B holding 2 each, A is
                        // taken whole (1 left), then B's newest stock is added (0 left). A single
                        // location holding 5 with need 3 yields one stock and a residue of 2.
                        var stock = (
                                     from detail in item
                                     orderby detail.InDate descending
                                     select detail
                                     ).First();
                        outboundStocks.Add(stock);
                        needQuantity -= 1;
                    }
                    
                }
            }
            else
            {
                // With too few stocks, every one is returned and the shortfall becomes the
                // residue; for example, need 5 with 3 stocks gives 2.
                outboundStocks = stockInfos;
                needQuantity -= stockInfos.Count();
            }
            residueQuantity = needQuantity;
            return outboundStocks;
        }
    }
}
