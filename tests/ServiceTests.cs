/*
 * Each test posts a SOAP 1.1 envelope over HTTP to the service on the loopback address, takes the
 * method's result element and checks it against the seeded rows. Call builds the request and
 * extracts the result. Rows picks diffgram rows out of a returned DataSet. Select uses the
 * TableSelect web method to read a table back, so tests can check what a write stored. Several
 * tests change the shared database, and each uses its own key values (E1, E9, CarrierNo 8 and 9,
 * LineN 7 to 9, StoreN 5 and 6) so that their rows stay apart.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Xml.Linq;
using Xunit;

// Calls each web method by SOAP, as the stores do, on the service that scripts/test started with tests/data.sql.
public class ServiceTests
{
    /// <summary>
    /// A single static client serves every test, and each call blocks on .Result instead of
    /// awaiting.
    /// </summary>
    static readonly HttpClient Http = new HttpClient();
    /// <summary>
    /// Service qualifies the method element, every argument element and the SOAPAction header. Soap
    /// is the SOAP 1.1 envelope namespace.
    /// </summary>
    static readonly XNamespace Service = "http://exchangenet.services.example/exchangenetnew/", Soap = "http://schemas.xmlsoap.org/soap/envelope/";

    // The method's result element: a scalar's value, or a DataSet with its diffgram rows.
    static XElement Call(string method, params (string, string)[] args)
    {
        // Each (name, value) pair becomes a child element in the Service namespace, so
        // Call("GetInv", ("lUPCN", "400")) sends Envelope/Body/GetInv/lUPCN with the text 400.
        var envelope = new XElement(Soap + "Envelope", new XElement(Soap + "Body",
            new XElement(Service + method, args.Select(a => new XElement(Service + a.Item1, a.Item2)))));
        var request = new StringContent(envelope.ToString(), Encoding.UTF8, "text/xml");
        // The action is the namespace string followed directly by the method name, wrapped in
        // double quotes; the namespace already ends in a slash.
        request.Headers.Add("SOAPAction", $"\"{Service}{method}\"");
        HttpResponseMessage response = Http.PostAsync("http://127.0.0.1:8080/ExchangeNetService.asmx", request).Result;
        // A SOAP fault comes back with a non-success status, so a failing web method throws here
        // rather than returning an element.
        response.EnsureSuccessStatusCode();
        // Single throws unless the response holds exactly one element named the method plus
        // "Result", for example GetInvResult.
        return XElement.Parse(response.Content.ReadAsStringAsync().Result).Descendants(Service + (method + "Result")).Single();
    }

    static List<XElement> Rows(XElement dataSet, string table) => dataSet.Descendants(table).Where(e => e.Name.Namespace == XNamespace.None).ToList();
    /// <summary>
    /// The where text goes to the service verbatim, WHERE keyword included, and TableSelect's rows
    /// come back under the name Table1.
    /// </summary>
    static List<XElement> Select(string table, string where) => Rows(Call("TableSelect", ("lTable", table), ("lWhere", where)), "Table1");
    /// <summary>
    /// DateTime.Parse uses the current culture, and the one-minute window means the service's clock
    /// and the test machine's clock must agree.
    /// </summary>
    static void AssertNow(string value) => Assert.InRange(DateTime.Parse(value), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));

    [Fact]
    public void IsGoodConnection() => Assert.Equal("true", Call("IsGoodConnection").Value);

    [Fact]
    public void GetShipmentInfoGivesShipmentCartonDetailAndRecentItems()
    {
        XElement ds = Call("GetShipmentInfo", ("lCartonID", "1001"));
        XElement master = Assert.Single(Rows(ds, "ShipmentMaster"));
        Assert.Equal(new[] { "10", "Warehouse", "Store 2", "UPS", "Ground" },
            new[] { "ShipmentID", "Source", "Destination", "Carrier", "Method" }.Select(c => (string)master.Element(c)));
        Assert.Equal("2", (string)Assert.Single(Rows(ds, "ShipmentCarton")).Element("StoreNo"));
        // Assert.Equal compares the two sequences in order, so the detail rows must arrive as UPC
        // 101 then 102.
        Assert.Equal(new[] { "101:3", "102:1" }, Rows(ds, "ShipmentCartonDetail").Select(r => r.Element("UPC").Value + ":" + r.Element("Qty").Value));
        // only items changed within 8 x MiniUpdateDays (1) days
        Assert.Equal("101", (string)Assert.Single(Rows(ds, "items")).Element("UPCN"));
    }

    [Fact]
    public void GetItemInfoGivesItemAndMarksItChangedByStore()
    {
        // The lookup also writes to the item, so the read back through Select checks ChangedBy and
        // a ChangeDate near now.
        Assert.Equal("Looked up", (string)Assert.Single(Rows(Call("GetItemInfo", ("upcn", "200")), "items")).Element("ArtistName"));
        XElement item = Assert.Single(Select("Items", "WHERE UPCN = '200'"));
        Assert.Equal("Store", (string)item.Element("ChangedBy"));
        AssertNow((string)item.Element("ChangeDate"));
    }

    [Fact]
    public void GetPricePointTakesLocationNullOrFOrderedByStoreAndPrice()
    {
        var rows = Rows(Call("GetPricePoint", ("lUPCN", "300")), "results");
        // The expected order is by store first and then by price, since the sequence comparison is
        // ordered.
        Assert.Equal(new[] { "1:3.00", "1:9.00", "2:7.00" }, rows.Select(r => r.Element("storen").Value + ":" + r.Element("price").Value));
    }

    [Fact]
    public void GetInvListsCorpOwnedStoresOnly()
    {
        var rows = Rows(Call("GetInv", ("lUPCN", "400")), "results");
        // QtyN and QtyU are cast to double, so the check does not depend on how many decimals the
        // service writes; for example 5.00 formats as 5.
        Assert.Equal(new[] { "1:5:0", "2:0:2" }, rows.Select(r => $"{r.Element("StoreN").Value}:{(double)r.Element("QtyN")}:{(double)r.Element("QtyU")}"));
    }

    [Fact]
    public void GetTransInvAddsCartonPullOrderAndSalesQuantities() =>
        Assert.Equal("15", Call("GetTransInv", ("lUPCN", "500"), ("lStoreN", "2")).Value);

    [Fact]
    public void GetTransInvLeavesOutReceivedShipmentsVoidCartonsAndUsedSales() =>
        Assert.Equal("1", Call("GetTransInv", ("lUPCN", "500"), ("lStoreN", "1")).Value);

    [Fact]
    public void SendStoreShipmentStoresEachRow()
    {
        string xml = "<NewDataSet><Table><LineN>7</LineN><TransferTo>W</TransferTo><DestEmpN>E5</DestEmpN><DestStoreN>3</DestStoreN>"
            + "<Notes>n</Notes><Restock>Y</Restock><SpoNo>S1</SpoNo><Reason>Damaged</Reason></Table></NewDataSet>";
        // A row with every field filled is stored, and the service answers true.
        Assert.Equal("true", Call("SendStoreShipment", ("xmlstr", xml)).Value);
        Assert.Equal("Damaged", (string)Assert.Single(Select("storeshipments", "WHERE LineN = '7'")).Element("Reason"));
    }

    [Fact]
    public void SendStoreShipmentRefusesRowItCannotStore()
    {
        string xml = "<NewDataSet><Table><LineN>8</LineN><TransferTo>W</TransferTo></Table></NewDataSet>";
        // A row that has only LineN and TransferTo gets false, and nothing is stored for LineN 8.
        Assert.Equal("false", Call("SendStoreShipment", ("xmlstr", xml)).Value);
        Assert.Empty(Select("storeshipments", "WHERE LineN = '8'"));
        // TransferTo longer than its column: the insert fails
        xml = "<NewDataSet><Table><LineN>9</LineN><TransferTo>" + new string('W', 21) + "</TransferTo><DestEmpN>E5</DestEmpN><DestStoreN>3</DestStoreN>"
            + "<Notes>n</Notes><Restock>Y</Restock><SpoNo>S1</SpoNo><Reason>Damaged</Reason></Table></NewDataSet>";
        // The 21 characters of TransferTo make the insert fail, so the answer is false and LineN 9
        // is absent.
        Assert.Equal("false", Call("SendStoreShipment", ("xmlstr", xml)).Value);
        Assert.Empty(Select("storeshipments", "WHERE LineN = '9'"));
    }

    [Fact]
    public void VoucherAuthRecordsAuthorization()
    {
        // The returned text is the new authorization number and serves as the key for the read
        // back.
        string auth = Call("VoucherAuth", ("lVoucherN", "V9"), ("lStoreN", "4"), ("lAmount", "12.5")).Value;
        XElement row = Assert.Single(Select("VoucherAuth", $"WHERE AuthorizationN = '{auth}'"));
        // The amount 12.5 is read back as 12.50, so the column keeps two decimals.
        Assert.Equal(new[] { "V9", "4", "12.50" }, new[] { "VoucherN", "StoreN", "Amount" }.Select(c => (string)row.Element(c)));
        AssertNow((string)row.Element("AuthDateTime"));
        // a voucher number longer than its column is not recorded, so no number is given
        Assert.Equal("", Call("VoucherAuth", ("lVoucherN", new string('V', 21)), ("lStoreN", "5"), ("lAmount", "1")).Value);
        // StoreN 5 is used only by this failed call, so an empty result shows no partial row was
        // written.
        Assert.Empty(Select("VoucherAuth", "WHERE StoreN = '5'"));
    }

    [Fact]
    public void VoucherAuthNumberHasTimeRandomAndCheckDigits()
    {
        string auth = Call("VoucherAuth", ("lVoucherN", "V8"), ("lStoreN", "4"), ("lAmount", "1")).Value;
        Assert.Matches("^[0-9]{17}$", auth);
        // digitSum adds count digits starting at start and keeps the last digit; for example, if
        // the first ten digits are 0000000123, they sum to 6 and the check digit is 6.
        Func<int, int, int> digitSum = (start, count) => auth.Substring(start, count).Sum(c => c - '0') % 10;
        // The digit at index 15 checks the digits at indexes 10 to 13; the digit at index 14 is
        // not checked.
        Assert.Equal(digitSum(10, 4), auth[15] - '0');
        Assert.Equal(digitSum(0, 10), auth[16] - '0');
        // The first ten digits, read as seconds, must lie between zero and the seconds elapsed
        // since the fixed moment given here, so they cannot be in the future.
        Assert.InRange(long.Parse(auth.Substring(0, 10)), 0, (long)(DateTime.Now - new DateTime(1976, 6, 20, 16, 18, 0)).TotalSeconds);
    }

    [Fact]
    public void VoucherAvailableGivesBalances()
    {
        XElement row = Assert.Single(Rows(Call("VoucherAvailable", ("lVoucherN", "V1")), "results"));
        Assert.Equal(new[] { "10.00", "20.00" }, new[] { "AvailibleBal", "CurrentBal" }.Select(c => (string)row.Element(c)));
    }

    [Fact]
    public void VoucherAvailable2GivesBalancesAndCashOffer()
    {
        XElement row = Assert.Single(Rows(Call("VoucherAvailable2", ("lVoucherN", "V1")), "results"));
        // This method returns the same balances as VoucherAvailable plus CashOffer and CashRatio.
        Assert.Equal(new[] { "10.00", "20.00", "5.00", "0.50" }, new[] { "AvailableBal", "CurrentBal", "CashOffer", "CashRatio" }.Select(c => (string)row.Element(c)));
    }

    [Fact]
    public void LookupOrderMasterGivesOrderNumber() =>
        Assert.Equal("77", (string)Assert.Single(Rows(Call("LookupOrderMaster", ("lTransNo", "T100")), "Table1")).Element("OrderN"));

    [Fact]
    public void TableSelectAppliesWhere() =>
        Assert.Equal("Warehouse", (string)Assert.Single(Select("Locations", "WHERE LocationNo = 1")).Element("Location"));

    [Fact]
    public void DeleteUserRemovesUser()
    {
        Assert.Equal("1", Call("DeleteUser", ("EmpN", "E1")).Value);
        Assert.Empty(Select("users", "WHERE EmpN = 'E1'"));
    }

    [Fact]
    public void InsertUserAddsUser()
    {
        // Only the column list and values are sent, and the row appears in users, so the service
        // supplies the table.
        Assert.Equal("1", Call("InsertUser", ("SQL", "(EmpN) VALUES ('E9')")).Value);
        Assert.Single(Select("users", "WHERE EmpN = 'E9'"));
    }

    [Fact]
    public void InsertRowAddsRow()
    {
        // Unlike InsertUser, the SQL passed to InsertRow names the table itself.
        Assert.Equal("1", Call("InsertRow", ("SQL", "Carriers (CarrierNo, Carrier) VALUES (9, 'Post')")).Value);
        Assert.Equal("Post", (string)Assert.Single(Select("Carriers", "WHERE CarrierNo = 9")).Element("Carrier"));
    }

    [Fact]
    public void UpdateTableChangesRow()
    {
        Assert.Equal("1", Call("UpdateTable", ("SQL", "OrderMaster SET OrderN = 78 WHERE TransactionN = 'T200'")).Value);
        // The change is read back through LookupOrderMaster rather than TableSelect.
        Assert.Equal("78", (string)Assert.Single(Rows(Call("LookupOrderMaster", ("lTransNo", "T200")), "Table1")).Element("OrderN"));
    }

    [Fact]
    public void InsertRowAndUpdateTableDropSemicolons()
    {
        Assert.Equal("1", Call("InsertRow", ("SQL", "Carriers (CarrierNo, Carrier) VALUES (8, 'a;b');")).Value);
        // Semicolons inside string literals go as well: 'a;b' is stored as ab, and ';c' appends c,
        // which gives abc.
        Assert.Equal("1", Call("UpdateTable", ("SQL", "Carriers SET Carrier = CONCAT(Carrier, ';c') WHERE CarrierNo = 8;")).Value);
        Assert.Equal("abc", (string)Assert.Single(Select("Carriers", "WHERE CarrierNo = 8")).Element("Carrier"));
    }

    [Fact]
    public void DataSyncReportRecordsResult()
    {
        // The return value is ignored; only the stored row is checked.
        Call("DataSyncReport", ("StoreN", "6"), ("TableName", "Items"), ("TotalRows", "10"), ("ErrorRows", "2"));
        XElement row = Assert.Single(Select("DataSyncResults", "WHERE StoreN = '6'"));
        Assert.Equal(new[] { "Items", "10", "2" }, new[] { "TableName", "TotalRows", "ErrorRows" }.Select(c => (string)row.Element(c)));
        AssertNow((string)row.Element("DateTimeImported"));
    }
}
