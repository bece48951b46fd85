/*
 * Integration tests for the stock endpoints. Each test starts the program in memory through
 * WebApplicationFactory, pointed by its connection string at a fresh temporary SQLite file, and
 * opens a second SqlSugarClient on the same file. The test seeds rows directly through that
 * client, calls the API over HttpClient, and checks both the JSON reply and the tables read back
 * afterwards. The Stock, Layout and Order helpers build the fixtures, and Dispose removes the
 * file.
 */
using System.Net.Http.Json;
using System.Text.Json;
using DORDEBEX_Core.Enums;
using DORDEBEX_Model.Models;
using Microsoft.AspNetCore.Mvc.Testing;
using SqlSugar;
using Xunit;

namespace ZalteNix.Tests
{
    /// <summary>Each test runs the program on its own temporary SQLite file, with rows it puts in.</summary>
    public class StockTests : IDisposable
    {
        /// <summary>
        /// The Guid file name gives each test its own database, since xUnit builds a new class
        /// instance for every test, so no test sees rows from another.
        /// </summary>
        private readonly string _file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
        private readonly WebApplicationFactory<Program> _factory;
        private readonly HttpClient _client;
        private readonly SqlSugarClient _db;

        public StockTests()
        {
            // Overriding ConnectionStrings:Default makes the program under test open the same file
            // that _db seeds and reads.
            _factory = new WebApplicationFactory<Program>().WithWebHostBuilder(b => b.UseSetting("ConnectionStrings:Default", "Data Source=" + _file));
            _client = _factory.CreateClient();
            _db = new SqlSugarClient(new ConnectionConfig { ConnectionString = "Data Source=" + _file, DbType = DbType.Sqlite });
        }

        /// <summary>
        /// The client and the host are disposed before the file is deleted, so no open connection
        /// is left on it.
        /// </summary>
        public void Dispose()
        {
            _db.Dispose();
            _factory.Dispose();
            File.Delete(_file);
        }

        /// <summary>
        /// ExecuteReturnEntity hands back the inserted row with its key, which the helpers need;
        /// for example, Stock reads stock.Id to link its detail.
        /// </summary>
        private T Add<T>(T row) => _db.Insertable(row).ExecuteReturnEntity();
        private List<T> Rows<T>() => _db.Queryable<T>().ToList();
        /// <summary>
        /// GetFromJsonAsync throws on a non-success status, so tests that expect a failure status
        /// use _client directly.
        /// </summary>
        private Task<JsonElement> Get(string url) => _client.GetFromJsonAsync<JsonElement>("api/" + url);
        /// <summary>
        /// No status check is made here; the reply body is parsed as JSON whatever the status, so
        /// failures are read from its "status" field.
        /// </summary>
        private async Task<JsonElement> Post(string url, object body = null) =>
            await (await _client.PostAsJsonAsync("api/" + url, body)).Content.ReadFromJsonAsync<JsonElement>();
        /// <summary>
        /// Pallet codes are returned in the reply's order, so the array assertions also check
        /// ordering.
        /// </summary>
        private static string[] Pallets(JsonElement stocks) => stocks.EnumerateArray().Select(x => x.GetProperty("palletCode").GetString()).ToArray();

        /// <summary>
        /// Every call makes one stock with one detail of quantity 5, whose status matches the
        /// stock's and whose SerialNumber is the pallet code. The day sets both batch and InDate,
        /// so day 2 gives batch "B2" and 2 January 2026.
        /// </summary>
        private Dt_StockInfo Stock(string pallet, string location, StockStatusEnum status, string materiel = "M1", int day = 1)
        {
            var stock = Add(new Dt_StockInfo { PalletCode = pallet, LocationCode = location, StockStatus = (int)status, InDate = new DateTime(2026, 1, day) });
            Add(new Dt_StockInfoDetail { StockId = stock.Id, OrderNo = "O1", BatchNo = "B" + day, MaterielCode = materiel, StockQuantity = 5, Status = (int)status, SerialNumber = pallet });
            return stock;
        }

