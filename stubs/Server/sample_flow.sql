-- The sample template's signature field and its two-step flow; the example and the tests load it
-- after sample_form.sql.
--   C1 Signer  D1 [Signer] (signed by code list 2, a signature, which protects Title and
--                           Amount; in the main table, which so spans B1:D4)
-- The flow: Fill, then Approve, from which a work item may be sent back; each step has its fill
-- properties, and a case at Fill gets its auto number (No) as a case without a flow does.
insert into std (id, name, stdType) values (2, 'Sign', 7);
insert into rtf (id, rttId, name, baseType, r1, c1, r2, c2, stdId, binds) values (15, 1, 'Signer', 2, 1, 4, 1, 4, 2, '11,12');
update rtt set c2 = 4 where id = 1;
update rt set cssXml = replace(replace(cssXml, ' cn="2"', ' cn="4"'), '<cssh i="1">', '<cssh i="1"><c r1="1" c1="3"><val v="Signer">Signer</val></c>')
    where id = '1';
insert into wft (id, rtId, name, step, canReturn) values (1, '1', 'Fill', 1, 0), (2, '1', 'Approve', 2, 1);
insert into Rt_FillProp (RtId, TId, fldIdsHasAutoIdBeforeSave) values ('1', 1, '14'), ('1', 2, '');
