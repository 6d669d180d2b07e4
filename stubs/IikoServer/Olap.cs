// Stands in for the iiko back-office server: OLAP columns and reports computed from sales.json.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;

namespace IikoServer
{
    /// <summary>
    /// Computes OLAP column lists and reports for the SALES, TRANSACTIONS and DELIVERIES types from
    /// sales.json, with only the fields, filters and periods named here, so any other one gives 400
    /// where iiko itself accepts it.
    /// </summary>
    public sealed class ApiException : Exception
    {
        public ApiException(int status, string message) : base(message)
        {
            Status = status;
        }

        public int Status { get; }
    }

    /// <summary>
    /// Serialised without the tags list that iiko's own column descriptions also carry.
    /// </summary>
    public sealed class OlapColumn
    {
        [JsonIgnore]
        public string Id { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public bool AggregationAllowed { get; set; }
        public bool GroupingAllowed { get; set; }
        public bool FilteringAllowed { get; set; }
    }

    internal sealed class Fact
    {
        public readonly Dictionary<string, string> D = new Dictionary<string, string>();
        public DateTime Date;
        public DateTime Time;
        public string Order;
        public decimal Sum, Disc, Amount, Cost, Ret, Guests, Pre, AIn, AOut, SIn, SOut;
    }

    internal sealed class Totals
    {
        public decimal Sum, Disc, Amount, Cost, Ret, Guests, Pre, Orders, AIn, AOut, SIn, SOut;
    }

    internal sealed class OlapData
    {
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        private static readonly string[] Types = { "SALES", "TRANSACTIONS", "DELIVERIES" };
        private static readonly string[] Days = { "Monday", "Tuesday", "Wednesday", "Thursday", "Friday", "Saturday", "Sunday" };

        /// <summary>
        /// Only these fields exist here; iiko reports offer many more, and asking for any other
        /// gives 400 in Col.
        /// </summary>
        private const string SalesDims = "Department:Department:ENUM|JurName:Legal entity:STRING|Conception:Conception:ENUM|"
            + "OrderWaiter.Name:Order waiter:STRING|WaiterName:Dish waiter:STRING|RestorauntGroup:Restaurant group:ENUM|"
            + "CashRegisterName:Cash register:STRING|RestaurantSection:Restaurant section:ENUM|CookingPlace:Cooking place:ENUM|"
            + "PayTypes:Payment type:ENUM|PayTypes.IsPrintCheque:Fiscal payment:ENUM|DishCategory:Dish category:ENUM|"
            + "DishGroup:Dish group:STRING|DishName:Dish:STRING|DishType:Dish type:ENUM|OrderType:Order type:ENUM|"
            + "OrderNum:Order number:INTEGER|TableNum:Table number:INTEGER|OpenDate:Accounting day:STRING|"
            + "OpenDate.Typed:Accounting day (date):DATE|HourClose:Hour closed:STRING|Mounth:Month:STRING|"
            + "DayOfWeekOpen:Day of week:STRING|YearOpen:Year:STRING|OrderDeleted:Order deleted:ENUM|"
            + "DeletedWithWriteoff:Dish deleted:ENUM|Storned:Storned:ENUM|Banquet:Banquet:ENUM|"
            + "Delivery.IsDelivery:Delivery:ENUM|Delivery.ServiceType:Delivery service type:ENUM";

        private const string DeliveryDims = "Delivery.City:Delivery city:STRING|Delivery.Courier:Courier:STRING|Delivery.Number:Delivery number:STRING";

        private const string SalesAggs = "DishDiscountSumInt:Sales after discount:MONEY|DishDiscountSumInt.average:Average check:MONEY|"
            + "DishDiscountSumInt.averagePrice:Average price:MONEY|DishSumInt:Sales before discount:MONEY|"
            + "DishAmountInt:Dish quantity:AMOUNT|DishReturnSum:Returns:MONEY|DiscountSum:Discount sum:MONEY|"
            + "DiscountPercent:Discount percent:PERCENT|GuestNum:Guests:INTEGER|GuestNum.Avg:Guests per order:AMOUNT|"
            + "UniqOrderId.OrdersCount:Orders:INTEGER|ProductCostBase.ProductCost:Cost:MONEY|ProductCostBase.Profit:Gross profit:MONEY|"
            + "ProductCostBase.Percent:Cost percent:PERCENT|ProductCostBase.MarkUp:Mark-up:PERCENT|ProductCostBase.OneItem:Cost per item:MONEY|"
            + "OrderTime.AveragePrechequeTime:Average time to precheque:DURATION_IN_SECONDS|PercentOfSummary.ByCol:Share of total:PERCENT";