        /// <summary>L1 and L6 can give out stock; L2 to L5 each sit behind one disabled roadway, warehouse, area or location.</summary>
        private void Layout()
        {
            // The keys follow insert order on empty tables, so warehouse 1 is enabled and
            // warehouse 2 is disabled. Areas 1 and 3 belong to warehouse 1 and area 2 to warehouse
            // 2; the literal ids below depend on that.
            Add(new Dt_Warehouse());
            Add(new Dt_Warehouse { EnableStatus = (int)EnableStatusEnum.Disable });
            Add(new Dt_AreaInfo { WarehouseId = 1 });
            Add(new Dt_AreaInfo { WarehouseId = 2 });
            Add(new Dt_AreaInfo { WarehouseId = 1, EnableStatus = (int)EnableStatusEnum.Disable });
            Add(new Dt_RoadwayInfo { RoadwayNo = "R1" });
            Add(new Dt_RoadwayInfo { RoadwayNo = "R2", EnableStatus = (int)EnableStatusEnum.Disable });
            // L2 sits on disabled roadway R2, L3 is in area 2 of disabled warehouse 2, L4 is in
            // disabled area 3, and L5 has EnableStatus 1 itself.
            foreach (var (code, roadway, area, enable) in new[] { ("L1", "R1", 1, 0), ("L2", "R2", 1, 0), ("L3", "R1", 2, 0), ("L4", "R1", 3, 0), ("L5", "R1", 1, 1), ("L6", "R1", 1, 0) })
                Add(new Dt_LocationInfo { LocationCode = code, RoadwayNo = roadway, AreaId = area, EnableStatus = enable });
        }

        /// <summary>
        /// Every order line is for material M1, which is registered here too, under one order IN1
        /// that starts as WaitForReceipt.
        /// </summary>
        private Dt_InboundOrder Order(params (string batch, int quantity)[] lines)
        {
            Add(new Dt_MaterielInfo { MaterielCode = "M1", MaterielName = "Bolt" });
            var order = Add(new Dt_InboundOrder { OrderNo = "IN1", OrderStatus = (int)InboundStatusEnum.WaitForReceipt });
            foreach (var (batch, quantity) in lines) Add(new Dt_InboundOrderDetail { OrderId = order.Id, MaterielCode = "M1", BatchNo = batch, OrderQuantity = quantity });
            return order;
        }

        /// <summary>
        /// Each call books one unit of the batch onto the pallet; the later asserts show receipt
        /// quantity 1 and a record going from 1 to 2.
        /// </summary>
        private Task<JsonElement> Inbound(string batch, string pallet) => Post("StockInfo/AddStockInfo", new { traytype = 9, batchNo = batch, Barcode = pallet, productQty = "1" });

        [Fact]
        public async Task GetStockByPalletCode_ReturnsStockWithDetails()
        {
            var stock = Stock("P1", "L1", StockStatusEnum.InStock);
            // The second detail brings P1 to two details. The unknown pallet P9 comes back as a
            // JSON null body rather than an error.
            Add(new Dt_StockInfoDetail { StockId = stock.Id, MaterielCode = "M2" });
            Assert.Equal(2, (await Get("StockInfo/GetStockByPalletCode?palletCode=P1")).GetProperty("details").GetArrayLength());
            Assert.Equal(JsonValueKind.Null, (await Get("StockInfo/GetStockByPalletCode?palletCode=P9")).ValueKind);
        }

        [Fact]
        public async Task AddStockEmpty_NeedsEmptyMaterialThenRegistersPalletWithRecord()
        {
            // Without a material coded Empty000 the call fails and writes no stock. Once that
            // material exists, a single detail of it is tied to E1, with one change record ending
            // at 1.
            Assert.False((await Post("StockInfo/AddStockEmpty?palletCode=E1")).GetProperty("status").GetBoolean());
            Assert.Empty(Rows<Dt_StockInfo>());
            Add(new Dt_MaterielInfo { MaterielCode = "Empty000" });
            Assert.True((await Post("StockInfo/AddStockEmpty?palletCode=E1")).GetProperty("status").GetBoolean());
            var detail = Assert.Single(Rows<Dt_StockInfoDetail>());
            Assert.Equal(("Empty000", Rows<Dt_StockInfo>().Single(x => x.PalletCode == "E1").Id), (detail.MaterielCode, detail.StockId));
            Assert.Equal(1, Assert.Single(Rows<Dt_StockQuantityChangeRecord>()).AfterQuantity);
        }

