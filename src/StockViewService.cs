/*
 * Serves paged stock grids. GetPageData joins stock headers with their storage locations into
 * StockViewDTO rows. GetDetailPage pages the detail rows for one header, found through the
 * Navigate-marked property of StockViewDTO. Both query through one database client taken from the
 * unit-of-work manager when the service is built.
 */
using SqlSugar;
using System.Dynamic;
using System.Linq.Expressions;
using System.Reflection;
using DORDEBEX_Core;
using DORDEBEX_Core.BaseRepository;
using DORDEBEX_Core.Helper;
using DORDEBEX_Core.Utilities;
using DORDEBEX_DTO.Stock;
using DORDEBEX_IStockService;
using DORDEBEX_Model.Models;

namespace ZalteNix
{
    public class StockViewService : IStockViewService
    {

        private readonly IUnitOfWorkManage _unitOfWorkManage;

        private readonly SqlSugarClient _dbBase;
        public StockViewService(IUnitOfWorkManage unitOfWorkManage)
        {
            _unitOfWorkManage = unitOfWorkManage;
            // The client is fetched once here and reused by every query of this instance.
            _dbBase = unitOfWorkManage.GetDbClient();
        }
        #region 接口具体实现
        /// <summary>
        /// 获取页面数据
        /// </summary>
        /// <returns></returns>
        public virtual PageGridData<StockViewDTO> GetPageData(PageDataOptions options)
        {
            // The page options are checked against the DTO's properties and turned into a where
            // clause, which is applied only when it is not empty.
            string where = options.ValidatePageOptions(typeof(StockViewDTO).GetProperties());
            int totalCount = 0;

            var StockInfoQuery = _dbBase.Queryable<Dt_StockInfo>();
            var LocationInfoQuery = _dbBase.Queryable<Dt_LocationInfo>();

            // The inner join drops stock whose location code has no location row; ToPageList fills
            // totalCount with the full number of matches for the grid's paging.
            var data = StockInfoQuery.InnerJoin(LocationInfoQuery, (b, a) => a.LocationCode == b.LocationCode).WhereIF(!string.IsNullOrEmpty(where), where).Select((b, a) => new StockViewDTO
            {
                AreaId = a.AreaId,
                LocationCode = b.LocationCode,
                Column = a.Column,
                CreateDate = b.CreateDate,
                Creater = b.Creater,
                Depth = a.Depth,
                EnalbeStatus = a.EnableStatus,
                IsFull = b.IsFull,
                Layer = a.Layer,
                LocationName = a.LocationName,
                LocationStatus = a.LocationStatus,
                LocationType = a.LocationType,
                Modifier = b.Modifier,
                ModifyDate = b.ModifyDate,
                PalletCode = b.PalletCode,
                StockRemark = b.Remark,
                RoadwayNo = a.RoadwayNo,
                Row = a.Row,
                StockId=b.Id,
                StockStatus = b.StockStatus,
                Details=b.Details
            }).ToPageList(options.Page, options.Rows, ref totalCount);

            return new PageGridData<StockViewDTO>(totalCount, data);
        }
        #endregion
        #region 可选接口
        public virtual object GetDetailPage(PageDataOptions pageData)
        {
            var typeInfo = typeof(StockViewDTO);

            // Without a parent key value there is nothing to look up, so an empty grid with a zero
            // count is returned.
            if (pageData.Value == null) return new PageGridData<object>(0, null);
            //Key名称
            string key = EntityProperties.GetKeyName(typeInfo);
            int totalCount = 0;

            PropertyInfo info = typeInfo.GetProperties().FirstOrDefault(x => x.GetCustomAttribute<Navigate>() != null);
            if (info != null)
            {
                // The Navigate property must be a generic collection. Its element type names the
                // table queried, and the attribute's name gives the column compared with the
                // parent value; for example, Value 12 pages the rows whose column equals 12,
                // returned as ExpandoObject rows.
                Type type = info.PropertyType.GetGenericArguments()[0];
                Navigate navigate = info.GetCustomAttribute<Navigate>();

                if (navigate != null)
                {
                    List<ExpandoObject> data = _dbBase.Queryable(type.Name, "detail").Where(navigate.GetName(), "=", pageData.Value).ToPageList(pageData.Page, pageData.Rows, ref totalCount);
                    return new PageGridData<ExpandoObject>(totalCount, data);
                }
            }

            // If StockViewDTO has no Navigate property, an empty grid is returned as well.
            return new PageGridData<object>(0, null);
        }
        #endregion
    }
}