        private const string TransDims = "Department:Department:ENUM|Counteragent.Name:Counteragent:STRING|DateTime.Typed:Date and time:DATETIME|"
            + "DateTime.DateTyped:Date:DATE|Document:Document:STRING|Product.Name:Product:STRING|"
            + "Account.StoreOrAccount:Store or account:ENUM|TransactionType:Transaction type:ENUM|Store:Store:STRING";

        private const string TransAggs = "Amount.In:Amount in:AMOUNT|Amount.Out:Amount out:AMOUNT|Sum.Incoming:Sum incoming:MONEY|"
            + "Sum.Outgoing:Sum outgoing:MONEY|Product.AvgSum:Average product price:MONEY";

        private readonly Dictionary<string, List<Fact>> _facts = new Dictionary<string, List<Fact>>();
        private readonly Dictionary<string, Dictionary<string, OlapColumn>> _columns = new Dictionary<string, Dictionary<string, OlapColumn>>();

        public OlapData(string salesJson, DateTime today)
        {
            using var doc = JsonDocument.Parse(salesJson);
            var root = doc.RootElement;
            var deps = root.GetProperty("departments").EnumerateArray().ToDictionary(x => Str(x, "name"));
            var fiscal = root.GetProperty("payTypes").EnumerateArray().ToDictionary(x => Str(x, "name"), x => x.GetProperty("fiscal").GetBoolean());
            var dishes = root.GetProperty("dishes").EnumerateArray().ToArray();
            // Each product here has only id, name and deleted, whereas iiko's product list returns
            // many more fields for each product.
            Products = dishes.Select(x => new Dictionary<string, object> { ["id"] = Str(x, "id"), ["name"] = Str(x, "name"), ["deleted"] = x.GetProperty("deleted").GetBoolean() }).ToList();
            var sales = new List<Fact>();
            foreach (var order in root.GetProperty("orders").EnumerateArray())
            {
                var a = order.EnumerateArray().ToArray();
                var date = today.AddDays(-a[1].GetInt32());
                var dep = deps[Str(a[3])];
                var delivery = a[15].ValueKind == JsonValueKind.Array ? a[15].EnumerateArray().Select(Str).ToArray() : new string[4];
                foreach (var line in a[16].EnumerateArray())
                {
                    var l = line.EnumerateArray().ToArray();
                    var dish = dishes[l[0].GetInt32()];
                    var f = new Fact { Date = date, Time = date + TimeSpan.Parse(Str(a[2]), Inv), Order = Str(a[0]), Amount = l[1].GetDecimal() };
                    f.Sum = dish.GetProperty("price").GetDecimal() * f.Amount;
                    f.Disc = f.Sum - l[2].GetDecimal();
                    f.Cost = dish.GetProperty("cost").GetDecimal() * f.Amount;
                    f.Guests = a[6].GetDecimal();
                    f.Pre = a[14].GetDecimal();
                    f.Ret = Str(a[12]) == "TRUE" ? -f.Disc : 0;
                    var d = f.D;
                    d["Department"] = Str(dep, "name");
                    d["JurName"] = Str(dep, "jurName");
                    d["Conception"] = Str(dep, "conception");
                    d["RestorauntGroup"] = Str(dep, "group");
                    d["OrderWaiter.Name"] = d["WaiterName"] = Str(a[4]);
                    d["TableNum"] = Str(a[5]);
                    d["OrderType"] = Str(a[7]);
                    d["PayTypes"] = Str(a[8]);
                    d["PayTypes.IsPrintCheque"] = fiscal[Str(a[8])] ? "FISCAL" : "NON_FISCAL";
                    d["CashRegisterName"] = Str(a[9]);
                    d["RestaurantSection"] = Str(a[10]);
                    d["OrderDeleted"] = a[11].GetInt32() == 1 ? "DELETED" : "NOT_DELETED";
                    d["Storned"] = Str(a[12]);
                    d["Banquet"] = a[13].GetInt32() == 1 ? "TRUE" : "FALSE";
                    d["OrderNum"] = f.Order;
                    d["DishName"] = Str(dish, "name");
                    d["DishCategory"] = Str(dish, "category");
                    d["DishGroup"] = Str(dish, "group");
                    d["DishType"] = Str(dish, "type");
                    d["CookingPlace"] = Str(dish, "cookingPlace");
                    d["DeletedWithWriteoff"] = l.Length > 3 ? Str(l[3]) : "NOT_DELETED";
                    d["Delivery.IsDelivery"] = delivery[0] != null ? "DELIVERY_ORDER" : "ORDER_WITHOUT_DELIVERY";
                    d["Delivery.City"] = delivery[0];
                    d["Delivery.Courier"] = delivery[1];
                    d["Delivery.Number"] = delivery[2];
                    d["Delivery.ServiceType"] = delivery[3];
                    d["OpenDate"] = date.ToString("yyyy.MM.dd", Inv);
                    d["OpenDate.Typed"] = date.ToString("yyyy-MM-dd", Inv);
                    d["HourClose"] = Str(a[2]).Substring(0, 2);
                    d["Mounth"] = date.ToString("MM ", Inv) + Inv.DateTimeFormat.GetMonthName(date.Month);
                    d["DayOfWeekOpen"] = ((int)date.DayOfWeek + 6) % 7 + 1 + ". " + date.DayOfWeek;
                    d["YearOpen"] = date.ToString("yyyy", Inv);
                    sales.Add(f);
                }
            }
            var trans = new List<Fact>();
            foreach (var row in root.GetProperty("transactions").EnumerateArray())
            {
                var a = row.EnumerateArray().ToArray();
                var date = today.AddDays(-a[0].GetInt32());
                var f = new Fact { Date = date, Time = date + TimeSpan.Parse(Str(a[1]), Inv) };
                f.AIn = a[9].GetDecimal();
                f.AOut = a[10].GetDecimal();
                f.SIn = a[11].GetDecimal();
                f.SOut = a[12].GetDecimal();
                var keys = new[] { "Department", "Counteragent.Name", "Document", "Product.Name", "Account.StoreOrAccount", "TransactionType", "Store" };
                for (var i = 0; i < keys.Length; i++)
                {
                    f.D[keys[i]] = Str(a[i + 2]);
                }
                f.D["DateTime.Typed"] = f.Time.ToString("yyyy-MM-ddTHH:mm:ss", Inv);
                f.D["DateTime.DateTyped"] = date.ToString("yyyy-MM-dd", Inv);
                trans.Add(f);
            }
            _facts["SALES"] = sales;
            _facts["DELIVERIES"] = sales.Where(x => x.D["Delivery.City"] != null).ToList();
            _facts["TRANSACTIONS"] = trans;
            _columns["SALES"] = Cols(SalesDims, SalesAggs);
            _columns["DELIVERIES"] = Cols(SalesDims + "|" + DeliveryDims, SalesAggs);
            _columns["TRANSACTIONS"] = Cols(TransDims, TransAggs);
        }

