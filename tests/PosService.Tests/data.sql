-- Test data: current POS tables for today's dashboard and tables, November 2026 in the _DATA, _MOD and front-office tables.
INSERT INTO POS_COMP VALUES (101, 3, 'Hotel Sample');
INSERT INTO POS_POS_MST VALUES (1, 'Restaurant'), (2, 'Bar');
INSERT INTO POS_Floor_Mst VALUES (1, 'Ground');
INSERT INTO POS_Table_Mst VALUES (1, 1, '5'), (1, 1, '6'), (1, 1, '7');
INSERT INTO POS_Item_Mst VALUES (1, 'Tea', 1, 0), (2, 'Coffee', 1, 0), (3, 'Open Food', 2, 1);
INSERT INTO POS_CAT_MST VALUES (1, 'Beverages', 1), (2, 'Food', 2);
INSERT INTO POS_Group_Mst VALUES (1, 'Drinks'), (2, 'Kitchen');
INSERT INTO POS_TaxCode VALUES (1, 'CGST'), (2, 'SGST'), (3, 'Cess');
INSERT INTO POS_SETTLEMENT_MST VALUES (1, 'Cash'), (2, 'Card');

-- Table 5 is billed (bill 7), table 6 has an open order (13), table 7 only a cancelled (15) and an NC order (16).
INSERT INTO POS_BILL_TRN (Property_ID, POSID, Bill_No, DT, Time, Tbl, Pax, UID, STW, Sub_Total, Disc, Total, Remark, STS) VALUES
 (3, 1, 7, '2026/12/14', '2026/12/14 13:05:00', '5', 2, 'anil', 'ravi', 500, 0, 525, 'window', 'B'),
 (3, 1, 8, '2026/12/14', '2026/12/14 12:00:00', '8', 2, 'anil', 'ravi', 300, 20, 300, '', 'P'),
 (3, 1, 9, '2026/12/14', '2026/12/14 12:10:00', '9', 1, 'anil', 'ravi', 100, 0, 100, '', 'C');
INSERT INTO POS_Tax_trn VALUES (7, '2026/12/14', 1, 500, 12.5), (7, '2026/12/14', 2, 500, 12.5), (7, '2026/12/14', 3, 500, 0);
INSERT INTO POS_ORDER_TRN (Property_ID, POSID, Order_No, DT, Time, Tbl, Pax, UID, STW, Bill_No, STS) VALUES
 (3, 1, 11, '2026/12/14', '2026/12/14 12:40:00', '5', 2, 'anil', 'ravi', 7, 'B'),
 (3, 1, 12, '2026/12/14', '2026/12/14 12:50:00', '5', 2, 'anil', 'ravi', 7, 'B'),
 (3, 1, 13, '2026/12/14', '2026/12/14 13:00:00', '6', 3, 'anil', 'ravi', NULL, 'O'),
 (3, 1, 15, '2026/12/14', '2026/12/14 13:10:00', '7', 1, 'anil', 'ravi', NULL, 'C'),
 (3, 1, 16, '2026/12/14', '2026/12/14 13:20:00', '7', 1, 'anil', 'ravi', NULL, 'Q');
INSERT INTO POS_ITEM_TRN (POSID, Order_No, S_No, DT, ItemID, Item_Qty, Item_Rate, Item_Disc, STS) VALUES
 (1, 11, 1, '2026/12/14', 1, 2, 20, 0, 'B'), (1, 11, 2, '2026/12/14', 3, 1, 200, 0, 'B'),
 (1, 12, 1, '2026/12/14', 1, 1, 25, 0, 'B'), (1, 13, 1, '2026/12/14', 2, 2, 50, 0, 'O'),
 (1, 16, 1, '2026/12/14', 1, 1, 20, 0, 'Q');
INSERT INTO POS_Item_Deviation VALUES (1, 11, 2, '2026/12/14', 3, 'Chef Special');
INSERT INTO POS_REC_TRN VALUES (8, '2026/12/14', 1, 300);
INSERT INTO POS_CARD_TRN VALUES ('New', 500, 0), ('Rec', 200, 0), ('Ref', 0, 50);

