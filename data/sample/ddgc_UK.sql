-- The drill-down region database of the UK (ddgc_UK.gbd), schema of DrillDownGeocoderSchema.
-- Two region levels: 0 the city, 1 the county. searchname: the name upper-cased, as ReadRegions
-- searches this database. Streets are the engine's (looked up by fake zip).
CREATE TABLE metadata (name TEXT PRIMARY KEY, value TEXT);
INSERT INTO metadata VALUES ('Region Levels', '2'), ('Revision', '3'), ('Postcode Style', 'Two Part'),
    ('Postcode Regex', '(?<prefix>[A-Z]{1,2}[0-9][0-9A-Z]?) ?(?<suffix>[0-9][A-Z]{2})?');

CREATE TABLE regioninfo (regionid INTEGER PRIMARY KEY, parentid INTEGER, name TEXT, level INTEGER, searchname TEXT, displayname TEXT);
INSERT INTO regioninfo VALUES
    (1, -1, 'West Yorkshire', 1, 'WEST YORKSHIRE', 'West Yorkshire'),
    (2, -1, 'Greater London', 1, 'GREATER LONDON', 'Greater London'),
    (11, 1, 'Leeds', 0, 'LEEDS', 'Leeds'),
    (12, 1, 'Bradford', 0, 'BRADFORD', 'Bradford'),
    (21, 2, 'London', 0, 'LONDON', 'London');
CREATE INDEX regioninfo_searchname ON regioninfo (searchname);

-- Corners packed as LatLon: latitude in micro-degrees in the high 32 bits, longitude in the low 32.
CREATE TABLE regionlocation (regionid INTEGER, minpoint INTEGER, maxpoint INTEGER);
CREATE TEMP TABLE box (regionid INTEGER, minlat REAL, minlon REAL, maxlat REAL, maxlon REAL);
INSERT INTO box VALUES
    (1, 53.52, -2.17, 53.96, -1.20),
    (2, 51.28, -0.51, 51.69, 0.33),
    (11, 53.70, -1.80, 53.95, -1.29),
    (12, 53.72, -2.06, 53.96, -1.72),
    (21, 51.28, -0.51, 51.69, 0.33);
INSERT INTO regionlocation SELECT regionid,
    (CAST(round(minlat * 1000000) AS INTEGER) << 32) | (CAST(round(minlon * 1000000) AS INTEGER) & 4294967295),
    (CAST(round(maxlat * 1000000) AS INTEGER) << 32) | (CAST(round(maxlon * 1000000) AS INTEGER) & 4294967295)
    FROM box;

-- One row per city with its county (region0 the city, region1 the county).
CREATE TABLE regionlevelinfo (id INTEGER PRIMARY KEY, region0 INTEGER, region1 INTEGER);
INSERT INTO regionlevelinfo VALUES (1, 11, 1), (2, 12, 1), (3, 21, 2);

CREATE TABLE rlidtofakezip (fakezip INTEGER, rlid INTEGER);
INSERT INTO rlidtofakezip VALUES (1001, 1), (1002, 1), (1101, 2), (2001, 3), (2002, 3);
CREATE TABLE rlidnearbyfakezip (fakezip INTEGER, rlid INTEGER);
INSERT INTO rlidnearbyfakezip VALUES (1101, 1), (1001, 2), (1002, 2);
CREATE TABLE pctofakezip (prefix TEXT, fakezip INTEGER);
INSERT INTO pctofakezip VALUES ('LS1', 1001), ('LS6', 1002), ('BD1', 1101), ('SW1A', 2001), ('WC2N', 2002);
