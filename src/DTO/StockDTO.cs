/*
 * Data shapes for the HTTP side. StockViewDTO flattens a stock together with the location it
 * stands at and can carry its details. StockSelectViewDTO is one pickable line (location,
 * material, pallet, usable quantity, batch), returned by GetStockSelectViews and accepted by
 * GetStockInfosByBatchNoCodes. ProductionlineDTO is the JSON body posted to the AddStockInfo
 * endpoint.
 */
using DORDEBEX_Model.Models;
using SqlSugar;

namespace DORDEBEX_DTO.Stock
{
    /// <summary>A stock joined with its location.</summary>
    public class StockViewDTO
    {
        public int StockId { get; set; }
        public string PalletCode { get; set; }
        public int StockStatus { get; set; }
        public bool IsFull { get; set; }
        public string StockRemark { get; set; }
        public string Creater { get; set; }
        public DateTime CreateDate { get; set; }
        public string Modifier { get; set; }
        public DateTime? ModifyDate { get; set; }
        public string LocationCode { get; set; }
        public string LocationName { get; set; }
        public int AreaId { get; set; }
        public string RoadwayNo { get; set; }
        public int Row { get; set; }
        public int Column { get; set; }
        public int Layer { get; set; }
        public int Depth { get; set; }
        public int LocationStatus { get; set; }
        public int LocationType { get; set; }
        public int EnalbeStatus { get; set; }

        /// <summary>
        /// Linked by each detail's StockId; the list stays null unless a query or mapping fills it.
        /// </summary>
        [Navigate(NavigateType.OneToMany, nameof(Dt_StockInfoDetail.StockId))]
        public List<Dt_StockInfoDetail> Details { get; set; }
    }

    public class StockSelectViewDTO
    {
        public string LocationCode { get; set; }
        public string MaterielCode { get; set; }
        public string MaterielName { get; set; }
        public string PalletCode { get; set; }
        public decimal UseableQuantity { get; set; }
        public string BatchNo { get; set; }
    }
}

namespace DORDEBEX_DTO.WCSInfo
{
    /// <summary>A product reported by the production line.</summary>
    public class ProductionlineDTO
    {
        public int traytype { get; set; }
        public string batchNo { get; set; }
        /// <summary>
        /// The AddStockInfo endpoint looks up the stock by this value as its pallet code, and finds
        /// the inbound order by batchNo.
        /// </summary>
        public string Barcode { get; set; }
        /// <summary>
        /// The quantity arrives as text, not as a number.
        /// </summary>
        public string productQty { get; set; }
    }
}