        [Fact]
        public async Task AddStockInfo_CountsReceiptsOnPalletAndCompletesOrderWhenEveryLineIsFinished()
        {
            // Line B1 needs 2 and line B2 needs 1. After one receipt of B1, that line stands at 1
            // of 2 and is Receiving, and the order is inbounding.
            Order(("B1", 2), ("B2", 1));
            Assert.True((await Inbound("B1", "P1")).GetProperty("status").GetBoolean());
            var stock = Assert.Single(Rows<Dt_StockInfo>());
            var detail = Assert.Single(Rows<Dt_StockInfoDetail>());
            Assert.Equal(("P1", stock.Id, "M1", "IN1"), (stock.PalletCode, detail.StockId, detail.MaterielCode, detail.OrderNo));
            Assert.Equal((1m, (int)OrderDetailStatusEnum.Receiving), (Rows<Dt_InboundOrderDetail>()[0].ReceiptQuantity, Rows<Dt_InboundOrderDetail>()[0].OrderDetailStatus));
            Assert.Equal((int)InboundStatusEnum.inbounding, Rows<Dt_InboundOrder>()[0].OrderStatus);

            // A second receipt on the same pallet adds a detail to the existing stock rather than
            // a new stock. Its record goes from 1 to 2, but the order stays inbounding while B2 is
            // still at 0.
            await Inbound("B1", "P1");
            Assert.Equal(stock.Id, Rows<Dt_StockInfoDetail>()[1].StockId);
            var record = Rows<Dt_StockQuantityChangeRecord>()[1];
            Assert.Equal((1m, 2m), (record.BeforeQuantity, record.AfterQuantity));
            Assert.Equal((int)InboundStatusEnum.inbounding, Rows<Dt_InboundOrder>()[0].OrderStatus);
            // Pallet P2 fills B2, so both lines are finished and the order completes.
            await Inbound("B2", "P2");
            Assert.All(Rows<Dt_InboundOrderDetail>(), x => Assert.Equal((int)OrderDetailStatusEnum.HaveFinished, x.OrderDetailStatus));
            Assert.Equal((int)InboundStatusEnum.InboundCompleted, Rows<Dt_InboundOrder>()[0].OrderStatus);

            // B7 has no order line, so the call fails and only P1 and P2 remain as stocks.
            Assert.False((await Inbound("B7", "P3")).GetProperty("status").GetBoolean());
            Assert.Equal(2, Rows<Dt_StockInfo>().Count);
        }

        [Fact]
        public async Task GetUseableStocks_KeepsOutStockBehindAnythingDisabled()
        {
            Layout();
            // L2 to L5 are blocked by Layout, and pallet M2 at usable L1 holds another material,
            // so only SL1 qualifies.
            foreach (var location in new[] { "L1", "L2", "L3", "L4", "L5" }) Stock("S" + location, location, StockStatusEnum.InStock);
            Stock("M2", "L1", StockStatusEnum.InStock, "M2");
            Assert.Equal(["SL1"], Pallets(await Get("StockInfo/GetUseableStocks?materielCode=M1")));
        }

        [Fact]
        public async Task GetStockSelectViews_GroupsSealedRowsOfMaterialByLocation()
        {
            // S1 and S2 are sealed M1 at L1 and merge into one view with pallets "S1,S2" and
            // quantity 5 + 5 = 10. S3 is not sealed and S4 is M2, so neither appears.
            Stock("S1", "L1", StockStatusEnum.Sealed);
            Stock("S2", "L1", StockStatusEnum.Sealed);
            Stock("S3", "L2", StockStatusEnum.InStock);
            Stock("S4", "L3", StockStatusEnum.Sealed, "M2");
            var view = Assert.Single((await Get("StockInfo/GetStockSelectViews?materielCode=M1")).EnumerateArray());
            Assert.Equal(("L1", "S1,S2", 10m), (view.GetProperty("locationCode").GetString(), view.GetProperty("palletCode").GetString(), view.GetProperty("useableQuantity").GetDecimal()));
            using (var connection = new Microsoft.Data.Sqlite.SqliteConnection("Data Source=" + _file))
            {
                connection.Open();
                // Dropping the detail table makes the query fail, and the endpoint is expected to
                // answer with status 500, read through GetAsync.
                new Microsoft.Data.Sqlite.SqliteCommand("DROP TABLE Dt_StockInfoDetail", connection).ExecuteNonQuery();
            }
            Assert.Equal(500, (int)(await _client.GetAsync("api/StockInfo/GetStockSelectViews?materielCode=M1")).StatusCode);
        }

