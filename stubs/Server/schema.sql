-- Stands in for the database of the maker's server: what the code reads from the server, in
-- plain SQLite. DBHelper makes each new server database from this file.

-- Templates: the template's css and template XML, and its properties.
create table rt (id text primary key, name text, cssXml text, tpXml text, props text, printProp text, designerIds text);

-- A template's data tables and their fields.
-- A table's rows are kept in the server table refName; its style is a CESEnum_TabStyle value.
-- r1, c1, r2 and c2 give the cells of a table and of each field (one record's cells; a field of a
-- repeating table spans its initial records); ev and eh tell whether the table grows down or
-- right. A field's stdId names its code list (std); mustFill tells that it must be filled.
-- What a change to a field sets going: rules, the ids of the rules it runs; triggerAutoId and
-- triggerEncode, the fields ("T<table id>.F<field id>", comma-separated) that then get the next
-- auto number or their code. isUrl and fingerPrint mark a field that holds a link or takes a
-- fingerprint. Of a field whose standard is a 2D barcode or a signature: useType2d, the barcode
-- decoded into its bound fields (1) or made of them (2); barcodeMia, decoded as it is entered;
-- binds, the ids of the fields it fills or protects (comma-separated, in order).
create table rtt (id integer primary key, rtId text not null references rt(id), name text, style integer,
    sheetId integer not null default 1, refName text, r1 integer, c1 integer, r2 integer, c2 integer,
    ev integer not null default 0, eh integer not null default 0);
create table rtf (id integer primary key, rttId integer not null references rtt(id), name text, alias text, baseType integer,
    isPk integer not null default 0, headMark integer not null default 0, l integer not null default 0,
    r1 integer, c1 integer, r2 integer, c2 integer, stdId integer not null default 0, mustFill integer not null default 0,
    rules text not null default '', triggerAutoId text not null default '', triggerEncode text not null default '',
    isUrl integer not null default 0, fingerPrint integer not null default 0, useType2d integer not null default 0,
    barcodeMia integer not null default 0, binds text not null default '');

-- A template's fill properties for each flow step (TId, 0 without a flow); fldIdsHasAutoIdBeforeSave
-- lists the fields that get the next auto number when a case is saved.
create table Rt_FillProp (RtId text not null references rt(id), fldsHasAuth text not null default '',
    fldsHasAutoIdBefsave text not null default '', IndexSpec text not null default '',
    fldIdsHasAutoIdBeforeSave text not null default '', TId integer not null default 0);
-- The last auto number given for each field of a template.
create table autoid (rtId text not null, rtfId integer not null, maxId integer not null, primary key (rtId, rtfId));

-- Code lists (the options of dropdown fields); splitChars parts the values in a 2D barcode.
create table std (id integer primary key, name text, stdType integer, splitChars text not null default ',');
create table std_v (stdId integer not null references std(id), v text, ord integer);

-- The fields of each template, with the table they are in.
create view es_v_rtfs as
    select rtt.rtId as rtid, rtt.id as rttid, rtf.id as rtfid, rtf.name as name, rtf.baseType as basetype
    from rtt join rtf on rtf.rttId = rtt.id;

-- Cases (filled templates) and the work items on them.
-- Cases; lockSes is the session that has checked the case out, saved is 0 until its first save.
create table rc (id text primary key, rtId text not null references rt(id), userId integer, createTime datetime,
    saved integer not null default 0, lockSes text);
-- A template's flow steps, and the work items of its cases (state 0 open, 1 done); nextWiId is the
-- item made when the item was dealt with: at the next step, or at the step before when sent back.
create table wft (id integer primary key, rtId text not null references rt(id), name text, step integer,
    canReturn integer not null default 0, noTempSave integer not null default 0, saveCaption text not null default '',
    prtEnabled integer not null default 1, prtReadEnabled integer not null default 1);
create table wi (id text primary key, rcId text not null references rc(id), wftId integer, userId integer, state integer,
    nextWiId text);

-- A template's rules: kind qry (query), upd (update) or ins (insert); op lists CESEnum_RuleOp values.
create table rules (id text primary key, rtId text not null references rt(id), kind text not null, name text,
    ruleType integer, op text not null default '', spec text not null default '', wftId integer not null default 0);
-- spec is the rule's XML (its form: ESCore3/RuleObjs.cs); an insert rule's ruleType is a CESEnum_cRuleInsType value (1 a mail).

-- The signatures of cases: a signed field, the signature used and the content it protects.
create table sign_rc (rcId text not null, rtId text, rttId integer, rtfId integer not null, signId integer,
    bindRtfIds text, protectContent text, primary key (rcId, rtfId));

-- The files of cases: the case's own file (type 0, numbered by the case), its pictures (1) and
-- linked files (2) by their number; content is the file's bytes in base64.
create table rc_file (no text not null, type integer not null, rcId text, rtId text, name text, content text, primary key (no, type));

create table users (id integer primary key, name text not null, pw text);

-- The instant messages the server receives.
create table msg (id integer primary key autoincrement, xml text, rcvTime datetime);
