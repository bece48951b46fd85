/*
 * Contracts for the master-data repositories: each extends IRepository<T> for its table with the
 * generic operations, three add the enabled-only lookups, and IBasicRepository groups all five
 * behind one dependency.
 */
using DORDEBEX_Core.BaseRepository;
using DORDEBEX_Model.Models;

namespace DORDEBEX_IBasicRepository
{
    public interface IBasicRepository
    {
        IMaterielInfoRepository MaterielInfoRepository { get; }
        IRoadwayInfoRepository RoadwayInfoRepository { get; }
        IWarehouseRepository WarehouseRepository { get; }
        IAreaInfoRepository AreaInfoRepository { get; }
        ILocationInfoRepository LocationInfoRepository { get; }
    }

    public interface IMaterielInfoRepository : IRepository<Dt_MaterielInfo>
    {
    }

    public interface IRoadwayInfoRepository : IRepository<Dt_RoadwayInfo>
    {
        /// <summary>
        /// Declared as a property, yet the implementation queries on every read.
        /// </summary>
        List<string> CanOutRoadwayNos { get; }
    }

    public interface IWarehouseRepository : IRepository<Dt_Warehouse>
    {
        List<int> EnableWarehouseIds { get; }
    }

    public interface IAreaInfoRepository : IRepository<Dt_AreaInfo>
    {
        List<int> GetEnableAreaIds(List<int> warehouseIds);
    }

    public interface ILocationInfoRepository : IRepository<Dt_LocationInfo>
    {
        /// <summary>
        /// Only codes of enabled locations that lie in both a listed roadway and a listed area.
        /// </summary>
        List<string> GetCanOutLocationCodes(List<string> roadwayNos, List<int> areaIds);
    }
}
