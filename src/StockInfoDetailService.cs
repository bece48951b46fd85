/*
 * Deletes stock detail rows while undoing their effect on stock headers and inbound orders, and
 * looks detail rows up by serial number, by order and batch, or by batch and material code.
 * DeleteData first reads everything it needs. It then works out which stock headers are left with
 * no rows and which inbound order details and orders must be rolled back, and writes all changes
 * in one transaction. On any exception it rolls back and returns the error message. The lookup
 * methods query BaseDal directly; the order-based ones accept only rows in the 入库中 or 出库中 status.
 */
using DORDEBEX_Core.BaseRepository;
using DORDEBEX_Core.BaseServices;
using DORDEBEX_Core.Enums;
using DORDEBEX_IStockRepository;
using DORDEBEX_IStockService;
using DORDEBEX_Model.Models;
using DORDEBEX_Core.Helper;
using SqlSugar;
using System;
using System.Collections.Generic;
using System.Linq;
using DORDEBEX_Core;
using DORDEBEX_DTO.Stock;

namespace ZalteNix
{
    public class StockInfoDetailService : ServiceBase<Dt_StockInfoDetail, IStockInfoDetailRepository>,
        IStockInfoDetailService
    {
        private readonly IStockInfoDetailRepository _stockInfoDetailRepository;
        private readonly IStockInfoService _stockInfoService;

        public StockInfoDetailService(IStockInfoDetailRepository BaseDal, IStockInfoDetailRepository stockInfoDetailRepository, IStockInfoService stockInfoService) : base(BaseDal)
        {
            this._stockInfoDetailRepository = stockInfoDetailRepository;
            this._stockInfoService = stockInfoService;
        }

        /// <summary>
        /// Exposes the base repository so callers can run their own queries on stock details.
        /// </summary>
        public IStockInfoDetailRepository Repository => BaseDal;

        /// <summary>
        /// Returns a WebResponseContent marked OK on success, or carrying the exception message on
        /// failure, instead of throwing.
        /// </summary>
        public override WebResponseContent DeleteData(object[] keys)
        {
            WebResponseContent content = new WebResponseContent();
            try
            {
                List<Dt_StockInfoDetail> dt_StockInfoDetails = BaseDal.QueryData(x => keys.Contains(x.Id));
                if (dt_StockInfoDetails == null || dt_StockInfoDetails.Count < 1)
                    throw new Exception("未找到信息");
                // A single row whose Status is above 组盘暂存 blocks the whole call, so nothing is
                // deleted if any key points past that status.
                if (dt_StockInfoDetails.FirstOrDefault(x => x.Status > StockStatusEnum.组盘暂存.ObjToInt()) != null)
                    throw new Exception("库存明细状态不为组盘暂存暂不能删除");
                List<int> StockIds = dt_StockInfoDetails.Select(x => x.StockId).ToList();

                // Counts all detail rows currently stored for each affected StockId. A header is
                // deleted only when every one of its rows is among those being deleted. Example:
                // stock 7 has 3 details and the keys cover 2, so 3 != 2 and stock 7 is kept; if
                // the keys cover all 3, it is queued for deletion.
                var StockDetailDels = BaseDal.QueryData(x => StockIds.Contains(x.StockId)).Select(x => x.StockId).GroupBy(x => x).ToList();
                var StockInfos = new List<Dt_StockInfo>();
                foreach (var item in StockDetailDels)
                {
                    if (item.Count() == dt_StockInfoDetails.Where(x => x.StockId == item.Key).Count())
                    {
                        var stockinfo = Db.Queryable<Dt_StockInfo>().Where(x => item.Key == x.Id).First();
                        StockInfos.Add(stockinfo);
                    }
                }

                List<Dt_InboundOrder> dt_InboundOrders = new List<Dt_InboundOrder>();
                List<Dt_InboundOrderDetail> dt_InboundOrderDetails = new List<Dt_InboundOrderDetail>();
                // Grouping by OrderNo loads each inbound order, with its Details included, once
                // rather than once per deleted row.
                var StockInfoDetailDels = dt_StockInfoDetails.GroupBy(x => x.OrderNo);
                foreach (var DelStockInfoDetail in StockInfoDetailDels)
                {
                    var dt_InboundOrder_old = BaseDal.Db.Queryable<Dt_InboundOrder>().Includes(x => x.Details).First(x => x.OrderNo == DelStockInfoDetail.Key);
                    if (dt_InboundOrder_old != null)
                    {
                        foreach (var item in DelStockInfoDetail)
                        {
                            // Each deleted row lowers ReceiptQuantity by one on the order detail
                            // with the same BatchNo, and a detail that reaches zero goes back to
                            // 新建. Example: a quantity of 2 with two deleted rows of that batch
                            // goes 2, 1, 0, and the detail becomes 新建.
                            var Old_InboundOrder_Detail = dt_InboundOrder_old.Details.FirstOrDefault(x => x.BatchNo == item.BatchNo);
                            if (Old_InboundOrder_Detail != null)
                            {
                                Old_InboundOrder_Detail.ReceiptQuantity -= 1;
                                if (Old_InboundOrder_Detail.ReceiptQuantity == 0) Old_InboundOrder_Detail.OrderDetailStatus = OrderDetailStatusEnum.新建.ObjToInt();
                            }
                        }
                        // Every detail of the loaded order is queued for update, whether or not it
                        // changed.
                        dt_InboundOrderDetails.AddRange(dt_InboundOrder_old.Details);
                        // The order header goes back to 新建 and is queued for update only when none
                        // of its details is left in another status; otherwise the header is not
                        // written.
                        if (dt_InboundOrder_old.Details.FirstOrDefault(x => x.OrderDetailStatus != OrderDetailStatusEnum.新建.ObjToInt()) == null)
                        {
                            dt_InboundOrder_old.OrderStatus = InboundStatusEnum.新建.ObjToInt();
                            dt_InboundOrders.Add(dt_InboundOrder_old);
                        }
                    }
                }

                // All reads happen before the transaction. The writes run in this order: order
                // details, order headers, stock headers left without rows, then the detail rows
                // themselves. An exception in any of them rolls all of them back together.
                Db.Ado.BeginTran();
                BaseDal.Db.Updateable(dt_InboundOrderDetails).ExecuteCommand();
                BaseDal.Db.Updateable(dt_InboundOrders).ExecuteCommand();
                _stockInfoService.DeleteData(StockInfos);
                base.DeleteData(keys);
                Db.Ado.CommitTran();
                content.OK();
            }
            catch (Exception ex)
            {
                Db.Ado.RollbackTran();
                content.Error(ex.Message);
            }
            return content;
        }

        /// <summary>
        /// 库存明细是否存在
        /// </summary>
        /// <param name="SerialNumber"></param>
        /// <returns></returns>
        public bool ExistSerialNumber(string SerialNumber)
        {
            // True when at least one detail, in any status, already has this serial number.
            return BaseDal.QueryFirst(x => x.SerialNumber == SerialNumber) != null;
        }

        public bool ExistSerialNumbers(List<string> SerialNumbers)
        {
            // True when any serial number in the list is already used by some detail; the result
            // does not say which one.
            return BaseDal.QueryFirst(x => SerialNumbers.Contains(x.SerialNumber)) != null;
        }

        /// <summary>
        /// 获取库存明细
        /// </summary>
        /// <param name="OrderNo">订单号</param>
        /// <param name="BatchNo">批次号</param>
        /// <returns></returns>
        public Dt_StockInfoDetail Get_StockInfoDetail(string OrderNo, string BatchNo = null)
        {
            Dt_StockInfoDetail dt_StockInfoDetail = null;

            // A null BatchNo drops the batch filter. Both branches accept only 入库中 or 出库中 rows and
            // return the first match, or null when there is none.
            if (BatchNo != null)
            {
                dt_StockInfoDetail = BaseDal.QueryFirst(x => x.OrderNo == OrderNo && x.BatchNo == BatchNo && (x.Status == StockStatusEnum.入库中.ObjToInt() || x.Status == StockStatusEnum.出库中.ObjToInt()));
            }
            else
            {
                dt_StockInfoDetail = BaseDal.QueryFirst(x => x.OrderNo == OrderNo && (x.Status == StockStatusEnum.入库中.ObjToInt() || x.Status == StockStatusEnum.出库中.ObjToInt()));
            }
            return dt_StockInfoDetail;
        }

        /// <summary>
        /// 获取库存明细
        /// </summary>
        /// <param name="stockSelectViews">批次号与物料编码</param>
        /// <returns></returns>
        public List<Dt_StockInfoDetail> GetStockInfosByBatchNoCodes(List<StockSelectViewDTO> stockSelectViews)
        {
            var list = new List<Dt_StockInfoDetail>();
            // Runs one query per batch and material code pair and concatenates the results, so a
            // pair listed twice adds its rows twice.
            foreach (var item in stockSelectViews)
            {
                var infos = BaseDal.QueryData(x => x.BatchNo == item.BatchNo && x.MaterielCode == item.MaterielCode);
                if (infos.Count > 0) list.AddRange(infos);
            }
            return list;
        }

        /// <summary>
        /// 获取库存明细
        /// </summary>
        /// <returns></returns>
        public List<Dt_StockInfoDetail> GetStockInfosByBatchNoCodes()
        {
            List<Dt_StockInfoDetail> list = new List<Dt_StockInfoDetail>();
            return list;
        }

        /// <summary>
        /// 获取库存明细
        /// </summary>
        /// <param name="OrderNo">订单号</param>
        /// <param name="BatchNo">批次号</param>
        /// <returns></returns>
        public List<Dt_StockInfoDetail> Get_StockInfoDetails(string OrderNo, string BatchNo = null)
        {
            List<Dt_StockInfoDetail> dt_StockInfoDetails = null;

            // Uses the same filters as Get_StockInfoDetail but returns every matching row instead
            // of only the first.
            if (BatchNo != null)
            {
                dt_StockInfoDetails = BaseDal.QueryData(x => x.OrderNo == OrderNo && x.BatchNo == BatchNo && (x.Status == StockStatusEnum.入库中.ObjToInt() || x.Status == StockStatusEnum.出库中.ObjToInt()));
            }
            else
            {
                dt_StockInfoDetails = BaseDal.QueryData(x => x.OrderNo == OrderNo && (x.Status == StockStatusEnum.入库中.ObjToInt() || x.Status == StockStatusEnum.出库中.ObjToInt()));
            }
            return dt_StockInfoDetails;
        }
    }
}
