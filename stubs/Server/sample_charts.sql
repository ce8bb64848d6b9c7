-- The sample template's charts, added to its form (loaded after sample_form.sql): a column chart
-- and a pie chart of the detail rows' Qty (B7:B9) by Item (A7:A9), the series named by B6.
--   column: 300 x 150 pt (400 x 200 px), green columns with value labels, a title, y grid lines
--   pie:    225 x 150 pt (300 x 200 px), category and percent labels, a title, a legend at right
update rt set cssXml = replace(cssXml, '</WebContent>', '<charts>'
    || '<chart sheet="1" ChartType="51" width="300" height="150" left="150" top="0">'
    || '<datasource><series><caption type="0" sheet="1" r1="6" c1="2"/>'
    || '<catagory><item type="0" sheet="1" r1="7" c1="1" r2="9" c2="1"/></catagory>'
    || '<values><item type="0" sheet="1" r1="7" c1="2" r2="9" c2="2"/></values>'
    || '<dataLabel ifHas="1" ShowValue="1"/><Border Color="#2E8B57"/></series></datasource>'
    || '<chartOption><title caption="Qty by item"/><legend ifHas="0"/>'
    || '<axes type="x"/><axes type="y" HasMajorGridlines="1"/></chartOption></chart>'
    || '<chart sheet="1" ChartType="5" width="225" height="150" left="150" top="160">'
    || '<datasource><series><caption type="0" sheet="1" r1="6" c1="2"/>'
    || '<catagory><item type="0" sheet="1" r1="7" c1="1" r2="9" c2="1"/></catagory>'
    || '<values><item type="0" sheet="1" r1="7" c1="2" r2="9" c2="2"/></values>'
    || '<dataLabel ifHas="1" ShowCategoryName="1" ShowPercentage="1" Separator=", "/></series></datasource>'
    || '<chartOption><title caption="Share of qty"/><legend ifHas="1" position="4"/></chartOption></chart>'
    || '</charts></WebContent>')
    where id = '1';
