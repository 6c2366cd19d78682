/*
 * Runs the service's report handling end to end against a local TDS server, which runs SQLite
 * loaded with schema.sql and data.sql, and a local report server on a free port. xUnit builds
 * StandIns once for the class and shares it with every test, so rows one test inserts stay for the
 * others. The connection string and report URL it puts in global apply to the whole process. Each
 * test hands a request line such as "mgr$BS#01/11/2026#02/11/2026" to Worker's private senddata
 * through reflection, takes the upload from the report server, and checks the reply's type and the
 * rows inside its data.
 */
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging.Abstractions;
using Newtonsoft.Json.Linq;
using ReportServerStub;
using SqlServerStub;
using Xunit;

namespace PosService.Tests
{
    /// <summary>The SQL Server and report stand-ins on free ports of 127.0.0.1, with the schema and data.sql.</summary>
    public sealed class StandIns : IDisposable
    {
        public TdsServer Sql { get; }
        public ReportServer Reports { get; }
        public IConfiguration Config { get; }

        public StandIns()
        {
            // Port 0 lets the TDS server take a free port, read back through Sql.Port; both
            // scripts are looked up beside the test binaries, so they must be copied to the output
            // folder.
            Sql = new TdsServer(0, new[] { Path.Combine(AppContext.BaseDirectory, "Database", "schema.sql"), Path.Combine(AppContext.BaseDirectory, "data.sql") });
            Sql.Start();
            // ReportServer is given an explicit port, so a free one is found by binding a listener
            // to port 0, reading its port and releasing it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Reports = new ReportServer(port);
            Reports.Start();
            // Host and port joined by a comma is SqlClient's form for a port; the TDS server does
            // not check the user or password.
            Config = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
            {
                ["ConnectionStrings:conn"] = "Server=127.0.0.1," + Sql.Port + ";User ID=sa;Password=stub",
                ["ReportUrl"] = "http://127.0.0.1:" + port + "/api/Response",
            }).Build();
            // What ExecuteAsync sets before it polls, for the tests that hand a request straight to senddata.
            global.connString = Config.GetConnectionString("conn");
            global.reporturl = Config["ReportUrl"];
        }

