-- Tables of the service's database (DSN SQLRecordExchange), with the columns that its SQL names.
CREATE TABLE ShipmentMaster (ShipmentID INT, ShipDate DATETIME, RecvDate DATETIME, TrackingNo VARCHAR(50), Notes VARCHAR(255), Items INT, Cost DECIMAL(10,2), Source INT, Destination INT, Carrier INT, Method INT);
CREATE TABLE Locations (LocationNo INT, Location VARCHAR(50));
CREATE TABLE Carriers (CarrierNo INT, Carrier VARCHAR(50));
CREATE TABLE ShippingMethods (MethodID INT, Method VARCHAR(50));
CREATE TABLE ShipmentCarton (CartonID BIGINT, StoreNo INT, DatePacked DATETIME, initials VARCHAR(10), Comments VARCHAR(255), ShipmentID INT, Cost DECIMAL(10,2), Pieces INT, BulkCarton INT, Void INT DEFAULT 0);
CREATE TABLE ShipmentCartonDetail (CartonID BIGINT, CartonLineItemNo INT, UPC VARCHAR(20), Qty INT, Cost DECIMAL(10,2), CdCond VARCHAR(10));
CREATE TABLE Settings (Variable VARCHAR(50), TheValue VARCHAR(255));
CREATE TABLE Items (UPCN VARCHAR(20), UpcNMain VARCHAR(20), ArtistName VARCHAR(100), ItemDescription VARCHAR(255), Department VARCHAR(50), SubDepartment VARCHAR(50), Category VARCHAR(50), Tax1 INT, Tax2 INT, Tax3 INT, Price DECIMAL(10,2), PriceUsed DECIMAL(10,2), Priority INT, StockN VARCHAR(50), AskForSerialN INT, ItemStatus VARCHAR(10), ItemDesc1 VARCHAR(255), ItemDesc2 VARCHAR(255), Config VARCHAR(50), ReleaseDate DATETIME, Rlabel VARCHAR(50), SPO INT, Notes VARCHAR(255), ChangedBy VARCHAR(50), ChangeDate DATETIME);
CREATE TABLE pricepoint (upcnmain VARCHAR(20), storen INT, qty INT, price DECIMAL(10,2), lastdatesold DATETIME, lastcond VARCHAR(10), budget DECIMAL(10,2), Location VARCHAR(10));
CREATE TABLE Regions (Store INT, CorpOwned INT);
CREATE TABLE UsedStoreInventory (StoreN INT, UpcNMain VARCHAR(20), Qty INT, MinPrice DECIMAL(10,2), MaxPrice DECIMAL(10,2));
CREATE TABLE inv (StoreN INT, UPCN VARCHAR(20), QtyOnHandNew INT);
CREATE TABLE storeshipments (LineN VARCHAR(20), TransferTo VARCHAR(20), DestEmpN VARCHAR(20), DestStoreN VARCHAR(20), Notes VARCHAR(255), Restock VARCHAR(20), SpoNo VARCHAR(20), Reason VARCHAR(255));
CREATE TABLE PullDetail (StoreNo INT, UPC VARCHAR(20), Qty INT, QtyOrdered INT);
CREATE TABLE OrderDetail (StoreNo INT, ItemUpc VARCHAR(20), Quantity INT, QtyReceived INT, QtyBO INT, QtyToSales INT);
CREATE TABLE OrderTrans (StoreN INT, UPCN VARCHAR(20), ItemQty INT, QtyPulled INT, QtyOrdered INT, QtyIgnored INT, QtyToOrder INT, TransSubType VARCHAR(1), PullStatus VARCHAR(1), CDCond VARCHAR(10));
CREATE TABLE VoucherAuth (AuthorizationN VARCHAR(17), VoucherN VARCHAR(20), StoreN VARCHAR(10), Amount DECIMAL(10,2), AuthDateTime DATETIME);
-- VoucherAvailable reads the balance as AvailibleBal, VoucherAvailable2 as AvailableBal
CREATE TABLE VoucherBalance (VoucherN VARCHAR(20), AvailableBal DECIMAL(10,2), AvailibleBal DECIMAL(10,2) AS (AvailableBal) VIRTUAL, CurrentBal DECIMAL(10,2), CashOffer DECIMAL(10,2), CashRatio DECIMAL(5,2));
CREATE TABLE OrderMaster (OrderN INT, TransactionN VARCHAR(20));
CREATE TABLE users (EmpN VARCHAR(10));
CREATE TABLE DataSyncResults (StoreN VARCHAR(10), DateTimeImported DATETIME, TableName VARCHAR(50), TotalRows BIGINT, ErrorRows BIGINT);
INSERT INTO Settings (Variable, TheValue) VALUES ('MiniUpdateDays', '1');
