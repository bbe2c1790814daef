-- The normalization profile (normalization_profile.gbd), schema of NormalizationProfileSchema.Create.
CREATE TABLE settings (country TEXT, name TEXT NOT NULL, value TEXT NOT NULL);
CREATE TABLE substitutes (id INTEGER PRIMARY KEY, country TEXT, type TEXT NOT NULL, position TEXT NOT NULL DEFAULT 'WholeWord', substitute TEXT NOT NULL, unidirectional INTEGER NOT NULL DEFAULT 0, component_position TEXT NOT NULL DEFAULT 'Whole', kind TEXT, region_mask INTEGER NOT NULL DEFAULT 65535, language TEXT);
CREATE TABLE substitute_values (substitute_id INTEGER NOT NULL REFERENCES substitutes(id), value TEXT NOT NULL, component INTEGER NOT NULL DEFAULT 0);
CREATE TABLE unit_words (country TEXT, word TEXT NOT NULL, unit_type TEXT NOT NULL);
CREATE TABLE exclusion_regexes (country TEXT, pattern TEXT NOT NULL, word_musts INTEGER NOT NULL DEFAULT 0, token_musts INTEGER NOT NULL DEFAULT 0);

INSERT INTO settings VALUES
    ('UK', 'address_format', 'HouseNumberBeforeStreet, TypeAfter'),
    ('UK', 'postcode_regex', '^(?<prefix>[A-Z]{1,2}[0-9][0-9A-Z]?) ?(?<suffix>[0-9][A-Z]{2})?$');

INSERT INTO substitutes (id, country, type, substitute) VALUES
    (1, 'UK', 'PostRoadType', 'road'),
    (2, 'UK', 'PostRoadType', 'street'),
    (3, 'UK', 'PostRoadType', 'avenue'),
    (4, 'UK', 'PostRoadType', 'lane');
INSERT INTO substitute_values (substitute_id, value) VALUES (1, 'rd'), (2, 'st'), (3, 'ave'), (4, 'ln');
