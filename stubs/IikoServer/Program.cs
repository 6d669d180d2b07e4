// Stands in for the iiko back-office server (iikoServer REST subset) for soldaRo runs and tests; nothing is canned.
//
// Start: dotnet run --project stubs/IikoServer -- 8080   (HTTP on 127.0.0.1:8080 until killed)
// In-process: using var host = IikoServer.IikoServerHost.Start();   (port 0 = a free port; host.Port, host.BaseUrl,
//   host.TokenLifetime, host.ExpireAllTokens(), host.Received)
// Login: admin / resto#test (also manager / manager#2); users.json keeps login and lowercase SHA1 hex of the password.
//
// Endpoints (relative to BaseUrl; a missing, unknown or expired key answers 401 text/plain "Token is expired or invalid"):
//   GET  resto/get_server_info.jsp?encoding=UTF-8     XML <r><serverName/><version>7.9.0</version><edition/><serverState/></r>
//   GET  resto/api/auth?login=L&pass=SHA1HEX            200 token (text/plain); 401 "Wrong login or password"
//   GET  resto/api/logout?key=K                         200, the token ends
//   GET  resto/api/licence/info?key=K                   always 403 "License not found"
//   GET  resto/api/v2/entities/products/list?key=K      [{id,name,deleted}] from the dishes (includeDeleted=false drops deleted)
//   GET  resto/api/v2/reports/olap/columns?key=K&reportType=SALES|DELIVERIES|TRANSACTIONS
//   POST resto/api/v2/reports/olap?key=K                {reportType, groupByRowFields, groupByColFields, aggregateFields,
//        filters, buildSummary} -> {data:[...], summary:[[{}, totals], [{g1:v}, subtotals], ...]}; bad requests 400 text
// Unknown paths 404. Field ids, names and types: Olap.cs (SalesDims, SalesAggs, DeliveryDims, TransDims, TransAggs).
//
// sales.json: departments {name, jurName, conception, group, cashRegisters, sections}; payTypes {name, fiscal};
//   dishes {id, name, category, group, type, cookingPlace, price, cost, deleted};
//   orders [number, dayOffset, closeTime "HH:mm", department, waiter, table, guests, orderType, payType, cashRegister,
//   section, orderDeleted 0/1, storned null/"FALSE"/"TRUE", banquet 0/1, prechequeSeconds,
//   delivery null/[city, courier, number, serviceType], lines [[dishIndex, amount, discountSum, deletedWithWriteoff?]]];
//   transactions [dayOffset, time, department, counteragent, document, product, storeOrAccount, transactionType, store,
//   amountIn, amountOut, sumIncoming, sumOutgoing]. Dates are the server's start day minus dayOffset.
//   A line's DishSumInt = price * amount, DishDiscountSumInt = that - discountSum, cost = dish cost * amount.
using System;
using System.Threading;

namespace IikoServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            using var host = IikoServerHost.Start(args.Length > 0 ? int.Parse(args[0]) : 8080);
            Console.WriteLine($"iiko stand-in listening on {host.BaseUrl}");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