        [Fact]
        public async Task GetOutboundStocks_TakesWholeLocationsThenNewestPalletAndLeavesResidue()
        {
            Layout();
            // Every pallet holds 5 of M1. L1 and L6 are the only usable locations; S1 and S2 sit
            // at L1, S3 and S4 at L6, and the days make S4 the newest pallet.
            Stock("S1", "L1", StockStatusEnum.InStock, day: 1);
            Stock("S2", "L1", StockStatusEnum.InStock, day: 2);
            Stock("S3", "L6", StockStatusEnum.InStock, day: 3);
            Stock("S4", "L6", StockStatusEnum.InStock, day: 4);
            var picked = await Get("StockInfo/GetOutboundStocks?materielCode=M1&needQuantity=3");
            Assert.Equal(["S1", "S2", "S4"], Pallets(picked.GetProperty("stocks")));
            Assert.Equal(0m, picked.GetProperty("residueQuantity").GetDecimal());
            picked = await Get("StockInfo/GetOutboundStocks?materielCode=M1&needQuantity=7");
            // Asking for 7 takes all four pallets and still leaves a residue of 3.
            Assert.Equal((4, 3m), (picked.GetProperty("stocks").GetArrayLength(), picked.GetProperty("residueQuantity").GetDecimal()));
        }

        [Fact]
        public async Task DeleteData_TakesBackReceiptsDeletesEmptiedStockAndRefusesStoredDetails()
        {
            // Two receipts on P1 give two details, ids[0] and ids[1], and the line's receipt
            // quantity reaches 2.
            Order(("B1", 2));
            await Inbound("B1", "P1");
            await Inbound("B1", "P1");
            var ids = Rows<Dt_StockInfoDetail>().Select(x => x.Id).ToArray();
            var stored = Stock("S1", "L1", StockStatusEnum.InStock);
            // A batch that includes the detail of stored pallet S1 is refused as a whole, as is an
            // unknown id; all three details survive.
            Assert.False((await Post("StockInfoDetail/DeleteData", new[] { ids[0], Rows<Dt_StockInfoDetail>().Single(x => x.StockId == stored.Id).Id })).GetProperty("status").GetBoolean());
            Assert.False((await Post("StockInfoDetail/DeleteData", new[] { 99 })).GetProperty("status").GetBoolean());
            Assert.Equal(3, Rows<Dt_StockInfoDetail>().Count);

            // Removing one receipt lowers the line to 1 and keeps stock P1, because it still holds
            // ids[1].
            Assert.True((await Post("StockInfoDetail/DeleteData", new[] { ids[0] })).GetProperty("status").GetBoolean());
            Assert.Equal((2, 2, 1m), (Rows<Dt_StockInfoDetail>().Count, Rows<Dt_StockInfo>().Count, Rows<Dt_InboundOrderDetail>()[0].ReceiptQuantity));
            // Removing the last detail of P1 deletes P1 itself, and the line and order drop back
            // to their starting status with receipt 0.
            await Post("StockInfoDetail/DeleteData", new[] { ids[1] });
            Assert.Equal("S1", Assert.Single(Rows<Dt_StockInfo>()).PalletCode);
            Assert.Equal((0m, (int)OrderDetailStatusEnum.新建), (Rows<Dt_InboundOrderDetail>()[0].ReceiptQuantity, Rows<Dt_InboundOrderDetail>()[0].OrderDetailStatus));
            Assert.Equal((int)InboundStatusEnum.新建, Rows<Dt_InboundOrder>()[0].OrderStatus);
        }

        [Fact]
        public async Task ExistSerialNumbers_FindsAnyOfTheNumbers()
        {
            // Stock sets SerialNumber to the pallet code, so SN1 exists.
            Stock("SN1", "L1", StockStatusEnum.InStock);
            Assert.True((await Get("StockInfoDetail/ExistSerialNumber?serialNumber=SN1")).GetBoolean());
            Assert.False((await Get("StockInfoDetail/ExistSerialNumber?serialNumber=SN2")).GetBoolean());
            // One known number in the list is enough for true; an empty list gives false.
            Assert.True((await Post("StockInfoDetail/ExistSerialNumbers", new[] { "SN2", "SN1" })).GetBoolean());
            Assert.False((await Post("StockInfoDetail/ExistSerialNumbers", new string[0])).GetBoolean());
        }

