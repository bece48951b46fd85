/*
 * Minimal API host for stock data. It registers a scoped SqlSugar client for SQLite, and registers
 * every concrete class of the ZalteNix namespace under each of its interfaces from this assembly.
 * It then creates the tables for the model types once at start and maps HTTP endpoints that
 * forward to the stock services. Within one request, all repositories and services share the
 * scoped client through UnitOfWorkManage, so their commands go through the same client.
 */
using System.Text.Json;
using DORDEBEX_Core;
using DORDEBEX_Core.BaseRepository;
using DORDEBEX_DTO.Stock;
using DORDEBEX_DTO.WCSInfo;
using DORDEBEX_IStockService;
using DORDEBEX_Model.Models;
using SqlSugar;

var builder = WebApplication.CreateBuilder(args);
// Reads the connection string named Default and targets SQLite; it is used once per request and
// once for table creation.
SqlSugarClient NewClient(IConfiguration configuration) =>
    new(new ConnectionConfig { ConnectionString = configuration.GetConnectionString("Default"), DbType = DbType.Sqlite });

// Scoped, so each request gets one client. UnitOfWorkManage receives it and hands it to every
// repository of that request, and the container disposes it when the request ends.
builder.Services.AddScoped(x => NewClient(x.GetRequiredService<IConfiguration>()));
builder.Services.AddAutoMapper(typeof(Program));
// Every repository and service of this program, by the interfaces it implements.
foreach (var type in typeof(Program).Assembly.GetTypes().Where(x => x.Namespace == "ZalteNix" && x.IsClass && !x.IsAbstract))
    foreach (var contract in type.GetInterfaces().Where(x => x.Assembly == typeof(Program).Assembly))
        builder.Services.AddScoped(contract, type);

var app = builder.Build();
// A separate client, disposed at once, creates the tables before the first request; any type
// placed in the models namespace is treated as a table.
using (var db = NewClient(app.Configuration))
    db.CodeFirst.InitTables(typeof(Program).Assembly.GetTypes().Where(x => x.Namespace == "DORDEBEX_Model.Models").ToArray());

// Services come from the container, and simple parameters such as palletCode are taken from the
// query string.
app.MapGet("api/StockInfo/GetStockByPalletCode", (IStockService stock, string palletCode) => stock.StockInfoService.GetStockByPalletCode(palletCode));
app.MapPost("api/StockInfo/AddStockEmpty", (IStockService stock, string palletCode) => stock.StockInfoService.AddStockEmpty(palletCode));
// The ProductionlineDTO is read from the JSON body, and the stock services and this handler work
// on the same request client.
app.MapPost("api/StockInfo/AddStockInfo", (IStockService stock, IUnitOfWorkManage unitOfWork, ProductionlineDTO productionlineDTO) =>
{
    var db = unitOfWork.GetDbClient();
    // The first order that has any detail with the posted batchNo, with all of its details loaded.
    var inboundOrder = db.Queryable<Dt_InboundOrder>().Includes(x => x.Details).First(x => x.Details.Any(v => v.BatchNo == productionlineDTO.batchNo));
    // When no stock has the Barcode as its pallet code, a new unsaved stock with an empty detail
    // list is used instead.
    var stockInfo = stock.StockInfoService.GetStockByPalletCode(productionlineDTO.Barcode) ?? new Dt_StockInfo { Details = new List<Dt_StockInfoDetail>() };
    var content = stock.StockInfoService.AddStockInfo(ref stockInfo, ref inboundOrder, productionlineDTO);
    // Saving happens only after AddStockInfo reports success, and in this order: the material
    // group, then the order row, then its details.
    if (content.Status)
    {
        stock.StockInfoService.AddMaterielGroup(stockInfo);
        db.Updateable(inboundOrder).ExecuteCommand();
        // Details are updated separately because updating the order does not write its Details
        // list.
        db.Updateable(inboundOrder.Details).ExecuteCommand();
    }
    return content;
});
app.MapGet("api/StockInfo/GetUseableStocks", (IStockService stock, string materielCode) => stock.StockInfoService.GetUseableStocks(materielCode));
app.MapGet("api/StockInfo/GetStockSelectViews", (IStockService stock, string materielCode) => stock.StockInfoService.GetStockSelectViews(materielCode));
app.MapGet("api/StockInfo/GetOutboundStocks", (IStockService stock, string materielCode, decimal needQuantity) =>
{
    // The stocks to choose from are all usable stocks of the same material; residueQuantity is
    // filled by the call through out.
    var stocks = stock.StockInfoService.GetOutboundStocks(stock.StockInfoService.GetUseableStocks(materielCode), materielCode, needQuantity, out decimal residueQuantity);
    // Serialised as an object with stocks and residueQuantity fields.
    return new { stocks, residueQuantity };
});
// Cast<object> boxes each int so the keys fit the object[] parameter of ServiceBase.DeleteData.
app.MapPost("api/StockInfoDetail/DeleteData", (IStockService stock, int[] keys) => stock.StockInfoDetailService.DeleteData(keys.Cast<object>().ToArray()));
app.MapGet("api/StockInfoDetail/ExistSerialNumber", (IStockService stock, string serialNumber) => stock.StockInfoDetailService.ExistSerialNumber(serialNumber));
app.MapPost("api/StockInfoDetail/ExistSerialNumbers", (IStockService stock, List<string> serialNumbers) => stock.StockInfoDetailService.ExistSerialNumbers(serialNumbers));
app.MapGet("api/StockInfoDetail/Get_StockInfoDetail", (IStockService stock, string orderNo, string batchNo) => stock.StockInfoDetailService.Get_StockInfoDetail(orderNo, batchNo));
app.MapGet("api/StockInfoDetail/Get_StockInfoDetails", (IStockService stock, string orderNo, string batchNo) => stock.StockInfoDetailService.Get_StockInfoDetails(orderNo, batchNo));
app.MapPost("api/StockInfoDetail/GetStockInfosByBatchNoCodes", (IStockService stock, List<StockSelectViewDTO> stockSelectViews) => stock.StockInfoDetailService.GetStockInfosByBatchNoCodes(stockSelectViews));
// The options come from the JSON body.
app.MapPost("api/StockView/GetPageData", (IStockViewService stockView, PageDataOptions options) => stockView.GetPageData(options));
app.MapPost("api/StockView/GetDetailPage", (IStockViewService stockView, PageDataOptions options) =>
{
    // A JSON number or string arrives as a JsonElement; the database takes its text.
    if (options.Value is JsonElement value) options.Value = value.ToString();
    return stockView.GetDetailPage(options);
});
// The history deletes resolve their own services directly rather than going through IStockService.
app.MapPost("api/StockInfo_Hty/DeleteData", (IStockInfo_HtyService service, int[] keys) => service.DeleteData(keys.Cast<object>().ToArray()));
app.MapPost("api/StockInfoDetail_Hty/DeleteData", (IStockInfoDetail_HtyService service, int[] keys) => service.DeleteData(keys.Cast<object>().ToArray()));

app.Run();
