-- The sample template's fields that a change sets going, and those of its own kinds; the example
-- and the tests load it after sample_form.sql.
--   C2 [Code]   the code of Title and Amount, made again when Amount changes (a 2D barcode
--               standard, Label, parted by ';')
--   D2 [Scan]   a 2D barcode of that standard decoded into Title and Amount as it is entered
--   C3 [Ref]    the template's next auto number when Day changes
--   D3 [Site]   a link
--   C4 [Finger] a fingerprint
insert into std (id, name, stdType, splitChars) values (3, 'Label', 6, ';');
insert into rtf (id, rttId, name, baseType, r1, c1, r2, c2, stdId, useType2d, barcodeMia, binds) values
    (16, 1, 'Code', 2, 2, 3, 2, 3, 3, 2, 0, '11,12'),
    (17, 1, 'Scan', 2, 2, 4, 2, 4, 3, 1, 1, '11,12');
insert into rtf (id, rttId, name, baseType, r1, c1, r2, c2, isUrl, fingerPrint) values
    (18, 1, 'Ref', 2, 3, 3, 3, 3, 0, 0),
    (19, 1, 'Site', 2, 3, 4, 3, 4, 1, 0),
    (20, 1, 'Finger', 2, 4, 3, 4, 3, 0, 1);
update rtf set triggerEncode = 'T1.F16' where id = 12;
update rtf set triggerAutoId = 'T1.F18' where id = 13;