        public List<Dictionary<string, object>> Products { get; }

        public Dictionary<string, OlapColumn> Columns(string reportType)
        {
            return _columns[ReportType(reportType)];
        }

        public Dictionary<string, object> Report(JsonElement req)
        {
            var type = ReportType(P(req, "reportType") is JsonElement t ? (t.ValueKind == JsonValueKind.Number ? Types.ElementAtOrDefault(t.GetInt32()) ?? "?" : Str(t)) : null);
            var cols = _columns[type];
            var groups = List(P(req, "groupByRowFields")).Concat(List(P(req, "groupByColFields"))).ToList();
            var aggs = List(P(req, "aggregateFields"));
            foreach (var g in groups)
            {
                if (!Col(cols, g, type).GroupingAllowed)
                {
                    throw new ApiException(400, $"Field '{g}' can not be used for grouping");
                }
            }
            foreach (var g in aggs)
            {
                if (!Col(cols, g, type).AggregationAllowed)
                {
                    throw new ApiException(400, $"Field '{g}' can not be aggregated");
                }
            }
            IEnumerable<Fact> facts = _facts[type];
            if (P(req, "filters") is JsonElement filters && filters.ValueKind == JsonValueKind.Object)
            {
                foreach (var p in filters.EnumerateObject())
                {
                    facts = facts.Where(Filter(Col(cols, p.Name, type), p.Value));
                }
            }
            var rows = facts.ToList();
            var all = Total(rows).Disc;
            var data = groups.Count == 0 && aggs.Count == 0 ? new List<Dictionary<string, object>>()
                : Group(rows, groups).Select(x => Aggregate(new Dictionary<string, object>(x.Key), x.Value, aggs, all)).ToList();
            var summary = new List<object[]>();
            if (P(req, "buildSummary") is JsonElement b && b.ValueKind == JsonValueKind.True)
            {
                for (var k = 0; k == 0 || k < groups.Count; k++)
                {
                    summary.AddRange(Group(rows, groups.Take(k).ToList()).Select(x => new object[] { x.Key, Aggregate(new Dictionary<string, object>(), x.Value, aggs, all) }));
                }
            }
            return new Dictionary<string, object> { ["data"] = data, ["summary"] = summary };
        }