        public void Dispose()
        {
            Reports.Dispose();
            Sql.Dispose();
        }
    }

    public class ReportTests : IClassFixture<StandIns>
    {
        readonly StandIns stands;
        readonly Worker worker;

        public ReportTests(StandIns stands)
        {
            this.stands = stands;
            // xUnit creates a new instance of this class for each test, and so a new Worker, while
            // the servers, the database and global stay shared.
            worker = new Worker(NullLogger<Worker>.Instance, stands.Config);
        }

        /// <summary>Hands the request line to senddata; returns what was uploaded, or null when nothing came.</summary>
        Reply Send(string line, int wait = 10000)
        {
            // Drains replies left over from earlier calls, so a late upload from another test is
            // not taken for this one.
            while (stands.Reports.Replies.TryTake(out _)) { }
            // senddata is private and is found by name; if it were renamed, GetMethod would return
            // null and every test would throw.
            typeof(Worker).GetMethod("senddata", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(worker, new object[] { line });
            // Waits up to wait milliseconds; on a time-out reply stays null, which
            // ShortTypeOrMissingArgument_UploadsNothing relies on.
            stands.Reports.Replies.TryTake(out Reply reply, wait);
            return reply;
        }

        /// <summary>The report in the reply, whose type echoes the request's.</summary>
        JToken Ask(string line)
        {
            // A missing upload gives null here, which fails the test with a
            // NullReferenceException.
            JObject reply = JObject.Parse(Send(line).Data);
            // Takes the two letters after a four-character prefix, so "mgr$TD#5" gives TD; a user
            // name of any other length would compare the wrong characters.
            Assert.Equal(line.Substring(4, 2), (string)reply["type"]);
            // data is JSON text inside the JSON reply, so it is parsed a second time.
            return JToken.Parse((string)reply["data"]);
        }

        /// <summary>Compares the rows, each as its fields joined by '|', in any order.</summary>
        static void AssertRows(JToken rows, string fields, params string[] expected)
        {
            // Each row becomes its fields in the order given, joined by '|'; a missing or null
            // field joins as an empty place, as billheader does at the end of the DI row.
            IEnumerable<string> actual = rows.Select(row => string.Join("|", fields.Split(',').Select(f => (string)row[f])));
            // Both sides are sorted ordinally, so row order is ignored, but duplicates still
            // count, as with the two Tea lines in CO_CC.
            Assert.Equal(expected.OrderBy(r => r, StringComparer.Ordinal), actual.OrderBy(r => r, StringComparer.Ordinal));
        }

        [Fact]
        public async Task Start_ReadsTheClientIdPollsAndUploadsTheAnswer()
        {
            // Clears stale replies itself, because this test reads the collection directly instead
            // of going through Send.
            while (stands.Reports.Replies.TryTake(out _)) { }
            // The report server will hand out this request when the worker polls it.
            stands.Reports.Enqueue("mgr$ST");
            await worker.StartAsync(CancellationToken.None);
            // Allows 15 seconds for the worker to poll, run the ST request and upload its answer.
            Assert.True(stands.Reports.Replies.TryTake(out Reply reply, 15000));
            await worker.StopAsync(CancellationToken.None);
            // Compares the whole reply: the client id "101-3", the user and the JSON, whose data
            // holds "OK" encoded as a JSON string.
            Assert.Equal(new Reply("101-3", "mgr", "{\"type\":\"ST\",\"data\":\"\\\"OK\\\"\"}"), reply);
        }

        [Fact]
        public void RS_CurrentSale()
        {
            // The month to date counts closed bills from the first of this month, so one is added for today.
            global.GetDataset("insert into POS_BILL_TRN_DATA (DT, Sub_Total, Disc, STS) values ('" + DateTime.Now.ToString("yyyy/MM/dd") + "', 1000, 100, 'P')", "tbl");
            // The row inserted above is never removed, so later tests in this class see it as
            // well; the current sale is a single object and is wrapped in an array for AssertRows.
            JToken s = Ask("mgr$RS");
            AssertRows(new JArray(s), "billamount,bills,pendingtables,pendingamount,totaldiscount,complimentary,voidbills,voidorders,settled,pending,cover,apc,modbills,MTD,newcard,reccard,refcard",
                "825.00|2|1|100.00|20.00|20.00|1|1|300.00|525.00|4|195.00|0|900|500.00|200.00|50.00");
            AssertRows(s["paymentdetail"], "paymode,amount", "Cash|300.00");
        }

        [Fact]
        public void TS_TellsBilledFromOrderingTablesAndLeavesVacantOnesOut()
        {
            JToken tables = Ask("mgr$TS");
            // Only tables 5 and 6 are expected, and tablestatus is compared by colour name: Blue
            // for table 5, which TD shows as billed, and Yellow for table 6, which TO shows as
            // still ordering.
            AssertRows(tables, "tableno,outletname,section,tablestatus", "5|Restaurant|Ground|Blue", "6|Restaurant|Ground|Yellow");
            // steward carries amount text here, and the match is exact, two trailing spaces
            // included.
            Assert.Equal("Amount: 525  ", (string)tables.Single(t => (string)t["tableno"] == "5")["steward"]);
            // The minutes depend on the clock, so only their digits are matched.
            Assert.Matches(@"^Server: ravi Time: \d+\(Min\.\) Amount: 100\.00$", (string)tables.Single(t => (string)t["tableno"] == "6")["steward"]);
        }

        [Fact]
        public void TD_OpenBillMergesLinesOfOneNameAndNamesOpenItems()
        {
            // The argument after # is the table number, the same table 5 that TS reports as Blue.
            JToken b = Ask("mgr$TD#5");
            AssertRows(new JArray(b), "billno,time,billamount,cashier,steward,billdate,billremark,cvr,discamt,table", "7|13:05|525.00|anil|ravi|14/12/2026|window|2|0|5");
            AssertRows(b["taxlist"], "taxname,taxable,tax", "CGST|500.00|12.50", "SGST|500.00|12.50");
            // Lines of one item are expected merged, so Tea comes back with quantity 3.
            AssertRows(b["itmlist"], "itemname,itemqty,itemrate", "Tea|3|20.00", "Chef Special|1|200.00");
        }

        [Fact]
        public void TO_OpenOrdersOfATable()
        {
            JToken o = Ask("mgr$TO#6");
            // The argument is table 6, the one TS reports as Yellow.
            AssertRows(new JArray(o), "cashier,pos,steward,table,pax", "anil|Restaurant|ravi|6|3");
            AssertRows(o["lstitems"], "OrderNo,itemname,itemqty,itemrate", "13|Coffee|2|50.00");
        }

        [Fact]
        public void BS_BillWiseSaleLeavesCancelledBillsOut()
        {
            // Both dates are dd/MM/yyyy and inclusive, since rows of 01/11 and 02/11 both come
            // back. Bill 2, which VB lists as cancelled on 01/11, is absent, and each billamount
            // is taxable plus taxes, 900 + 45 = 945 and 400 + 20 = 420.
            AssertRows(Ask("mgr$BS#01/11/2026#02/11/2026"), "dt,billno,billamount,taxable,taxfree,discount,taxes,billtime,uid,remark",
                "01/11/2026|1|945.00|900.00|0.00|100.00|45.00|12:30|anil|birthday", "02/11/2026|3|420.00|400.00|0.00|0.00|20.00|20:00|sita|");
        }

        [Fact]
        public void ReportWhoseQueryFails_ComesBackAsDataNull()
        {
            // A failed report still uploads, because Ask would throw on a missing reply, and its
            // data is JSON null; the test depends on the query for this range failing on the
            // loaded data.
            Assert.Equal(JTokenType.Null, Ask("mgr$BS#05/11/2026#05/11/2026").Type);
        }

        [Fact]
        public void FailedQuery_GivesItsConnectionBackToThePool()
        {
            string conn = global.connString;
            // The pool holds one connection and the connect timeout is 3 seconds, so if the failed
            // call kept its connection, the second call would wait for it and fail. A new
            // connection string also gets its own SqlClient pool, so connections from earlier
            // tests do not count.
            global.connString = conn + ";Max Pool Size=1;Connect Timeout=3";
            try
            {
                // NOPE names no table, so the query fails and GetDataset gives null.
                Assert.Null(global.GetDataset("select * from NOPE", "tbl"));
                Assert.NotNull(global.GetDataset("select 1 as one", "tbl"));
            }
            finally
            {
                // Restores the shared string, which the other tests in the class read.
                global.connString = conn;
            }
        }

        [Fact]
        public void SS_SalesSummary()
        {
            JToken s = Ask("mgr$SS#01/11/2026#02/11/2026");
            // The figures agree with the two BS bills: 945 + 420 = 1365 total, 900 + 400 = 1300
            // net, 45 + 20 = 65 tax, and 1300 / 2 covers = 650 apc.
            AssertRows(s["lstsale"], "totalbills,totalsales,netsale,totaldiscount,totaltax,totalcovers,apc,compsale", "2|1365.00|1300.00|100.00|65.00|2|650.00|20.00");
            AssertRows(s["lsttax"], "taxname,taxonamt,tax", "CGST|1300.00|32.50", "SGST|1300.00|32.50");
            // The collections are the two bills' amounts again, 945 and 420, one paid in cash and
            // one by card.
            AssertRows(s["lstcollection"], "settname,settamount", "Cash|945.00", "Card|420.00");
        }

        [Fact]
        public void SS_WithNoCoversGivesTheNetSaleAsApc()
        {
            // With only 02/11 in range there are no covers, so apc is expected to equal netsale,
            // 400, and not to come from a division by zero.
            AssertRows(Ask("mgr$SS#02/11/2026#02/11/2026")["lstsale"], "totalcovers,netsale,apc", "0|400.00|400.00");
        }

        [Fact]
        public void MK_ModifiedOrdersBeforeBilling()
        {
            AssertRows(Ask("mgr$MK#01/11/2026#02/11/2026"), "date,orderno,posname,tbl,userid,newamount,oldamount,reason", "01/11/2026|1|Restaurant|5|anil|220|160|extra tea");
        }

        [Fact]
        public void MB_ModifiedBills()
        {
            AssertRows(Ask("mgr$MB#01/11/2026#02/11/2026"), "date,billno,posname,tbl,userid,newamount,oldamount,reason", "01/11/2026|1|Restaurant|5|anil|945|900|birthday");
        }

        [Fact]
        public void VK_CancelledOrdersValuedByTheirItems()
        {
            // Order 5 is valued at 50 from its items here, against 52.5 from its Total in AU.
            AssertRows(Ask("mgr$VK#01/11/2026#02/11/2026"), "date,orderno,posname,amount,tbl,userid,reason", "02/11/2026|5|Bar|50|7|sita|guest left");
        }

        [Fact]
        public void VB_CancelledBills()
        {
            AssertRows(Ask("mgr$VB#01/11/2026#02/11/2026"), "date,billno,posname,amount,userid,reason", "01/11/2026|2|Restaurant|200|anil|wrong table");
        }

        [Fact]
        public void NC_NonChargeableOrdersValuedByTheirItems()
        {
            // Order 4 comes to 20 from its items here and to 25 in AU.
            AssertRows(Ask("mgr$NC#01/11/2026#02/11/2026"), "date,orderno,posname,tbl,amount,userid,ncgeust", "02/11/2026|4|Restaurant|6|20|sita|GM");
        }

        [Fact]
        public void MS_MenuSummaryCountsStsQAndFullDiscountAsNC()
        {
            // Coffee's ncqty of 2 matches the 2 Coffee that BM lists on bill 1 with disc 100.
            AssertRows(Ask("mgr$MS#01/11/2026#02/11/2026"), "itemid,itemname,catname,groupname,itemrate,soldqty,ncqty",
                "1|Tea|Beverages|Drinks|20|7|1", "2|Coffee|Beverages|Drinks|50|0|2", "3|Open Food|Food|Kitchen|160|3|0");
        }

        [Fact]
        public void AU_AuditListsEveryChange()
        {
            JToken a = Ask("mgr$AU#01/11/2026#02/11/2026");
            AssertRows(a["lstordermodification"], "orderno,newamount,oldamount", "1|220|160");
            // Cancelled and NC orders are valued here by the order's Total, not by their items.
            AssertRows(a["lstordercancellation"], "orderno,posname,amount,reason", "5|Bar|52.5|guest left");
            AssertRows(a["lstnckot"], "orderno,amount,ncgeust", "4|25|GM");
            AssertRows(a["lstbillmodification"], "billno,newamount,oldamount", "1|945|900");
            AssertRows(a["lstcancelledbill"], "billno,amount", "2|200");
            AssertRows(a["lstdiscountedbill"], "date,billno,posname,amount,userid,discount,reason", "01/11/2026|1|Restaurant|945|anil|100|birthday");
            AssertRows(a["lstreprintedbill"], "date,time,userid,ipadd,billno", "01/11/2026|20:15|anil|127.0.0.1|1");
        }

        [Fact]
        public void DI_SB_CB_OneBillsDetail()
        {
            // DI, SB and CB take the bill number and then the date, and each is expected to give
            // an identical result.
            foreach (string type in new[] { "DI", "SB", "CB" })
            {
                JToken b = Ask("mgr$" + type + "#1#01/11/2026");
                // billheader is expected empty, which is the last place in the joined row.
                AssertRows(new JArray(b), "billno,time,billamount,cashier,billdate,billremark,cvr,discamt,table,billheader", "1|12:30|945.00|anil|01/11/2026|birthday|2|100|5|");
                AssertRows(b["taxlist"], "taxname,taxable,tax", "CGST|900.00|22.50", "SGST|900.00|22.50");
                AssertRows(b["itmlist"], "itemname,itemqty,itemrate", "Tea|3|20.00", "Pasta|1|160.00", "Coffee|2|50.00");
            }
        }

        [Fact]
        public void CO_CC_OneOrdersDetail()
        {
            // CO and CC are expected to return the same order, with Tea kept on two lines of 2 and
            // 1.
            foreach (string type in new[] { "CO", "CC" })
            {
                JToken o = Ask("mgr$" + type + "#1#01/11/2026");
                AssertRows(new JArray(o), "orderno,orderdate,ordertime,cashier,pos,narration,remark,steward,table,pax", "1|01/11/2026|12:00|anil|Restaurant||extra tea|ravi|5|2");
                AssertRows(o["lstitems"], "OrderNo,itemname,itemqty,itemrate", "1|Tea|2|20.00", "1|Tea|1|20.00", "1|Pasta|1|160.00");
            }
        }

        [Fact]
        public void OM_OrderModificationOldAndNewItems()
        {
            JToken o = Ask("mgr$OM#1#01/11/2026");
            AssertRows(new JArray(o), "orderno,orderdate,olduid,ordertime,pos,newuid,modtime,reason,steward,table,pax", "1|01/11/2026|anil|12:05|Restaurant|anil|12:00|extra tea|ravi|5|2");
            // Open Food is at 120 in the old items and at 160 in the new ones, and the new list
            // adds a second Tea line.
            AssertRows(o["lstolditems"], "itemcode,itemname,itemqty,itemrate,disc", "1|Tea|2|20|0", "3|Open Food|1|120|0");
            AssertRows(o["lstnewitems"], "itemcode,itemname,itemqty,itemrate,disc", "1|Tea|2|20|0", "1|Tea|1|20|0", "3|Open Food|1|160|0");
        }

        [Fact]
        public void BM_BillModificationOldAndNewItems()
        {
            JToken b = Ask("mgr$BM#1#01/11/2026");
            // modtime keeps the time together with the date, unlike the other date fields.
            AssertRows(new JArray(b), "billno,billdate,olduid,billtime,oldamount,pos,newuid,modtime,reason,steward,table,pax,newamount",
                "1|01/11/2026|anil|12:30|900.00|Restaurant|mgr|01/11/2026 13:00:00|birthday|ravi|5|2|945.00");
            AssertRows(b["lstolditems"], "itemcode,itemname,itemqty,itemrate,disc", "2|Coffee|1|50|0");
            // The two lists are compared separately; Coffee goes from 1 to 2 and carries disc 100
            // in the new list.
            AssertRows(b["lstnewitems"], "itemcode,itemname,itemqty,itemrate,disc", "1|Tea|2|20|0", "1|Tea|1|20|0", "3|Open Food|1|160|0", "2|Coffee|2|50|100");
        }

        [Fact]
        public void FO_FrontOfficeStatusForTheBusinessDate()
        {
            // FO is sent without dates, and its single object is wrapped in an array for
            // AssertRows.
            AssertRows(new JArray(Ask("mgr$FO")), "totalrooms,blockedrooms,vacantrooms,occrooms,expectedarrivals,totalcheckin,totalcheckout,totalbillvalue,totalcollection",
                "3|1|2|1|2|1|1|6200.00|2000.00");
        }

        [Fact]
        public void OA_OccupancyGivesEachRowOfEveryRoomTypeItsOwnDays()
        {
            JToken rows = Ask("mgr$OA#01/11/2026#03/11/2026");
            // Compared in order, unlike AssertRows, with each row written as room type, status and
            // day=value pairs for days 1 to 3, which are 01/11 to 03/11. Available is Total less
            // Reserved, Block and Occupied, for example Deluxe on day 2: 4 - 2 - 1 - 1 = 0.
            Assert.Equal(new[]
            {
                "Deluxe Total Rooms 1=4 2=4 3=4",
                "Deluxe Reserved Rooms 1=1 2=2 3=0",
                "Deluxe Block Rooms 1=0 2=1 3=1",
                "Deluxe Occupied Rooms 1=0 2=1 3=1",
                "Deluxe Available Rooms 1=3 2=0 3=2",
                "Suite Total Rooms 1=2 2=2 3=2",
                "Suite Reserved Rooms 1=0 2=0 3=0",
                "Suite Block Rooms 1=1 2=0 3=0",
                "Suite Occupied Rooms 1=0 2=0 3=0",
                "Suite Available Rooms 1=1 2=2 3=2",
            }, rows.Select(r => r["roomtype"] + " " + r["status"] + string.Concat(r["dtval"].Select(d => " " + d["dt"] + "=" + d["val"]))));
        }

        [Fact]
        public void FR_ReservationsArriving()
        {
            // Both reservations arrive within the range; Vikram has no company, so that place is
            // empty.
            AssertRows(Ask("mgr$FR#01/11/2026#03/11/2026"), "resno,guestname,companyname,roomtype,rooms,arrival_date,departure_date,pax,tariff,advance",
                "1|Asha Rao|Acme Ltd|Deluxe|2|02/11/2026|04/11/2026|2|3000|1000", "2|Vikram||Deluxe|1|01/11/2026|02/11/2026|1|2500|0");
        }

        [Fact]
        public void FT_FrontOfficeTransactions()
        {
            AssertRows(Ask("mgr$FT#01/11/2026#03/11/2026"), "dt,refno,amount,cgst,sgst,igst,cess,uid,roomno,name,remark", "01/11/2026|R1|1800|90|90|0|0|fd1|101|Room Rent|room rent");
        }

        [Fact]
        public void FB_FrontOfficeBillRegister()
        {
            // A bill with no check-in row keeps the starting values, with today as its dates.
            string today = DateTime.Now.ToString("dd/MM/yyyy");
            // Bill 602 has empty guest fields, zero period and pax, and today's date, formatted
            // when the test runs, in both date places.
            AssertRows(Ask("mgr$FB#01/11/2026#03/11/2026"), "dt,billno,guestname,companyname,gstin,roomno,arrival_date,departure_date,period,pax,cgstamount,sgstamount,igstamount,othamount,Total,Paid",
                "02/11/2026|601|Vikram|Acme Ltd|29ABC|102|30/10/2026|02/11/2026|2|1|300|300|0|0|5600|2000",
                "03/11/2026|602|||||" + today + "|" + today + "|0|0|50|50|0|0|1000|0");
        }

        [Fact]
        public void UnknownType_ComesBackAsTheRawRequestLine()
        {
            // An unknown type is answered with the request line itself as data, not with JSON.
            Assert.Equal("mgr$ZZ", Send("mgr$ZZ").Data);
        }

        [Fact]
        public void ShortTypeOrMissingArgument_UploadsNothing()
        {
            // A one-letter type and a BS request that lacks its second date are both expected to
            // upload nothing within the one-second wait.
            Assert.Null(Send("mgr$X", 1000));
            Assert.Null(Send("mgr$BS#01/11/2026", 1000));
        }
    }
}
