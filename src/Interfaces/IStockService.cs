/*
 * Service contracts behind the stock endpoints. IStockService groups the header and detail
 * services that Program resolves, the two history services only inherit deletes, and
 * IStockViewService serves the paged stock view.
 */
using DORDEBEX_Core;
using DORDEBEX_Core.BaseServices;
using DORDEBEX_DTO.Stock;
using DORDEBEX_DTO.WCSInfo;
using DORDEBEX_Model.Models;

namespace DORDEBEX_IStockService
{
    public interface IStockService
    {
        IStockInfoDetailService StockInfoDetailService { get; }
        IStockInfoService StockInfoService { get; }
    }

    public interface IStockInfoService : IService<Dt_StockInfo>
    {
        Dt_StockInfo GetStockByPalletCode(string palletCode);
        WebResponseContent AddStockEmpty(string palletCode);
        /// <summary>
        /// Both arguments are ref. Only when the returned Status is true does the endpoint save
        /// inboundOrder and its Details and pass stockInfo to AddMaterielGroup.
        /// </summary>
        WebResponseContent AddStockInfo(ref Dt_StockInfo stockInfo, ref Dt_InboundOrder inboundOrder, ProductionlineDTO productionlineDTO);
        void AddMaterielGroup(Dt_StockInfo stockInfo);
        List<Dt_StockInfo> GetUseableStocks(string materielCode);
        List<StockSelectViewDTO> GetStockSelectViews(string materielCode);
        /// <summary>
        /// The endpoint passes GetUseableStocks for the same material as stockInfos, and returns
        /// the chosen stocks together with residueQuantity.
        /// </summary>
        List<Dt_StockInfo> GetOutboundStocks(List<Dt_StockInfo> stockInfos, string materielCode, decimal needQuantity, out decimal residueQuantity);
    }

    public interface IStockInfoDetailService : IService<Dt_StockInfoDetail>
    {
        bool ExistSerialNumber(string SerialNumber);
        bool ExistSerialNumbers(List<string> SerialNumbers);
        Dt_StockInfoDetail Get_StockInfoDetail(string OrderNo, string BatchNo = null);
        List<Dt_StockInfoDetail> GetStockInfosByBatchNoCodes(List<StockSelectViewDTO> stockSelectViews);
        List<Dt_StockInfoDetail> GetStockInfosByBatchNoCodes();
        List<Dt_StockInfoDetail> Get_StockInfoDetails(string OrderNo, string BatchNo = null);
    }

    public interface IStockInfo_HtyService : IService<Dt_StockInfo_Hty>
    {
    }

    public interface IStockInfoDetail_HtyService : IService<Dt_StockInfoDetail_Hty>
    {
    }

    public interface IStockViewService
    {
        PageGridData<StockViewDTO> GetPageData(PageDataOptions options);
        /// <summary>
        /// Returns object; by the time of this call the endpoint has already turned a JSON Value
        /// into text.
        /// </summary>
        object GetDetailPage(PageDataOptions pageData);
    }
}