        private static Dictionary<string, OlapColumn> Cols(string dims, string aggs)
        {
            return dims.Split('|').Select(x => (p: x.Split(':'), agg: false)).Concat(aggs.Split('|').Select(x => (p: x.Split(':'), agg: true)))
                .Select(x => new OlapColumn { Id = x.p[0], Name = x.p[1], Type = x.p[2], AggregationAllowed = x.agg, GroupingAllowed = !x.agg, FilteringAllowed = !x.agg })
                .ToDictionary(x => x.Id);
        }

        private static string ReportType(string type)
        {
            type = (type ?? "SALES").ToUpperInvariant();
            return Types.Contains(type) ? type : throw new ApiException(400, $"Unknown report type '{type}'");
        }

        private static OlapColumn Col(Dictionary<string, OlapColumn> cols, string id, string type)
        {
            return id != null && cols.TryGetValue(id, out var c) ? c : throw new ApiException(400, $"Unknown OLAP field '{id}' for report type {type}");
        }

        private static List<KeyValuePair<Dictionary<string, object>, List<Fact>>> Group(List<Fact> rows, List<string> fields)
        {
            var result = rows.GroupBy(r => string.Join("\u0001", fields.Select(g => Dim(r, g) ?? "\u0002")))
                .Select(x => new KeyValuePair<Dictionary<string, object>, List<Fact>>(fields.ToDictionary(g => g, g => (object)Dim(x.First(), g)), x.ToList()))
                .ToList();
            result.Sort((a, b) => fields.Select(g => Cmp((string)a.Key[g], (string)b.Key[g])).FirstOrDefault(c => c != 0));
            if (fields.Count == 0 && result.Count == 0)
            {
                result.Add(new KeyValuePair<Dictionary<string, object>, List<Fact>>(new Dictionary<string, object>(), rows));
            }
            return result;
        }

        private static Dictionary<string, object> Aggregate(Dictionary<string, object> row, List<Fact> facts, List<string> aggs, decimal all)
        {
            var t = Total(facts);
            foreach (var a in aggs)
            {
                row[a] = Math.Round(Value(a, t, all), 6) / 1.000000000000000000000000000000000m;
            }
            return row;
        }

