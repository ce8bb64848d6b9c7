-- The sample template's rules and the server's data tables they read and write (the specs'
-- form: stubs/ESCore3/RuleObjs.cs). The example loads it after sample_form.sql.
-- Orders of customers: a user's pick from the menu of rules fills a case's Items with those of
-- the customer that its Title names.
create table sample_orders (Customer text, Item text, Qty float);
insert into sample_orders values ('Ann', 'apple', 3), ('Ann', 'pear', 5), ('Bob', 'plum', 2);
-- Customers: saving a case sets the Total of the customer that its Title names to its Amount.
create table sample_customers (Name text, Total float);
insert into sample_customers values ('Ann', 0), ('Bob', 0);
-- Mails to send: saving a case adds one of its Title and Amount.
create table sample_mail (Subject text, Amount float);
insert into rules (id, rtId, kind, name, ruleType, op, spec) values
    ('1', '1', 'qry', 'Orders of the customer', 0, '128',
     '<select table="sample_orders"><where col="Customer" f="11"/><col name="Item" f="21"/><col name="Qty" f="22"/></select>'),
    ('2', '1', 'upd', 'Total of the customer', 0, '16,32',
     '<update table="sample_customers"><where col="Name" f="11"/><col name="Total" f="12"/></update>'),
    ('3', '1', 'ins', 'Mail of the case', 1, '16,32',
     '<insert table="sample_mail"><col name="Subject" f="11"/><col name="Amount" f="12"/></insert>');
-- A change to Title runs the query rule.
update rtf set rules = '1' where id = 11;