        [Fact]
        public async Task Get_StockInfoDetails_OnlyMovingDetailsOfAnyOrOneBatch()
        {
            // The days give batches B1, B2 and B3. Only the details whose status is not InStock, A
            // and B, are listed for O1.
            Stock("A", "L1", StockStatusEnum.入库中, day: 1);
            Stock("B", "L1", StockStatusEnum.出库中, day: 2);
            Stock("C", "L1", StockStatusEnum.InStock, day: 3);
            Assert.Equal(["A", "B"], (await Get("StockInfoDetail/Get_StockInfoDetails?orderNo=O1")).EnumerateArray().Select(x => x.GetProperty("serialNumber").GetString()));
            Assert.Equal("B", (await Get("StockInfoDetail/Get_StockInfoDetail?orderNo=O1&batchNo=B2")).GetProperty("serialNumber").GetString());
            // B3 belongs to C, which is InStock, so the single lookup gives null.
            Assert.Equal(JsonValueKind.Null, (await Get("StockInfoDetail/Get_StockInfoDetail?orderNo=O1&batchNo=B3")).ValueKind);
        }

        [Fact]
        public async Task GetStockInfosByBatchNoCodes_MatchesBatchAndMaterialPairs()
        {
            // A is (B1, M1), B is (B1, M2) and C is (B2, M1).
            Stock("A", "L1", StockStatusEnum.InStock, day: 1);
            Stock("B", "L1", StockStatusEnum.InStock, "M2", day: 1);
            Stock("C", "L1", StockStatusEnum.InStock, day: 2);
            var found = await Post("StockInfoDetail/GetStockInfosByBatchNoCodes", new[] { new { BatchNo = "B1", MaterielCode = "M2" }, new { BatchNo = "B2", MaterielCode = "M1" } });
            // A shares batch B1 with a requested pair but not its material, so it is left out.
            Assert.Equal(["B", "C"], found.EnumerateArray().Select(x => x.GetProperty("serialNumber").GetString()));
        }

        [Fact]
        public async Task GetPageData_JoinsLocationsAndFiltersOnViewColumns()
        {
            Layout();
            Stock("S1", "L1", StockStatusEnum.InStock);
            Stock("S2", "L2", StockStatusEnum.InStock);
            // No location row has the code NONE, so the join drops S3 and the total is 2.
            Stock("S3", "NONE", StockStatusEnum.InStock);
            Assert.Equal(2, (await Post("StockView/GetPageData", new { })).GetProperty("total").GetInt32());
            // RoadwayNo R2 leaves only S2 at L2, while the unknown key Bogus does not stop the
            // query.
            var page = await Post("StockView/GetPageData", new { Filter = new Dictionary<string, string> { ["RoadwayNo"] = "R2", ["Bogus"] = "x" } });
            Assert.Equal(["S2"], Pallets(page.GetProperty("rows")));
        }

        [Fact]
        public async Task GetDetailPage_FindsDetailsByNumberOrStringValue()
        {
            var stock = Stock("S1", "L1", StockStatusEnum.InStock);
            Stock("S2", "L1", StockStatusEnum.InStock);
            foreach (object value in new object[] { stock.Id, stock.Id.ToString() })
                Assert.Equal("S1", (await Post("StockView/GetDetailPage", new { Value = value })).GetProperty("rows")[0].GetProperty("SerialNumber").GetString());
            // Without a Value, no detail matches.
            Assert.Equal(0, (await Post("StockView/GetDetailPage", new { })).GetProperty("total").GetInt32());
        }

        [Fact]
        public async Task HistoryDeleteData_DeletesRowsByKey()
        {
            var stock = Add(new Dt_StockInfo_Hty { PalletCode = "H1" });
            Add(new Dt_StockInfo_Hty { PalletCode = "H2" });
            var detail = Add(new Dt_StockInfoDetail_Hty { BatchNo = "B1" });
            // Both history tables delete by the key posted, leaving only H2 and no detail.
            await Post("StockInfo_Hty/DeleteData", new[] { stock.Id });
            await Post("StockInfoDetail_Hty/DeleteData", new[] { detail.Id });
            Assert.Equal("H2", Assert.Single(Rows<Dt_StockInfo_Hty>()).PalletCode);
            Assert.Empty(Rows<Dt_StockInfoDetail_Hty>());
        }
    }
}