        private static Totals Total(List<Fact> facts)
        {
            var t = new Totals();
            var orders = new HashSet<string>();
            foreach (var f in facts)
            {
                t.Sum += f.Sum;
                t.Disc += f.Disc;
                t.Amount += f.Amount;
                t.Cost += f.Cost;
                t.Ret += f.Ret;
                t.AIn += f.AIn;
                t.AOut += f.AOut;
                t.SIn += f.SIn;
                t.SOut += f.SOut;
                if (f.Order != null && orders.Add(f.Order))
                {
                    t.Orders++;
                    t.Guests += f.Guests;
                    t.Pre += f.Pre;
                }
            }
            return t;
        }

        private static decimal Value(string id, Totals t, decimal all)
        {
            return id switch
            {
                "DishDiscountSumInt" => t.Disc,
                "DishDiscountSumInt.average" => Div(t.Disc, t.Orders),
                "DishDiscountSumInt.averagePrice" => Div(t.Disc, t.Amount),
                "DishSumInt" => t.Sum,
                "DishAmountInt" => t.Amount,
                "DishReturnSum" => t.Ret,
                "DiscountSum" => t.Sum - t.Disc,
                "DiscountPercent" => Div(t.Sum - t.Disc, t.Sum),
                "GuestNum" => t.Guests,
                "GuestNum.Avg" => Div(t.Guests, t.Orders),
                "UniqOrderId.OrdersCount" => t.Orders,
                "ProductCostBase.ProductCost" => t.Cost,
                "ProductCostBase.Profit" => t.Disc - t.Cost,
                "ProductCostBase.Percent" => Div(t.Cost, t.Disc),
                "ProductCostBase.MarkUp" => Div(t.Disc - t.Cost, t.Cost),
                "ProductCostBase.OneItem" => Div(t.Cost, t.Amount),
                "OrderTime.AveragePrechequeTime" => Div(t.Pre, t.Orders),
                "PercentOfSummary.ByCol" => Div(t.Disc, all),
                "Amount.In" => t.AIn,
                "Amount.Out" => t.AOut,
                "Sum.Incoming" => t.SIn,
                "Sum.Outgoing" => t.SOut,
                "Product.AvgSum" => Div(t.SIn + t.SOut, t.AIn + t.AOut),
                _ => 0
            };
        }

        private static decimal Div(decimal a, decimal b)
        {
            return b == 0 ? 0 : a / b;
        }

        private static Func<Fact, bool> Filter(OlapColumn col, JsonElement f)
        {
            var field = col.Id;
            var kind = (Str(P(f, "filterType")) ?? "").ToUpperInvariant();
            if (kind == "INCLUDEVALUES" || kind == "EXCLUDEVALUES")
            {
                var set = new HashSet<string>((P(f, "values") is JsonElement v && v.ValueKind == JsonValueKind.Array ? v.EnumerateArray().Select(Str) : new string[0]).Select(x => Norm(field, x)));
                var include = kind == "INCLUDEVALUES";
                return x => set.Contains(Norm(field, Dim(x, field))) == include;
            }
            var il = Bool(P(f, "includeLow"), true);
            var ih = Bool(P(f, "includeHigh"), false);
            if (kind == "RANGE")
            {
                var lo = Str(P(f, "from"));
                var hi = Str(P(f, "to"));
                return x => Dim(x, field) is string s && (lo == null || Cmp(s, lo) > (il ? -1 : 0)) && (hi == null || Cmp(s, hi) < (ih ? 1 : 0));
            }
            if (kind != "DATERANGE")
            {
                throw new ApiException(400, $"Unknown filter type '{Str(P(f, "filterType"))}' for field '{field}'");
            }
            var today = DateTime.Today;
            var monday = today.AddDays(-(((int)today.DayOfWeek + 6) % 7));
            var month = new DateTime(today.Year, today.Month, 1);
            var year = new DateTime(today.Year, 1, 1);
            var period = (Str(P(f, "periodType")) ?? "CUSTOM").ToUpperInvariant();
            // OPEN_PERIOD, which iiko accepts as a period type, is not handled here and gives 400.
            var (from, to) = period switch
            {
                "CUSTOM" => (Date(P(f, "from"), field), Date(P(f, "to"), field)),
                "TODAY" => (today, today.AddDays(1)),
                "YESTERDAY" => (today.AddDays(-1), today),
                "CURRENT_WEEK" => (monday, monday.AddDays(7)),
                "LAST_WEEK" => (monday.AddDays(-7), monday),
                "CURRENT_MONTH" => (month, month.AddMonths(1)),
                "LAST_MONTH" => (month.AddMonths(-1), month),
                "CURRENT_YEAR" => (year, year.AddYears(1)),
                "LAST_YEAR" => (year.AddYears(-1), year),
                _ => throw new ApiException(400, $"Unknown period type '{period}'")
            };
            if (period != "CUSTOM")
            {
                il = true;
                ih = false;
            }
            else if (ih && to.TimeOfDay == TimeSpan.Zero)
            {
                to = to.AddDays(1);
                ih = false;
            }
            var useTime = col.Type == "DATETIME";
            return x =>
            {
                var d = useTime ? x.Time : x.Date;
                return (il ? d >= from : d > from) && (ih ? d <= to : d < to);
            };
        }

