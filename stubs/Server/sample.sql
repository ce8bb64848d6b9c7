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
-- Imports update the main table's rows by their title.
update rtf set isPk = 1 where id = 11;
-- The server tables that hold the sample tables' rows, those of the fields and the table that
-- sample_form.sql, sample_flow.sql and sample_fields.sql add among them (No, Signer, Code to
-- Finger, sample_months): the case the row is in (rcId; none yet for an imported row), its row
-- number in the case (rn), a column for each field and its row number in the import that wrote it. ExcelServerRcId is the platform's
-- own name for the case column.
create table sample_main (rcId text, rn integer, Title text, Amount float, Day datetime, No text, Signer text,
    Code text, Scan text, Ref text, Site text, Finger text, ExcelServerRn integer,
    ExcelServerRcId text generated always as (rcId));
create table sample_items (rcId text, rn integer, Item text, Qty float, ExcelServerRn integer);
create table sample_months (rcId text, rn integer, Month text, Plan float, ExcelServerRn integer);
