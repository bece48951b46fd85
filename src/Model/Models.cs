/*
 * Entity classes, one table each, named after the class; Program creates the tables at start-up
 * from every type in this namespace. Each key is an identity int marked with
 * SugarColumn(IsPrimaryKey), the flag that GetKeyName and ServiceBase.DeleteData rely on. Navigate
 * lists tie Dt_StockInfo to its details through StockId and Dt_InboundOrder to its details through
 * OrderId, and they are filled only when a query includes them. The two _Hty classes inherit every
 * column of their base and so mirror it in tables of their own.
 */
using SqlSugar;

namespace DORDEBEX_Model.Models
{
    public class Dt_StockInfo
    {
        /// <summary>
        /// Assigned by the database on insert and 0 before that; a change record made for a stock
        /// not yet saved carries StockId 0.
        /// </summary>
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public int Id { get; set; }
        public string PalletCode { get; set; }
        public string LocationCode { get; set; }
        public int StockStatus { get; set; }
        public bool IsFull { get; set; }
        public DateTime? InDate { get; set; }
        public string Remark { get; set; }
        public string Creater { get; set; }
        /// <summary>
        /// Set to the local time when the object is constructed, not when the row is saved.
        /// </summary>
        public DateTime CreateDate { get; set; } = DateTime.Now;
        public string Modifier { get; set; }
        public DateTime? ModifyDate { get; set; }

        /// <summary>
        /// Filled only when a query includes it; each detail whose StockId equals this Id belongs
        /// here.
        /// </summary>
        [Navigate(NavigateType.OneToMany, nameof(Dt_StockInfoDetail.StockId))]
        public List<Dt_StockInfoDetail> Details { get; set; }
    }

    public class Dt_StockInfoDetail
    {
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public int Id { get; set; }
        /// <summary>
        /// Refers to Dt_StockInfo.Id.
        /// </summary>
        public int StockId { get; set; }
        public string OrderNo { get; set; }
        public string MaterielCode { get; set; }
        public string MaterielName { get; set; }
        public string BatchNo { get; set; }
        /// <summary>
        /// Copied as ChangeQuantity into each change record.
        /// </summary>
        public decimal StockQuantity { get; set; }
        public string SerialNumber { get; set; }
        public int Status { get; set; }
        public string Creater { get; set; }
        public DateTime CreateDate { get; set; } = DateTime.Now;
    }

    /// <summary>History of stock headers, with the columns of Dt_StockInfo.</summary>
    public class Dt_StockInfo_Hty : Dt_StockInfo
    {
    }

    /// <summary>History of stock details, with the columns of Dt_StockInfoDetail.</summary>
    public class Dt_StockInfoDetail_Hty : Dt_StockInfoDetail
    {
    }

    /// <summary>
    /// One row per detail per recorded change. ChangeQuantity is that detail's quantity, while
    /// BeforeQuantity and AfterQuantity are the same for all rows of one call, and ChangeType holds
    /// the StockChangeType number.
    /// </summary>
    public class Dt_StockQuantityChangeRecord
    {
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public int Id { get; set; }
        public int StockId { get; set; }
        public string MaterielCode { get; set; }
        public string BatchNo { get; set; }
        public decimal ChangeQuantity { get; set; }
        public decimal BeforeQuantity { get; set; }
        public decimal AfterQuantity { get; set; }
        public int ChangeType { get; set; }
    }

    public class Dt_LocationInfo
    {
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public int Id { get; set; }
        public string LocationCode { get; set; }
        public string LocationName { get; set; }
        /// <summary>
        /// Refers to Dt_AreaInfo.Id and is matched against the enabled area ids.
        /// </summary>
        public int AreaId { get; set; }
        public string RoadwayNo { get; set; }
        public int Row { get; set; }
        public int Column { get; set; }
        public int Layer { get; set; }
        public int Depth { get; set; }
        public int LocationStatus { get; set; }
        public int LocationType { get; set; }
        /// <summary>
        /// Only 0 (Normal) makes the location eligible for GetCanOutLocationCodes.
        /// </summary>
        public int EnableStatus { get; set; }
    }

    public class Dt_RoadwayInfo
    {
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public int Id { get; set; }
        public string RoadwayNo { get; set; }
        /// <summary>
        /// Only roadways with 0 here appear in CanOutRoadwayNos.
        /// </summary>
        public int EnableStatus { get; set; }
    }

    public class Dt_Warehouse
    {
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public int Id { get; set; }
        /// <summary>
        /// Only warehouses with 0 here appear in EnableWarehouseIds.
        /// </summary>
        public int EnableStatus { get; set; }
    }

    public class Dt_AreaInfo
    {
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public int Id { get; set; }
        /// <summary>
        /// Links the area to Dt_Warehouse.Id; GetEnableAreaIds filters on it.
        /// </summary>
        public int WarehouseId { get; set; }
        public int EnableStatus { get; set; }
    }

    public class Dt_MaterielInfo
    {
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public int Id { get; set; }
        public string MaterielCode { get; set; }
        public string MaterielName { get; set; }
    }

    public class Dt_InboundOrder
    {
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public int Id { get; set; }
        public string OrderNo { get; set; }
        public int OrderStatus { get; set; }

        /// <summary>
        /// The AddStockInfo endpoint loads this list to find the order that holds a detail of the
        /// posted batch.
        /// </summary>
        [Navigate(NavigateType.OneToMany, nameof(Dt_InboundOrderDetail.OrderId))]
        public List<Dt_InboundOrderDetail> Details { get; set; }
    }

    public class Dt_InboundOrderDetail
    {
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public int Id { get; set; }
        /// <summary>
        /// Refers to Dt_InboundOrder.Id.
        /// </summary>
        public int OrderId { get; set; }
        public string MaterielCode { get; set; }
        public string BatchNo { get; set; }
        public decimal OrderQuantity { get; set; }
        public decimal ReceiptQuantity { get; set; }
        public int OrderDetailStatus { get; set; }
    }
}