        private static DateTime Date(JsonElement? e, string field)
        {
            return DateTime.TryParse(Str(e), Inv, DateTimeStyles.None, out var d) ? d : throw new ApiException(400, $"Bad date '{Str(e)}' in the filter on '{field}'");
        }

        private static string Norm(string field, string s)
        {
            if (s == null)
            {
                return null;
            }
            s = s.Trim();
            if (field == "DayOfWeekOpen")
            {
                var m = Regex.Match(s, @"^D?([1-7])\b", RegexOptions.IgnoreCase);
                var i = Array.FindIndex(Days, x => s.Contains(x, StringComparison.OrdinalIgnoreCase));
                s = m.Success ? m.Groups[1].Value : i >= 0 ? (i + 1).ToString(Inv) : s;
            }
            return decimal.TryParse(s, NumberStyles.Float, Inv, out var n) ? (n / 1.000000000000000000000000000000000m).ToString(Inv) : s.ToUpperInvariant();
        }

        private static int Cmp(string a, string b)
        {
            if (a == null || b == null)
            {
                return a == null ? (b == null ? 0 : -1) : 1;
            }
            if (decimal.TryParse(a, NumberStyles.Float, Inv, out var x) && decimal.TryParse(b, NumberStyles.Float, Inv, out var y))
            {
                return x.CompareTo(y);
            }
            if (DateTime.TryParse(a, Inv, DateTimeStyles.None, out var p) && DateTime.TryParse(b, Inv, DateTimeStyles.None, out var q))
            {
                return p.CompareTo(q);
            }
            return string.Compare(a, b, StringComparison.OrdinalIgnoreCase);
        }

        private static string Dim(Fact f, string field)
        {
            return f.D.TryGetValue(field, out var v) ? v : null;
        }

        internal static JsonElement? P(JsonElement e, string name)
        {
            if (e.ValueKind == JsonValueKind.Object)
            {
                foreach (var p in e.EnumerateObject())
                {
                    if (string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase) && p.Value.ValueKind != JsonValueKind.Null)
                    {
                        return p.Value;
                    }
                }
            }
            return null;
        }

        private static List<string> List(JsonElement? e)
        {
            return e is JsonElement a && a.ValueKind == JsonValueKind.Array ? a.EnumerateArray().Select(Str).ToList() : new List<string>();
        }

        private static bool Bool(JsonElement? e, bool fallback)
        {
            return e?.ValueKind == JsonValueKind.True || (e?.ValueKind != JsonValueKind.False && (bool.TryParse(Str(e), out var b) ? b : fallback));
        }

        private static string Str(JsonElement e, string name)
        {
            return Str(e.GetProperty(name));
        }

        private static string Str(JsonElement? e)
        {
            return e switch
            {
                null => null,
                { ValueKind: JsonValueKind.Null } => null,
                { ValueKind: JsonValueKind.String } s => s.GetString(),
                { ValueKind: JsonValueKind.True } => "TRUE",
                { ValueKind: JsonValueKind.False } => "FALSE",
                JsonElement o => o.GetRawText()
            };
        }

        private static string Str(JsonElement e)
        {
            return Str((JsonElement?)e);
        }
    }
}
