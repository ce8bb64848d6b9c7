-- The sample template's form: where its tables and fields stand on its one sheet, its labels,
-- number styles, formulas, conditional format and validation (the WebContent that the project
-- reads), the code list of its dropdown field and its auto number; Title must be filled. The
-- example loads it after sample.sql.
--   A1 Title  B1 [Title]      A5 Double  B5 =B2*2
--   A2 Amount B2 [Amount]     A6 Item    B6 Qty
--   A3 Day    B3 [Day]        A7:A9 [Item] (a dropdown)  B7:B9 [Qty]
--   A4 No     B4 [No]         A10 Total  B10 =SUM(B7:B9)
--   A11:E11 Plans by month (one merged cell)
--   A12 Month B12:D12 [Month] and A13 Plan B13:D13 [Plan]: a table that repeats by column
--   E12 Sum   E13 =SUM(B13:D13)
-- Amount over 100 takes style 2 (red text); Amount must be a number from 0 to 1000; No gets the
-- template's next number when a case is saved.
insert into rtf (id, rttId, name, baseType) values (14, 1, 'No', 2);
insert into rtt (id, rtId, name, style, sheetId, refName, r1, c1, r2, c2, eh) values (3, '1', 'Months', 3, 1, 'sample_months', 12, 2, 13, 4, 1);
insert into rtf (id, rttId, name, baseType, r1, c1, r2, c2) values (31, 3, 'Month', 2, 12, 2, 12, 4), (32, 3, 'Plan', 1, 13, 2, 13, 4);
insert into Rt_FillProp (RtId, TId, fldIdsHasAutoIdBeforeSave) values ('1', 0, '14');
update rtf set r1 = 4, c1 = 2, r2 = 4, c2 = 2 where id = 14;
update rtt set r1 = 1, c1 = 2, r2 = 4, c2 = 2 where id = 1;
update rtt set r1 = 7, c1 = 1, r2 = 9, c2 = 2, ev = 1 where id = 2;
update rtf set r1 = 1, c1 = 2, r2 = 1, c2 = 2, mustFill = 1 where id = 11;
update rtf set r1 = 2, c1 = 2, r2 = 2, c2 = 2 where id = 12;
update rtf set r1 = 3, c1 = 2, r2 = 3, c2 = 2 where id = 13;
update rtf set r1 = 7, c1 = 1, r2 = 9, c2 = 1, stdId = 1 where id = 21;
update rtf set r1 = 7, c1 = 2, r2 = 9, c2 = 2 where id = 22;
insert into std (id, name, stdType) values (1, 'Fruit', 2);
insert into std_v (stdId, v, ord) values (1, 'apple', 1), (1, 'pear', 2), (1, 'plum', 3);
update rt set cssXml = '<WebContent ver="1.1">'
    || '<bk><sh i="1" n="Sheet1" r1="1" c1="1" rn="13" cn="5"><att><standard header="1" gridline="1" width="60" height="18" fontname="Arial" fontsize="10"/><rows/><cols/></att></sh></bk>'
    || '<cs><cssh i="1">'
    || '<c r1="1" c1="1"><val v="Title">Title</val></c><c r1="2" c1="1"><val v="Amount">Amount</val></c><c r1="3" c1="1"><val v="Day">Day</val></c><c r1="4" c1="1"><val v="No">No</val></c>'
    || '<c r1="5" c1="1"><val v="Double">Double</val></c><c r1="5" c1="2" fs="1"/><c r1="6" c1="1"><val v="Item">Item</val></c><c r1="6" c1="2"><val v="Qty">Qty</val></c><c r1="10" c1="1"><val v="Total">Total</val></c><c r1="10" c1="2" fs="1"/><c r1="11" c1="1" c2="5"><val v="Plans by month">Plans by month</val></c><c r1="12" c1="1"><val v="Month">Month</val></c><c r1="13" c1="1"><val v="Plan">Plan</val></c>'
    || '<c r1="12" c1="5"><val v="Sum">Sum</val></c><c r1="13" c1="5" fs="1"/>'
    || '</cssh></cs>'
    || '<css><xl id="1"/><xl id="2" color="#FF0000"/></css><options/>'
    || '<sts><st id="1" flds="12" t="1" nf="#,##0.00" nfl="#,##0.00"/><st id="2" flds="13" t="3" s="d4" nf="yyyy-mm-dd" nfl="yyyy-mm-dd"/></sts>'
    || '<fs><fm t="0"><txt>=B2*2</txt><txt1>=B2*2</txt1><rcs><rc sh="1" r1="5" c1="2"><pc i="1" sh="1" r1="2" c1="2" r2="2" c2="2"/></rc></rcs><pas><pa r1="2" c1="2" r2="2" c2="2"/></pas></fm>'
    || '<fm t="0"><txt>=SUM(B7:B9)</txt><txt1>=SUM(B7:B9)</txt1><rcs><rc sh="1" r1="10" c1="2"><pc i="1" sh="1" r1="7" c1="2" r2="9" c2="2"/></rc></rcs><pas><pa r1="7" c1="2" r2="9" c2="2"/></pas></fm>'
    || '<fm t="0"><txt>=SUM(B13:D13)</txt><txt1>=SUM(B13:D13)</txt1><rcs><rc sh="1" r1="13" c1="5"><pc i="1" sh="1" r1="13" c1="2" r2="13" c2="4"/></rc></rcs><pas><pa r1="13" c1="2" r2="13" c2="4"/></pas></fm></fs>'
    || '<fcsall><fcs><rng sh="1" r1="2" c1="2" xl="1"/><fc i="1" type="1" op="5" xl="2"><fm i="1" txt="100"/></fc></fcs></fcsall>'
    || '<dvsall><dvs><rng sh="1" r1="2" c1="2"/><dv t="2" op="1" as="1" et="Amount" em="Amount must be from 0 to 1000." se="1">'
    || '<fm t="1"><txt>0</txt><txt1>0</txt1><rcs><rc sh="1" r1="2" c1="2"/></rcs></fm><fm t="2"><txt>1000</txt><txt1>1000</txt1><rcs><rc sh="1" r1="2" c1="2"/></rcs></fm></dv></dvs></dvsall>'
    || '</WebContent>'
    where id = '1';
