/*
 * Response envelope, paging types and small helpers shared by the services. WebResponseContent
 * carries a status and a message, while PageDataOptions and PageGridData describe a page request
 * and its result. ObjToInt converts values to numbers, ValidatePageOptions builds a WHERE fragment
 * from filters, and GetKeyName finds an entity's key property. The enums give the numeric codes
 * that int columns are compared against or store.
 */
using System.Reflection;
using SqlSugar;

namespace DORDEBEX_Core
{
    public class WebResponseContent
    {
        public bool Status { get; set; }
        public string Message { get; set; }

        /// <summary>
        /// A new object on every read, so no response is shared between calls; OK and Error set
        /// fields on it and return the same object for chaining.
        /// </summary>
        public static WebResponseContent Instance => new WebResponseContent();

        public WebResponseContent OK()
        {
            Status = true;
            return this;
        }

        /// <summary>
        /// Sets Status to false and replaces Message, which becomes null when no text is given.
        /// </summary>
        public WebResponseContent Error(string message = null)
        {
            Status = false;
            Message = message;
            return this;
        }
    }

    public class PageDataOptions
    {
        /// <summary>
        /// When the request omits them, paging starts at page 1 with 30 rows.
        /// </summary>
        public int Page { get; set; } = 1;
        public int Rows { get; set; } = 30;
        /// <summary>
        /// Holds any type; the GetDetailPage endpoint turns a JSON element into its text before
        /// passing the options on.
        /// </summary>
        public object Value { get; set; }
        /// <summary>Column name and the value it must equal.</summary>
        public Dictionary<string, string> Filter { get; set; }
    }

    public class PageGridData<T>
    {
        public PageGridData(int total, List<T> rows)
        {
            Total = total;
            Rows = rows;
        }

        public int Total { get; }
        public List<T> Rows { get; }
    }
}

namespace DORDEBEX_Core.Helper
{
    public static class ObjectExtension
    {
        public static int ObjToInt(this object thisValue)
        {
            // Enums give their underlying number, so EnableStatusEnum.Normal gives 0. Anything
            // else is parsed from its text, and null or text that is not a whole number gives 0:
            // "12" gives 12, while "1.5" and "abc" give 0.
            if (thisValue is Enum) return Convert.ToInt32(thisValue);
            return int.TryParse(thisValue?.ToString(), out int result) ? result : 0;
        }

        /// <summary>
        /// Each filter named after one of the properties becomes Name = 'value', joined with AND;
        /// other names are left out. The text goes to SQL as it is, so quotes are doubled.
        /// </summary>
        public static string ValidatePageOptions(this PageDataOptions options, PropertyInfo[] properties)
        {
            // Names must match a property exactly, case included. With Filter { "PalletCode":
            // "A'1", "Foo": "x" } and a PalletCode property, the result is PalletCode = 'A''1'. A
            // null value gives PalletCode = '', and a null or empty Filter gives an empty string.
            return string.Join(" AND ", (options.Filter ?? new Dictionary<string, string>())
                .Where(x => properties.Any(p => p.Name == x.Key))
                .Select(x => $"{x.Key} = '{x.Value?.Replace("'", "''")}'"));
        }
    }
}

namespace DORDEBEX_Core.Utilities
{
    public static class EntityProperties
    {
        public static string GetKeyName(Type type)
        {
            // Name of the first public property whose SugarColumn has IsPrimaryKey set; null if
            // none has it.
            return type.GetProperties().FirstOrDefault(x => x.GetCustomAttribute<SugarColumn>()?.IsPrimaryKey == true)?.Name;
        }
    }
}

namespace DORDEBEX_Core.Enums
{
    /// <summary>
    /// Two names share the value 0, since In aliases the first member; both convert to 0 through
    /// ObjToInt, and ToString on 0 may give either name.
    /// </summary>
    public enum StockStatusEnum
    {
        组盘暂存 = 0,
        In = 组盘暂存,
        入库中 = 1,
        InStock = 2,
        Sealed = 3,
        出库中 = 4
    }

    public enum InboundStatusEnum
    {
        /// <summary>
        /// WaitForReceipt likewise aliases the value-0 member.
        /// </summary>
        新建 = 0,
        WaitForReceipt = 新建,
        inbounding = 1,
        InboundCompleted = 2
    }

    public enum OrderDetailStatusEnum
    {
        新建 = 0,
        Receiving = 1,
        HaveFinished = 2
    }

    public enum StockChangeType
    {
        MaterielGroup = 0
    }

    /// <summary>The EnableStatus of warehouses, areas, roadways and locations.</summary>
    public enum EnableStatusEnum
    {
        /// <summary>
        /// Normal, which is 0, is the value every enabled-only repository query filters on.
        /// </summary>
        Normal = 0,
        Disable = 1
    }
}
