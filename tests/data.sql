-- Test data, loaded by scripts/test after db/schema.sql.
INSERT INTO Locations VALUES (1, 'Warehouse'), (2, 'Store 2');
INSERT INTO Carriers VALUES (1, 'UPS');
INSERT INTO ShippingMethods VALUES (1, 'Ground');
INSERT INTO ShipmentMaster (ShipmentID, ShipDate, RecvDate, TrackingNo, Items, Cost, Source, Destination, Carrier, Method)
  VALUES (10, NOW() - INTERVAL 1 DAY, NULL, 'TRK10', 3, 12.50, 1, 2, 1, 1), (11, NOW(), NOW(), 'TRK11', 1, 1, 1, 2, 1, 1);
INSERT INTO ShipmentCarton (CartonID, StoreNo, initials, ShipmentID, Pieces, Void) VALUES (1001, 2, 'AB', 10, 3, 0);
INSERT INTO ShipmentCartonDetail VALUES (1001, 1, '101', 2, 5.00, 'NEW'), (1001, 1, '101', 1, 5.00, 'NEW'), (1001, 2, '102', 1, 4.00, 'NEW');
INSERT INTO Items (UPCN, UpcNMain, ArtistName, ChangeDate) VALUES
  ('101', '101', 'Recent', NOW() - INTERVAL 7 DAY), ('102', '102', 'Stale', NOW() - INTERVAL 9 DAY),
  ('200', '200', 'Looked up', NULL), ('400', '400', 'Stocked', NULL);
INSERT INTO pricepoint (upcnmain, storen, qty, price, Location) VALUES
  ('300', 2, 1, 7.00, 'F'), ('300', 1, 1, 9.00, NULL), ('300', 1, 1, 3.00, 'F'), ('300', 3, 1, 1.00, 'W');
INSERT INTO Regions VALUES (1, 1), (2, 1), (3, 0);
INSERT INTO inv VALUES (1, '400', 5), (3, '400', 8), (2, '500', 1);
INSERT INTO UsedStoreInventory VALUES (2, '400', 2, 1.00, 4.00);
-- GetTransInv for '500': store 2 counts every kind; store 1 only its first carton
INSERT INTO ShipmentMaster (ShipmentID, ShipDate, RecvDate, Source, Destination, Carrier, Method) VALUES (20, NOW(), NULL, 1, 2, 1, 1), (21, NOW(), NOW(), 1, 2, 1, 1);
INSERT INTO ShipmentCarton (CartonID, StoreNo, ShipmentID, Void) VALUES (2001, 2, 20, 0), (2002, 1, 20, 0), (2003, 1, 21, 0), (2004, 1, 20, 1);
INSERT INTO ShipmentCartonDetail (CartonID, CartonLineItemNo, UPC, Qty, CdCond) VALUES
  (2001, 1, '500', 1, 'NEW'), (2002, 1, '500', 1, 'NEW'), (2003, 1, '500', 10, 'NEW'), (2004, 1, '500', 100, 'NEW');
INSERT INTO PullDetail VALUES (2, '500', 5, 3);
INSERT INTO OrderDetail VALUES (2, '500', 10, 2, 1, 3);
INSERT INTO OrderTrans VALUES (2, '500', 8, 0, 0, 0, 0, 'S', NULL, 'New'), (1, '500', 1000, 0, 0, 0, 0, 'S', 'i', 'Used');
INSERT INTO VoucherBalance (VoucherN, AvailableBal, CurrentBal, CashOffer, CashRatio) VALUES ('V1', 10.00, 20.00, 5.00, 0.50);
INSERT INTO OrderMaster VALUES (77, 'T100'), (70, 'T200');
INSERT INTO users VALUES ('E1');
