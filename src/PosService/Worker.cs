/*
 * Runs as a hosted background service that polls a report endpoint for waiting requests. It
 * answers each one from a SQL Server point-of-sale and front-office database and posts the JSON
 * result back to the same endpoint. ExecuteAsync first copies the connection string and endpoint
 * URL from configuration into static members of global. getsqldata then reads the client id that
 * every later poll and upload sends. Each non-empty request goes to senddata, which picks a report
 * builder from the request's type code, wraps its result in a response object and hands it to
 * UploadData. Errors go to a daily text file through writelog, and most builders return null after
 * logging one.
 */
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using PosService.Model;
using System.IO; 
using Microsoft.Extensions.Configuration;

namespace PosService
{
    /// <summary>
    /// One worker object owns the whole polling loop. The report builders store nothing in instance
    /// fields and return freshly built model objects, so one request's result cannot carry over
    /// into the next.
    /// </summary>
    public class Worker : BackgroundService
    {
        private readonly ILogger<Worker> _logger;
        private IConfiguration _config; 
        private string ServerURI = "http://localhost:81/notificationhub";

        private HubConnection Connection { get; set; }
        /// <summary>
        /// Both dependencies come from the host's container. The configuration is not read here but
        /// in ExecuteAsync, which copies the connection string and report URL into global before
        /// any query runs.
        /// </summary>
        public Worker(ILogger<Worker> logger, IConfiguration conf)
        {
            _logger = logger;
            _config = conf; 
        }
        /// <summary>
        /// Appends one timestamped line to a file under the Doc folder of global.apppath, named
        /// PosService followed by day, month and four-digit year. Each calendar day therefore gets
        /// a new file, and older files are left in place. The timestamp uses hh, a 12-hour hour
        /// with no AM or PM marker, so 09:15 and 21:15 both print as 09:15. Any exception, such as
        /// a missing Doc folder or a locked file, is swallowed. This lets every catch block in the
        /// class call it without throwing again.
        /// </summary>
        private void writelog(string msg)
        {
            try
            {
                using (StreamWriter sw = new StreamWriter(global.apppath + "/Doc/PosService" + DateTime.Now.ToString("ddMMyyyy") + ".txt", true))
                {
                    sw.WriteLine(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss") + " " + msg);
                }
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal: O'Brien
        /// becomes O''Brien. A null input comes back as null rather than as an empty string.
        /// </summary>
        private static string sqlsafe(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
        /// <summary>
        /// Runs one parameterised query and returns the result as a DataSet whose result table
        /// carries the given name. A new connection is created per call and disposed at the end.
        /// Each caller builds fresh SqlParameter objects, which matters because a SqlParameter
        /// already held by one command's collection cannot be added to another.
        /// </summary>
        private static DataSet getparamdataset(string sql, string tablename, params SqlParameter[] parameters)
        {
            DataSet ds = new DataSet();
            using (SqlConnection con = new SqlConnection(global.connString))
            using (SqlCommand cmd = new SqlCommand(sql, con))
            {
                // AddRange attaches the caller's parameters. Their names must match the @
                // placeholders in the SQL text, or the server reports a missing parameter.
                cmd.Parameters.AddRange(parameters);
                using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                {
                    // Fill opens the closed connection itself and closes it again afterwards, so
                    // no explicit Open is needed before it.
                    da.Fill(ds, tablename);
                }
            }
            return ds;
        }
        /// <summary>
        /// Chooses a table's display colour and status texts in three cases. A bill with STS B
        /// wins: blue, with stw holding the bill total. Otherwise an order with STS O gives yellow,
        /// the server name in stw, the minutes since that order's time, and the item total over all
        /// such orders on the table. With neither, the defaults stand: white, Vacant, and empty
        /// time and amount. Every query also filters on POSID, so the same table number in two
        /// outlets is judged separately.
        /// </summary>
        private Color findcolor(string tableNo, string posid, out string stw, out string time, out string amount)
        {
            stw = "Vacant";
            time = "";
            amount = "";
            Color cl = Color.White;
            // Only the first matching bill row is read. If several STS B bills share this table
            // and outlet, the others do not affect the colour or the amount.
            DataSet ds = global.GetDataset("select sts,Total from POS_BILL_TRN where  POSID='" + posid + "' AND STS='B' and tbl='" + tableNo + "'", "tbl");
            if (ds.Tables[0].Rows.Count > 0)
            {
                cl = Color.Blue;
                // The total uses the default number format, so 350 shows as Amount: 350 and 350.5
                // as Amount: 350.5. The STS O branch instead prints two decimals.
                stw = "Amount: " + Convert.ToDouble(ds.Tables[0].Rows[0]["Total"]).ToString();
            }
            else
            {
                // top 1 with ascending order_no picks the lowest-numbered STS O order. Server and
                // elapsed time therefore describe that first order even when later ones exist on
                // the same table.
                DataSet ds1 = global.GetDataset("select top 1* from POS_ORDER_TRN where  POSID='" + posid + "' and tbl='" + tableNo + "' and STS='O' order by order_no", "tbl");
                foreach (DataRow dr in ds1.Tables[0].Rows)
                {
                    if (dr["sts"].ToString() == "O")
                    {
                        cl = Color.Yellow;
                    }


                    stw = "Server: " + dr["stw"].ToString();
                    DataSet ds2;
                    // Gives the elapsed minutes since the order's Time value, rounded by the 0
                    // format. An order taken at 12:10 and read at 12:47 gives Time: 37(Min.).
                    time = "Time: " + (DateTime.Now - Convert.ToDateTime(dr["Time"])).TotalMinutes.ToString("0") + "(Min.)";
                    // The sum covers every STS O order on this table in this outlet, not just the
                    // row read above. With no item rows SUM returns NULL, which the check below
                    // turns into an empty amount rather than zero.
                    ds2 = global.GetDataset("select sum(Item_Qty*Item_Rate) as amt from POS_ITEM_TRN where  POSID='" + posid + "' and order_no in(Select Order_No from POS_Order_Trn where  POSID='" + posid + "' and tbl='" + tableNo + "' and STS='O')", "tbl");
                    foreach (DataRow dr1 in ds2.Tables[0].Rows)
                    {
                        if (dr1[0].ToString() != "")
                        {
                            amount = "Amount: " + Convert.ToDouble(dr1[0]).ToString("0.00");
                        }
                    }
                }
            }
            return cl;
        }
        /// <summary>
        /// Builds the floor view. It takes every table in POS_Table_Mst with its outlet and floor
        /// names, colours it through findcolor, and returns only the tables that are not white. The
        /// left outer joins keep tables whose outlet or floor row is missing; their names come out
        /// as empty strings. Each table costs one to three extra queries inside findcolor, so the
        /// cost grows with the number of tables.
        /// </summary>
        private List<TableStatus> sendTableStatus()
        {
            List<TableStatus> lsttablestatus = new List<TableStatus>();
            DataSet ds = global.GetDataset("select a.POSID,POS_DESC,Floor_Desc,Table_No from POS_Table_Mst a left outer join POS_POS_MSt b on a.POSID=b.ID left outer join POS_Floor_Mst c on a.Floor=c.ID", "tbl");
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                TableStatus t = new TableStatus();
                t.outletname = dr["POS_DESC"].ToString();
                t.section = dr["Floor_Desc"].ToString();
                t.tableno = dr["Table_No"].ToString();
                string stw;
                string time;
                string amount;
                // The out values are used only to build the steward text below. The returned
                // colour alone decides whether the table is kept.
                t.tablestatus = findcolor(dr["Table_No"].ToString(), dr["Posid"].ToString(), out stw, out time, out amount);
                // Joins the three parts with single spaces. For a billed table time and amount are
                // empty, e.g. "Amount: 350  " with trailing spaces.
                t.steward = stw + " " + time + " " + amount;
                // White tables are dropped here, so an empty list means no table currently has an
                // STS B bill or an STS O order.
                if (t.tablestatus != Color.White)
                {
                    lsttablestatus.Add(t);
                }
            }
            return lsttablestatus;
        }
        /// <summary>
        /// Assembles the STS B bill on a table number in four steps. It reads tax lines, then the
        /// bill header, then item lines from the table's orders linked to that bill number, and
        /// finally merges lines with the same item name. The header step sets posid and the bill
        /// number that the item query needs, so the steps cannot be reordered. Any exception is
        /// logged and turns the whole result into null.
        /// </summary>
        public billdetail sendTableDetailbill(string table)
        {
            try
            {
                billdetail bd = new billdetail();
                // The tax rows are chosen by table number and bill status through the subquery,
                // without an outlet condition.
                DataSet dstax = getparamdataset("Select * from POS_Tax_trn a,pos_TaxCode b  where  a.taxid=b.id and Bill_no in(select  Bill_No from POS_Bill_Trn where tbl=@tbl and STS='B')", "tbl", new SqlParameter("@tbl", table));
                List<taxtrn> lsttax = new List<taxtrn>();
                foreach (DataRow dr in dstax.Tables[0].Rows)
                {
                    // Tax lines with a zero amount are left out, so a tax that came to nothing on
                    // this bill does not appear in taxlist.
                    if (Convert.ToDouble(dr["TAXAMT"]) != 0)
                    {
                        taxtrn t = new taxtrn();
                        t.taxname = dr["TaxName"].ToString();
                        // Taxable base and tax are formatted with two decimals, so 1000 becomes
                        // 1000.00.
                        t.taxable = Convert.ToDouble(dr["TAXONAMT"]).ToString("0.00");
                        t.tax = Convert.ToDouble(dr["TAXAMT"]).ToString("0.00");
                        lsttax.Add(t);
                    }
                }
                bd.taxlist = lsttax;
                string posid = "";
                DataSet dsbill = getparamdataset("Select * from POS_BILL_TRN where TBL=@tbl  and sts='B'", "tbl", new SqlParameter("@tbl", table));
                // If no STS B bill exists, posid stays empty and bd.billno stays null. With more
                // than one, the last row read fills the header.
                foreach (DataRow dr in dsbill.Tables[0].Rows)
                {
                    posid = dr["posid"].ToString();
                    bd.billno = dr["BILL_NO"].ToString();
                    // TIME is converted through its string form and kept as 24-hour hours and
                    // minutes, for example 21:05.
                    bd.time = Convert.ToDateTime(dr["TIME"].ToString()).ToString("HH:mm");
                    bd.billamount = Convert.ToDouble(dr["Total"]).ToString("0.00");
                    bd.cashier = dr["uid"].ToString();
                    bd.steward = dr["stw"].ToString();
                    bd.billdate = Convert.ToDateTime(dr["dt"]).ToString("dd/MM/yyyy");
                    bd.billremark = dr["Remark"].ToString();
                    bd.cvr = dr["pax"].ToString();
                    // The discount stays a number, unlike the other header amounts, which are
                    // formatted strings.
                    bd.discamt = Convert.ToDouble(dr["disc"]);
                    bd.table = dr["tbl"].ToString();
                }

                // bd.billno ?? "" supplies a value even when no bill was found. A SqlParameter
                // whose Value is null is not sent at all, and the query would then fail for a
                // missing parameter. An empty bill number simply matches no orders.
                DataSet ds = getparamdataset("select * from pos_Item_trn a, pos_item_mst b where a.itemid=b.id  and posid=@posid  and order_no in (select Order_no from pos_ORder_Trn where posid=@posid  and tbl=@tbl and Bill_No=@billno) ", "tbl", new SqlParameter("@posid", posid), new SqlParameter("@tbl", table), new SqlParameter("@billno", bd.billno ?? ""));
                List<itemtrn> lstitemtrn = new List<itemtrn>();
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    itemtrn t = new itemtrn();
                    // The quantity is rounded to a whole number by the 0 format, so 1.5 shows as
                    // 2. The merge below therefore only adds whole numbers.
                    t.itemqty = Convert.ToDouble(dr["Item_Qty"]).ToString("0");
                    t.itemrate = Convert.ToDouble(dr["Item_Rate"]).ToString("0.00");
                    // Items flagged Item_Open take their description from POS_Item_Deviation,
                    // matched by outlet, order, item, serial number and bill date. If no deviation
                    // row matches, itemname stays unset. All other items use the master
                    // description.
                    if (Convert.ToBoolean(dr["Item_Open"]))
                    {
                        DataSet ds1;
                        ds1 = getparamdataset("Select Item_Desc from POS_Item_Deviation where  POSID=@posid and Order_No=@orderno and ItemID=@itemid and S_No=@sno and DT=@dt", "tbl", new SqlParameter("@posid", posid), new SqlParameter("@orderno", dr["Order_No"].ToString()), new SqlParameter("@itemid", dr["ItemID"].ToString()), new SqlParameter("@sno", dr["S_No"].ToString()), new SqlParameter("@dt", Convert.ToDateTime(bd.billdate).ToString("yyyy/MM/dd")));
                        foreach (DataRow dr1 in ds1.Tables[0].Rows)
                        {
                            t.itemname = dr1["Item_Desc"].ToString();
                        }
                    }
                    else
                    {
                        t.itemname = dr["Item_desc"].ToString();
                    }
                    lstitemtrn.Add(t);
                }

                // Merges lines by item name: quantities add up, and the rate of the first line
                // seen is kept. For example, Tea 2 at 20.00 followed by Tea 1 at 25.00 becomes one
                // Tea line with quantity 3 and rate 20.00. New objects are added to the final
                // list, so lstitemtrn itself is not changed.
                List<itemtrn> lstitemtrnfinal = new List<itemtrn>();
                foreach (var item in lstitemtrn)
                {
                    bool isfound = false;
                    foreach (var item1 in lstitemtrnfinal)
                    {
                        if (item1.itemname == item.itemname)
                        {
                            // The merged list holds each name once, so at most one entry matches
                            // here. The sum uses the default format, printing for example 3.
                            item1.itemqty = (Convert.ToDouble(item1.itemqty) + Convert.ToDouble(item.itemqty)).ToString();
                            isfound = true;
                        }
                    }
                    // Names not yet in the merged list start a new line. Matching is exact and
                    // case-sensitive, so Tea and tea stay separate.
                    if (!isfound)
                    {
                        itemtrn t = new itemtrn();
                        t.itemname = item.itemname;
                        t.itemqty = item.itemqty;
                        t.itemrate = item.itemrate;
                        lstitemtrnfinal.Add(t);
                    }
                }
                bd.itmlist = lstitemtrnfinal;
                return bd;
            }
            catch (Exception ex)
            {
                writelog(ex.Message);
                return null;
            }
        }
        /// <summary>
        /// Lists every STS O order on a table number across all outlets, together with their items.
        /// Cashier, outlet, steward, table and pax are overwritten by each order row, so the last
        /// row read supplies them. Items from all orders collect in one list, each tagged with its
        /// own order number. With no such order the header stays empty and lstitems is never
        /// assigned. This method has no try block, so an exception goes to the catch in senddata
        /// and nothing is uploaded for the request.
        /// </summary>
        public orderdetail sendTableDetailorder(string table)
        {
            orderdetail od = new orderdetail();
            List<orderitem> lstorderitemtrn = new List<orderitem>();
            DataSet ds = getparamdataset("select * from POS_ORDER_TRN a,POS_POS_MST b  where a.POSID=b.ID  and  Tbl = @tbl  and  STS='O'", "tbl", new SqlParameter("@tbl", table));
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                od.cashier = dr["UID"].ToString();
                od.pos = dr["POS_DESC"].ToString();
                od.steward = dr["STW"].ToString();
                od.table = dr["TBL"].ToString();
                od.pax = dr["PAX"].ToString();
                // Items are fetched per order with that order's own POSID. Orders from different
                // outlets that share a number are therefore not mixed.
                DataSet ds1 = getparamdataset("select * from pos_Item_trn a, pos_item_mst b where a.itemid=b.id  and posid=@posid  and order_no=@orderno ", "tbl", new SqlParameter("@posid", dr["POSID"].ToString()), new SqlParameter("@orderno", dr["ORDER_NO"].ToString()));
                foreach (DataRow dr1 in ds1.Tables[0].Rows)
                {
                    orderitem o = new orderitem();
                    o.OrderNo = dr["ORDER_NO"].ToString();
                    o.itemqty = Convert.ToDouble(dr1["Item_Qty"]).ToString("0");
                    o.itemrate = Convert.ToDouble(dr1["Item_Rate"]).ToString("0.00");

                    // The deviation lookup uses the item row's own DT, while sendTableDetailbill
                    // uses the bill date for the same lookup.
                    if (Convert.ToBoolean(dr1["Item_Open"]))
                    {
                        DataSet ds2;
                        ds2 = getparamdataset("Select Item_Desc from POS_Item_Deviation where  POSID=@posid and Order_No=@orderno and ItemID=@itemid and S_No=@sno and DT=@dt", "tbl", new SqlParameter("@posid", dr1["POSID"].ToString()), new SqlParameter("@orderno", dr1["Order_No"].ToString()), new SqlParameter("@itemid", dr1["ItemID"].ToString()), new SqlParameter("@sno", dr1["S_No"].ToString()), new SqlParameter("@dt", Convert.ToDateTime(dr1["DT"]).ToString("yyyy/MM/dd")));
                        foreach (DataRow dr2 in ds2.Tables[0].Rows)
                        {
                            o.itemname = dr2["Item_Desc"].ToString();
                        }
                    }
                    else
                    {
                        o.itemname = dr1["Item_desc"].ToString();
                    }

                    lstorderitemtrn.Add(o);
                }
                od.lstitems = lstorderitemtrn;
            }
            return od;
        }
        private List<billwisesale> senddailysale(DateTime fromdate, DateTime todate)
        {
            try
            {
                List<billwisesale> lstbillwisesale = new List<billwisesale>();
                DataSet ds = global.GetDataset("select DT,Bill_No,Total,UID,Time,Taxable,NonTaxable,Disc,Tax1+Tax2+Tax3+Tax4 as taxes,Remark from POS_BILL_TRN_Data where DT>='" + fromdate.ToString("yyyy/MM/dd") + "' and DT<='" + todate.ToString("yyyy/MM/dd") + "' and STS<>'C' order by DT,Bill_No", "tbl");
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    billwisesale b = new billwisesale();
                    b.dt = Convert.ToDateTime(dr["DT"]).ToString("dd/MM/yyyy");
                    b.billno = dr["Bill_No"].ToString();
                    b.billamount = Convert.ToDouble(dr["Total"]).ToString("0.00");
                    b.taxable = Convert.ToDouble(dr["Taxable"]).ToString("0.00");
                    b.taxfree = Convert.ToDouble(dr["NonTaxable"]).ToString("0.00");
                    b.discount = Convert.ToDouble(dr["Disc"]).ToString("0.00");
                    b.taxes = Convert.ToDouble(dr["taxes"]).ToString("0.00");
                    // Only hours and minutes of Time are kept, in 24-hour form, so 21:05:33
                    // becomes 21:05.
                    b.billtime = Convert.ToDateTime(dr["Time"]).ToString("HH:mm");
                    b.uid = dr["uid"].ToString();
                    b.remark = dr["Remark"].ToString();
                    lstbillwisesale.Add(b);
                }
                return lstbillwisesale;
            }
            catch (Exception ex)
            {
                writelog(ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Builds a sales summary for an inclusive date range from aggregates over the _Data
        /// tables. It produces one sale line with bill count, total and net sales, discount, tax,
        /// covers and apc. It also produces one line per tax name and one line per settlement
        /// description. The compsale value comes from item rows with STS Q and is copied into the
        /// sale line. Empty aggregates become zero strings rather than being left out, and any
        /// exception is logged and returns null.
        /// </summary>
        private salesummary sendcorpSalesummaryreport(DateTime fromdate, DateTime todate)
        {
            try
            {
                double compsale = 0;

                DataSet ds;
                // SUM over no rows returns NULL, so compsale stays 0 when the range has no STS Q
                // item rows.
                ds = global.GetDataset("select sum(item_qty*item_rate) from POS_Item_trn_Data where STS='Q' and DT>='" + fromdate.ToString("yyyy/MM/dd") + "' and DT<='" + todate.ToString("yyyy/MM/dd") + "'", "tbl");
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    if (dr[0].ToString() != "")
                    {
                        compsale = Convert.ToDouble(dr[0]);
                    }
                }


                DataSet ds1;
                // An aggregate without GROUP BY returns exactly one row even when no bill matches.
                // COUNT is then 0 and every SUM is NULL, which is why each column below is checked
                // for an empty string. Net sales are sub_Total minus disc, summed over non-C
                // bills.
                ds1 = global.GetDataset("select count(Bill_no) as bills,sum(Total) as totalsales,sum(sub_Total-disc) as netsales,sum(DISC) as discount,sum(Tax1+Tax2+Tax3+Tax4) as Tax,sum(pax) as pax from POS_BILL_TRN_Data  where  DT>='" + fromdate.ToString("yyyy/MM/dd") + "' and DT<='" + todate.ToString("yyyy/MM/dd") + "' and STS<>'C'", "tbl");
                List<sale> lstsale = new List<sale>();
                foreach (DataRow dr in ds1.Tables[0].Rows)
                {
                    sale s = new sale();
                    if (dr["bills"].ToString() != "")
                    {
                        s.totalbills = Convert.ToInt32(dr["bills"]).ToString("0");
                    }
                    else
                    {
                        s.totalbills = "0";
                    }
                    if (dr["totalsales"].ToString() != "")
                    {
                        s.totalsales = Convert.ToDouble(dr["totalsales"]).ToString("0.00");
                    }
                    else
                    {
                        s.totalsales = "0.00";
                    }
                    if (dr["netsales"].ToString() != "")
                    {
                        s.netsale = Convert.ToDouble(dr["netsales"]).ToString("0.00");
                    }
                    else
                    {
                        s.netsale = "0.00";
                    }
                    if (dr["discount"].ToString() != "")
                    {
                        s.totaldiscount = Convert.ToDouble(dr["discount"]).ToString("0.00");
                    }
                    else
                    {
                        s.totaldiscount = "0.00";
                    }
                    if (dr["Tax"].ToString() != "")
                    {
                        s.totaltax = Convert.ToDouble(dr["Tax"]).ToString("0.00");
                    }
                    else
                    {
                        s.totaltax = "0.00";
                    }
                    if (dr["pax"].ToString() != "")
                    {
                        s.totalcovers = Convert.ToInt32(dr["pax"]).ToString("0");
                    }
                    else
                    {
                        s.totalcovers = "0";
                    }

                    // With zero covers, apc falls back to the net sale figure itself, which avoids
                    // a division by zero.
                    if (Convert.ToDouble(s.totalcovers) == 0)
                    {
                        s.apc = s.netsale;
                    }
                    else
                    {
                        // apc divides net sales by covers: 4500.00 over 30 covers gives 150.00.
                        s.apc = (Convert.ToDouble(s.netsale) / Convert.ToDouble(s.totalcovers)).ToString("0.00");
                    }

                    s.compsale = compsale.ToString("0.00");
                    lstsale.Add(s);
                }
                // Grouping by TAXNAME yields one line per tax name, with taxable base and tax each
                // summed over the range.
                DataSet ds2; ds2 = global.GetDataset("select sum(TAXONAMT) as taxable,sum(TaxAmt) as tax,TAXNAME from POS_TAX_TRN_DATA a,POS_TAXCODE b where a.TAXID=b.ID and  DT>='" + fromdate.ToString("yyyy/MM/dd") + "' and DT<='" + todate.ToString("yyyy/MM/dd") + "' group by TAXNAME", "tbl");
                List<Tax> lsttax = new List<Tax>();
                foreach (DataRow dr in ds2.Tables[0].Rows)
                {
                    Tax t = new Tax();
                    t.taxname = dr["TAXNAME"].ToString();
                    if (dr["taxable"].ToString() != "")
                    {
                        t.taxonamt = Convert.ToDouble(dr["taxable"]).ToString("0.00");
                    }
                    else
                    {
                        // Empty sums fall back to "0" here, not the "0.00" used in the sale line.
                        t.taxonamt = "0";
                    }
                    if (dr["tax"].ToString() != "")
                    {
                        t.tax = Convert.ToDouble(dr["tax"]).ToString("0.00");
                    }
                    else
                    {
                        t.tax = "0";
                    }
                    lsttax.Add(t);
                }
                // Receipts are grouped by settlement description, giving one collection line per
                // description that has receipts in the range.
                DataSet ds3; ds3 = global.GetDataset("select sum(Amount) as Amt,SETT_DESC from POS_REC_TRN_DATA a,POS_SETTLEMENT_MST b where a.SETTID=b.ID and  DT>='" + fromdate.ToString("yyyy/MM/dd") + "' and DT<='" + todate.ToString("yyyy/MM/dd") + "' group by SETT_DESC", "tbl");
                List<collection> lstcollection = new List<collection>();
                foreach (DataRow dr in ds3.Tables[0].Rows)
                {
                    collection s = new collection();
                    s.settname = dr["SETT_DESC"].ToString();
                    if (dr["Amt"].ToString() != "")
                    {
                        s.settamount = Convert.ToDouble(dr["Amt"]).ToString("0.00");
                    }
                    else
                    {
                        s.settamount = "0";
                    }

                    lstcollection.Add(s);
                }

                salesummary ss = new salesummary();
                ss.lstsale = lstsale;
                ss.lsttax = lsttax;
                ss.lstcollection = lstcollection;
                return ss;
            }
            catch (Exception ex)
            {
                writelog(ex.Message);
                return null;
            }
        }
        /// <summary>
        /// Summarises item rows for an inclusive date range into one entry per item id, split into
        /// soldqty and ncqty. A row goes to ncqty when its STS is Q or its ITEM_DISC is 100,
        /// otherwise to soldqty. Name, category, group and rate come from the first row seen for
        /// the item, so a later row with another rate does not change them. The list is searched
        /// linearly for each row, so the cost grows with rows times distinct items.
        /// </summary>
        private List<menusummary> sendcorpMenureport(DateTime fromdate, DateTime todate)
        {
            try
            {
                List<menusummary> lstmenusummary = new List<menusummary>();
                // Item rows are kept only when their order number appears among non-C orders in
                // the same date range. The match is on order number alone.
                DataSet ds; ds = global.GetDataset("select ITEMID,d.ITEM_DESC,b.CAT_DESC,c.GRP_DESC,a.ITEM_QTY,a.ITEM_RATE,a.ITEM_DISC,a.STS from POS_Item_trn_Data a,POS_ITEM_MST d,POS_CAT_MST b,POS_Group_Mst c where a.ITEMID=d.ID and d.catid=b.id and b.GRPID=c.ID and DT>='" + fromdate.ToString("yyyy/MM/dd") + "' and DT<='" + todate.ToString("yyyy/MM/dd") + "' and Order_No in(Select Order_No from POS_ORDER_TRN_DATA where STS<>'C' and DT>='" + fromdate.ToString("yyyy/MM/dd") + "' and DT<='" + todate.ToString("yyyy/MM/dd") + "')", "tbl");
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    bool isfound = false;
                    foreach (var item in lstmenusummary)
                    {
                        // Ids are compared as strings. Once an entry matches, the row is added to
                        // it, and isfound stops a second entry being created for the same id.
                        if (item.itemid.ToString() == dr["ItemId"].ToString())
                        {
                            isfound = true;
                            // For example, item 12 with one row of quantity 2 at normal price and
                            // one row of quantity 1 with ITEM_DISC 100 ends with soldqty 2 and
                            // ncqty 1.
                            if ((dr["STS"].ToString() == "Q") || Convert.ToDouble(dr["ITEM_DISC"]) == 100)
                            {
                                item.ncqty = item.ncqty + Convert.ToDouble(dr["Item_Qty"]);
                            }
                            else
                            {
                                item.soldqty = item.soldqty + Convert.ToDouble(dr["Item_Qty"]);
                            }
                        }
                    }
                    if (isfound == false)
                    {
                        menusummary m = new menusummary();
                        m.itemid = Convert.ToInt32(dr["ItemID"]);
                        m.itemname = dr["Item_Desc"].ToString();
                        m.catname = dr["Cat_Desc"].ToString();
                        m.groupname = dr["Grp_Desc"].ToString();
                        m.itemrate = Convert.ToDouble(dr["Item_Rate"]);
                        if ((dr["STS"].ToString() == "Q") || Convert.ToDouble(dr["ITEM_DISC"]) == 100)
                        {
                            m.soldqty = 0;
                            m.ncqty = Convert.ToDouble(dr["Item_Qty"]);
                        }
                        else
                        {
                            m.ncqty = 0;
                            m.soldqty = Convert.ToDouble(dr["Item_Qty"]);
                        }
                        lstmenusummary.Add(m);
                    }
                }

                return lstmenusummary;
            }
            catch (Exception ex)
            {
                writelog(ex.Message);
                return null;
            }
        }
        /// <summary>
        /// Looks up an outlet description by id and returns an empty string when none matches; with
        /// several rows the last one wins. Each call is a separate query, so the loops that call it
        /// once per row issue one extra query per row.
        /// </summary>
        private string findposName(string poscode)
        {
            string posname = "";

            DataSet ds = global.GetDataset("select POS_DESC from POS_POS_MST where ID='" + poscode + "'", "tbl");
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                posname = dr["POS_DESC"].ToString();
            }
            return posname;
        }
        /// <summary>
        /// Collects seven lists for an inclusive date range into one auditdetail. They cover order
        /// modifications, STS C orders, STS Q orders, bill modifications, STS C bills, discounted
        /// bills and reprints. Each section runs its own query and fills its own list, and none
        /// depends on another. Several sections mirror the separate report methods below. Here the
        /// STS C and STS Q order amounts come from the Total column, while VoidKOTReport and
        /// NCKOTReport sum item rows instead. Any exception in any section discards all seven lists
        /// and returns null.
        /// </summary>
        private auditdetail getauditdetail(DateTime fromdate, DateTime todate)
        {
            try
            {
                #region Ordermofication   
                List<ordermodification> lstordmod = new List<ordermodification>();
                DataSet ds;
                // Only modification rows with Sno 1 and no bill number are taken. Each one is then
                // matched to the current order row, so the entry shows the order as it stands now.
                ds = global.GetDataset("select * from POS_ORDER_TRN_MOD where DT>='" + fromdate.ToString("yyyy/MM/dd") + "' and DT<='" + todate.ToString("yyyy/MM/dd") + "' and Bill_No is null and Sno=1 order by DT asc,Order_NO asc,SNO desc", "tbl");
                foreach (DataRow dr1 in ds.Tables[0].Rows)
                {
                    DataSet ds1;
                    // The current order is found by date, outlet, order number and Property_ID. If
                    // it is no longer there, the modification produces no entry.
                    ds1 = global.GetDataset("Select * from POS_ORDER_TRN_Data where DT='" + Convert.ToDateTime(dr1["dt"]).ToString("yyyy/MM/dd") + "' and POSID='" + dr1["POSID"].ToString() + "' and ORDER_No='" + dr1["ORDER_No"].ToString() + "' and Property_ID='" + dr1["Property_ID"].ToString() + "'", "tbl");
                    foreach (DataRow dr in ds1.Tables[0].Rows)
                    {
                        ordermodification o = new ordermodification();
                        o.date = Convert.ToDateTime(dr["DT"]).ToString("dd/MM/yyyy");
                        o.orderno = dr["Order_No"].ToString();
                        o.posname = findposName(dr["POSID"].ToString());
                        o.tbl = dr["Tbl"].ToString();
                        o.userid = dr["UID"].ToString();
                        double newamt = 0;
                        double oldamt = 0;
                        DataSet ds2;
                        // newamt is the current item total of the order, and oldamt is the total
                        // of its SN 1 snapshot in POS_ITEM_TRN_MOD. Three items at 100 now against
                        // two in the snapshot gives new 300 and old 200. A NULL sum leaves the
                        // value at 0.
                        ds2 = global.GetDataset("Select Sum(Item_Qty*Item_Rate) as amt from POS_ITEM_TRN_DATA where Order_No='" + dr["Order_No"].ToString() + "' and DT='" + Convert.ToDateTime(dr["DT"]).ToString("yyyy/MM/dd") + "' and POSID='" + dr["POSID"].ToString() + "'", "tbl");
                        foreach (DataRow dr2 in ds2.Tables[0].Rows)
                        {
                            if (dr2[0].ToString() != "")
                            {
                                newamt = Convert.ToDouble(dr2[0]);
                            }
                        }

                        DataSet ds3;
                        ds3 = global.GetDataset("Select Sum(Item_Qty*Item_Rate) as amt from POS_ITEM_TRN_MOD where Order_No='" + dr["Order_No"].ToString() + "' and DT='" + Convert.ToDateTime(dr["DT"]).ToString("yyyy/MM/dd") + "' and POSID='" + dr["POSID"].ToString() + "' and SN=1", "tbl");
                        foreach (DataRow dr3 in ds3.Tables[0].Rows)
                        {
                            if (dr3[0].ToString() != "")
                            {
                                oldamt = Convert.ToDouble(dr3[0]);
                            }
                        }

                        o.newamount = newamt;
                        o.oldamount = oldamt;
                        o.reason = dr["Remark"].ToString();
                        lstordmod.Add(o);
                    }
                }
                #endregion

                #region OrderCancel
                List<ordercancellation> lstordcan = new List<ordercancellation>();
                // STS C orders report the order's stored Total rather than a sum of its items.
                DataSet dscan; dscan = global.GetDataset("Select * from POS_ORDER_TRN_Data where sts='C' and DT>='" + fromdate.ToString("yyyy/MM/dd") + "' and  DT<='" + todate.ToString("yyyy/MM/dd") + "' ", "tbl");
                foreach (DataRow dr in dscan.Tables[0].Rows)
                {
                    ordercancellation o = new ordercancellation();
                    o.date = Convert.ToDateTime(dr["DT"]).ToString("dd/MM/yyyy");
                    o.orderno = dr["Order_No"].ToString();
                    o.posname = findposName(dr["POSID"].ToString());
                    o.amount = Convert.ToDouble(dr["Total"]);
                    o.tbl = dr["Tbl"].ToString();
                    o.userid = dr["UID"].ToString();
                    o.reason = dr["Remark"].ToString();
                    lstordcan.Add(o);
                }
                #endregion

                #region NCKOT
                List<nckot> lstnckot = new List<nckot>();
                // STS Q orders also take the stored Total, and Comp_Guest is passed through as the
                // text stored on the order.
                DataSet dsnc; dsnc = global.GetDataset("Select * from POS_ORDER_TRN_Data where sts='Q' and DT>='" + fromdate.ToString("yyyy/MM/dd") + "' and  DT<='" + todate.ToString("yyyy/MM/dd") + "' ", "tbl");
                foreach (DataRow dr in dsnc.Tables[0].Rows)
                {
                    nckot o = new nckot();
                    o.date = Convert.ToDateTime(dr["DT"]).ToString("dd/MM/yyyy");
                    o.orderno = dr["Order_No"].ToString();
                    o.posname = findposName(dr["POSID"].ToString());
                    o.tbl = dr["Tbl"].ToString();
                    o.amount = Convert.ToDouble(dr["Total"]);
                    o.userid = dr["UID"].ToString();
                    o.ncgeust = dr["Comp_Guest"].ToString();
                    lstnckot.Add(o);
                }
                #endregion

                #region Billmodification  
                List<billmodification> lstbillmod = new List<billmodification>();
                // For each SNO 1 bill modification row, the current bill with the same date,
                // outlet, bill number and property is looked up. The old amount is the
                // modification row's Total and the new amount is the current bill's Total.
                DataSet dsbillmod; dsbillmod = global.GetDataset("select * from POS_BILL_TRN_MOD where DT>='" + fromdate.ToString("yyyy/MM/dd") + "' and DT<='" + todate.ToString("yyyy/MM/dd") + "' and SNO=1 order by DT asc,Bill_NO asc", "tbl");
                foreach (DataRow dr in dsbillmod.Tables[0].Rows)
                {
                    DataSet ds4;
                    ds4 = global.GetDataset("Select * from POS_BILL_TRN_Data where  DT='" + Convert.ToDateTime(dr["dt"]).ToString("yyyy/MM/dd") + "' and POSID='" + dr["POSID"].ToString() + "' and BILL_No='" + dr["Bill_No"].ToString() + "' and Property_ID='" + dr["Property_ID"].ToString() + "'", "tbl1");
                    foreach (DataRow dr1 in ds4.Tables[0].Rows)
                    {
                        billmodification o = new billmodification();
                        o.date = Convert.ToDateTime(dr1["DT"]).ToString("dd/MM/yyyy");
                        o.billno = dr1["Bill_No"].ToString();
                        o.posname = findposName(dr1["POSID"].ToString());
                        o.userid = dr1["UID"].ToString();
                        o.newamount = Convert.ToDouble(dr1["Total"]);
                        o.oldamount = Convert.ToDouble(dr["Total"]);
                        o.reason = dr1["Remark"].ToString();
                        lstbillmod.Add(o);
                    }
                }
                #endregion

                #region Cancelled Bill   
                List<cancelledbill> lstcancelbill = new List<cancelledbill>();
                DataSet ds5; ds5 = global.GetDataset("Select * from POS_BILL_TRN_Data where sts='C' and DT>='" + fromdate.ToString("yyyy/MM/dd") + "' and  DT<='" + todate.ToString("yyyy/MM/dd") + "' ", "tbl");
                foreach (DataRow dr in ds5.Tables[0].Rows)
                {
                    cancelledbill b = new cancelledbill();
                    b.date = Convert.ToDateTime(dr["DT"]).ToString("dd/MM/yyyy");
                    b.billno = dr["Bill_No"].ToString();
                    b.posname = findposName(dr["POSID"].ToString());
                    // A NULL Total on an STS C bill is reported as 0 instead of throwing.
                    if (dr["Total"].ToString() != "")
                    {
                        b.amount = Convert.ToDouble(dr["Total"]);
                    }
                    else
                    {
                        b.amount = 0;
                    }

                    b.userid = dr["UID"].ToString();
                    b.reason = dr["Remark"].ToString();
                    lstcancelbill.Add(b);
                }
                #endregion

                #region Discounted Bill                  
                List<discountedbill> lstdiscountedbill = new List<discountedbill>();
                // Discounted bills are those with a non-zero Disc and a status other than C. The
                // amount is the bill Total and the discount is the Disc column.
                DataSet ds6; ds6 = global.GetDataset("Select * from POS_BILL_TRN_Data where Disc<>0 and STS<>'C' and DT>='" + fromdate.ToString("yyyy/MM/dd") + "' and  DT<='" + todate.ToString("yyyy/MM/dd") + "' ", "tbl");
                foreach (DataRow dr in ds6.Tables[0].Rows)
                {
                    discountedbill d = new discountedbill();
                    d.date = Convert.ToDateTime(dr["DT"]).ToString("dd/MM/yyyy");
                    d.billno = dr["Bill_No"].ToString();
                    d.posname = findposName(dr["POSID"].ToString());
                    d.amount = Convert.ToDouble(dr["Total"]);
                    d.userid = dr["UID"].ToString();
                    d.discount = Convert.ToDouble(dr["DISC"]);
                    d.reason = dr["Remark"].ToString();
                    lstdiscountedbill.Add(d);
                }
                #endregion

                #region Reprint              
                // Reprints are read from POS_Transaction_Log rows tagged REPRINT. DT supplies both
                // the date and the time shown, and Ref_No is reported as the bill number.
                DataSet dsrep = global.GetDataset("Select * from POS_Transaction_Log where TRN='REPRINT' and DT>='" + fromdate.ToString("yyyy/MM/dd") + "' and  DT<='" + todate.ToString("yyyy/MM/dd") + "' ", "tbl");
                List<reprintedbill> lstreprintedbill = new List<reprintedbill>();
                foreach (DataRow dr in dsrep.Tables[0].Rows)
                {
                    reprintedbill d = new reprintedbill();
                    d.date = Convert.ToDateTime(dr["DT"]).ToString("dd/MM/yyyy");
                    d.time = Convert.ToDateTime(dr["DT"]).ToString("HH:mm");
                    d.userid = dr["UID"].ToString();
                    d.ipadd = dr["IPADD"].ToString();
                    d.billno = dr["Ref_No"].ToString();
                    lstreprintedbill.Add(d);
                }

                #endregion

                auditdetail a = new auditdetail();
                a.lstordermodification = lstordmod;
                a.lstordercancellation = lstordcan;
                a.lstnckot = lstnckot;
                a.lstbillmodification = lstbillmod;
                a.lstcancelledbill = lstcancelbill;
                a.lstdiscountedbill = lstdiscountedbill;
                a.lstreprintedbill = lstreprintedbill;
                return a;
            }
            catch (Exception ex)
            {
                writelog(ex.Message);
                return null;
            }
        }
        /// <summary>
        /// Rebuilds a past bill from the _Data tables given its bill number and a date string. It
        /// follows the same steps as sendTableDetailbill: tax lines, header, item lines, then a
        /// merge by item name. The date is parsed by Convert.ToDateTime and sent as yyyy/MM/dd.
        /// Header and footer are set to empty strings. If the bill is not found, the header fields
        /// stay unset and the item query runs with an empty outlet and an empty bill number.
        /// </summary>
        private billdetail sendbilldetail(string billno, string date)
        {
            try
            {
                billdetail bd = new billdetail();
                DataSet dstax = getparamdataset("Select * from POS_TAX_TRN_DATA a,POS_TAXCODE b  where  a.TAXID=b.ID and BILL_NO=@billno  and DT=@dt", "tbl", new SqlParameter("@billno", billno), new SqlParameter("@dt", Convert.ToDateTime(date).ToString("yyyy/MM/dd")));
                List<taxtrn> lsttax = new List<taxtrn>();
                foreach (DataRow dr in dstax.Tables[0].Rows)
                {
                    if (Convert.ToDouble(dr["TAXAMT"]) != 0)
                    {
                        taxtrn t = new taxtrn();
                        t.taxname = dr["TaxName"].ToString();
                        t.taxable = Convert.ToDouble(dr["TAXONAMT"]).ToString("0.00");
                        t.tax = Convert.ToDouble(dr["TAXAMT"]).ToString("0.00");
                        lsttax.Add(t);
                    }
                }
                bd.taxlist = lsttax;
                string posid = "";
                DataSet dsbill = getparamdataset("Select * from POS_BILL_TRN_DATA where BILL_NO=@billno  and DT=@dt", "tbl", new SqlParameter("@billno", billno), new SqlParameter("@dt", Convert.ToDateTime(date).ToString("yyyy/MM/dd")));
                foreach (DataRow dr in dsbill.Tables[0].Rows)
                {
                    posid = dr["POSID"].ToString();
                    bd.billno = dr["BILL_NO"].ToString();
                    bd.time = Convert.ToDateTime(dr["Time"]).ToString("HH:mm");
                    bd.billamount = Convert.ToDouble(dr["Total"]).ToString("0.00");
                    bd.cashier = dr["uid"].ToString();
                    bd.steward = dr["stw"].ToString();
                    bd.billdate = Convert.ToDateTime(dr["dt"]).ToString("dd/MM/yyyy");
                    bd.billremark = dr["Remark"].ToString();
                    bd.cvr = dr["pax"].ToString();
                    bd.discamt = Convert.ToDouble(dr["disc"]);
                    bd.table = dr["tbl"].ToString();
                }

                // Items are found through orders of the same outlet whose Bill_No matches. Unlike
                // the tax and header queries, this one has no date filter.
                DataSet ds = getparamdataset("select * from pos_Item_trn_Data a, pos_item_mst b where a.itemid=b.id  and posid=@posid  and order_no in (select Order_no from pos_ORder_Trn_Data where posid=@posid   and Bill_No=@billno) ", "tbl", new SqlParameter("@posid", posid), new SqlParameter("@billno", bd.billno ?? ""));
                List<itemtrn> lstitemtrn = new List<itemtrn>();
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    itemtrn t = new itemtrn();
                    t.itemqty = Convert.ToDouble(dr["Item_Qty"]).ToString("0");
                    t.itemrate = Convert.ToDouble(dr["Item_Rate"]).ToString("0.00");
                    if (Convert.ToBoolean(dr["Item_Open"]))
                    {
                        // The deviation lookup reuses bd.billdate, the dd/MM/yyyy text built
                        // above, parsed back into a date.
                        DataSet ds1; ds1 = getparamdataset("Select Item_Desc from POS_Item_Deviation where  POSID=@posid and Order_No=@orderno and ItemID=@itemid and S_No=@sno and DT=@dt", "tbl", new SqlParameter("@posid", posid), new SqlParameter("@orderno", dr["Order_No"].ToString()), new SqlParameter("@itemid", dr["ItemID"].ToString()), new SqlParameter("@sno", dr["S_No"].ToString()), new SqlParameter("@dt", Convert.ToDateTime(bd.billdate).ToString("yyyy/MM/dd")));
                        foreach (DataRow dr1 in ds1.Tables[0].Rows)
                        {
                            t.itemname = dr1["Item_Desc"].ToString();
                        }
                    }
                    else
                    {
                        t.itemname = dr["Item_desc"].ToString();
                    }
                    lstitemtrn.Add(t);
                }

                List<itemtrn> lstitemtrnfinal = new List<itemtrn>();
                foreach (var item in lstitemtrn)
                {
                    bool isfound = false;
                    foreach (var item1 in lstitemtrnfinal)
                    {
                        if (item1.itemname == item.itemname)
                        {
                            item1.itemqty = (Convert.ToDouble(item1.itemqty) + Convert.ToDouble(item.itemqty)).ToString();
                            isfound = true;
                        }
                    }
                    if (!isfound)
                    {
                        itemtrn t = new itemtrn();
                        t.itemname = item.itemname;
                        t.itemqty = item.itemqty;
                        t.itemrate = item.itemrate;
                        lstitemtrnfinal.Add(t);
                    }
                }
                bd.billheader = "";
                bd.billfooter = "";
                bd.itmlist = lstitemtrnfinal;

                return bd;
            }
            catch (Exception ex)
            {
                writelog(ex.Message);
                return null;
            }
        }
        /// <summary>
        /// Returns one past order with its items, looked up by order number and date in
        /// POS_order_trn_data joined to the outlet master. It matches sendorderdetail except that
        /// the item query uses the orderno argument instead of the ORDER_NO read from the row. If
        /// the number exists in several outlets on that date, each row overwrites the header and
        /// replaces lstitems, so the last outlet read wins. With no match an empty object is
        /// returned, and exceptions are logged and give null.
        /// </summary>
        public orderdetailfinal sendorderdetailCancel(string orderno, string date)
        {
            try
            {
                orderdetailfinal orderdetail = new orderdetailfinal();
                DataSet dsorder = getparamdataset("select * from POS_order_trn_data a,pos_pos_mst b  where a.posid=b.id  and  order_no = @orderno  and  DT=@dt", "tbl", new SqlParameter("@orderno", orderno), new SqlParameter("@dt", Convert.ToDateTime(date).ToString("yyyy/MM/dd")));
                foreach (DataRow dr in dsorder.Tables[0].Rows)
                {
                    orderdetail.orderno = orderno;
                    orderdetail.orderdate = Convert.ToDateTime(dr["DT"]).ToString("dd/MM/yyyy");
                    orderdetail.cashier = dr["UID"].ToString();
                    orderdetail.ordertime = Convert.ToDateTime(dr["Time"]).ToString("HH:mm");
                    orderdetail.pos = dr["POS_DESC"].ToString();
                    orderdetail.narration = dr["COMP_GUEST"].ToString();
                    orderdetail.remark = dr["Remark"].ToString();
                    orderdetail.steward = dr["stw"].ToString();
                    orderdetail.table = dr["tbl"].ToString();
                    orderdetail.pax = dr["pax"].ToString();
                    DataSet ds = getparamdataset("select * from pos_Item_trn_Data a, pos_item_mst b where a.itemid=b.id  and posid=@posid  and order_no=@orderno and DT=@dt ", "tbl", new SqlParameter("@posid", dr["POSID"].ToString()), new SqlParameter("@orderno", orderno), new SqlParameter("@dt", Convert.ToDateTime(date).ToString("yyyy/MM/dd")));
                    List<orderitem> lstorderitemtrn = new List<orderitem>();
                    foreach (DataRow dr1 in ds.Tables[0].Rows)
                    {
                        orderitem o = new orderitem();
                        o.OrderNo = dr["ORDER_NO"].ToString();
                        o.itemqty = Convert.ToDouble(dr1["Item_Qty"]).ToString("0");
                        o.itemrate = Convert.ToDouble(dr1["Item_Rate"]).ToString("0.00");
                        if (Convert.ToBoolean(dr1["Item_Open"]))
                        {
                            DataSet ds1; ds1 = getparamdataset("Select Item_Desc from POS_Item_Deviation where  POSID=@posid and Order_No=@orderno and ItemID=@itemid and S_No=@sno and DT=@dt", "tbl", new SqlParameter("@posid", dr1["POSID"].ToString()), new SqlParameter("@orderno", dr1["Order_No"].ToString()), new SqlParameter("@itemid", dr1["ItemID"].ToString()), new SqlParameter("@sno", dr1["S_No"].ToString()), new SqlParameter("@dt", Convert.ToDateTime(dr1["DT"]).ToString("yyyy/MM/dd")));
                            foreach (DataRow dr2 in ds1.Tables[0].Rows)
                            {
                                o.itemname = dr2["Item_Desc"].ToString();
                            }
                        }
                        else
                        {
                            o.itemname = dr1["Item_desc"].ToString();
                        }
                        lstorderitemtrn.Add(o);
                    }
                    orderdetail.lstitems = lstorderitemtrn;
                }
                return orderdetail;
            }
            catch (Exception ex)
            {
                writelog(ex.Message);
                return null;
            }
        }
        /// <summary>
        /// Works like sendorderdetailCancel, but fetches the items with the order number read from
        /// the matched row. senddata sends its result under the CC type.
        /// </summary>
        public orderdetailfinal sendorderdetail(string orderno, string date)
        {
            try
            {
                orderdetailfinal orderdetail = new orderdetailfinal();
                DataSet dsorder = getparamdataset("select * from POS_order_trn_data a,pos_pos_mst b  where a.posid=b.id  and  order_no = @orderno  and  DT=@dt", "tbl", new SqlParameter("@orderno", orderno), new SqlParameter("@dt", Convert.ToDateTime(date).ToString("yyyy/MM/dd")));
                foreach (DataRow dr in dsorder.Tables[0].Rows)
                {
                    orderdetail.orderno = orderno;
                    orderdetail.orderdate = Convert.ToDateTime(dr["DT"]).ToString("dd/MM/yyyy");
                    orderdetail.cashier = dr["UID"].ToString();
                    orderdetail.ordertime = Convert.ToDateTime(dr["Time"]).ToString("HH:mm");
                    orderdetail.pos = dr["POS_DESC"].ToString();
                    orderdetail.narration = dr["COMP_GUEST"].ToString();
                    orderdetail.remark = dr["Remark"].ToString();
                    orderdetail.steward = dr["stw"].ToString();
                    orderdetail.table = dr["tbl"].ToString();
                    orderdetail.pax = dr["pax"].ToString();
                    DataSet ds = getparamdataset("select * from pos_Item_trn_Data a, pos_item_mst b where a.itemid=b.id  and posid=@posid  and order_no=@orderno and DT=@dt ", "tbl", new SqlParameter("@posid", dr["POSID"].ToString()), new SqlParameter("@orderno", dr["ORDER_NO"].ToString()), new SqlParameter("@dt", Convert.ToDateTime(date).ToString("yyyy/MM/dd")));
                    List<orderitem> lstorderitemtrn = new List<orderitem>();
                    foreach (DataRow dr1 in ds.Tables[0].Rows)
                    {
                        orderitem o = new orderitem();
                        o.OrderNo = dr["ORDER_NO"].ToString();
                        o.itemqty = Convert.ToDouble(dr1["Item_Qty"]).ToString("0");
                        o.itemrate = Convert.ToDouble(dr1["Item_Rate"]).ToString("0.00");
                        if (Convert.ToBoolean(dr1["Item_Open"]))
                        {
                            DataSet ds1; ds1 = getparamdataset("Select Item_Desc from POS_Item_Deviation where  POSID=@posid and Order_No=@orderno and ItemID=@itemid and S_No=@sno and DT=@dt", "tbl", new SqlParameter("@posid", dr1["POSID"].ToString()), new SqlParameter("@orderno", dr1["Order_No"].ToString()), new SqlParameter("@itemid", dr1["ItemID"].ToString()), new SqlParameter("@sno", dr1["S_No"].ToString()), new SqlParameter("@dt", Convert.ToDateTime(dr1["DT"]).ToString("yyyy/MM/dd")));
                            foreach (DataRow dr2 in ds1.Tables[0].Rows)
                            {
                                o.itemname = dr2["Item_Desc"].ToString();
                            }
                        }
                        else
                        {
                            o.itemname = dr1["Item_desc"].ToString();
                        }
                        lstorderitemtrn.Add(o);
                    }
                    orderdetail.lstitems = lstorderitemtrn;
                }
                return orderdetail;
            }
            catch (Exception ex)
            {
                writelog(ex.Message);
                return null;
            }
        }
        /// <summary>
        /// Shows an order before and after modification. The earlier values come from
        /// POS_ORDER_TRN_MOD with sno 1 and no bill number: date, olduid and time, plus items from
        /// POS_ITEM_trn_Mod with SN 1. The current values come from Pos_Order_trn_Data and
        /// POS_ITEM_TRN_Data: outlet, newuid, time, reason, steward, table, pax and items.
        /// Quantities, rates and discounts are passed through as stored, without number formatting.
        /// With no matching modification row the returned object is empty.
        /// </summary>
        public ordermodify sendordermodificationdetail(string orderno, string date)
        {
            try
            {
                ordermodify o = new ordermodify();
                DataSet ds = getparamdataset("select * from pos_order_trn_mod where dt=@dt and Order_No=@orderno and sno=1 and bill_no is null", "tbl", new SqlParameter("@dt", Convert.ToDateTime(date).ToString("yyyy/MM/dd")), new SqlParameter("@orderno", orderno));
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    o.orderno = orderno;
                    o.orderdate = Convert.ToDateTime(dr["dt"]).ToString("dd/MM/yyyy");
                    o.olduid = dr["uid"].ToString();
                    o.ordertime = Convert.ToDateTime(dr["Time"]).ToString("HH:mm");
                    List<orderitem> lstolditem = new List<orderitem>();
                    // The old and new item queries filter by date and order number only, with no
                    // outlet condition.
                    DataSet ds1; ds1 = getparamdataset("select itemid,Item_Desc,Item_Qty,Item_Rate,a.Item_Disc from POS_ITEM_trn_Mod a,pos_item_Mst b where a.itemid=b.id and a.dt=@dt and a.order_No=@orderno and SN=1", "tbl", new SqlParameter("@dt", Convert.ToDateTime(dr["dt"]).ToString("yyyy/MM/dd")), new SqlParameter("@orderno", dr["order_No"].ToString()));
                    foreach (DataRow dr1 in ds1.Tables[0].Rows)
                    {
                        orderitem oi = new orderitem();
                        oi.itemcode = dr1["itemid"].ToString();
                        oi.itemname = dr1["Item_Desc"].ToString();
                        oi.itemqty = dr1["Item_Qty"].ToString();
                        oi.itemrate = dr1["Item_Rate"].ToString();
                        oi.disc = dr1["Item_Disc"].ToString();
                        lstolditem.Add(oi);
                    }
                    o.lstolditems = lstolditem;

                    // If several current order rows match, the last one read sets these fields.
                    DataSet ds2; ds2 = getparamdataset("select POS_DESC,ORDER_NO,a.Remark,a.pax,a.tbl,a.uid,Time,stw from Pos_Order_trn_Data a,Pos_Pos_mst b  where a.POSID=b.ID  and  Order_No = @orderno  and  DT=@dt  order by Order_No ", "tbl", new SqlParameter("@orderno", dr["Order_No"].ToString()), new SqlParameter("@dt", Convert.ToDateTime(dr["DT"]).ToString("yyyy/MM/dd")));
                    foreach (DataRow dr1 in ds2.Tables[0].Rows)
                    {
                        o.pos = dr1["POS_DESC"].ToString();
                        o.newuid = dr1["uid"].ToString();
                        o.modtime = Convert.ToDateTime(dr1["Time"]).ToString("HH:mm");
                        o.reason = dr1["Remark"].ToString();
                        o.steward = dr1["stw"].ToString();
                        o.table = dr1["tbl"].ToString();
                        o.pax = dr1["pax"].ToString();
                    }

                    List<orderitem> lstnewitem = new List<orderitem>();
                    DataSet ds3; ds3 = getparamdataset("select itemid,item_desc,item_Qty,Item_Rate,a.Item_Disc from pos_item_trn_Data a,pos_Item_Mst b where a.itemid=b.id and a.dt=@dt and a.order_no=@orderno", "tbl", new SqlParameter("@dt", Convert.ToDateTime(dr["dt"]).ToString("yyyy/MM/dd")), new SqlParameter("@orderno", dr["Order_No"].ToString()));
                    foreach (DataRow dr1 in ds3.Tables[0].Rows)
                    {
                        orderitem oi = new orderitem();
                        oi.itemcode = dr1["itemid"].ToString();
                        oi.itemname = dr1["item_desc"].ToString();
                        oi.itemqty = dr1["item_Qty"].ToString();
                        oi.itemrate = dr1["Item_Rate"].ToString();
                        oi.disc = dr1["Item_Disc"].ToString();
                        lstnewitem.Add(oi);
                    }
                    o.lstnewitems = lstnewitem;
                }

                return o;
            }
            catch (Exception ex)
            {
                writelog(ex.Message);
                return null;
            }
        }
        /// <summary>
        /// Shows a bill before and after modification. The SNO 1 row of pos_bill_trn_mod gives the
        /// earlier date, olduid, time and total. The old items are the SN 1 item snapshots of
        /// orders linked to that bill in POS_ORDER_TRN_Mod. The current bill gives outlet, reason,
        /// steward, table, pax and new total. Its items come from orders in POS_ORDER_TRN_DATA
        /// carrying the bill number.
        /// </summary>
        public billmodify sendbillmodificationdetail(string billno, string date)
        {
            try
            {
                billmodify o = new billmodify();
                DataSet ds = getparamdataset("select * from pos_bill_trn_mod where dt=@dt and Bill_No=@billno and sno=1", "tbl", new SqlParameter("@dt", Convert.ToDateTime(date).ToString("yyyy/MM/dd")), new SqlParameter("@billno", billno));
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    o.billno = billno;

                    o.billdate = Convert.ToDateTime(dr["dt"]).ToString("dd/MM/yyyy");
                    o.olduid = dr["uid"].ToString();
                    o.billtime = Convert.ToDateTime(dr["Time"]).ToString("HH:mm");
                    // The old amount is formatted with two decimals, as is the new amount set from
                    // the current bill below.
                    o.oldamount = Convert.ToDouble(dr["Total"]).ToString("0.00");
                    List<orderitem> lstolditems = new List<orderitem>();

                    DataSet ds1;
                    ds1 = getparamdataset("select itemid,item_desc,item_qty,item_rate,a.Item_disc from POS_ITEM_trn_Mod a,POS_ITEM_Mst b where a.ITEMID=b.ID and a.DT=@dt and SN=1 and a.ORDER_NO in(select ORDER_NO from POS_ORDER_TRN_Mod where BILL_NO=@billno and DT=@dt and SNO=1)", "tbl", new SqlParameter("@dt", Convert.ToDateTime(date).ToString("yyyy/MM/dd")), new SqlParameter("@billno", billno));
                    foreach (DataRow dr1 in ds1.Tables[0].Rows)
                    {
                        orderitem oi = new orderitem();
                        oi.itemcode = dr1["itemid"].ToString();
                        oi.itemname = dr1["item_desc"].ToString();
                        oi.itemqty = dr1["item_qty"].ToString();
                        oi.itemrate = dr1["item_rate"].ToString();
                        oi.disc = dr1["Item_disc"].ToString();
                        lstolditems.Add(oi);
                    }
                    o.lstolditems = lstolditems;



                    DataSet ds2;
                    ds2 = getparamdataset("select * from POS_BILL_TRN_DATA a,POS_POS_MST b  where a.POSID=b.ID  and  BILL_NO= @billno  and  DT=@dt  ", "tbl", new SqlParameter("@billno", dr["BILL_NO"].ToString()), new SqlParameter("@dt", Convert.ToDateTime(date).ToString("yyyy/MM/dd")));
                    foreach (DataRow dr1 in ds2.Tables[0].Rows)
                    {
                        o.pos = dr1["POS_DESC"].ToString();
                        // newuid and modtime are read from the AUID and DV_TIME columns of the
                        // modification row, not of the current bill; DV_TIME is passed through
                        // unformatted.
                        o.newuid = dr["AUID"].ToString();
                        o.modtime = dr["DV_TIME"].ToString();
                        o.reason = dr1["REMARK"].ToString();
                        o.steward = dr1["STW"].ToString();
                        o.table = dr1["TBL"].ToString();
                        o.pax = dr1["PAX"].ToString();
                        o.newamount = Convert.ToDouble(dr1["TOTAL"]).ToString("0.00");
                    }
                    List<orderitem> lstnewitems = new List<orderitem>();
                    DataSet ds3;
                    ds3 = getparamdataset("select ITEMID,ITEM_DESC,ITEM_QTY,ITEM_RATE,a.ITEM_DISC from POS_ITEM_TRN_DATA a,POS_ITEM_Mst b where a.ITEMID=b.ID and a.DT=@dt and a.ORDER_NO in(select ORDER_NO from POS_ORDER_TRN_DATA where BILL_NO=@billno and DT=@dt)", "tbl", new SqlParameter("@dt", Convert.ToDateTime(date).ToString("yyyy/MM/dd")), new SqlParameter("@billno", billno));
                    foreach (DataRow dr1 in ds3.Tables[0].Rows)
                    {
                        orderitem oi = new orderitem();
                        oi.itemcode = dr1["ITEMID"].ToString();
                        oi.itemname = dr1["ITEM_DESC"].ToString();
                        oi.itemqty = dr1["ITEM_QTY"].ToString();
                        oi.itemrate = dr1["ITEM_RATE"].ToString();
                        oi.disc = dr1["ITEM_DISC"].ToString();
                        lstnewitems.Add(oi);
                    }
                    o.lstnewitems = lstnewitems;
                }
                return o;
            }
            catch (Exception ex)
            {
                writelog(ex.Message);
                return null;
            }
        }
        /// <summary>
        /// Returns true when any block entry for the room covers the given date, with From_Date and
        /// To_Date both inclusive. Only the date part of dt goes into the comparison.
        /// </summary>
        private bool findblockedroom(string roomno, DateTime dt)
        {
            bool flag = false;
            DataSet ds;
            ds = global.GetDataset("select * from FO_Block_Room where Room_No='" + roomno + "' and From_Date<='" + dt.ToString("yyyy/MM/dd") + "' and To_Date>='" + dt.ToString("yyyy/MM/dd") + "'", "tbl");
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                flag = true;
            }
            return flag;
        }
        /// <summary>
        /// Builds a front-office snapshot for one date. It covers room totals, occupied, vacant and
        /// blocked rooms, expected arrivals, check-ins and check-outs on that date, and that day's
        /// bill and collection totals. The date is App_Date from FO_Config when present, otherwise
        /// the current time. Every figure is turned into a string before return. Any exception
        /// outside the arrivals step is logged with the method name and returns null.
        /// </summary>
        public fostatus sendFOStatus()
        {
            try
            {
                fostatus fs = new fostatus();
                int ocrooms = 0;
                int vrooms = 0;
                int brooms = 0;

                DataSet ds = global.GetDataset("select * from FO_Config", "Tbl");
                // Starts from the current time. If FO_Config has several rows with an App_Date,
                // the last one read is used.
                DateTime dt = DateTime.Now;

                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    if (dr["App_Date"].ToString() != "")
                    {
                        dt = Convert.ToDateTime(dr["App_Date"]);
                    }
                }

                int TotalRooms = 0;
                // Grouping by Room_Status gives one row per status. The total counts only O and V
                // rooms, so rooms in any other status are left out. For example, 40 O, 25 V and 5
                // in another status give a total of 65.
                DataSet ds2 = global.GetDataset("select count(*),Room_Status from FO_Room_Mst group by Room_Status", "tbl");
                foreach (DataRow dr in ds2.Tables[0].Rows)
                {
                    if (dr["Room_Status"].ToString() == "O")
                    {
                        TotalRooms += Convert.ToInt32(dr[0]);
                        ocrooms = Convert.ToInt32(dr[0]);
                    }
                    else if (dr["Room_Status"].ToString() == "V")
                    {
                        TotalRooms += Convert.ToInt32(dr[0]);
                        vrooms = Convert.ToInt32(dr[0]);
                    }
                }
                // Blocked rooms are counted by calling findblockedroom once per room, one query
                // each, whatever the room's status.
                DataSet ds5 = global.GetDataset("Select * from FO_Room_Mst", "tbl");
                foreach (DataRow dr in ds5.Tables[0].Rows)
                {
                    if (findblockedroom(dr["RoomNo"].ToString(), dt))
                    {
                        brooms++;
                    }
                }


                fs.totalrooms = TotalRooms.ToString();
                fs.blockedrooms = brooms.ToString();
                fs.vacantrooms = vrooms.ToString();
                fs.occrooms = ocrooms.ToString();


                int exparr = 0;
                // This inner try keeps a failure of the reservation query from ending the whole
                // snapshot. Expected arrivals stay 0, nothing is logged, and the remaining figures
                // are still built.
                try
                {
                    DataSet dsrev = global.GetDataset("select A.RES_NO,c.GuestName,d.Name,b.Arrival_Date,b.Departure_Date,e.Room_Type,a.Adult,a.Tot_Rooms from FO_Reservation_Detail a,  POS_Guest c,FO_Room_Type_MST e,FO_Reservation b left outer join FO_Company_Master d on b.Company=d.ID where a.Room_Type=e.ID and b.GuestID=c.ID and a.RES_No=b.Res_No and a.DT=b.DT and b.Arrival_Date='" + dt.ToString("yyyy/MM/dd") + "'", "tbl");
                    foreach (DataRow dr in dsrev.Tables[0].Rows)
                    {
                        // Adds up Tot_Rooms of reservation lines arriving on the chosen date, so a
                        // booking for three rooms counts as 3.
                        exparr += Convert.ToInt32(dr["Tot_Rooms"]);
                    }
                }
                catch
                {
                }
                fs.expectedarrivals = exparr.ToString();

                int totci = 0;
                // Counts detail rows arriving on the chosen date for guests flagged F, where
                // neither the check-in header nor the detail has status C. The check-out count
                // below uses DEP_DATE the same way.
                DataSet ds3 = global.GetDataset("select count(*) from FO_Checkin a,FO_Checkin_Detail b,POS_Guest c where a.GR_No=b.GR_No and b.guestid=c.id  and c.flag='F' and a.status<>'C' and b.Arr_Date='" + dt.ToString("yyyy/MM/dd") + "' and b.Status<>'C'", "tbl");
                foreach (DataRow dr in ds3.Tables[0].Rows)
                {
                    if (dr[0].ToString() != "")
                    {
                        totci = Convert.ToInt32(dr[0]);
                    }
                }
                fs.totalcheckin = totci.ToString();

                int totco = 0;
                DataSet ds4 = global.GetDataset("select count(*) from FO_Checkin a,FO_Checkin_Detail b,POS_Guest c where a.GR_No=b.GR_No and b.guestid=c.id  and c.flag='F' and a.status<>'C' and  b.DEP_DATE='" + dt.ToString("yyyy/MM/dd") + "' and b.Status<>'C'", "tbl");
                foreach (DataRow dr in ds4.Tables[0].Rows)
                {
                    if (dr[0].ToString() != "")
                    {
                        totco = Convert.ToInt32(dr[0]);
                    }
                }
                fs.totalcheckout = totco.ToString();


                double totbillvalue = 0;
                // Bill and collection totals cover only non-C rows dated on the chosen date, and
                // show 0.00 when there are none.
                DataSet ds5bill = global.GetDataset("select sum(Total) from FO_Bill_MST where Status<>'C' and DT='" + dt.ToString("yyyy/MM/dd") + "'", "tbl");
                foreach (DataRow dr in ds5bill.Tables[0].Rows)
                {
                    if (dr[0].ToString() != "")
                    {
                        totbillvalue = Convert.ToDouble(dr[0]);
                    }
                }
                fs.totalbillvalue = totbillvalue.ToString("0.00");



                double totcollvalue = 0;
                DataSet ds5coll = global.GetDataset("select sum(Amount) from FO_REC_TRN where Status<>'C' and DT='" + dt.ToString("yyyy/MM/dd") + "'", "tbl");
                foreach (DataRow dr in ds5coll.Tables[0].Rows)
                {
                    if (dr[0].ToString() != "")
                    {
                        totcollvalue = Convert.ToDouble(dr[0]);
                    }
                }
                fs.totalcollection = totcollvalue.ToString("0.00");

                return fs;
            }
            catch (Exception ex)
            {
                writelog("sendFOStatus Ex:" + ex.Message);
                return null;
            }
        }
        /// <summary>
        /// Produces a day-by-day grid for each room type with Status A over an inclusive date
        /// range. For every day it counts total rooms of the type, rooms on reservations arriving
        /// that day, blocked rooms and occupied rooms, and derives available rooms from them. The
        /// five series become five occupancy entries per room type, in the order Total, Reserved,
        /// Block, Occupied, Available. Each entry holds one value per day, keyed by day of month.
        /// If todate is before fromdate, the entries come out with empty value lists.
        /// </summary>
        public List<occupancy> sendFOOccupancy(DateTime fromdate, DateTime todate)
        {
            try
            {
                // fdate keeps the original start, because the parameter fromdate is reused below
                // as a day cursor and must be reset before each series.
                DateTime fdate = fromdate;
                DataSet dsroomtype = global.GetDataset("select ID,Room_Type from FO_Room_Type_Mst where Status='A'", "tbl");
                List<occupancy> lstoccupancy = new List<occupancy>();
                foreach (DataRow dr1 in dsroomtype.Tables[0].Rows)
                {
                    int totroom = 0;
                    // The room count for the type is taken once and repeated for every day in the
                    // range.
                    DataSet tot; tot = global.GetDataset("select count(*) from FO_Room_mst where Room_Type='" + dr1["ID"].ToString() + "'", "tbl");


                    foreach (DataRow dr in tot.Tables[0].Rows)
                    {
                        totroom = Convert.ToInt32(dr[0]);
                    }
                    int resrooms = 0;
                    // fdate is reassigned from fromdate here, which still holds the original start
                    // because it is reset at the end of every room type.
                    fdate = fromdate;
                    System.Collections.ArrayList lst = new System.Collections.ArrayList();
                    System.Collections.ArrayList lstres = new System.Collections.ArrayList();
                    System.Collections.ArrayList lstblock = new System.Collections.ArrayList();
                    System.Collections.ArrayList lstocc = new System.Collections.ArrayList();
                    System.Collections.ArrayList lstavail = new System.Collections.ArrayList();
                    // The loop includes todate itself, so a range from the 1st to the 3rd produces
                    // three values in each series.
                    for (DateTime dt = fromdate; dt <= todate; dt = dt.AddDays(1))
                    {
                        lst.Add(totroom.ToString());

                        resrooms = 0;

                        DataSet ds1;
                        // Reserved rooms count only reservations whose arrival date is that day,
                        // for guests flagged F and with a status other than C. A stay that began
                        // on an earlier day is not counted here.
                        ds1 = global.GetDataset("Select sum(d.Tot_Rooms) from FO_Reservation a, FO_Reservation_Detail d,FO_Room_Type_Mst b,POS_Guest c where a.Res_No=d.Res_No and  d.Room_Type=b.ID and b.ID='" + dr1["ID"].ToString() + "' and a.GuestID=c.ID and c.flag='F' and a.Arrival_Date='" + dt.ToString("yyyy/MM/dd") + "'  and a.status<>'C'", "tbl");
                        foreach (DataRow dr in ds1.Tables[0].Rows)
                        {
                            if (dr[0].ToString() != "")
                            {
                                resrooms = Convert.ToInt32(dr[0]);
                            }
                        }
                        lstres.Add(resrooms.ToString());

                        int blrooms = 0;
                        DataSet ds5;
                        // Blocked rooms of the type are those whose block covers the day, with
                        // From_Date and To_Date both inclusive.
                        ds5 = global.GetDataset("select count(*) from FO_Block_Room a,FO_Room_Mst b,FO_ROOM_TYPE_MST c where a.Room_No=b.RoomNo and b.Room_Type=c.ID and c.ID='" + dr1["ID"].ToString() + "' and From_Date<='" + dt.ToString("yyyy/MM/dd") + "' and To_Date>='" + dt.ToString("yyyy/MM/dd") + "'", "tbl");
                        foreach (DataRow dr in ds5.Tables[0].Rows)
                        {
                            if (dr[0].ToString() != "")
                            {
                                blrooms = Convert.ToInt32(dr[0].ToString());
                            }
                        }
                        lstblock.Add(blrooms.ToString());
                        int ocrooms = 0;
                        DataSet ds6;

                        ds6 = global.GetDataset("select count(*) from FO_Checkin a,FO_Checkin_Detail b,FO_Room_Mst c,FO_ROOM_TYPE_MST d where b.Room_No=c.RoomNo and c.Room_Type=d.ID and d.ID='" + dr1["ID"].ToString() + "' and a.GR_No=b.GR_No and b.Arr_Date<='" + dt.ToString("yyyy/MM/dd") + "' and b.EXP_Date>'" + dt.ToString("yyyy/MM/dd") + "' and a.Status='I' and b.Dep_Date is null", "tbl");
                        foreach (DataRow dr in ds6.Tables[0].Rows)
                        {
                            if (dr[0].ToString() != "")
                            {
                                ocrooms = Convert.ToInt32(dr[0]);
                            }
                        }
                        lstocc.Add(ocrooms.ToString());
                        // Available is a plain subtraction: 20 total minus 3 reserved, 1 blocked
                        // and 10 occupied gives 6. Nothing stops the result from going below zero.
                        lstavail.Add((totroom - resrooms - blrooms - ocrooms).ToString());
                    }
                    occupancy o = new occupancy();
                    o.roomtype = dr1["Room_Type"].ToString();
                    o.status = "Total Rooms";
                    fromdate = fdate;
                    List<roomstatus> l1 = new List<roomstatus>();
                    foreach (string item in lst)
                    {
                        roomstatus r = new roomstatus();
                        // Only the day of month is stored. A range crossing a month end yields
                        // keys such as 30, 31, 1, 2, and a range longer than a month repeats day
                        // numbers.
                        r.dt = fromdate.Day;
                        r.val = Convert.ToInt32(item);
                        l1.Add(r);
                        fromdate = fromdate.AddDays(1);
                    }
                    o.dtval = l1;
                    lstoccupancy.Add(o);



                    o = new occupancy();
                    o.roomtype = dr1["Room_Type"].ToString();
                    o.status = "Reserved Rooms";
                    fromdate = fdate;
                    l1 = new List<roomstatus>();
                    foreach (string item in lstres)
                    {
                        roomstatus r = new roomstatus();
                        r.dt = fromdate.Day;
                        r.val = Convert.ToInt32(item);
                        l1.Add(r);
                        fromdate = fromdate.AddDays(1);
                    }
                    o.dtval = l1;
                    lstoccupancy.Add(o);


                    o = new occupancy();
                    o.roomtype = dr1["Room_Type"].ToString();
                    o.status = "Block Rooms";
                    fromdate = fdate;
                    l1 = new List<roomstatus>();
                    foreach (string item in lstblock)
                    {
                        roomstatus r = new roomstatus();
                        r.dt = fromdate.Day;
                        r.val = Convert.ToInt32(item);
                        l1.Add(r);
                        fromdate = fromdate.AddDays(1);
                    }
                    o.dtval = l1;
                    lstoccupancy.Add(o);


                    o = new occupancy();
                    o.roomtype = dr1["Room_Type"].ToString();
                    o.status = "Occupied Rooms";
                    fromdate = fdate;
                    l1 = new List<roomstatus>();
                    foreach (string item in lstocc)
                    {
                        roomstatus r = new roomstatus();
                        r.dt = fromdate.Day;
                        r.val = Convert.ToInt32(item);
                        l1.Add(r);
                        fromdate = fromdate.AddDays(1);
                    }
                    o.dtval = l1;
                    lstoccupancy.Add(o);


                    o = new occupancy();
                    o.roomtype = dr1["Room_Type"].ToString();
                    o.status = "Available Rooms";
                    fromdate = fdate;
                    l1 = new List<roomstatus>();
                    foreach (string item in lstavail)
                    {
                        roomstatus r = new roomstatus();
                        r.dt = fromdate.Day;
                        r.val = Convert.ToInt32(item);
                        l1.Add(r);
                        fromdate = fromdate.AddDays(1);
                    }
                    o.dtval = l1;
                    lstoccupancy.Add(o);
                    // Restores fromdate so the next room type starts its series from the first day
                    // again.
                    fromdate = fdate;
                }
                return lstoccupancy;
            }
            catch (Exception ex)
            {
                writelog("sendFOOccupancy Ex:" + ex.Message);
                return null;
            }
        }
        /// <summary>
        /// Returns the name of the guest with this id among guests flagged F, or an empty string if
        /// none matches.
        /// </summary>
        private string findguestname(string guestid)
        {
            string guestname = "";
            DataSet ds = global.GetDataset("select GuestName from POS_Guest where ID='" + guestid + "' and Flag='F'", "tbl");
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                guestname = dr["GuestName"].ToString();
            }
            return guestname;
        }
        /// <summary>
        /// Returns the company name for an id from fo_company_master, or an empty string when no
        /// row matches.
        /// </summary>
        private string findcompanyname(string companyid)
        {
            string companyname = "";
            DataSet ds = global.GetDataset("select Name from fo_company_master where ID='" + companyid + "'", "tbl");
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                companyname = dr["Name"].ToString();
            }
            return companyname;
        }
        /// <summary>
        /// Returns the Room_Type text for a room type id, or an empty string when the id is
        /// unknown.
        /// </summary>
        private string findroomtype(string roomtypeid)
        {
            string typename = "";
            DataSet ds = global.GetDataset("select Room_Type from FO_Room_Type_Mst where ID='" + roomtypeid + "'", "tbl");
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                typename = dr["Room_Type"].ToString();
            }
            return typename;
        }
        /// <summary>
        /// Sums the receipts in FO_REC_TRN booked against a reservation number with a status other
        /// than C; an empty sum gives 0.
        /// </summary>
        public double findadvance(string resno)
        {
            double adv = 0;
            DataSet ds1; ds1 = global.GetDataset("select sum(Amount) from FO_REC_TRN where RES_No='" + resno + "' and Status<>'C'", "tbl");
            foreach (DataRow dr1 in ds1.Tables[0].Rows)
            {
                if (dr1[0].ToString() != "")
                {
                    adv = Convert.ToDouble(dr1[0]);
                }
            }
            return adv;
        }
        /// <summary>
        /// Lists reservations arriving within an inclusive date range, one entry per detail line,
        /// because the header is joined to its detail rows. A booking with two detail lines yields
        /// two entries, each showing the same full advance. Guest, company and room type names and
        /// the advance are looked up per entry with separate queries. A conversion failure, such as
        /// an empty Tot_Rooms, is logged and turns the whole list into null.
        /// </summary>
        public List<reservation> sendFOReservation(DateTime fromdate, DateTime todate)
        {
            try
            {
                List<reservation> lstres = new List<reservation>();
                DataSet ds = global.GetDataset("select * from FO_Reservation a,FO_Reservation_Detail b where a.RES_No=b.Res_No and a.arrival_date>='" + fromdate.ToString("yyyy/MM/dd") + "' and a.arrival_date<='" + todate.ToString("yyyy/MM/dd") + "'", "tbl");
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    reservation r = new reservation();
                    r.resno = dr["Res_No"].ToString();
                    r.guestname = findguestname(dr["GuestID"].ToString());
                    // Company is optional. Without it, companyname is left unset rather than set
                    // to an empty string.
                    if (dr["Company"].ToString() != "")
                    {
                        r.companyname = findcompanyname(dr["company"].ToString());
                    }
                    r.roomtype = findroomtype(dr["Room_Type"].ToString());
                    r.rooms = Convert.ToInt32(dr["Tot_Rooms"].ToString());
                    r.arrival_date = Convert.ToDateTime(dr["Arrival_Date"]).ToString("dd/MM/yyyy");
                    r.departure_date = Convert.ToDateTime(dr["Departure_Date"]).ToString("dd/MM/yyyy");
                    r.pax = Convert.ToInt32(dr["Adult"].ToString());
                    r.tariff = Convert.ToDouble(dr["Tariff"].ToString());
                    r.advance = findadvance(dr["Res_No"].ToString());
                    lstres.Add(r);
                }
                return lstres;

            }
            catch (Exception ex)
            {
                writelog("sendFOReservation Ex:" + ex.Message);
                return null;
            }
        }
        /// <summary>
        /// Lists front-office bill transactions with a status other than C for an inclusive date
        /// range, with the Name of the transaction head joined in. The amount is reduced by a
        /// percentage discount in SQL: Amount minus Amount times Disc over 100, so 1000 with Disc
        /// 10 gives 900. The amount and each tax column fall back to 0 when NULL.
        /// </summary>
        public List<fotransaction> sendFOTransaction(DateTime fromdate, DateTime todate)
        {
            try
            {
                List<fotransaction> lsttrn = new List<fotransaction>();
                DataSet ds = global.GetDataset("select DT,TRN_REFNO,(AMOUNT-Amount*Disc/100) as amt,CGST,SGST,IGST,CESS,UID,Room_No,Name,a.remark from FO_BILL_TRN a,FO_TRANSACTION_HEAD_MST b where a.trn_type=b.Code and DT>='" + fromdate.ToString("yyyy/MM/dd") + "' and DT<='" + todate.ToString("yyyy/MM/dd") + "' and a.Status<>'C'", "trn");
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    fotransaction f = new fotransaction();
                    f.dt = Convert.ToDateTime(dr["DT"]).ToString("dd/MM/yyyy");
                    f.refno = dr["TRN_RefNo"].ToString();
                    if (dr["Amt"].ToString() != "")
                    {
                        f.amount = Convert.ToDouble(dr["Amt"]);
                    }
                    else
                    {
                        f.amount = 0;
                    }
                    if (dr["CGST"].ToString() != "")
                    {
                        f.cgst = Convert.ToDouble(dr["CGST"]);
                    }
                    else
                    {
                        f.cgst = 0;
                    }
                    if (dr["SGST"].ToString() != "")
                    {
                        f.sgst = Convert.ToDouble(dr["SGST"]);
                    }
                    else
                    {
                        f.sgst = 0;
                    }
                    if (dr["IGST"].ToString() != "")
                    {
                        f.igst = Convert.ToDouble(dr["IGST"]);
                    }
                    else
                    {
                        f.igst = 0;
                    }
                    if (dr["CESS"].ToString() != "")
                    {
                        f.cess = Convert.ToDouble(dr["CESS"]);
                    }
                    else
                    {
                        f.cess = 0;
                    }
                    f.uid = dr["uid"].ToString();
                    f.roomno = dr["Room_No"].ToString();
                    f.name = dr["Name"].ToString();
                    f.remark = dr["Remark"].ToString();
                    lsttrn.Add(f);
                }
                return lsttrn;

            }
            catch (Exception ex)
            {
                writelog("sendFOTransaction Ex:" + ex.Message);
                return null;
            }
        }
        /// <summary>
        /// Turns one polled request into an upload. The request has the form user$TYPE, where TYPE
        /// may carry arguments after # signs. For example, user1$TD#12 asks for the bill on table
        /// 12, and user1$BS#from#to asks for a date range. RS, ST, TS and FO must match exactly;
        /// every other code is recognised by its first two characters. The method has no await of
        /// its own, so it runs to its end on the polling loop's thread before that loop continues.
        /// </summary>
        private async void senddata(string req)
        {
            try
            {
                string reqdata = req;
                // If the text has no $ sign, arr[1] does not exist. A type shorter than two
                // characters makes Substring throw. A null request fails on Split. All three end
                // in the catch below, which logs the error and then holds up the polling loop for
                // two seconds.
                string[] arr = req.Split('$');
                string username = arr[0];
                string type = arr[1];
                response r = new response();
                // RS answers with the dashboard from sendcurrentsale. Each branch serializes the
                // builder's result into response.data as JSON text, then serializes the whole
                // response again.
                if (type == "RS")
                {
                    r.type = "RS";
                    r.data = JsonConvert.SerializeObject(sendcurrentsale());
                    reqdata = JsonConvert.SerializeObject(r);
                }
                else if (type == "ST")
                {
                    r.type = "ST";
                    // ST answers without touching the database; its payload is the JSON string
                    // "OK".
                    r.data = JsonConvert.SerializeObject("OK");
                    reqdata = JsonConvert.SerializeObject(r);
                }
                else if (type == "TS")
                {
                    r.type = "TS";
                    // TS answers with the list from sendTableStatus, which holds only tables that
                    // are not white.
                    r.data = JsonConvert.SerializeObject(sendTableStatus());
                    reqdata = JsonConvert.SerializeObject(r);
                }
                else if (type.Substring(0, 2) == "TD")
                {
                    string[] arr1 = type.Split('#');
                    r.type = "TD";
                    // TD passes only the table number, and the bill is then found by table and
                    // status B.
                    r.data = JsonConvert.SerializeObject(sendTableDetailbill(arr1[1]));
                    reqdata = JsonConvert.SerializeObject(r);
                }
                else if (type.Substring(0, 2) == "TO")
                {
                    string[] arr1 = type.Split('#');
                    r.type = "TO";
                    r.data = JsonConvert.SerializeObject(sendTableDetailorder(arr1[1]));
                    reqdata = JsonConvert.SerializeObject(r);
                }
                else if (type.Substring(0, 2) == "BS")
                {
                    // BS, SS, MK, MB, VK, NC, MS, AU, OA, FR, FT and FB all take a from date and a
                    // to date as their two arguments.
                    string[] arr1 = type.Split('#');
                    r.type = "BS";
                    r.data = JsonConvert.SerializeObject(senddailysale(Convert.ToDateTime(arr1[1]), Convert.ToDateTime(arr1[2])));
                    reqdata = JsonConvert.SerializeObject(r);
                }
                else if (type.Substring(0, 2) == "SS")
                {
                    string[] arr1 = type.Split('#');
                    r.type = "SS";
                    r.data = JsonConvert.SerializeObject(sendcorpSalesummaryreport(Convert.ToDateTime(arr1[1]), Convert.ToDateTime(arr1[2])));
                    reqdata = JsonConvert.SerializeObject(r);
                }
                else if (type.Substring(0, 2) == "MK")
                {
                    string[] arr1 = type.Split('#');
                    r.type = "MK";
                    r.data = JsonConvert.SerializeObject(ModifyKotReport(Convert.ToDateTime(arr1[1]), Convert.ToDateTime(arr1[2])));
                    reqdata = JsonConvert.SerializeObject(r);
                }
                else if (type.Substring(0, 2) == "MB")
                {
                    string[] arr1 = type.Split('#');
                    r.type = "MB";
                    r.data = JsonConvert.SerializeObject(ModifyBillReport(Convert.ToDateTime(arr1[1]), Convert.ToDateTime(arr1[2])));
                    reqdata = JsonConvert.SerializeObject(r);
                }
                else if (type.Substring(0, 2) == "VK")
                {
                    string[] arr1 = type.Split('#');
                    r.type = "VK";
                    r.data = JsonConvert.SerializeObject(VoidKOTReport(Convert.ToDateTime(arr1[1]), Convert.ToDateTime(arr1[2])));
                    reqdata = JsonConvert.SerializeObject(r);
                }
                else if (type.Substring(0, 2) == "VB")
                {
                    string[] arr1 = type.Split('#');
                    r.type = "VB";
                    r.data = JsonConvert.SerializeObject(VoidBillReport(Convert.ToDateTime(arr1[1]), Convert.ToDateTime(arr1[2])));
                    reqdata = JsonConvert.SerializeObject(r);
                }
                else if (type.Substring(0, 2) == "NC")
                {
                    string[] arr1 = type.Split('#');
                    r.type = "NC";
                    r.data = JsonConvert.SerializeObject(NCKOTReport(Convert.ToDateTime(arr1[1]), Convert.ToDateTime(arr1[2])));
                    reqdata = JsonConvert.SerializeObject(r);
                }
                else if (type.Substring(0, 2) == "MS")
                {
                    string[] arr1 = type.Split('#');
                    r.type = "MS";
                    r.data = JsonConvert.SerializeObject(sendcorpMenureport(Convert.ToDateTime(arr1[1]), Convert.ToDateTime(arr1[2])));
                    reqdata = JsonConvert.SerializeObject(r);
                }
                else if (type.Substring(0, 2) == "AU")
                {
                    string[] arr1 = type.Split('#');
                    r.type = "AU";
                    r.data = JsonConvert.SerializeObject(getauditdetail(Convert.ToDateTime(arr1[1]), Convert.ToDateTime(arr1[2])));
                    reqdata = JsonConvert.SerializeObject(r);
                }
                else if (type.Substring(0, 2) == "DI")
                {
                    r.type = "DI";
                    string[] arr1 = type.Split('#');
                    // DI, SB and CB all return sendbilldetail for a bill number and a date; they
                    // differ only in the type tag sent back.
                    r.data = JsonConvert.SerializeObject(sendbilldetail(arr1[1], arr1[2]));
                    reqdata = JsonConvert.SerializeObject(r);
                }
                else if (type.Substring(0, 2) == "SB")
                {
                    r.type = "SB";
                    string[] arr1 = type.Split('#');
                    r.data = JsonConvert.SerializeObject(sendbilldetail(arr1[1], arr1[2]));
                    reqdata = JsonConvert.SerializeObject(r);
                }
                else if (type.Substring(0, 2) == "CB")
                {
                    r.type = "CB";
                    string[] arr1 = type.Split('#');
                    r.data = JsonConvert.SerializeObject(sendbilldetail(arr1[1], arr1[2]));
                    reqdata = JsonConvert.SerializeObject(r);
                }
                else if (type.Substring(0, 2) == "CO")
                {
                    r.type = "CO";
                    string[] arr1 = type.Split('#');
                    // CO and CC both take an order number and a date, but call
                    // sendorderdetailCancel and sendorderdetail respectively.
                    r.data = JsonConvert.SerializeObject(sendorderdetailCancel(arr1[1], arr1[2]));
                    reqdata = JsonConvert.SerializeObject(r);
                }
                else if (type.Substring(0, 2) == "CC")
                {
                    r.type = "CC";
                    string[] arr1 = type.Split('#');
                    r.data = JsonConvert.SerializeObject(sendorderdetail(arr1[1], arr1[2]));
                    reqdata = JsonConvert.SerializeObject(r);
                }
                else if (type.Substring(0, 2) == "OM")
                {
                    r.type = "OM";
                    string[] arr1 = type.Split('#');
                    r.data = JsonConvert.SerializeObject(sendordermodificationdetail(arr1[1], arr1[2]));
                    reqdata = JsonConvert.SerializeObject(r);
                }
                else if (type.Substring(0, 2) == "BM")
                {
                    r.type = "BM";
                    string[] arr1 = type.Split('#');
                    r.data = JsonConvert.SerializeObject(sendbillmodificationdetail(arr1[1], arr1[2]));
                    reqdata = JsonConvert.SerializeObject(r);
                }
                else if (type == "FO")
                {
                    r.type = "FO";
                    r.data = JsonConvert.SerializeObject(sendFOStatus());
                    reqdata = JsonConvert.SerializeObject(r);
                }
                else if (type.Substring(0, 2) == "OA")
                {
                    string[] arr1 = type.Split('#');
                    r.type = "OA";
                    r.data = JsonConvert.SerializeObject(sendFOOccupancy(Convert.ToDateTime(arr1[1]), Convert.ToDateTime(arr1[2])));
                    reqdata = JsonConvert.SerializeObject(r);
                }
                else if (type.Substring(0, 2) == "FR")
                {
                    string[] arr1 = type.Split('#');
                    r.type = "FR";
                    r.data = JsonConvert.SerializeObject(sendFOReservation(Convert.ToDateTime(arr1[1]), Convert.ToDateTime(arr1[2])));
                    reqdata = JsonConvert.SerializeObject(r);
                }
                else if (type.Substring(0, 2) == "FT")
                {
                    string[] arr1 = type.Split('#');
                    r.type = "FT";
                    r.data = JsonConvert.SerializeObject(sendFOTransaction(Convert.ToDateTime(arr1[1]), Convert.ToDateTime(arr1[2])));
                    reqdata = JsonConvert.SerializeObject(r);
                }
                else if (type.Substring(0, 2) == "FB")
                {
                    string[] arr1 = type.Split('#');
                    r.type = "FB";
                    r.data = JsonConvert.SerializeObject(sendFOBillRegister(Convert.ToDateTime(arr1[1]), Convert.ToDateTime(arr1[2])));
                    reqdata = JsonConvert.SerializeObject(r);
                }
                // Runs for every request, including one whose type matched no branch; reqdata then
                // still holds the raw request text. UploadData is not awaited, so the post may
                // still be in flight when this method returns.
                UploadData(username, reqdata);
            }
            catch (Exception ex)
            {
                writelog("Senddata Ex:" + ex.Message);
                // Sleep blocks the thread running the polling loop, adding two seconds before the
                // next poll on top of the normal wait.
                Thread.Sleep(2000);
            }
        }
        /// <summary>
        /// Lists STS Q orders in an inclusive date range. Unlike the matching section of
        /// getauditdetail, the amount is recomputed from the order's item rows as the sum of rate
        /// times quantity, matched by order number, outlet and date. Two items at 150 give 300 even
        /// if the stored Total differs, and an order without item rows shows 0.
        /// </summary>
        private List<nckot> NCKOTReport(DateTime fromdate, DateTime todate)
        {
            List<nckot> lstnckot = new List<nckot>();
            DataSet ds; ds = global.GetDataset("Select * from POS_ORDER_TRN_Data where sts='Q' and DT>='" + fromdate.ToString("yyyy/MM/dd") + "' and  DT<='" + todate.ToString("yyyy/MM/dd") + "' ", "tbl");
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                nckot o = new nckot();
                o.date = Convert.ToDateTime(dr["DT"]).ToString("dd/MM/yyyy");
                o.orderno = dr["Order_No"].ToString();
                o.posname = findposName(dr["POSID"].ToString());
                o.tbl = dr["Tbl"].ToString();
                double amt = 0;
                DataSet ds2;
                ds2 = global.GetDataset("Select sum(ITEM_Rate*ITEM_QTY) as Total from POS_ITEM_TRN_DATA where Order_no='" + dr["Order_No"].ToString() + "' and POSID='" + dr["POSID"].ToString() + "' and DT='" + Convert.ToDateTime(dr["DT"]).ToString("yyyy/MM/dd") + "'", "tbl");
                foreach (DataRow dr2 in ds2.Tables[0].Rows)
                {
                    if (dr2[0].ToString() != "")
                    {
                        amt = Convert.ToDouble(dr2[0]);
                    }
                }
                o.amount = amt;

                o.userid = dr["UID"].ToString();
                o.ncgeust = dr["Comp_Guest"].ToString();
                lstnckot.Add(o);
            }
            return lstnckot;
        }
        /// <summary>
        /// Lists STS C bills in an inclusive date range the same way as the matching section of
        /// getauditdetail, with a NULL Total shown as 0. There is no try block, so an exception
        /// reaches the catch in senddata and nothing is uploaded for the request.
        /// </summary>
        private List<cancelledbill> VoidBillReport(DateTime fromdate, DateTime todate)
        {
            List<cancelledbill> lstcancelbill = new List<cancelledbill>();
            DataSet ds = global.GetDataset("Select * from POS_BILL_TRN_Data where sts='C' and DT>='" + fromdate.ToString("yyyy/MM/dd") + "' and  DT<='" + todate.ToString("yyyy/MM/dd") + "' ", "tbl");
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                cancelledbill b = new cancelledbill();
                b.date = Convert.ToDateTime(dr["DT"]).ToString("dd/MM/yyyy");
                b.billno = dr["Bill_No"].ToString();
                b.posname = findposName(dr["POSID"].ToString());
                if (dr["Total"].ToString() != "")
                {
                    b.amount = Convert.ToDouble(dr["Total"]);
                }
                else
                {
                    b.amount = 0;
                }

                b.userid = dr["UID"].ToString();
                b.reason = dr["Remark"].ToString();
                lstcancelbill.Add(b);
            }
            return lstcancelbill;
        }
        /// <summary>
        /// Lists STS C orders in an inclusive date range. The amount comes from the order's item
        /// rows as rate times quantity rather than from the stored Total, and an order with no item
        /// rows shows 0.
        /// </summary>
        private List<ordercancellation> VoidKOTReport(DateTime fromdate, DateTime todate)
        {
            List<ordercancellation> lstordercancel = new List<ordercancellation>();
            DataSet ds = global.GetDataset("Select * from POS_ORDER_TRN_Data where sts='C' and DT>='" + fromdate.ToString("yyyy/MM/dd") + "' and  DT<='" + todate.ToString("yyyy/MM/dd") + "' ", "tbl");
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                ordercancellation o = new ordercancellation();
                o.date = Convert.ToDateTime(dr["DT"]).ToString("dd/MM/yyyy");
                o.orderno = dr["Order_No"].ToString();
                o.posname = findposName(dr["POSID"].ToString());
                double amt = 0;

                DataSet ds6;
                ds6 = global.GetDataset("Select Sum(Item_Qty*Item_Rate) as amt from POS_ITEM_TRN_DATA where Order_No='" + dr["Order_No"].ToString() + "' and DT='" + Convert.ToDateTime(dr["DT"]).ToString("yyyy/MM/dd") + "' and POSID='" + dr["POSID"].ToString() + "'", "tbl");
                foreach (DataRow dr1 in ds6.Tables[0].Rows)
                {
                    if (dr1[0].ToString() != "")
                    {
                        amt = Convert.ToDouble(dr1[0]);
                    }
                }

                o.amount = amt;
                o.tbl = dr["Tbl"].ToString();
                o.userid = dr["UID"].ToString();
                o.reason = dr["Remark"].ToString();
                lstordercancel.Add(o);
            }
            return lstordercancel;
        }
        /// <summary>
        /// Lists bill modifications for an inclusive date range from SNO 1 rows of
        /// POS_BILL_TRN_MOD, each matched to the current bill by date, outlet, bill number and
        /// property. The old amount is the modification row's Total and the new amount the current
        /// Total. Unlike the audit section, the table number is included. A modification whose bill
        /// is no longer found yields no entry.
        /// </summary>
        private List<billmodification> ModifyBillReport(DateTime fromdate, DateTime todate)
        {
            List<billmodification> lstbillmod = new List<billmodification>();
            DataSet ds3; ds3 = global.GetDataset("select * from POS_BILL_TRN_MOD where DT>='" + fromdate.ToString("yyyy/MM/dd") + "' and DT<='" + todate.ToString("yyyy/MM/dd") + "'  and Sno=1 order by DT asc,Bill_No asc,SNO desc", "tbl");
            foreach (DataRow dr in ds3.Tables[0].Rows)
            {
                DataSet ds4;
                ds4 = global.GetDataset("Select * from POS_BILL_TRN_Data where DT='" + Convert.ToDateTime(dr["dt"]).ToString("yyyy/MM/dd") + "' and POSID='" + dr["POSID"].ToString() + "' and BILL_No='" + dr["Bill_No"].ToString() + "' and Property_ID='" + dr["Property_ID"].ToString() + "'", "tbl");
                foreach (DataRow dr1 in ds4.Tables[0].Rows)
                {
                    billmodification o = new billmodification();
                    o.date = Convert.ToDateTime(dr1["DT"]).ToString("dd/MM/yyyy");
                    o.billno = dr1["Bill_No"].ToString();
                    o.posname = findposName(dr1["POSID"].ToString());
                    o.tbl = dr1["Tbl"].ToString();
                    o.userid = dr1["UID"].ToString();
                    o.newamount = Convert.ToDouble(dr1["Total"]);
                    o.oldamount = Convert.ToDouble(dr["Total"]);
                    o.reason = dr1["Remark"].ToString();
                    lstbillmod.Add(o);
                }

            }
            return lstbillmod;

        }
        /// <summary>
        /// Lists order modifications with no bill number from SNO 1 rows of POS_ORDER_TRN_MOD, each
        /// matched to the current order. The new amount is the current item total and the old
        /// amount the SN 1 snapshot total, both as rate times quantity and 0 when empty.
        /// </summary>
        private List<ordermodification> ModifyKotReport(DateTime fromdate, DateTime todate)
        {
            List<ordermodification> lstordmod = new List<ordermodification>();
            DataSet ds;
            ds = global.GetDataset("select * from POS_ORDER_TRN_MOD where DT>='" + fromdate.ToString("yyyy/MM/dd") + "' and DT<='" + todate.ToString("yyyy/MM/dd") + "' and Bill_No is null and Sno=1 order by DT asc,Order_NO asc,SNO desc", "tbl");
            foreach (DataRow dr1 in ds.Tables[0].Rows)
            {
                DataSet ds1;
                ds1 = global.GetDataset("Select * from POS_ORDER_TRN_Data where DT='" + Convert.ToDateTime(dr1["dt"]).ToString("yyyy/MM/dd") + "' and POSID='" + dr1["POSID"].ToString() + "' and ORDER_No='" + dr1["ORDER_No"].ToString() + "' and Property_ID='" + dr1["Property_ID"].ToString() + "'", "tbl");
                foreach (DataRow dr in ds1.Tables[0].Rows)
                {
                    ordermodification o = new ordermodification();
                    o.date = Convert.ToDateTime(dr["DT"]).ToString("dd/MM/yyyy");
                    o.orderno = dr["Order_No"].ToString();
                    o.posname = findposName(dr["POSID"].ToString());
                    o.tbl = dr["Tbl"].ToString();
                    o.userid = dr["UID"].ToString();
                    double newamt = 0;
                    double oldamt = 0;
                    DataSet ds2;
                    ds2 = global.GetDataset("Select Sum(Item_Qty*Item_Rate) as amt from POS_ITEM_TRN_DATA where Order_No='" + dr["Order_No"].ToString() + "' and DT='" + Convert.ToDateTime(dr["DT"]).ToString("yyyy/MM/dd") + "' and POSID='" + dr["POSID"].ToString() + "'", "tbl");
                    foreach (DataRow dr2 in ds2.Tables[0].Rows)
                    {
                        if (dr2[0].ToString() != "")
                        {
                            newamt = Convert.ToDouble(dr2[0]);
                        }
                    }

                    DataSet ds3;
                    ds3 = global.GetDataset("Select Sum(Item_Qty*Item_Rate) as amt from POS_ITEM_TRN_MOD where Order_No='" + dr["Order_No"].ToString() + "' and DT='" + Convert.ToDateTime(dr["DT"]).ToString("yyyy/MM/dd") + "' and POSID='" + dr["POSID"].ToString() + "' and Sn=1", "tbl");
                    foreach (DataRow dr3 in ds3.Tables[0].Rows)
                    {
                        if (dr3[0].ToString() != "")
                        {
                            oldamt = Convert.ToDouble(dr3[0]);
                        }
                    }

                    o.newamount = newamt;
                    o.oldamount = oldamt;
                    o.reason = dr["Remark"].ToString();
                    lstordmod.Add(o);
                }
            }
            return lstordmod;

        }
        /// <summary>
        /// Posts one result to global.reporturl with a JSON Accept header, the Authorization value,
        /// the client id read at startup and the requesting user's name. A new HttpClient is
        /// created and disposed per upload. As an async void method it cannot be awaited by
        /// senddata; exceptions raised inside it, such as a failed connection, are caught here and
        /// logged.
        /// </summary>
        private async void UploadData(string username, string data)
        {
            try
            {
                using HttpClient _Client = new HttpClient();
                _Client.DefaultRequestHeaders.Accept.Clear();
                _Client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                _Client.DefaultRequestHeaders.Add("Authorization", "YOUR_API_KEY");
                _Client.DefaultRequestHeaders.Add("clientid", global.clientid);
                _Client.DefaultRequestHeaders.Add("username", username);
                // The data is already JSON text, yet it is serialized again, so the body is a JSON
                // string literal. An object {"type":"TS"} goes out wrapped in quotes, with its
                // inner quotes escaped.
                string jsonstring = JsonConvert.SerializeObject(data);
                using StringContent content = new StringContent(jsonstring, Encoding.UTF8, "application/json");
                using HttpResponseMessage responseMessage = await _Client.PostAsync(global.reporturl, content);
                // The reply body is awaited so the request completes before the client and
                // response are disposed; its text is not used further.
                string resp = await responseMessage.Content.ReadAsStringAsync();
            }
            catch (Exception ex)
            {
                writelog("UploadData: " + ex.Message);
            }
        }

        /// <summary>
        /// Builds the front-office bill register for an inclusive date range: one entry per
        /// FO_Bill_Mst bill with a status other than C. Each entry adds the stay from the check-in
        /// row whose detail has sn 1 and carries the bill number. It also adds the company name and
        /// GSt_No, and the total received against the bill's reg_no. Tax and amount figures come
        /// straight from the bill row. Any exception is logged with the method name and returns
        /// null.
        /// </summary>
        public List<fobillregister> sendFOBillRegister(DateTime fromdate, DateTime todate)
        {
            try
            {
                List<fobillregister> lst = new List<fobillregister>();
                DateTime arr = DateTime.Now;
                DateTime dep = DateTime.Now;
                int days = 0;
                int adult = 0;
                string guestname = "";
                string companyname = "";
                string gstin = "";
                string roomno = "";
                double collamt = 0;

                DataSet ds = global.GetDataset("select * from FO_Bill_Mst where dt>='" + fromdate.ToString("yyyy/MM/dd") + "' and dt<='" + todate.ToString("yyyy/MM/dd") + "' and status<>'C'", "tbl");
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    // Reset per bill, so a bill with no check-in row keeps nothing of the last.
                    arr = DateTime.Now;
                    dep = DateTime.Now;
                    days = 0;
                    adult = 0;
                    guestname = "";
                    companyname = "";
                    gstin = "";
                    roomno = "";
                    // If several check-in rows carry the bill number, the last one read supplies
                    // the stay details.
                    DataSet ds1 = global.GetDataset("select * from Fo_Checkin a,Fo_checkin_Detail b,POS_Guest c where a.gr_no=b.gr_no and a.Property_id=b.property_id and b.guestid=c.id and c.flag='F' and b.sn=1 and Bill_No='" + dr["bill_no"].ToString() + "'", "misc");
                    foreach (DataRow dr1 in ds1.Tables[0].Rows)
                    {
                        arr = Convert.ToDateTime(dr1["Arrival_Date"]);
                        dep = Convert.ToDateTime(dr1["Dep_Date"]);
                        TimeSpan ts = dep - arr;
                        // period counts whole days between Arrival_Date and Dep_Date, truncated.
                        // Arriving at 14:00 and leaving at 11:00 two days later is 1 day 21 hours,
                        // so 1.
                        days = ts.Days;
                        adult = Convert.ToInt32(dr1["Adult"]);
                        guestname = dr1["GuestName"].ToString();
                        roomno = dr1["room_no"].ToString();
                        // Company fields are cleared for each check-in row, so a row without
                        // compid does not keep the company of an earlier row.
                        companyname = "";
                        gstin = "";
                        if (dr1["compid"].ToString()!="")
                        {
                            DataSet ds2; ds2 = global.GetDataset("select * from fo_company_master where id='" + dr1["compid"].ToString() + "'", "tbl");
                            foreach (DataRow dr2 in ds2.Tables[0].Rows)
                            {
                                companyname = dr2["Name"].ToString();
                                gstin = dr2["GSt_No"].ToString();
                            }
                        }
                        
                    }
                    collamt = 0;
                    // Receipts are matched on the bill's reg_no against gr_no, skipping status C.
                    // With none, Paid is 0.
                    DataSet dscoll; dscoll = global.GetDataset("select sum(amount) as Amount from fo_rec_trn a where  a.gr_no='" + dr["reg_no"].ToString() + "'  and a.Status<>'C'", "tbl");
                    if (dscoll.Tables[0].Rows.Count>0)
                    {
                        foreach (DataRow dr3 in dscoll.Tables[0].Rows)
                        {
                            if (dr3[0].ToString() != "")
                            {
                                collamt = Convert.ToDouble(dr3[0].ToString());

                            }
                        }
                    }

                    fobillregister f = new fobillregister();
                    f.dt = Convert.ToDateTime(dr["dt"]).ToString("dd/MM/yyyy");
                    f.billno = dr["Bill_no"].ToString();
                    f.guestname = guestname;  
                    f.companyname = companyname;
                    f.gstin = gstin;
                    f.roomno = roomno;
                    // When no check-in row matched, these dates are the current time set at the
                    // top of the loop and period is 0.
                    f.arrival_date = arr.ToString("dd/MM/yyyy");
                    f.departure_date = dep.ToString("dd/MM/yyyy");
                    f.period = days;
                    f.pax = adult;
                    f.cgstamount = Convert.ToDouble(dr["CGST"]);
                    f.sgstamount = Convert.ToDouble(dr["SGST"]);
                    f.igstamount = Convert.ToDouble(dr["IGST"]);
                    f.othamount = Convert.ToDouble(dr["CESS"]);
                    f.Total = Convert.ToDouble(dr["Amount"]);
                    f.Paid = collamt;
                    lst.Add(f);
                }
                return lst;
            }
            catch (Exception ex)
            {
                writelog("sendFOBillRegister Ex:" + ex.Message);
                return null;
            }
        }
        /// <summary>
        /// Builds a sales dashboard from POS_bill_trn, POS_ORDER_TRN, POS_ITEM_TRN, POS_CARD_TRN
        /// and POS_REC_TRN, which are queried here without a date filter. It adds a month-to-date
        /// net figure from POS_Bill_Trn_Data. Each figure is its own aggregate query, and a NULL
        /// result leaves the starting value in place. All results become strings except MTD, which
        /// stays a number. Any exception is logged and returns null.
        /// </summary>
        private currentsale sendcurrentsale()
        {
            try
            {
                double amount = 0;
                double pendingamount = 0;
                int bills = 0;
                int pendingtables = 0;
                double totaldiscount = 0;
                double complimentary = 0;
                int voidbills = 0;
                int voidorders = 0;
                string settled = "0";
                string pending = "0";
                int cover = 0;
                double apc = 0;
                double subtotal = 0;
                double newcard = 0;
                double reccard = 0;
                int modbills = 0;
                double refcard = 0;
                double MTD = 0;
                string paddeddate = "01/";
                // Builds the text 01/ followed by the current month and year and parses it as the
                // first day of the month. This is the start of the month-to-date range, which runs
                // to today.
                DateTime dth = Convert.ToDateTime(paddeddate + DateTime.Now.Month.ToString() + "/" + DateTime.Now.Year.ToString());
                // MTD is sub-total minus discount over bills from the first of the month to today,
                // leaving out statuses Q and C.
                DataSet dsmtd; dsmtd = global.GetDataset("Select sum(Sub_Total-Disc) as Total from POS_Bill_Trn_Data where DT>='" + dth.ToString("yyyy/MM/dd") + "' and DT<='" + DateTime.Now.ToString("yyyy/MM/dd") + "' and STS not in('Q','C')", "tbl");
                foreach (DataRow dr in dsmtd.Tables[0].Rows)
                {
                    if (dr[0].ToString() != "")
                    {
                        MTD = Convert.ToDouble(dr[0]);
                    }
                }
                DataSet dsbill;
                // One aggregate row over bills with a status other than C gives total, bill count,
                // discount, covers and sub-total in columns 0 to 4, which the loop reads by
                // position.
                dsbill = global.GetDataset("Select sum(Total),Count(Bill_No),sum(disc),sum(Pax),sum(sub_total) from POS_bill_trn where sts<>'C'", "Tbl");

                foreach (DataRow dr in dsbill.Tables[0].Rows)
                {
                    if (dr[0].ToString() != "")
                    {
                        amount = Convert.ToDouble(dr[0].ToString());
                    }
                    if (dr[1].ToString() != "")
                    {
                        bills = Convert.ToInt32(dr[1].ToString());
                    }
                    if (dr[2].ToString() != "")
                    {
                        totaldiscount = Convert.ToDouble(dr[2].ToString());
                    }
                    if (dr[3].ToString() != "")
                    {
                        cover = Convert.ToInt32(dr[3].ToString());
                    }

                    if (dr[4].ToString() != "")
                    {
                        subtotal = Convert.ToDouble(dr[4].ToString());
                    }
                }
                if (cover != 0)
                {
                    // apc is net of discount per cover: sub-total 12000 minus discount 600 over 38
                    // covers gives 300.00. With no covers it stays 0.
                    apc = (subtotal - totaldiscount) / cover;
                }
                // settled is the total of STS P bills and pending the total of STS B bills. Both
                // stay the string "0", not "0.00", when no such bill exists.
                DataSet ds; ds = global.GetDataset("Select sum(Total) from POS_bill_trn where sts='P'", "Tbl");
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    if (dr[0].ToString() != "")
                    {
                        settled = Convert.ToDouble(dr[0]).ToString("0.00");
                    }
                }
                DataSet ds1; ds1 = global.GetDataset("Select sum(Total) from POS_bill_trn where sts='B'", "Tbl");
                foreach (DataRow dr in ds1.Tables[0].Rows)
                {
                    if (dr[0].ToString() != "")
                    {
                        pending = Convert.ToDouble(dr[0]).ToString("0.00");
                    }
                }


                // pendingamount is the item value, rate times quantity, of STS O orders.
                // pendingtables below counts the distinct table numbers among those orders.
                DataSet ds2; ds2 = global.GetDataset("Select sum(Item_Rate*Item_Qty) as Amt from POS_ITEM_TRN where Order_no in (select Order_No from POS_ORDER_TRN where STS='O')", "tbl");
                foreach (DataRow dr in ds2.Tables[0].Rows)
                {
                    if (dr[0].ToString() != "")
                    {
                        pendingamount = Convert.ToDouble(dr[0].ToString());
                    }
                }

                DataSet ds3; ds3 = global.GetDataset("Select count(distinct Tbl)  from POS_ORDER_TRN where STS='O'", "tbl");
                foreach (DataRow dr in ds3.Tables[0].Rows)
                {
                    if (dr[0].ToString() != "")
                    {
                        pendingtables = Convert.ToInt32(dr[0].ToString());
                    }
                }

                // voidorders and voidbills count the STS C rows of the order and bill tables.
                DataSet ds4; ds4 = global.GetDataset("Select count(Order_No)  from POS_ORDER_TRN where STS='C'", "tbl");
                foreach (DataRow dr in ds4.Tables[0].Rows)
                {
                    if (dr[0].ToString() != "")
                    {
                        voidorders = Convert.ToInt32(dr[0].ToString());
                    }
                }

                DataSet ds5; ds5 = global.GetDataset("Select count(Bill_No)  from POS_Bill_TRN where STS='C'", "tbl");
                foreach (DataRow dr in ds5.Tables[0].Rows)
                {
                    if (dr[0].ToString() != "")
                    {
                        voidbills = Convert.ToInt32(dr[0].ToString());
                    }
                }

                // complimentary is the item value, rate times quantity, of STS Q orders.
                DataSet ds6; ds6 = global.GetDataset("select sum(item_Qty*Item_Rate) as amt from POS_item_trn where Order_No in(Select Order_No from POS_order_trn where STS='Q')", "tbl");
                foreach (DataRow dr in ds6.Tables[0].Rows)
                {
                    if (dr[0].ToString() != "")
                    {
                        complimentary = Convert.ToDouble(dr[0].ToString());
                    }
                }

                // modbills counts each bill number once for today's date, however many
                // modification rows a bill has.
                DataSet ds7; ds7 = global.GetDataset("select count(distinct Bill_No) as bills from POS_BILL_trn_MOD where DT='" + DateTime.Now.ToString("yyyy/MM/dd") + "'", "tbl");
                foreach (DataRow dr in ds7.Tables[0].Rows)
                {
                    if (dr[0].ToString() != "")
                    {
                        modbills = Convert.ToInt32(dr[0].ToString());
                    }
                }

                currentsale s1 = new currentsale();
                s1.billamount = amount.ToString("0.00");
                s1.bills = bills.ToString();
                s1.pendingtables = pendingtables.ToString();
                s1.pendingamount = pendingamount.ToString("0.00");
                s1.totaldiscount = totaldiscount.ToString("0.00");
                s1.complimentary = complimentary.ToString("0.00");
                s1.voidbills = voidbills.ToString();
                s1.voidorders = voidorders.ToString();
                s1.settled = settled;
                s1.pending = pending;
                s1.cover = cover.ToString();
                s1.apc = apc.ToString("0.00");
                s1.modbills = modbills.ToString();
                s1.MTD = MTD;


                // newcard and reccard sum the Rec column for heads New and Rec, while refcard sums
                // the Pay column for head Ref.
                DataSet ds8; ds8 = global.GetDataset("select sum(Rec) from POS_CARD_TRN where Head='New'", "tbl");
                foreach (DataRow dr in ds8.Tables[0].Rows)
                {
                    if (dr[0].ToString() != "")
                    {
                        newcard = Convert.ToDouble(dr[0]);
                    }
                }

                DataSet ds9; ds9 = global.GetDataset("select sum(Rec) from POS_CARD_TRN where Head='Rec'", "tbl");
                foreach (DataRow dr in ds9.Tables[0].Rows)
                {
                    if (dr[0].ToString() != "")
                    {
                        reccard = Convert.ToDouble(dr[0]);
                    }
                }

                DataSet ds10; ds10 = global.GetDataset("select sum(Pay) from POS_CARD_TRN where Head='Ref'", "tbl");
                foreach (DataRow dr in ds10.Tables[0].Rows)
                {
                    if (dr[0].ToString() != "")
                    {
                        refcard = Convert.ToDouble(dr[0]);
                    }
                }

                s1.newcard = newcard.ToString("0.00");
                s1.reccard = reccard.ToString("0.00");
                s1.refcard = refcard.ToString("0.00");



                // Receipts grouped by settlement description give one paymentdetails line per
                // description, with "0" for an empty sum.
                DataSet ds11; ds11 = global.GetDataset("Select sum(Amount) as Amt,SETT_DESC from POS_REC_TRN a, POS_SETTLEMENT_MST b where a.SETTID=b.ID group by SETT_DESC", "tbl");
                List<paymentdetails> lstpay = new List<paymentdetails>();
                foreach (DataRow dr in ds11.Tables[0].Rows)
                {
                    paymentdetails p = new paymentdetails();
                    p.paymode = dr["SETT_DESC"].ToString();
                    if (dr["Amt"].ToString() != "")
                    {
                        p.amount = Convert.ToDouble(dr["Amt"]).ToString("0.00");
                    }
                    else
                    {
                        p.amount = "0";
                    }
                    lstpay.Add(p);
                }
                s1.paymentdetail = lstpay;


                return s1;
            }
            catch (Exception ex)
            {
                writelog("SendCurrentSale Ex:" + ex.Message);
                return null;
            }
        }
        /// <summary>
        /// Reads POS_COMP and sets global.clientid to Client_ID and Property_ID joined by a hyphen,
        /// so 7 and 2 give 7-2; it also sets global.companyName. With several rows the last one
        /// wins, and with none both keep their earlier values. On failure it logs, waits five
        /// seconds and calls itself again, so startup does not continue until the query succeeds.
        /// </summary>
        private void getsqldata()
        {
            try
            {
                DataSet dsclient; dsclient = global.GetDataset("Select * from POS_COMP", "tbl");
                foreach (DataRow dr in dsclient.Tables[0].Rows)
                {
                    global.clientid = dr["Client_ID"].ToString() + "-" + dr["Property_ID"].ToString();
                    global.companyName = dr["Comp_Name"].ToString();
                }
            }
            catch (Exception ex)
            {
                writelog("getsqldata: " + ex.Message);
                Thread.Sleep(5000);
                getsqldata();
            }

        }
        /// <summary>
        /// The host calls this once at startup. Connection string and report URL are copied into
        /// global first, because getsqldata and every query read them from there. getsqldata must
        /// finish before the loop so the client id is ready for the first poll. Each pass then asks
        /// the endpoint for a request, dispatches a non-empty one, and waits seven seconds, or ten
        /// after an error.
        /// </summary>
        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            // conn is read from the ConnectionStrings section, and ReportUrl from the top level of
            // the configuration.
            global.connString = _config.GetConnectionString("conn");
            global.reporturl = _config["ReportUrl"];

            getsqldata();
            while (!stoppingToken.IsCancellationRequested)
            {
                // Writes a line to the daily log file on every pass, about every seven seconds
                // while no requests arrive.
                writelog("Pos Service Running....");
                try
                {
                    #region sqlpolling
                    using HttpClient _Client = new HttpClient();
                    _Client.DefaultRequestHeaders.Accept.Clear();
                    _Client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    _Client.DefaultRequestHeaders.Add("Authorization", "YOUR_API_KEY");
                    using HttpResponseMessage responseMessage = await _Client.GetAsync(global.reporturl + "?clientid=" + global.clientid);
                    string resp = await responseMessage.Content.ReadAsStringAsync();
                    // The endpoint is polled with the client id in the query string. Its body must
                    // be a JSON string literal, so a quoted "user1$TS" deserializes to user1$TS. A
                    // body that is not valid JSON throws into the catch below. A body of null
                    // deserializes to null, which passes the empty check and fails on Split inside
                    // senddata, where it is logged.
                    string req = JsonConvert.DeserializeObject<string>(resp);

                    // An empty string means no request is waiting; only then is senddata skipped.
                    if (req != "")
                    {
                        senddata(req);
                    }



                    #endregion
                    // Logs through the host's ILogger as well as the daily file, once per
                    // successful pass.
                    _logger.LogInformation("Pos Service running at: {time}", DateTimeOffset.Now);
                    // Passing stoppingToken lets shutdown interrupt the wait. The cancellation
                    // lands in the catch below, whose own delay then throws at once and ends the
                    // method.
                    await Task.Delay(7000, stoppingToken);
                }
                catch (Exception ex)
                {
                    // Errors from the poll itself, such as an unreachable endpoint, are logged and
                    // followed by a longer ten-second pause before the next try.
                    writelog(ex.Message);
                    await Task.Delay(10000, stoppingToken);
                }
            }
        }
    }
}
