-- Stands in for the database of the maker's server: what the code reads from the server, in
-- plain SQLite. DBHelper makes each new server database from this file.

-- Templates: the template's css and template XML, and its properties.
create table rt (id text primary key, name text, cssXml text, tpXml text, props text);

-- A template's data tables and their fields.
-- A table's rows are kept in the server table refName; its style is a CESEnum_TabStyle value.
create table rtt (id integer primary key, rtId text not null references rt(id), name text, style integer,
    sheetId integer not null default 1, refName text);
create table rtf (id integer primary key, rttId integer not null references rtt(id), name text, alias text, baseType integer,
    isPk integer not null default 0, headMark integer not null default 0, l integer not null default 0);

-- The fields of each template, with the table they are in.
create view es_v_rtfs as
    select rtt.rtId as rtid, rtt.id as rttid, rtf.id as rtfid, rtf.name as name, rtf.baseType as basetype
    from rtt join rtf on rtf.rttId = rtt.id;

-- Cases (filled templates) and the work items on them.
create table rc (id text primary key, rtId text not null references rt(id), userId integer, createTime datetime);
create table wi (id text primary key, rcId text not null references rc(id), userId integer, state integer);

create table users (id integer primary key, name text not null, pw text);

-- The instant messages the server receives.
create table msg (id integer primary key autoincrement, xml text, rcvTime datetime);
