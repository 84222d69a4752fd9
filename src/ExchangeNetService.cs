/*
 * Serves SOAP web methods that read and write shipment, item, inventory, voucher and user tables
 * in one database. Each web method builds SQL text and hands it, with any values, to AddTable,
 * which fills a DataSet, or to ExecuteQuery, which runs a non-query. Both helpers choose ODBC or
 * direct SqlClient from isODBCMode, fixed in the constructor from the SQL-Mode app setting. Values
 * are marked with '?'; ODBC binds them by position, while the SqlClient path rewrites them to @p0,
 * @p1, ... to match the names AddParameters assigns. AddTable logs and swallows errors, but
 * ExecuteQuery logs and rethrows, so most web methods wrap their calls in try/catch and return a
 * default such as false, 0, an empty string or a partly filled DataSet.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration;
using System.Data;
using System.Data.Odbc;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using NLog;
using System.Data.SqlClient;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
namespace ExchangeNetHost
{
    /// <summary>
    /// The ExchangenetService web service.
    /// </summary>
    [WebService(Namespace = "http://exchangenet.services.example/exchangenetnew/", Description = "The ExchangeNet Host")]
    public class ExchangeNetService : WebService
    {
        /// <summary>
        /// Static, so one logger serves every instance of the service.
        /// </summary>
        private static Logger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Used only in ODBC mode, by both AddTable and ExecuteQuery; it names a DSN that must
        /// exist on the host machine.
        /// </summary>
        private const string odbcConnectionString = "DSN=SQLRecordExchange;UID=<user>;PWD=<password>";
        private const string sqlServerConnectionName = "SQLRecordExchange";
        /// <summary>
        /// Read once in the constructor from the connection string named by
        /// sqlServerConnectionName. It stays null in ODBC mode, and only the SqlClient branches
        /// read it.
        /// </summary>
        private readonly string sqlServerConnectionString;
        /// <summary>
        /// Set once per instance in the constructor and read by AddTable and ExecuteQuery to pick
        /// between the Odbc and SqlClient paths.
        /// </summary>
        private bool isODBCMode;

        /// <summary>
        /// Initializes a new instance of the <see cref="ExchangeNetService"/> class.
        /// </summary>
        public ExchangeNetService()
        {
            // The SQL-Mode setting must be present, because ToLower on a missing key's null value
            // throws and the instance is not created. Any value containing "odbc" in any case,
            // such as "ODBC" or "UseOdbc", selects ODBC mode, and every other value selects
            // SqlClient.
            if (ConfigurationManager.AppSettings["SQL-Mode"].ToLower().Contains("odbc"))
            {
                this.isODBCMode = true;
            }
            else
            {
                // ToString on the ConnectionStringSettings returns its connection string. A
                // missing entry makes this a null reference, and the constructor throws.
                this.sqlServerConnectionString = ConfigurationManager.ConnectionStrings[sqlServerConnectionName].ToString();
            }

            InitializeComponent();
            // Logs the assembly version and the chosen mode on each construction, which for an
            // ASMX service happens on each request.
            logger.Debug("Started new instance of Exchange Net Service v {0} using {1} mode.", System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(), this.isODBCMode ? "ODBC" : "SQL Direct");
        }


        #region Component Designer generated code

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        #endregion
        #region Web Exposed Methods
        /// <summary>
        /// Fills one DataSet with up to four tables for a carton: ShipmentMaster (the shipment
        /// header with location, carrier and method names), ShipmentCarton, ShipmentCartonDetail
        /// (quantities summed per line, UPC, cost and condition) and items. AddTable swallows query
        /// errors, so a failed query leaves its table out without stopping the later ones. Callers
        /// should therefore look tables up by name.
        /// </summary>
        [WebMethod(Description = "Return shipment information.")]
        public DataSet GetShipmentInfo(long lCartonID)
        {
            string strsql;
            DataSet ds = new DataSet();
            try
            {
                
                // The carton id is a long, so it is written into the text as digits inside quotes.
                // The inner joins drop a shipment that lacks any of its location, carrier or
                // method rows.
                strsql = "SELECT ShipmentMaster.ShipmentID AS ShipmentID, ShipmentMaster.ShipDate AS ShipDate, ShipmentMaster.RecvDate AS RecvDate, ShipmentMaster.TrackingNo AS TrackingNo, ShipmentMaster.Notes AS Notes, ShipmentMaster.Items AS Items, ShipmentMaster.Cost AS Cost, LocationSource.Location AS Source, LocationDestination.Location AS Destination, Carriers.Carrier AS Carrier, ShippingMethods.Method AS Method FROM ShipmentMaster INNER JOIN Locations LocationSource ON ShipmentMaster.Source = LocationSource.LocationNo INNER JOIN Locations LocationDestination ON ShipmentMaster.Destination = LocationDestination.LocationNo INNER JOIN Carriers ON ShipmentMaster.Carrier = Carriers.CarrierNo INNER JOIN ShippingMethods ON ShipmentMaster.Method = ShippingMethods.MethodID INNER JOIN ShipmentCarton ON ShipmentMaster.ShipmentID = ShipmentCarton.ShipmentID WHERE ShipmentCarton.CartonID = '" + lCartonID + "'";
                AddTable(strsql, ds, "ShipmentMaster");
                
                strsql = "SELECT CartonID, StoreNo, DatePacked, initials, Comments, ShipmentID, Cost, Pieces, BulkCarton FROM ShipmentCarton WHERE CartonID = '" + lCartonID + "'";
                AddTable(strsql, ds, "ShipmentCarton");

                
                strsql = "SELECT CartonID, CartonLineItemNo, UPC, SUM(Qty) AS Qty, Cost, CdCond FROM ShipmentCartonDetail WHERE CartonID = '" + lCartonID + "'GROUP BY CartonID, CartonLineItemNo, UPC, Cost, CdCond";
                AddTable(strsql, ds, "ShipmentCartonDetail");


                // The settings lookup goes into its own DataSet so it is not returned to the
                // caller. If that query fails, lds has no tables and Tables[0] throws, so the
                // catch returns ds with only the three tables already added.
                DataSet lds = new DataSet();
                strsql = "SELECT TheValue FROM Settings WHERE Variable = 'MiniUpdateDays'";
                AddTable(strsql, lds, "Settings");

                DataTable ldt = lds.Tables[0];
                double lDateRange = 0;
                // If several Settings rows match, the last one wins. If none match, lDateRange
                // stays 0.
                foreach (DataRow dr in ldt.Rows)
                {
                    // TheValue must parse as an integer. Otherwise the FormatException skips the
                    // items table.
                    lDateRange = Convert.ToInt32(dr["TheValue"].ToString());
                }
                ldt.Dispose();
                lds.Dispose();


                // Items are returned only if their ChangeDate falls within the last 8 ×
                // MiniUpdateDays days and their carton belongs to a shipment with a ShipDate. For
                // example, MiniUpdateDays = 3 gives a window from 24 days ago to now, and 0
                // shrinks the window to the current instant. GetItemInfo stamps ChangeDate, so
                // items fetched through it recently fall inside this window.
                strsql = "SELECT DISTINCT UPCN, UpcNMain, ArtistName, ItemDescription, Department, SubDepartment, Category, Tax1, Tax2, Tax3, Price, PriceUsed, Priority, StockN, AskForSerialN , ItemStatus, ItemDesc1, ItemDesc2, Config, ReleaseDate, Rlabel, SPO, Items.Notes From Items JOIN ShipmentCartonDetail ON items.UPCN = ShipmentCartonDetail.UPC JOIN ShipmentCarton ON ShipmentCartonDetail.CartonID = ShipmentCarton.CartonID JOIN ShipmentMaster ON ShipmentCarton.ShipmentID = ShipmentMaster.ShipmentID AND ShipmentMaster.ShipDate IS NOT NULL  WHERE  ChangeDate >= CONVERT(DATETIME, '" + DateTime.Now.AddDays(-8 * lDateRange) + "', 102)  AND ChangeDate <= CONVERT(DATETIME, '" + DateTime.Now + "', 102)  AND ShipmentCarton.CartonID = '" + lCartonID + "'";
                AddTable(strsql, ds, "items");
            }
            catch (Exception ex)
            {
                // Errors are only logged, and the caller receives whatever tables were filled
                // before the failure.
                logger.Error("Failed to execute web method. Error: {0} at {1}", ex.Message, ex.TargetSite);
                if (ex.InnerException != null)
                    logger.Error("   Details: {0} at {1}", ex.InnerException.Message, ex.InnerException.TargetSite);
            }
            return ds;
        }
        /// <summary>
        /// Reads the Items rows for a UPCN, then marks them as changed by 'Store' with the server's
        /// current date. The select runs first, so the returned ChangeDate is the value from before
        /// this call's update. If ExecuteQuery rethrows an update failure, it is logged here and
        /// the already-filled DataSet is still returned.
        /// </summary>
        [WebMethod(Description = "Return request item data.")]
        public DataSet GetItemInfo(string upcn)
        {
            string strsql;
            DataSet ds = new DataSet();
            try
            {

                strsql = "SELECT DISTINCT UPCN, UpcNMain, ArtistName, ItemDescription, Department, SubDepartment, Category, Tax1, Tax2, Tax3, Price, PriceUsed, Priority, StockN, AskForSerialN , ItemStatus, ItemDesc1, ItemDesc2, Config, ReleaseDate, Rlabel, SPO, Items.Notes From Items WHERE  UPCN = ?";
                AddTable(strsql, ds, "items", upcn);
                strsql = "UPDATE Items SET ChangedBy = 'Store', ChangeDate = GETDATE() WHERE UPCN = ?";
                ExecuteQuery(strsql, upcn);
            }
            catch (Exception ex)
            {
                logger.Error("Failed to execute web method. Error: {0} at {1}", ex.Message, ex.TargetSite);
                if (ex.InnerException != null)
                    logger.Error("   Details: {0} at {1}", ex.InnerException.Message, ex.InnerException.TargetSite);
            }
            return ds;
        }
        /// <summary>
        /// Returns pricepoint rows for the main UPC in table "results", limited to rows with no
        /// Location or with Location 'F', sorted by store and then price. There is no try here, but
        /// AddTable's own catch means a failed query yields a DataSet without a "results" table
        /// rather than an exception.
        /// </summary>
        [WebMethod(Description = "Returns a dataset of all the pricepoint rows for an item")]
        public DataSet GetPricePoint(string lUPCN)
        {
            string strsql;
            strsql = "select storen, qty, price, lastdatesold, lastcond, budget from pricepoint where upcnmain = ? AND (Location IS NULL OR Location = 'F')  order by storen, price";

            DataSet ds;
            ds = AddTable(strsql, null, "results", lUPCN);
            return ds;

        }
        /// <summary>
        /// Builds one row per corporate-owned store. QtyN sums new stock from inv, and QtyU sums
        /// used stock from UsedStoreInventory for items whose UpcnMain equals the input. Price and
        /// xPrice are the sums of MinPrice and MaxPrice. The zero rows drawn from Regions make each
        /// corporate-owned store appear even when it has no stock.
        /// </summary>
        [WebMethod(Description = "Return the inventory for a inputed item for each store.")]
        public DataSet GetInv(string lUPCN)
        {
            string strsql;
            strsql = "select StoreN, SUM(QtyNew) AS QtyN, SUM(QtyUsed) AS QtyU, SUM(MinPrice) AS Price, SUM(MaxPrice) AS xPrice  FROM ( select Store AS StoreN, '0' AS QtyNew, '0' AS QtyUsed, 0 AS MinPrice, 0 AS MaxPrice FROM Regions where CorpOwned = 1 UNION ALL select StoreN, '0' AS QtyNew, Qty AS QtyUsed, MinPrice, MaxPrice FROM UsedStoreInventory WHERE UpcNMain IN ( SELECT UPCN AS UpcNMain From items WHERE UpcnMain =  ?) Union All select StoreN, QtyOnHandNew AS QtyNew, '0' AS QtyUsed, 0 AS MinPrice, 0 AS MaxPrice FROM inv WHERE UPCN = ?) AS derived WHERE StoreN IN (SELECT Store AS StoreN FROM Regions where CorpOwned = 1) GROUP BY StoreN";

            DataSet ds;
            // The query has two '?' placeholders, so the UPC is passed twice. The count and order
            // of values must match the placeholders, because both binding paths are positional.
            ds = AddTable(strsql, null, "results", lUPCN, lUPCN);
            return ds;

        }
        /// <summary>
        /// Returns true without touching the database, so it only confirms that the service itself
        /// answers.
        /// </summary>
        [WebMethod(Description = "Verify a good connection.")]
        public bool IsGoodConnection()
        {
            return true;
        }
        /// <summary>
        /// Parses the XML string into a DataSet and inserts each row of its first table into
        /// storeshipments. It returns true only when every insert succeeds.
        /// </summary>
        [WebMethod(Description = "Sends information on a store shipment to the warehouse.")]
        public bool SendStoreShipment(string xmlstr)
        {

            DataSet ds = new DataSet();
            // Parsing runs before the try, so malformed XML raises an exception to the SOAP caller
            // instead of returning false.
            XmlTextReader reader = new XmlTextReader(xmlstr, XmlNodeType.Document, null);
            // With DTD processing prohibited and no resolver, a document containing a DTD fails to
            // parse, and no external resource is fetched while reading.
            reader.DtdProcessing = DtdProcessing.Prohibit;
            reader.XmlResolver = null;
            ds.ReadXml(reader);
            try
            {
                string lLineN;
                string lTransferTo;
                string lDestEmpN;
                string lDestStoreN;
                string lNotes;
                string lRestock;
                string lSpoNo;
                string lReason;

                string lSql;

                // The first table must carry all eight columns; a missing column throws
                // ArgumentException and the method returns false. Each row is inserted by its own
                // call with no shared transaction, so a failure on row 3 leaves rows 1 and 2
                // stored.
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    lLineN = dr["LineN"].ToString();
                    lTransferTo = dr["TransferTo"].ToString();
                    lDestEmpN = dr["DestEmpN"].ToString();
                    lDestStoreN = dr["DestStoreN"].ToString();
                    lNotes = dr["Notes"].ToString();
                    lRestock = dr["Restock"].ToString();
                    lSpoNo = dr["SpoNo"].ToString();
                    lReason = dr["Reason"].ToString();

                    // The eight values bind to the placeholders in the order listed.
                    lSql = "insert into storeshipments (LineN, TransferTo, DestEmpN, DestStoreN, Notes, Restock, SpoNo, Reason) values(?, ?, ?, ?, ?, ?, ?, ?);";
                    ExecuteQuery(lSql, lLineN, lTransferTo, lDestEmpN, lDestStoreN, lNotes, lRestock, lSpoNo, lReason);

                }
                return true;
            }
            catch (Exception ex)
            {
                logger.Error("Failed to execute web method. Error: {0} at {1}", ex.Message, ex.TargetSite);
                if (ex.InnerException != null)
                    logger.Error("   Details: {0} at {1}", ex.InnerException.Message, ex.InnerException.TargetSite);
            }
            return false;

        }
        /// <summary>
        /// Returns the quantity of a UPC that is pending for one store. This is the total of
        /// unreceived new carton quantities, outstanding pull quantities, open order quantities and
        /// unpulled sales quantities. InvQty is selected but is not added to the total.
        /// </summary>
        [WebMethod(Description = "Return the transitional inventory for the upc and store.")]
        public long GetTransInv(string lUPCN, string lStoreN)
        {
            string lSql;
            long lTotalQty = 0;
            try
            {
                // Each UNION branch fills one column and sets the others to zero, so the outer
                // SUMs gather every figure into one row for the requested store. The Regions
                // branch adds a zero row per store. For a store that is not in Regions and has no
                // other rows, the sums are NULL.
                lSql = "SELECT sum(InvQty) as InvQty, SUM(CartonQty) AS CartonQty, SUM(PullQty) AS PullQty, SUM(OrderQty) AS OrderQty, SUM(SalesQty) AS SalesQty FROM ("
        + "SELECT Regions.Store AS Store, '0' AS InvQty, '0' AS CartonQty, '0' AS PullQty, '0' AS OrderQty, '0' AS SalesQty "
        + "FROM Regions "
        + "GROUP BY Regions.Store Union "
        + "SELECT inv.StoreN AS Store, SUM(inv.QtyOnHandNew) AS InvQty, '0' AS CartonQty, '0' AS PullQty, '0' AS OrderQty, '0' AS SalesQty "
        + "From inv "
        + "WHERE (inv.UpcN = ?) AND inv.StoreN <> 0 "
        + "GROUP BY inv.StoreN Union "
        + "SELECT ShipmentCarton.StoreNo AS Store, '0' AS InvQty, "
        + "SUM(ShipmentCartonDetail.Qty) AS CartonQty, '0' AS PullQty, '0' AS OrderQty, '0' AS SalesQty "
        + "From ShipmentCarton "
        + "INNER JOIN ShipmentCartonDetail ON ShipmentCarton.CartonID = ShipmentCartonDetail.CartonID "
        + "AND (ShipmentCartonDetail.UPC = ?) AND ShipmentCartonDetail.CdCond = 'NEW' "
        + "AND ShipmentCarton.ShipmentID NOT IN "
        + "(SELECT shipmentID "
        + "From ShipmentMaster "
        + "WHERE RecvDate IS NOT NULL) "
        + "WHERE ShipmentCarton.StoreNo <> 0 AND ShipmentCarton.Void <> 1 GROUP BY ShipmentCarton.StoreNo Union "
        + "SELECT PullDetail.StoreNo AS Store, '0' AS InvQty, '0' AS CartonQty, "
        + "SUM(PullDetail.Qty - PullDetail.QtyOrdered) AS PullQty, '0' AS OrderQty, '0' AS SalesQty "
        + "From PullDetail "
        + "WHERE (PullDetail.UPC = ?) AND PullDetail.StoreNo <> 0 "
        + "GROUP BY PullDetail.StoreNo Union "
        + "SELECT OrderDetail.StoreNo AS Store, '0' AS InvQty, '0' AS CartonQty, '0' AS PullQty, "
        + "SUM(OrderDetail.Quantity - OrderDetail.QtyReceived - OrderDetail.QtyBO - OrderDetail.QtyToSales) AS OrderQty, '0' AS SalesQty "
        + "From OrderDetail "
        + "WHERE (OrderDetail.ItemUpc = ?) AND OrderDetail.StoreNo <> 0 "
        + "GROUP BY OrderDetail.StoreNo Union "
        + "SELECT OrderTrans.StoreN AS Store, '0' AS InvQty, '0' AS CartonQty, '0' AS PullQty, '0' AS OrderQty, "
        + "SUM(OrderTrans.ItemQty - OrderTrans.QtyPulled - OrderTrans.QtyOrdered - OrderTrans.QtyIgnored - OrderTrans.QtyToOrder) As SalesQty "
        + "From OrderTrans "
        + "WHERE (OrderTrans.UPCN = ?) "
        + "AND (OrderTrans.ItemQty - OrderTrans.QtyPulled - OrderTrans.QtyIgnored - OrderTrans.QtyToOrder - OrderTrans.QtyOrdered) > 0 "
        + "AND (TransSubType = 'R' OR TransSubType = 'S' OR TransSubType = 'F' OR TransSubType = 'I') "
        + "AND (PullStatus='i' OR PullStatus is null) AND OrderTrans.CDCond <> 'Used' AND OrderTrans.StoreN <> 0 "
        + "GROUP BY OrderTrans.StoreN   "
        + "	)AS Derived WHERE Store = ?;";

                //CartonQty, PullQty, OrderQty, SalesQty
                DataSet ds;
                // Five branches filter on the UPC and the outer WHERE filters on the store, so the
                // UPC is passed five times, followed by the store number.
                ds = AddTable(lSql, null, "Table1", lUPCN, lUPCN, lUPCN, lUPCN, lUPCN, lStoreN);

                // The aggregate query yields a single row, so the loop assigns the total once. A
                // NULL sum becomes an empty string, Convert.ToInt32 throws, and the catch leaves
                // the result at 0. A failed query leaves no table, so Tables[0] throws and the
                // result is also 0.
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    // Example: CartonQty 4, PullQty 1, OrderQty 0 and SalesQty 2 give 7.
                    lTotalQty = Convert.ToInt32(dr["CartonQty"].ToString()) + Convert.ToInt32(dr["PullQty"].ToString()) + Convert.ToInt32(dr["OrderQty"].ToString()) + Convert.ToInt32(dr["SalesQty"].ToString());
                }
            }
            catch (Exception ex)
            {
                logger.Error("Failed to execute web method. Error: {0} at {1}", ex.Message, ex.TargetSite);
                if (ex.InnerException != null)
                    logger.Error("   Details: {0} at {1}", ex.InnerException.Message, ex.InnerException.TargetSite);
            }
            return lTotalQty;

        }
        /// <summary>
        /// Builds a 17-character authorization number and records it in VoucherAuth with the
        /// voucher, store, amount and time. It returns the number, or an empty string on any
        /// failure.
        /// </summary>
        [WebMethod(Description = "Authorize Vouchers")]
        public string VoucherAuth(string lVoucherN, string lStoreN, float lAmount)
        {
            DateTime lDateTime = System.DateTime.Now;

            // Fixed reference instant; the first ten digits count the seconds elapsed since it.
            DateTime lBaseDateTime = new DateTime(1976, 6, 20, 16, 18, 00, 0);
            string lAuthN = string.Empty;
            try
            {
                //Authorization_N Digits 1-10 are Date and Time

                System.TimeSpan diffDateTime = lDateTime.Subtract(lBaseDateTime);
                // Recombines the TimeSpan parts into whole elapsed seconds and drops fractions.
                // For example, 1 day, 2 hours, 3 minutes and 4 seconds give 4 + (3 + (2 + 24) ×
                // 60) × 60 = 93784.
                long lTime = diffDateTime.Seconds + (diffDateTime.Minutes + ((diffDateTime.Hours + (diffDateTime.Days * 24)) * 60)) * 60;
                // Left-pads with zeros and keeps the last ten characters, so 93784 becomes
                // "0000093784". A value with more than ten digits would keep only its low ten.
                string lDateTimeStr = "0000000000" + lTime.ToString();
                lDateTimeStr = lDateTimeStr.Substring(lDateTimeStr.Length - 10, 10);

                //Authorization_N Digits 11-15 are Random Number
                long lRandNumber;
                byte[] randomBytes = new byte[4];
                using (RNGCryptoServiceProvider autoRand = new RNGCryptoServiceProvider())
                {
                    autoRand.GetBytes(randomBytes);
                }
                // The remainder lies between 0 and 9998, so after padding to five digits the first
                // character is always "0".
                lRandNumber = BitConverter.ToUInt32(randomBytes, 0) % 9999;
                string lRandNumberStr = "00000" + lRandNumber.ToString();
                // For example, 1234 becomes "01234".
                lRandNumberStr = lRandNumberStr.Substring(lRandNumberStr.Length - 5, 5);

                //Authorization_N Digit 16 is a Check Digit based off Random Number
                long lCheckDigit;
                // Sums the first four characters of the five-digit random string and leaves out
                // the last one, so "01234" gives 0+1+2+3 = 6.
                lCheckDigit = Convert.ToInt32(lRandNumberStr.Substring(0, 1)) + Convert.ToInt32(lRandNumberStr.Substring(1, 1)) + Convert.ToInt32(lRandNumberStr.Substring(2, 1)) + Convert.ToInt32(lRandNumberStr.Substring(3, 1));
                // Keeps only the last digit of the sum, so a sum of 17 yields "7".
                string lCheckDigitStr = lCheckDigit.ToString().Substring(lCheckDigit.ToString().Length - 1, 1);
                //Authorization_N Digit 17 is a Check Digit based off Time Digits
                lCheckDigit = Convert.ToInt32(lDateTimeStr.Substring(0, 1)) + Convert.ToInt32(lDateTimeStr.Substring(1, 1)) + Convert.ToInt32(lDateTimeStr.Substring(2, 1)) + Convert.ToInt32(lDateTimeStr.Substring(3, 1))
                    + Convert.ToInt32(lDateTimeStr.Substring(4, 1)) + Convert.ToInt32(lDateTimeStr.Substring(5, 1)) + Convert.ToInt32(lDateTimeStr.Substring(6, 1)) + Convert.ToInt32(lDateTimeStr.Substring(7, 1))
                    + Convert.ToInt32(lDateTimeStr.Substring(8, 1)) + Convert.ToInt32(lDateTimeStr.Substring(9, 1));
                // Sums all ten time digits and keeps the last digit: "0000093784" sums to 31,
                // giving "1".
                string lCheckDigitStr1 = lCheckDigit.ToString().Substring(lCheckDigit.ToString().Length - 1, 1);

                //Authorization_N
                lAuthN = lDateTimeStr + lRandNumberStr + lCheckDigitStr + lCheckDigitStr1;
                string strsql;
                // The authorization number, amount and timestamp are written into the text. Only
                // the voucher and store numbers are bound, matching the two placeholders.
                strsql = "insert into VoucherAuth (AuthorizationN, VoucherN, StoreN, Amount, AuthDateTime) values('" + lAuthN + "', ?, ?, " + lAmount + ", '" + lDateTime + "')";
                ExecuteQuery(strsql, lVoucherN, lStoreN);
            }
            catch (Exception ex)
            {
                logger.Error("Failed to execute web method. Error: {0} at {1}", ex.Message, ex.TargetSite);
                if (ex.InnerException != null)
                    logger.Error("   Details: {0} at {1}", ex.InnerException.Message, ex.InnerException.TargetSite);
                // Clears the number so a caller never receives a number whose insert failed.
                lAuthN = string.Empty;
            }
            return lAuthN;
        }
        /// <summary>
        /// Returns the balances for a voucher in table "results". A failed query yields a DataSet
        /// without that table, because AddTable handles its own errors.
        /// </summary>
        [WebMethod(Description = "Get the available balance")]
        public DataSet VoucherAvailable(string lVoucherN)
        {
            try
            {
                string sql;
                sql = "select AvailibleBal, CurrentBal from VoucherBalance where VoucherN = ?";
                DataSet ds;
                ds = AddTable(sql, null, "results", lVoucherN);
                return ds;
            }
            catch (Exception ex)
            {
                logger.Error("Failed to execute web method. Error: {0} at {1}", ex.Message, ex.TargetSite);
                if (ex.InnerException != null)
                    logger.Error("   Details: {0} at {1}", ex.InnerException.Message, ex.InnerException.TargetSite);
            }
            return null;
        }
        /// <summary>
        /// Same lookup as VoucherAvailable, with the cash offer and ratio columns added.
        /// </summary>
        [WebMethod(Description = "Get the available balance - additional fields")]
        public DataSet VoucherAvailable2(string lVoucherN)
        {
            try
            {
                string sql;
                sql = "select AvailableBal, CurrentBal, CashOffer, CashRatio from VoucherBalance where VoucherN = ?";
                DataSet ds;
                ds = AddTable(sql, null, "results", lVoucherN);
                return ds;
            }
            catch (Exception ex)
            {
                logger.Error("Failed to execute web method. Error: {0} at {1}", ex.Message, ex.TargetSite);
                if (ex.InnerException != null)
                    logger.Error("   Details: {0} at {1}", ex.InnerException.Message, ex.InnerException.TargetSite);
            }
            return null;
        }
        /// <summary>
        /// Returns the OrderN values for a transaction number in table "Table1".
        /// </summary>
        [WebMethod(Description = "Lookup Transaction in OrderMaster")]
        public DataSet LookupOrderMaster(string lTransNo)
        {
            string sql;
            sql = "select OrderN from OrderMaster where TransactionN = ?";
            DataSet ds;
            ds = AddTable(sql, null, "Table1", lTransNo);
            return ds;
        }
        /// <summary>
        /// The table name and the rest of the statement are appended as given, so lWhere must
        /// supply its own WHERE keyword. For example, "Items" and "WHERE UPCN = '1'" give "select *
        /// from Items WHERE UPCN = '1'". No values are passed, so any '?' in the text is left
        /// unconverted.
        /// </summary>
        [WebMethod(Description = "This method does sql select queries")]
        public DataSet TableSelect(string lTable, string lWhere)
        {
            string sql;
            sql = "select * from " + lTable + " " + lWhere;
            DataSet ds;
            ds = AddTable(sql, null, "Table1");
            return ds;
        }

        /// <summary>
        /// Returns the number of users rows deleted for the employee number, or 0 when the delete
        /// fails.
        /// </summary>
        [WebMethod(Description = "This method will delete a user from the database based on the Employee Number provided")]
        public int DeleteUser(string EmpN)
        {
            try
            {
                string strsql;
                strsql = "DELETE FROM users WHERE EmpN = ?";
                return ExecuteQuery(strsql, EmpN);
            }
            catch (Exception ex)
            {
                logger.Error("Failed to execute web method. Error: {0} at {1}", ex.Message, ex.TargetSite);
                if (ex.InnerException != null)
                    logger.Error("   Details: {0} at {1}", ex.InnerException.Message, ex.InnerException.TargetSite);
            }
            return 0;
        }

        /// <summary>
        /// The caller supplies everything after the table name, such as "(EmpN) VALUES ('12')", and
        /// the fragment is appended as given. Returns the affected row count, or 0 on failure.
        /// </summary>
        [WebMethod(Description = "This method will insert a user into the database based on the partial SQL query supplied")]
        public int InsertUser(string SQL)
        {

            try
            {
                string strsql;
                strsql = "INSERT INTO users " + SQL;
                return ExecuteQuery(strsql);
            }
            catch (Exception ex)
            {
                logger.Error("Failed to execute web method. Error: {0} at {1}", ex.Message, ex.TargetSite);
                if (ex.InnerException != null)
                    logger.Error("   Details: {0} at {1}", ex.InnerException.Message, ex.InnerException.TargetSite);
            }
            return 0;
        }

        [WebMethod(Description = "This method will insert a row into the database based on the partial SQL query supplied")]
        public int InsertRow(string SQL)
        {

            try
            {
                // Removes every semicolon from the fragment, including any inside quoted values,
                // before the INSERT INTO prefix is added.
                SQL = SQL.Replace(";", "");
                string strsql;
                // The fragment starts with the table name, such as "Items (UPCN) VALUES ('1')".
                strsql = "INSERT INTO " + SQL;
                return ExecuteQuery(strsql);
            }
            catch (Exception ex)
            {
                logger.Error("Failed to execute web method. Error: {0} at {1}", ex.Message, ex.TargetSite);
                if (ex.InnerException != null)
                    logger.Error("   Details: {0} at {1}", ex.InnerException.Message, ex.InnerException.TargetSite);
            }
            return 0;
        }

        /// <summary>
        /// Removes every semicolon, then prefixes "UPDATE " to a fragment such as "Items SET Price
        /// = 5 WHERE UPCN = '1'". Returns the affected row count, or 0 on failure.
        /// </summary>
        [WebMethod(Description = "This method will update a table based on the partial SQL query supplied")]
        public int UpdateTable(string SQL)
        {

            try
            {
                SQL = SQL.Replace(";", "");
                string strsql;
                strsql = "UPDATE " + SQL;
                return ExecuteQuery(strsql);
            }
            catch (Exception ex)
            {
                logger.Error("Failed to execute web method. Error: {0} at {1}", ex.Message, ex.TargetSite);
                if (ex.InnerException != null)
                    logger.Error("   Details: {0} at {1}", ex.InnerException.Message, ex.InnerException.TargetSite);
            }
            return 0;
        }

        /// <summary>
        /// Records one import result row for a store and table. It returns 0 whether or not the
        /// insert succeeds.
        /// </summary>
        [WebMethod(Description = "This method reports status of DataSync updated table")]
        public long DataSyncReport(string StoreN, string TableName, long TotalRows, long ErrorRows)
        {

            // Store and table name are bound parameters, while the current server time and both
            // counts are written into the text.
            string lSQL = "insert into DataSyncResults (StoreN, DateTimeImported, TableName, TotalRows, ErrorRows) values(?, " +
            "CONVERT(DATETIME, '" + DateTime.Now + "', 102), " +
            "?, " + TotalRows + ", " + ErrorRows + ");";
            try
            {
                ExecuteQuery(lSQL, StoreN, TableName);
            }
            catch (Exception ex)
            {
                logger.Error("Failed to execute web method. Error: {0} at {1}", ex.Message, ex.TargetSite);
                if (ex.InnerException != null)
                    logger.Error("   Details: {0} at {1}", ex.InnerException.Message, ex.InnerException.TargetSite);
            }
            return 0;
        }
        #endregion
        #region Private Methods

        /// <summary>
        /// Runs a select through the adapter for the current mode, fills ds under tableName, and
        /// returns it, creating a new DataSet when none is given. Passing an existing ds lets
        /// several queries gather named tables in one result. Errors are logged and swallowed, so
        /// callers receive the DataSet without the new table and must not assume Tables[0] exists.
        /// Fill opens and closes the connection itself.
        /// </summary>
        private DataSet AddTable(string query, DataSet ds = null, string tableName = "Table1", params object[] values)
        {
            try
            {
                if (ds == null)
                    ds = new DataSet();

                if (isODBCMode)
                {
                    using (OdbcDataAdapter adapter = new OdbcDataAdapter(query, odbcConnectionString))
                    {
                        // ODBC binds parameters by position, so the @p names set in AddParameters
                        // play no part in matching the '?' marks here.
                        AddParameters(adapter.SelectCommand, values);
                        adapter.Fill(ds, tableName);
                    }
                }
                else
                {
                    // SqlClient needs named parameters, so each '?' is rewritten to @p0, @p1, ...
                    // to match the names AddParameters assigns.
                    using (SqlDataAdapter adapter = new SqlDataAdapter(ToNamedParameters(query, values), this.sqlServerConnectionString))
                    {
                        AddParameters(adapter.SelectCommand, values);
                        adapter.Fill(ds, tableName);
                    }
                }
                // Logged only after a successful fill. The query is logged with its placeholders,
                // not the bound values.
                logger.Debug("Completed request to add table {0} using query {1}", tableName, query);
            }
            catch (Exception exc)
            {
                logger.Error("Error occured while executing query [{0}]  to rertreve data . Error: {1}. Stack Trace: {2}", query, exc.Message, exc.StackTrace);

                if (exc.InnerException != null)
                    logger.Error("   Details: {0} at {1}", exc.InnerException.Message, exc.InnerException.TargetSite);
            }
            return ds;
        }

        /// <summary>
        /// Runs a non-query in the current mode on a new connection and returns the affected row
        /// count. Unlike AddTable, it logs and then rethrows, so each caller decides what to return
        /// on failure.
        /// </summary>
        private int ExecuteQuery(string query, params object[] values)
        {
            int ret = 0;
            try
            {
                if (isODBCMode)
                {
                    using (OdbcConnection dbConn = new OdbcConnection(odbcConnectionString))
                    {
                        dbConn.Open();
                        using (OdbcCommand dbCom = new OdbcCommand(query, dbConn))
                        {
                            AddParameters(dbCom, values);
                            ret = dbCom.ExecuteNonQuery();
                        }
                        dbConn.Close();
                    }
                }
                else
                {
                    using (SqlConnection dbConn = new SqlConnection(sqlServerConnectionString))
                    {
                        dbConn.Open();
                        using (SqlCommand dbCom = new SqlCommand(ToNamedParameters(query, values), dbConn))
                        {
                            AddParameters(dbCom, values);
                            ret = dbCom.ExecuteNonQuery();
                        }
                        dbConn.Close();
                    }
                }
            }
            catch (Exception exc)
            {
                logger.Error("Error occured while executing query[{0}]. Error: {1}. Stack Trace {2}", query, exc.Message, exc.StackTrace);
                if (exc.InnerException != null)
                    logger.Error("   Details: {0} at {1}", exc.InnerException.Message, exc.InnerException.TargetSite);
                // A bare throw keeps the original stack trace for the caller's handler.
                throw;
            }
            return ret;
        }

        private static void AddParameters(IDbCommand command, object[] values)
        {
            // A params array is empty rather than null when no values are passed, so this return
            // covers only an explicit null.
            if (values == null)
                return;

            for (int i = 0; i < values.Length; i++)
            {
                IDbDataParameter parameter = command.CreateParameter();
                parameter.ParameterName = "@p" + i;
                parameter.Value = values[i] ?? string.Empty;
                command.Parameters.Add(parameter);
            }
        }

        private static string ToNamedParameters(string query, object[] values)
        {
            // With no values the text is returned untouched, so statements built by TableSelect,
            // InsertRow and UpdateTable keep any '?' they contain.
            if (values == null || values.Length == 0)
                return query;

            string[] parts = query.Split('?');
            StringBuilder builder = new StringBuilder(parts[0]);
            for (int i = 1; i < parts.Length; i++)
            {
                builder.Append("@p").Append(i - 1).Append(parts[i]);
            }
            return builder.ToString();
        }

        #endregion
    }
}
