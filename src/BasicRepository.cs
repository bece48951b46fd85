/*
 * Repositories over the master-data tables (materials, roadways, warehouses, areas, locations),
 * each a RepositoryBase over the shared unit-of-work client, with BasicRepository handing all five
 * out through one interface. Besides the inherited generic operations, three of them answer
 * "enabled" queries, where enabled means EnableStatus equal to EnableStatusEnum.Normal converted
 * to 0. Their results fit together: enabled warehouse ids can be passed to GetEnableAreaIds, and
 * the area ids it returns, together with roadway numbers, to GetCanOutLocationCodes. Every such
 * query runs against the database each time it is called or read; nothing is cached.
 */
using DORDEBEX_Core.BaseRepository;
using DORDEBEX_Core.Enums;
using DORDEBEX_Core.Helper;
using DORDEBEX_IBasicRepository;
using DORDEBEX_Model.Models;

namespace ZalteNix
{
    /// <summary>
    /// Adds no logic: it only keeps the five repositories the container injected, so a caller that
    /// needs several of them takes a single dependency.
    /// </summary>
    public class BasicRepository : IBasicRepository
    {
        public BasicRepository(IMaterielInfoRepository materielInfoRepository, IRoadwayInfoRepository roadwayInfoRepository, IWarehouseRepository warehouseRepository,
            IAreaInfoRepository areaInfoRepository, ILocationInfoRepository locationInfoRepository)
        {
            MaterielInfoRepository = materielInfoRepository;
            RoadwayInfoRepository = roadwayInfoRepository;
            WarehouseRepository = warehouseRepository;
            AreaInfoRepository = areaInfoRepository;
            LocationInfoRepository = locationInfoRepository;
        }

        public IMaterielInfoRepository MaterielInfoRepository { get; }
        public IRoadwayInfoRepository RoadwayInfoRepository { get; }
        public IWarehouseRepository WarehouseRepository { get; }
        public IAreaInfoRepository AreaInfoRepository { get; }
        public ILocationInfoRepository LocationInfoRepository { get; }
    }

    public class MaterielInfoRepository : RepositoryBase<Dt_MaterielInfo>, IMaterielInfoRepository
    {
        public MaterielInfoRepository(IUnitOfWorkManage unitOfWorkManage) : base(unitOfWorkManage)
        {
        }
    }

    public class RoadwayInfoRepository : RepositoryBase<Dt_RoadwayInfo>, IRoadwayInfoRepository
    {
        public RoadwayInfoRepository(IUnitOfWorkManage unitOfWorkManage) : base(unitOfWorkManage)
        {
        }

        /// <summary>
        /// Although a property, each read runs a query and returns the RoadwayNo of every roadway
        /// whose EnableStatus is 0, with duplicates kept.
        /// </summary>
        public List<string> CanOutRoadwayNos => QueryData(x => x.EnableStatus == EnableStatusEnum.Normal.ObjToInt()).Select(x => x.RoadwayNo).ToList();
    }

    public class WarehouseRepository : RepositoryBase<Dt_Warehouse>, IWarehouseRepository
    {
        public WarehouseRepository(IUnitOfWorkManage unitOfWorkManage) : base(unitOfWorkManage)
        {
        }

        /// <summary>
        /// Each read queries again and returns the Id of every warehouse whose EnableStatus is 0.
        /// </summary>
        public List<int> EnableWarehouseIds => QueryData(x => x.EnableStatus == EnableStatusEnum.Normal.ObjToInt()).Select(x => x.Id).ToList();
    }

    public class AreaInfoRepository : RepositoryBase<Dt_AreaInfo>, IAreaInfoRepository
    {
        public AreaInfoRepository(IUnitOfWorkManage unitOfWorkManage) : base(unitOfWorkManage)
        {
        }

        public List<int> GetEnableAreaIds(List<int> warehouseIds)
        {
            // An area passes only if its WarehouseId is in the list and it is enabled. With areas
            // (5, warehouse 1, enabled) and (6, warehouse 2, disabled), warehouseIds [1, 2] give
            // [5]. An empty list matches no area.
            return QueryData(x => warehouseIds.Contains(x.WarehouseId) && x.EnableStatus == EnableStatusEnum.Normal.ObjToInt()).Select(x => x.Id).ToList();
        }
    }

    public class LocationInfoRepository : RepositoryBase<Dt_LocationInfo>, ILocationInfoRepository
    {
        public LocationInfoRepository(IUnitOfWorkManage unitOfWorkManage) : base(unitOfWorkManage)
        {
        }

        public List<string> GetCanOutLocationCodes(List<string> roadwayNos, List<int> areaIds)
        {
            // All three tests must hold, so an empty roadwayNos or areaIds yields no codes, and a
            // location in an enabled area whose roadway is not listed is left out.
            return QueryData(x => roadwayNos.Contains(x.RoadwayNo) && areaIds.Contains(x.AreaId) && x.EnableStatus == EnableStatusEnum.Normal.ObjToInt())
                .Select(x => x.LocationCode).ToList();
        }
    }
}