-- Bills 1 and 3 are sold, 2 is cancelled; bill 4 has a NULL tax.
INSERT INTO POS_BILL_TRN_DATA (Property_ID, POSID, Bill_No, DT, Time, Tbl, Pax, UID, STW, Sub_Total, Disc, Taxable, NonTaxable, Tax1, Tax2, Tax3, Tax4, Total, Remark, STS) VALUES
 (3, 1, 1, '2026/11/01', '2026/11/01 12:30:00', '5', 2, 'anil', 'ravi', 1000, 100, 900, 0, 22.5, 22.5, 0, 0, 945, 'birthday', 'P'),
 (3, 1, 2, '2026/11/01', '2026/11/01 13:00:00', '6', 1, 'anil', 'ravi', 200, 0, 200, 0, 0, 0, 0, 0, 200, 'wrong table', 'C'),
 (3, 1, 3, '2026/11/02', '2026/11/02 20:00:00', '5', 0, 'sita', 'ravi', 400, 0, 400, 0, 10, 10, 0, 0, 420, '', 'P'),
 (3, 1, 4, '2026/11/05', '2026/11/05 20:00:00', '5', 1, 'sita', 'ravi', 100, 0, 100, 0, 5, 5, 0, NULL, 110, '', 'P');
INSERT INTO POS_TAX_TRN_DATA VALUES (1, '2026/11/01', 1, 900, 22.5), (1, '2026/11/01', 2, 900, 22.5), (3, '2026/11/02', 1, 400, 10), (3, '2026/11/02', 2, 400, 10);
INSERT INTO POS_REC_TRN_DATA VALUES (1, '2026/11/01', 1, 945), (3, '2026/11/02', 2, 420);
INSERT INTO POS_ORDER_TRN_DATA (Property_ID, POSID, Order_No, DT, Time, Tbl, Pax, UID, STW, Bill_No, Total, Comp_Guest, Remark, STS) VALUES
 (3, 1, 1, '2026/11/01', '2026/11/01 12:00:00', '5', 2, 'anil', 'ravi', 1, 220, '', 'extra tea', 'B'),
 (3, 1, 2, '2026/11/01', '2026/11/01 12:10:00', '5', 2, 'anil', 'ravi', 1, 100, '', '', 'B'),
 (3, 1, 3, '2026/11/02', '2026/11/02 19:30:00', '5', 0, 'sita', 'ravi', 3, 400, '', '', 'B'),
 (3, 1, 4, '2026/11/02', '2026/11/02 19:40:00', '6', 1, 'sita', 'ravi', NULL, 25, 'GM', '', 'Q'),
 (3, 2, 5, '2026/11/02', '2026/11/02 19:50:00', '7', 1, 'sita', 'ravi', NULL, 52.5, '', 'guest left', 'C');
INSERT INTO POS_ITEM_TRN_DATA (POSID, Order_No, S_No, DT, ItemID, Item_Qty, Item_Rate, Item_Disc, STS) VALUES
 (1, 1, 1, '2026/11/01', 1, 2, 20, 0, 'B'), (1, 1, 2, '2026/11/01', 1, 1, 20, 0, 'B'), (1, 1, 3, '2026/11/01', 3, 1, 160, 0, 'B'),
 (1, 2, 1, '2026/11/01', 2, 2, 50, 100, 'B'),
 (1, 3, 1, '2026/11/02', 1, 4, 20, 0, 'B'), (1, 3, 2, '2026/11/02', 3, 2, 160, 0, 'B'),
 (1, 4, 1, '2026/11/02', 1, 1, 20, 0, 'Q'),
 (2, 5, 1, '2026/11/02', 2, 1, 50, 0, 'C');
INSERT INTO POS_Item_Deviation VALUES (1, 1, 3, '2026/11/01', 3, 'Pasta'), (1, 3, 2, '2026/11/02', 3, 'Risotto');

