-- The sample template of the stand-in server: one sheet, a main table (a text, a number and a
-- date field) and a detail table that repeats by row (two fields). The example loads it into
-- the server database when it is not there.
insert into rt (id, name) values ('1', 'Sample');
insert into rtt (id, rtId, name, style, sheetId, refName) values (1, '1', 'Main', 1, 1, 'sample_main');
insert into rtt (id, rtId, name, style, sheetId, refName) values (2, '1', 'Items', 2, 1, 'sample_items');
insert into rtf (id, rttId, name, baseType) values (11, 1, 'Title', 2);
insert into rtf (id, rttId, name, baseType) values (12, 1, 'Amount', 1);
insert into rtf (id, rttId, name, baseType) values (13, 1, 'Day', 3);
insert into rtf (id, rttId, name, baseType) values (21, 2, 'Item', 2);
insert into rtf (id, rttId, name, baseType) values (22, 2, 'Qty', 1);
