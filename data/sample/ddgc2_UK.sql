-- The region-info database of the UK (ddgc2_UK.gbd), read beside ddgc_UK.gbd when the container
-- also has the engine's string B-tree ddgc_stringbtree_UK: the same regions and metadata as
-- ddgc_UK.sql. searchname: the name as StringUtil.Normalize gives it (lower case), as this
-- database is searched. clusters: the inner trees of the string B-tree holding each region's streets.
CREATE TABLE metadata (name TEXT PRIMARY KEY, value TEXT);
INSERT INTO metadata VALUES ('Region Levels', '2'), ('Revision', '3'), ('Postcode Style', 'Two Part'),
    ('Postcode Regex', '(?<prefix>[A-Z]{1,2}[0-9][0-9A-Z]?) ?(?<suffix>[0-9][A-Z]{2})?');

CREATE TABLE regioninfo (regionid INTEGER PRIMARY KEY, parentid INTEGER, name TEXT, level INTEGER, searchname TEXT);
INSERT INTO regioninfo VALUES
    (1, -1, 'West Yorkshire', 1, 'west yorkshire'),
    (2, -1, 'Greater London', 1, 'greater london'),
    (11, 1, 'Leeds', 0, 'leeds'),
    (12, 1, 'Bradford', 0, 'bradford'),
    (21, 2, 'London', 0, 'london');
CREATE INDEX regioninfo_searchname ON regioninfo (searchname);

-- One inner tree per city; a county's streets are those of its cities.
CREATE TABLE clusters (clusterid INTEGER, regionid INTEGER);
INSERT INTO clusters VALUES (11, 11), (12, 12), (21, 21), (11, 1), (12, 1), (21, 2);
CREATE INDEX clusters_regionid ON clusters (regionid);