-- Order 1 was modified before billing, and bill 1 (with its order 2) after.
INSERT INTO POS_ORDER_TRN_MOD VALUES (3, 1, 1, 1, '2026/11/01', '2026/11/01 12:05:00', 'anil', NULL), (3, 1, 2, 1, '2026/11/01', '2026/11/01 12:15:00', 'anil', 1);
INSERT INTO POS_ITEM_TRN_MOD VALUES (1, 1, 1, '2026/11/01', 1, 2, 20, 0), (1, 1, 1, '2026/11/01', 3, 1, 120, 0), (1, 2, 1, '2026/11/01', 2, 1, 50, 0);
INSERT INTO POS_BILL_TRN_MOD VALUES (3, 1, 1, 1, '2026/11/01', '2026/11/01 12:30:00', 'anil', 'mgr', '2026/11/01 13:00:00', 900);
INSERT INTO POS_Transaction_Log VALUES ('2026/11/01 20:15:00', 'REPRINT', '1', 'anil', '127.0.0.1');

-- Front office, business date 2026/11/02: rooms 101-104 of type Deluxe, 103 blocked, 101 checked in, 102 checked out;
-- rooms 201-202 of type Suite, neither occupied nor vacant, 201 blocked on 2026/11/01 only. Bill 602 has no check-in.
INSERT INTO FO_Config VALUES ('2026/11/02');
INSERT INTO FO_Room_Type_Mst VALUES (1, 'Deluxe', 'A'), (2, 'Old Wing', 'I'), (3, 'Suite', 'A');
INSERT INTO FO_Room_Mst VALUES ('101', 1, 'O'), ('102', 1, 'V'), ('103', 1, 'V'), ('104', 1, 'D'), ('201', 3, 'D'), ('202', 3, 'D');
INSERT INTO FO_Block_Room VALUES ('103', '2026/11/02', '2026/11/03'), ('201', '2026/11/01', '2026/11/01');
INSERT INTO POS_Guest VALUES (1, 'Asha Rao', 'F'), (2, 'Vikram', 'F');
INSERT INTO FO_Company_Master VALUES (1, 'Acme Ltd', '29ABC');
INSERT INTO FO_Reservation VALUES (1, '2026/10/20', 1, 1, '2026/11/02', '2026/11/04', 'A'), (2, '2026/10/21', 2, NULL, '2026/11/01', '2026/11/02', 'A');
INSERT INTO FO_Reservation_Detail VALUES (1, '2026/10/20', 1, 2, 2, 3000), (2, '2026/10/21', 1, 1, 1, 2500);
INSERT INTO FO_Checkin VALUES (3, 1, '2026/11/02 14:00:00', 2, NULL, NULL, 'I'), (3, 2, '2026/10/30 14:00:00', 1, 1, 601, 'O');
INSERT INTO FO_Checkin_Detail VALUES (3, 1, 1, 1, '101', '2026/11/02', '2026/11/04', NULL, 'I'), (3, 2, 1, 2, '102', '2026/10/30', '2026/11/02', '2026/11/02', 'O');
INSERT INTO FO_Bill_Mst VALUES (601, '2026/11/02', 2, 5600, 300, 300, 0, 0, 6200, 'A'), (602, '2026/11/03', 9, 1000, 50, 50, 0, 0, 1100, 'A');
INSERT INTO FO_REC_TRN VALUES ('2026/10/25', 1, NULL, 1000, 'A'), ('2026/11/02', NULL, 2, 2000, 'A'), ('2026/11/02', NULL, 2, 500, 'C');
INSERT INTO FO_BILL_TRN VALUES ('2026/11/01', 'R1', 'RENT', '101', 2000, 10, 90, 90, 0, 0, 'fd1', 'room rent', 'A'), ('2026/11/01', 'R2', 'RENT', '102', 2000, 0, 0, 0, 0, 0, 'fd1', 'void', 'C');
INSERT INTO FO_TRANSACTION_HEAD_MST VALUES ('RENT', 'Room Rent');
