/*
 * Answers region and street lookups for one country from a SQL database, in one of two modes
 * picked by whether a second region-info connection is supplied. With that connection, fixed SQL
 * over the regioninfo and clusters tables finds regions, and streets come from a string B-tree
 * search restricted to cluster ids. Without it, the constructor builds SQL from schema templates
 * for each level and each combination of bound ancestor levels, and stores the statements in
 * arrays indexed by level and bitmask. Lookups then pick a statement by level and mask, bind
 * ancestor ids, and hand it to ReadRegions, which binds the name and collects rows. The
 * constructor reads the level counts before any statement is prepared, because every statement
 * array is sized from them. Dispose releases the statements and ends the transaction that the
 * constructor opened.
 */
namespace App.Geocoding {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using Zennetia.GeoBase;
    using Zennetia.GeoBase.Database;
    using Zennetia.GeoBase.Indexes;
    using Zennetia.GeoBase.Exceptions;
    
    
    internal class DrillDownGeocoder : CountryIndex {
        
        /// <summary>
        /// Main database connection. Every statement created through Prepare lives on it, and it
        /// holds one transaction from the constructor until Dispose.
        /// </summary>
        private readonly Zennetia.GeoBase.Database.DBConnection connection;
        
        /// <summary>
        /// Optional second connection. When it is null, HasRegionInfoDatabase is false and every
        /// lookup uses the per-level statements built from the schema templates.
        /// </summary>
        private readonly Zennetia.GeoBase.Database.DBConnection regionInfoConnection;
        
        /// <summary>
        /// Cached answer to whether the regioninfo schema has a displayname column. It stays null
        /// until HasDisplayName first queries the schema.
        /// </summary>
        private System.Nullable<bool> hasDisplayName;
        
        /// <summary>
        /// Fake zip id arrays keyed by region id, created with capacity 100. Only GetFakeZipIds
        /// reads and fills it.
        /// </summary>
        private readonly BoundedCache<int, uint[]> fakeZipCache;
        
        /// <summary>
        /// StreetRowCollector reports TooManyResults once the candidate count reaches this value.
        /// </summary>
        private const int MaxStreetResults = 100;
        
        /// <summary>
        /// Bound by "rid" in GetBoundingBoxes. Each row holds two packed coordinates.
        /// </summary>
        private readonly Zennetia.GeoBase.Database.PreparedStatement regionLocationQuery;
        
        /// <summary>
        /// Used by GetParentRegion to load the parent's row when the schema has no displayname
        /// column.
        /// </summary>
        private readonly Zennetia.GeoBase.Database.PreparedStatement regionInfoByIdQuery;
        
        /// <summary>
        /// Prepared only when HasDisplayName is true. Otherwise it stays null and GetParentRegion
        /// uses regionInfoByIdQuery instead.
        /// </summary>
        private readonly Zennetia.GeoBase.Database.PreparedStatement regionInfoByIdWithDisplayNameQuery;
        
        /// <summary>
        /// One statement per level, built in the constructor from SelectIDFromRegionLevelInfo.
        /// </summary>
        private readonly Zennetia.GeoBase.Database.PreparedStatement[] idFromRegionLevelQueries;
        
        /// <summary>
        /// One statement per level. The SQL comes from the displayname template when the schema has
        /// that column.
        /// </summary>
        private readonly Zennetia.GeoBase.Database.PreparedStatement[] regionInfoFromLevelQueries;
        
        /// <summary>
        /// Holds one statement per level when levelCount is above 1, and a single statement
        /// otherwise.
        /// </summary>
        private readonly Zennetia.GeoBase.Database.PreparedStatement[] regionLevelInfoQueries;
        
        /// <summary>
        /// Outer index is LevelAt(i). The inner array has 2^i entries, one per mask of bound
        /// ancestor levels. These statements prefix-match the name and serve ElementKind.Compound.
        /// </summary>
        private Zennetia.GeoBase.Database.PreparedStatement[][] regionsAtLevelQueries;
        
        /// <summary>
        /// Indexed by region mask, then subregion level index, then subregion mask. These
        /// statements serve ElementKind.Compound for negative (subregion) levels.
        /// </summary>
        private Zennetia.GeoBase.Database.PreparedStatement[][][] subregionsAtLevelQueries;
        
        /// <summary>
        /// Same layout as regionsAtLevelQueries, built from the stringless template. FindRegions
        /// uses it for ElementKind.Extended, where ReadRegions binds no name.
        /// </summary>
        private Zennetia.GeoBase.Database.PreparedStatement[][] stringlessRegionsAtLevelQueries;
        
        /// <summary>
        /// Stringless counterpart of subregionsAtLevelQueries, used for ElementKind.Extended.
        /// </summary>
        private Zennetia.GeoBase.Database.PreparedStatement[][][] stringlessSubregionsAtLevelQueries;
        
        /// <summary>
        /// Same layout as regionsAtLevelQueries, built from the exact-match template. Used for
        /// ElementKind.Nested, where ReadRegions binds only rname.
        /// </summary>
        private Zennetia.GeoBase.Database.PreparedStatement[][] exactRegionsAtLevelQueries;
        
        /// <summary>
        /// Exact-match counterpart of subregionsAtLevelQueries, used for ElementKind.Nested.
        /// </summary>
        private Zennetia.GeoBase.Database.PreparedStatement[][][] exactSubregionsAtLevelQueries;
        
        /// <summary>
        /// Has levelCount - 1 entries indexed by level. The top level needs none, because
        /// GetParentRegion returns null for it first.
        /// </summary>
        private Zennetia.GeoBase.Database.PreparedStatement[] parentIdOfRegionQueries;
        
        /// <summary>
        /// Indexed by SubregionIndex. It stays null when the database has no subregion levels.
        /// </summary>
        private Zennetia.GeoBase.Database.PreparedStatement[] parentIdOfSubregionQueries;
        
        /// <summary>
        /// One statement per level, bound by "id" in GetFakeZipIds.
        /// </summary>
        private Zennetia.GeoBase.Database.PreparedStatement[] fakeZipFromRegionQueries;
        
        private Zennetia.GeoBase.Database.PreparedStatement[] neighbouringFakeZipFromRegionQueries;
        
        private Zennetia.GeoBase.Database.PreparedStatement[] fakeZipFromSubregionQueries;
        
        private Zennetia.GeoBase.Database.PreparedStatement[] neighbouringFakeZipFromSubregionQueries;
        
        /// <summary>
        /// The statements from here through regionPrefixCountQuery exist only when a region-info
        /// connection is supplied. They are prepared directly on that connection and are not
        /// tracked in preparedStatements.
        /// </summary>
        private readonly Zennetia.GeoBase.Database.PreparedStatement regionPrefixQuery;
        
        private readonly Zennetia.GeoBase.Database.PreparedStatement regionExactQuery;
        
        /// <summary>
        /// Read by StreetSearchContext.AddStreetsFor to collect the cluster ids of each searched
        /// region.
        /// </summary>
        protected readonly Zennetia.GeoBase.Database.PreparedStatement clusterIdsQuery;
        
        private readonly Zennetia.GeoBase.Database.PreparedStatement regionsAtLevelQuery;
        
        private readonly Zennetia.GeoBase.Database.PreparedStatement regionByIdQuery;
        
        private readonly Zennetia.GeoBase.Database.PreparedStatement regionPrefixCountQuery;
        
        /// <summary>
        /// Every statement made through Prepare is added here, so Dispose can release them
        /// together.
        /// </summary>
        private System.Collections.Generic.List<Zennetia.GeoBase.Database.PreparedStatement> preparedStatements = new System.Collections.Generic.List<Zennetia.GeoBase.Database.PreparedStatement>();
        
        /// <summary>
        /// Reads the metadata and builds every statement. The order matters: levelCount and
        /// subregionLevelCount must be read before HasDisplayName and the Prepare*Queries calls,
        /// because those size their arrays from the two counts. A missing "Region Levels" row
        /// throws DataProblemException. A revision other than RevisionString throws
        /// DatabaseVersionMismatchException.
        /// </summary>
        public DrillDownGeocoder(Zennetia.GeoBase.Database.DBConnection connection, Zennetia.GeoBase.Database.DBConnection regionInfoConnection, uint id, Zennetia.GeoBase.Country country) : 
                base(id, country) {
            this.connection = connection;
            this.regionInfoConnection = regionInfoConnection;
            this.fakeZipCache = new BoundedCache<int, uint[]>(100);
            // The metadata statement starts on the main connection. When a region-info connection
            // exists, it is replaced so that the metadata is read from that database instead.
            Zennetia.GeoBase.Database.PreparedStatement metadata = this.connection.Prepare(Zennetia.GeoBase.DrillDownGeocoderSchema.SelectData);
            if (this.HasRegionInfoDatabase) {
                // The range searchname >= rname and < rname2 gives a prefix match. ReadRegions
                // binds rname2 to StringUtil.LexicalIncrement of rname. The level clause admits
                // the requested level, plus any level at or below lessthanlevel, as bound by
                // BindLessThanLevel.
                this.regionPrefixCountQuery = this.regionInfoConnection.Prepare("select count(*) from regioninfo where (level = @level or level <= @lessthanlevel) and searchname >= @" +
                        "rname and searchname < @rname2");
                this.regionPrefixQuery = this.regionInfoConnection.Prepare("select regionid, level, name, parentid from regioninfo where (level = @level or level <= @l" +
                        "essthanlevel) and searchname >= @rname and searchname < @rname2");
                this.regionExactQuery = this.regionInfoConnection.Prepare("select regionid, level, name, parentid from regioninfo where (level = @level or level <= @l" +
                        "essthanlevel) and searchname = @rname");
                this.regionByIdQuery = this.regionInfoConnection.Prepare("select regionid, level, name, parentid from regioninfo where regionid = @id");
                this.regionsAtLevelQuery = this.regionInfoConnection.Prepare("select regionid, level, name, parentid from regioninfo where level = @level or level <= @less" +
                        "thanlevel");
                // Maps a region id to the cluster ids that the street B-tree search is filtered
                // by.
                this.clusterIdsQuery = this.regionInfoConnection.Prepare("select clusterid from clusters where regionid = @rid");
                metadata.Dispose();
                metadata = this.regionInfoConnection.Prepare(Zennetia.GeoBase.DrillDownGeocoderSchema.SelectData);
                // The region-info connection also gets an open transaction.
                this.regionInfoConnection.Execute("BEGIN TRANSACTION");
            }
            // Durability syncing is switched off. The transaction opened next stays open until
            // Dispose runs END TRANSACTION.
            this.connection.Execute("PRAGMA synchronous = OFF");
            this.connection.Execute("BEGIN TRANSACTION");
            // The one metadata statement is reused for each key. It is Reset before every rebind,
            // so each Read starts from the first row for the new key.
            metadata.Bind("name", "Region Levels");
            if ((metadata.Read() == false)) {
                throw new Zennetia.GeoBase.Exceptions.DataProblemException("Database does not contain all required metadata. Missing field: Region Levels");
            }
            // Region levels are numbered from 0 up to levelCount - 1. Subregion levels are
            // negative.
            this.levelCount = metadata.ReadInt(0);
            metadata.Reset();
            metadata.Bind(1, "Revision");
            metadata.Read();
            // On a mismatch the message reports both the expected revision string and the one
            // found.
            if ((metadata.ReadText(0) != Zennetia.GeoBase.DrillDownGeocoderSchema.RevisionString)) {
                throw new Zennetia.GeoBase.Exceptions.DatabaseVersionMismatchException(string.Format("The Drill-Down Geocoder schema is incompatible. Expected version {0}. Got version {1}", Zennetia.GeoBase.DrillDownGeocoderSchema.RevisionString, metadata.ReadText(0)));
            }
            metadata.Reset();
            metadata.Bind(1, "Postcode Style");
            metadata.Read();
            string postcodeStyle = metadata.ReadText(0);
            metadata.Reset();
            // "Subregion Levels" is optional. When it is absent the count is 0, which leaves the
            // subregion statement arrays empty. The stored value is text, and int.Parse throws
            // FormatException if it is not a number.
            metadata.Bind("name", "Subregion Levels");
            if ((metadata.Read() == false)) {
                this.subregionLevelCount = 0;
            }
            else {
                this.subregionLevelCount = int.Parse(metadata.ReadText(0));
            }
            metadata.Reset();
            if ((postcodeStyle == "Two Part")) {
                metadata.Reset();
                metadata.Bind(1, "Postcode Regex");
                metadata.Read();
            }
            // Disposed by hand because it was prepared directly on a connection rather than
            // through Prepare.
            metadata.Dispose();
            this.regionLocationQuery = this.Prepare(Zennetia.GeoBase.DrillDownGeocoderSchema.SelectRegionLocation);
            this.regionInfoByIdQuery = this.Prepare(Zennetia.GeoBase.DrillDownGeocoderSchema.SelectRegionInfoByID);
            if (this.HasDisplayName()) {
                this.regionInfoByIdWithDisplayNameQuery = this.Prepare(Zennetia.GeoBase.DrillDownGeocoderSchema.SelectRegionInfoByIDWithDisplayname);
            }
            this.idFromRegionLevelQueries = new Zennetia.GeoBase.Database.PreparedStatement[this.levelCount];
            this.regionInfoFromLevelQueries = new Zennetia.GeoBase.Database.PreparedStatement[this.levelCount];
            // With several levels, each statement gets three substitutions. For example,
            // levelCount 3 and level 1 apply (1, 2), then (1, 1), then (2, 2). With one level, a
            // no-argument substitution and two (0, 0) substitutions are applied instead.
            if ((this.levelCount > 1)) {
                this.regionLevelInfoQueries = new Zennetia.GeoBase.Database.PreparedStatement[this.levelCount];
                for (int level = 0; level < this.levelCount; level++) {
                    string sql = Zennetia.GeoBase.DrillDownGeocoderSchema.SelectRegionLevelInfoByRegion;
                    sql = Zennetia.GeoBase.StringUtil.Substitute(sql, 1, (this.levelCount - 1), false);
                    sql = Zennetia.GeoBase.StringUtil.Substitute(sql, level, level, false);
                    sql = Zennetia.GeoBase.StringUtil.Substitute(sql, (this.levelCount - 1), (this.levelCount - 1), false);
                    this.regionLevelInfoQueries[level] = this.Prepare(sql);
                }
            }
            else {
                string sql = Zennetia.GeoBase.DrillDownGeocoderSchema.SelectRegionLevelInfoByRegion;
                this.regionLevelInfoQueries = new Zennetia.GeoBase.Database.PreparedStatement[1];
                sql = Zennetia.GeoBase.StringUtil.Substitute(sql);
                sql = Zennetia.GeoBase.StringUtil.Substitute(sql, 0, 0, false);
                sql = Zennetia.GeoBase.StringUtil.Substitute(sql, 0, 0, false);
                this.regionLevelInfoQueries[0] = this.Prepare(sql);
            }
            for (int level = 0; level < this.levelCount; level++) {
                string sql = Zennetia.GeoBase.DrillDownGeocoderSchema.SelectRegionInfoFromRegionLevelID;
                if (this.HasDisplayName()) {
                    sql = Zennetia.GeoBase.DrillDownGeocoderSchema.SelectRegionInfoFromRegionLevelIDDisplayName;
                }
                sql = Zennetia.GeoBase.StringUtil.Substitute(sql, level, level, false);
                // The loop counts down from the top level until it reaches level, then steps back
                // up by one, so upperLevel always ends as level + 1. Example: levelCount 4 and
                // level 1 visit 3, 2, 1 and end at 2.
                int upperLevel = (this.levelCount - 1);
                for (; (upperLevel >= level); upperLevel--) {
                    if ((upperLevel == level)) {
                        upperLevel++;
                        break;
                    }
                }
                sql = Zennetia.GeoBase.StringUtil.Substitute(sql, (this.levelCount - 1), upperLevel, true);
                this.regionInfoFromLevelQueries[level] = this.Prepare(sql);
                sql = Zennetia.GeoBase.DrillDownGeocoderSchema.SelectIDFromRegionLevelInfo;
                sql = Zennetia.GeoBase.StringUtil.Substitute(sql, (this.levelCount - 1));
                // The top level gets a no-argument substitution. Every other level gets
                // (levelCount - 2, level, true). With levelCount 3, level 2 takes the no-argument
                // form and level 0 takes (1, 0, true).
                if (((this.levelCount - 1) 
                            == level)) {
                    sql = Zennetia.GeoBase.StringUtil.Substitute(sql);
                }
                else {
                    sql = Zennetia.GeoBase.StringUtil.Substitute(sql, (this.levelCount - 2), level, true);
                }
                sql = Zennetia.GeoBase.StringUtil.Substitute(sql);
                this.idFromRegionLevelQueries[level] = this.Prepare(sql);
            }
            // These builders read levelCount, subregionLevelCount and HasDisplayName, so they must
            // run after the metadata has been read.
            this.PrepareRegionQueries();
            this.PrepareSubregionQueries();
            this.PrepareParentIdOfRegionQueries();
            this.PrepareParentIdOfSubregionQueries();
            this.PrepareFakeZipQueries();
        }

        /// <summary>
        /// Receives one call per bit from MathUtil.ForEachBit. It appends the running call index as
        /// text for a set bit, and null for a clear bit. Each call advances labelIndex, so a label
        /// records the position of its bit among the calls.
        /// </summary>
        private class LabelBuilder {
            
            public System.Collections.Generic.List<string> labels;
            
            public int labelIndex;
            
            internal void AddLabel(bool isSet) {
                if (isSet) {
                    this.labels.Add(this.labelIndex.ToString());
                }
                else {
                    this.labels.Add(null);
                }
                int index = this.labelIndex;
                this.labelIndex = (index + 1);
            }
        }
        
        /// <summary>
        /// Turns a mask into an array with one entry per bit visited: an index string where the bit
        /// is set, null where it is clear. The list is reversed, so the last bit visited comes
        /// first.
        /// </summary>
        private static object[] BuildLabels(uint mask) {
            LabelBuilder builder = new LabelBuilder();
            builder.labels = new System.Collections.Generic.List<string>();
            builder.labelIndex = 0;
            Zennetia.GeoBase.MathUtil.ForEachBit(new System.Action<bool>(builder.AddLabel), mask);
            builder.labels.Reverse();
            return builder.labels.ToArray();
        }
        
        /// <summary>
        /// Builds one fake zip statement and one neighbouring fake zip statement for each region
        /// level, then the same pair for each subregion level. The neighbouring template for
        /// regions takes the level twice, while the subregion template takes it once.
        /// </summary>
        private void PrepareFakeZipQueries() {
            this.fakeZipFromRegionQueries = new Zennetia.GeoBase.Database.PreparedStatement[this.levelCount];
            this.neighbouringFakeZipFromRegionQueries = new Zennetia.GeoBase.Database.PreparedStatement[this.levelCount];
            for (int level = 0; level < this.levelCount; level++) {
                string fakeZipSql = Zennetia.GeoBase.DrillDownGeocoderSchema.SelectFakezipFromRegion;
                string neighbourSql = Zennetia.GeoBase.DrillDownGeocoderSchema.SelectNeighbouringFakezipFromRegion;
                fakeZipSql = Zennetia.GeoBase.StringUtil.Substitute(fakeZipSql, level);
                neighbourSql = Zennetia.GeoBase.StringUtil.Substitute(neighbourSql, level);
                neighbourSql = Zennetia.GeoBase.StringUtil.Substitute(neighbourSql, level);
                this.fakeZipFromRegionQueries[level] = this.Prepare(fakeZipSql);
                this.neighbouringFakeZipFromRegionQueries[level] = this.Prepare(neighbourSql);
            }
            this.fakeZipFromSubregionQueries = new Zennetia.GeoBase.Database.PreparedStatement[this.subregionLevelCount];
            this.neighbouringFakeZipFromSubregionQueries = new Zennetia.GeoBase.Database.PreparedStatement[this.subregionLevelCount];
            for (int subLevel = 0; subLevel < this.subregionLevelCount; subLevel++) {
                string fakeZipSql = Zennetia.GeoBase.DrillDownGeocoderSchema.SelectFakezipFromSubregion;
                string neighbourSql = Zennetia.GeoBase.DrillDownGeocoderSchema.SelectNeighbouringFakezipFromSubregion;
                fakeZipSql = Zennetia.GeoBase.StringUtil.Substitute(fakeZipSql, subLevel);
                neighbourSql = Zennetia.GeoBase.StringUtil.Substitute(neighbourSql, subLevel);
                this.fakeZipFromSubregionQueries[subLevel] = this.Prepare(fakeZipSql);
                this.neighbouringFakeZipFromSubregionQueries[subLevel] = this.Prepare(neighbourSql);
            }
        }
        
        /// <summary>
        /// For each i, prepares 2^i statement variants, one per mask of bound ancestor levels, in
        /// prefix, stringless and exact forms. With levelCount 3 that is (1 + 2 + 4) × 3 = 21
        /// statements. Each mask's labels are shifted by BuildLevelLabels, so they name ancestor
        /// levels above LevelAt(i).
        /// </summary>
        private void PrepareRegionQueries() {
            this.regionsAtLevelQueries = new Zennetia.GeoBase.Database.PreparedStatement[this.levelCount][];
            this.stringlessRegionsAtLevelQueries = new Zennetia.GeoBase.Database.PreparedStatement[this.levelCount][];
            this.exactRegionsAtLevelQueries = new Zennetia.GeoBase.Database.PreparedStatement[this.levelCount][];
            for (int i = 0; i < this.levelCount; i++) {
                int combinations = (1 << i);
                this.regionsAtLevelQueries[this.LevelAt(i)] = new Zennetia.GeoBase.Database.PreparedStatement[combinations];
                this.stringlessRegionsAtLevelQueries[this.LevelAt(i)] = new Zennetia.GeoBase.Database.PreparedStatement[combinations];
                this.exactRegionsAtLevelQueries[this.LevelAt(i)] = new Zennetia.GeoBase.Database.PreparedStatement[combinations];
                for (uint mask = 0; (mask < combinations); mask++) {
                    object[] labels = this.BuildLevelLabels(mask, this.LevelAt(i));
                    string sql = Zennetia.GeoBase.DrillDownGeocoderSchema.SelectRegionsAtLevel;
                    // The displayname rewrite happens before substitution, so the column name in
                    // each template is fixed before the labels go in.
                    sql = this.AdjustDisplayName(sql);
                    sql = Zennetia.GeoBase.StringUtil.Substitute(sql, this.LevelAt(i));
                    sql = Zennetia.GeoBase.StringUtil.Substitute(sql, labels);
                    this.regionsAtLevelQueries[this.LevelAt(i)][((int)(mask))] = this.Prepare(sql);
                    sql = Zennetia.GeoBase.DrillDownGeocoderSchema.SelectRegionsAtLevelStringless;
                    sql = this.AdjustDisplayName(sql);
                    sql = Zennetia.GeoBase.StringUtil.Substitute(sql, this.LevelAt(i));
                    sql = Zennetia.GeoBase.StringUtil.Substitute(sql, labels);
                    this.stringlessRegionsAtLevelQueries[this.LevelAt(i)][((int)(mask))] = this.Prepare(sql);
                    sql = Zennetia.GeoBase.DrillDownGeocoderSchema.SelectExactRegionsAtLevel;
                    sql = this.AdjustDisplayName(sql);
                    sql = Zennetia.GeoBase.StringUtil.Substitute(sql, this.LevelAt(i));
                    sql = Zennetia.GeoBase.StringUtil.Substitute(sql, labels);
                    this.exactRegionsAtLevelQueries[this.LevelAt(i)][((int)(mask))] = this.Prepare(sql);
                }
            }
        }
        
        /// <summary>
        /// Prepares a statement set for each of the 2^levelCount region masks, then for each
        /// subregion level index and each of its 2^i subregion masks, in three forms. With
        /// levelCount 3 and subregionLevelCount 2, that is 8 × (1 + 2) × 3 = 72 statements.
        /// </summary>
        private void PrepareSubregionQueries() {
            int regionCombinations = (1 << this.levelCount);
            this.subregionsAtLevelQueries = new Zennetia.GeoBase.Database.PreparedStatement[regionCombinations][][];
            this.stringlessSubregionsAtLevelQueries = new Zennetia.GeoBase.Database.PreparedStatement[regionCombinations][][];
            this.exactSubregionsAtLevelQueries = new Zennetia.GeoBase.Database.PreparedStatement[regionCombinations][][];
            for (uint regionMask = 0; (regionMask < regionCombinations); regionMask++) {
                // An offset of -1 adds 0 in LevelOffsetter, so the region labels keep their raw
                // bit indexes.
                object[] regionLabels = this.BuildLevelLabels(regionMask, -1);
                this.subregionsAtLevelQueries[((int)(regionMask))] = new Zennetia.GeoBase.Database.PreparedStatement[this.subregionLevelCount][];
                this.stringlessSubregionsAtLevelQueries[((int)(regionMask))] = new Zennetia.GeoBase.Database.PreparedStatement[this.subregionLevelCount][];
                this.exactSubregionsAtLevelQueries[((int)(regionMask))] = new Zennetia.GeoBase.Database.PreparedStatement[this.subregionLevelCount][];
                for (int i = 0; (i < this.subregionLevelCount); i++) {
                    int combinations = (1 << i);
                    this.subregionsAtLevelQueries[((int)(regionMask))][this.SubregionLevelAt(i)] = new Zennetia.GeoBase.Database.PreparedStatement[combinations];
                    this.stringlessSubregionsAtLevelQueries[((int)(regionMask))][this.SubregionLevelAt(i)] = new Zennetia.GeoBase.Database.PreparedStatement[combinations];
                    this.exactSubregionsAtLevelQueries[((int)(regionMask))][this.SubregionLevelAt(i)] = new Zennetia.GeoBase.Database.PreparedStatement[combinations];
                    for (uint mask = 0; (mask < combinations); mask++) {
                        object[] labels = this.BuildLevelLabels(mask, this.SubregionLevelAt(i));
                        string sql = Zennetia.GeoBase.DrillDownGeocoderSchema.SelectSubregionsAtLevel;
                        sql = this.AdjustDisplayName(sql);
                        sql = Zennetia.GeoBase.StringUtil.Substitute(sql, this.SubregionLevelAt(i));
                        sql = Zennetia.GeoBase.StringUtil.Substitute(sql, regionLabels);
                        sql = Zennetia.GeoBase.StringUtil.Substitute(sql, labels);
                        this.subregionsAtLevelQueries[((int)(regionMask))][this.SubregionLevelAt(i)][((int)(mask))] = this.Prepare(sql);
                        sql = Zennetia.GeoBase.DrillDownGeocoderSchema.SelectSubregionsAtLevelStringless;
                        sql = this.AdjustDisplayName(sql);
                        sql = Zennetia.GeoBase.StringUtil.Substitute(sql, this.SubregionLevelAt(i));
                        sql = Zennetia.GeoBase.StringUtil.Substitute(sql, regionLabels);
                        sql = Zennetia.GeoBase.StringUtil.Substitute(sql, labels);
                        this.stringlessSubregionsAtLevelQueries[((int)(regionMask))][this.SubregionLevelAt(i)][((int)(mask))] = this.Prepare(sql);
                        sql = Zennetia.GeoBase.DrillDownGeocoderSchema.SelectExactSubregionsAtLevel;
                        sql = this.AdjustDisplayName(sql);
                        sql = Zennetia.GeoBase.StringUtil.Substitute(sql, this.SubregionLevelAt(i));
                        sql = Zennetia.GeoBase.StringUtil.Substitute(sql, regionLabels);
                        sql = Zennetia.GeoBase.StringUtil.Substitute(sql, labels);
                        this.exactSubregionsAtLevelQueries[((int)(regionMask))][this.SubregionLevelAt(i)][((int)(mask))] = this.Prepare(sql);
                    }
                }
            }
        }
        
        /// <summary>
        /// When the schema has no displayname column, every case-sensitive occurrence of
        /// "displayname" in the SQL becomes "name".
        /// </summary>
        private string AdjustDisplayName(string sql) {
            if ((this.HasDisplayName() == false)) {
                sql = sql.Replace("displayname", "name");
            }
            return sql;
        }
        
        /// <summary>
        /// Shifts each non-null label from BuildLabels by levelOffset + 1. Example: with offset 1,
        /// label "0" becomes "2", while a null label stays null.
        /// </summary>
        private object[] BuildLevelLabels(uint mask, int levelOffset) {
            LevelOffsetter offsetter = new LevelOffsetter();
            offsetter.levelOffset = levelOffset;
            object[] labels = BuildLabels(mask);
            labels = Zennetia.GeoBase.ArrayUtils.ConvertAll(labels, new Zennetia.GeoBase.Util.Function<object, object>(offsetter.OffsetNumber));
            return labels;
        }
        
        /// <summary>
        /// Entry level is bound to the statement that reads the parent id from level + 1. Each
        /// template gets level + 1 substituted first, then level. With levelCount 1, the array is
        /// empty.
        /// </summary>
        private void PrepareParentIdOfRegionQueries() {
            int count = (this.levelCount - 1);
            this.parentIdOfRegionQueries = new Zennetia.GeoBase.Database.PreparedStatement[count];
            for (int level = 0; (level < count); level++) {
                string sql = Zennetia.GeoBase.DrillDownGeocoderSchema.SelectParentIdOfRegion;
                sql = Zennetia.GeoBase.StringUtil.Substitute(sql, (level + 1));
                sql = Zennetia.GeoBase.StringUtil.Substitute(sql, level);
                this.parentIdOfRegionQueries[level] = this.Prepare(sql);
            }
        }
        
        /// <summary>
        /// With no subregion levels the array stays null, so only regions at level 0 or above may
        /// reach GetParentRegion. The last subregion index gets its own substitution sequence, (0,
        /// 0, true), then none, then (last, last, false). Each lower index gets none, then index +
        /// 1, then index.
        /// </summary>
        private void PrepareParentIdOfSubregionQueries() {
            if ((this.subregionLevelCount == 0)) {
                return;
            }
            string sql = Zennetia.GeoBase.DrillDownGeocoderSchema.SelectParentIdOfSubregion;
            int count = this.subregionLevelCount;
            int lastLevel = (this.subregionLevelCount - 1);
            this.parentIdOfSubregionQueries = new Zennetia.GeoBase.Database.PreparedStatement[count];
            sql = Zennetia.GeoBase.StringUtil.Substitute(sql, 0, 0, true);
            sql = Zennetia.GeoBase.StringUtil.Substitute(sql);
            sql = Zennetia.GeoBase.StringUtil.Substitute(sql, lastLevel, lastLevel, false);
            this.parentIdOfSubregionQueries[lastLevel] = this.Prepare(sql);
            for (int level = 0; (level < lastLevel); level++) {
                sql = Zennetia.GeoBase.DrillDownGeocoderSchema.SelectParentIdOfSubregion;
                sql = Zennetia.GeoBase.StringUtil.Substitute(sql);
                sql = Zennetia.GeoBase.StringUtil.Substitute(sql, (level + 1));
                sql = Zennetia.GeoBase.StringUtil.Substitute(sql, level);
                this.parentIdOfSubregionQueries[level] = this.Prepare(sql);
            }
        }
        
        private bool HasRegionInfoDatabase {
            get {
                return (this.regionInfoConnection != null);
            }
        }
        
        /// <summary>
        /// Runs the schema SQL once and looks for "displayname" in the first column of the first
        /// row, using an ordinal search. The answer is cached, so later calls do not touch the
        /// database.
        /// </summary>
        private bool HasDisplayName() {
            if ((this.hasDisplayName.HasValue == false)) {
                using (Zennetia.GeoBase.Database.PreparedStatement statement = this.connection.Prepare(Zennetia.GeoBase.DrillDownGeocoderSchema.GetRegionInfoSQL)) {
                    statement.Read();
                    this.hasDisplayName = new System.Nullable<bool>((statement.ReadText(0).IndexOf("displayname", System.StringComparison.Ordinal) != -1));
                }
            }
            return this.hasDisplayName.Value;
        }
        
        /// <summary>
        /// Tracks the statement so Dispose releases it. Statements on regionInfoConnection bypass
        /// this method.
        /// </summary>
        private Zennetia.GeoBase.Database.PreparedStatement Prepare(string sql) {
            Zennetia.GeoBase.Database.PreparedStatement statement = this.connection.Prepare(sql);
            this.preparedStatements.Add(statement);
            return statement;
        }
        
        /// <summary>
        /// Only when disposing is true: disposes every tracked statement, then Resets and disposes
        /// the region-info statements, then ends the main transaction and closes the connection.
        /// The base Dispose runs in either case.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing) {
                foreach (Zennetia.GeoBase.Database.PreparedStatement statement in this.preparedStatements) {
                    statement.Dispose();
                }
                if (this.HasRegionInfoDatabase) {
                    this.regionByIdQuery.Reset();
                    this.regionPrefixQuery.Reset();
                    this.regionByIdQuery.Dispose();
                    this.regionPrefixQuery.Dispose();
                    this.regionPrefixCountQuery.Reset();
                    this.regionPrefixCountQuery.Dispose();
                    this.regionsAtLevelQuery.Reset();
                    this.regionsAtLevelQuery.Dispose();
                }
                this.connection.Execute("END TRANSACTION");
                this.connection.Close();
                this.connection.Dispose();
            }
            base.Dispose(disposing);
        }
        
        /// <summary>
        /// In region-info mode, kind picks one fixed statement (Nested for an exact match, Extended
        /// for all rows at the level, anything else for a prefix match). The level is bound, and
        /// rows are filtered to children of parent. Otherwise the parent is first moved above the
        /// searched level. A negative level goes to FindSubregions, and a non-negative level picks
        /// the precompiled statement by level and MaskLevels, then binds each ancestor id as
        /// "region" plus its level.
        /// </summary>
        internal override Zennetia.GeoBase.RegionData[] FindRegions(int level, IRegion parent, string name, ElementKind kind, uint maxResults, bool includeLowerLevels, System.Func<bool> isCancelled, out Zennetia.GeoBase.SearchResult result, CancelSource.CancellationFlag cancelFlag) {
            this.CheckNotDisposed();
            name = Zennetia.GeoBase.StringUtil.Normalize(name);
            Zennetia.GeoBase.Database.PreparedStatement statement;
            Zennetia.GeoBase.RegionData[] regions;
            if (this.HasRegionInfoDatabase) {
                if ((kind 
                            == ElementKind.Nested)) {
                    statement = this.regionExactQuery;
                }
                else {
                    if ((kind 
                                == ElementKind.Extended)) {
                        statement = this.regionsAtLevelQuery;
                    }
                    else {
                        statement = this.regionPrefixQuery;
                    }
                }
                statement.Bind("level", level);
                this.BindLessThanLevel(level, statement, includeLowerLevels);
                regions = this.ReadRegions(name, maxResults, parent, statement, kind, cancelFlag, isCancelled, out result);
                return regions;
            }
            result = Zennetia.GeoBase.SearchResult.SearchCompleted;
            // All levels start set. Example: levelCount 3 gives 0b111.
            uint mask = ((1u << this.levelCount) - 1u);
            if ((parent != null)) {
                // Higher level numbers are broader, and the top level is levelCount - 1. The loop
                // climbs until the parent sits strictly above the searched level. Example:
                // searching level 1 with a parent at level 1 moves to that parent's own parent at
                // level 2.
                for (
                ; (parent.Level <= level)
                ; parent = parent.Parent) {
                }
            }
            if ((level < 0)) {
                return this.FindSubregions(level, maxResults, parent, name, kind, isCancelled, out result);
            }
            // Reduces the mask to the ancestor levels that will be bound below, which selects the
            // matching statement.
            mask = DrillDownGeocoder.MaskLevels(level, parent, mask);
            Zennetia.GeoBase.Database.PreparedStatement query = null;
            switch (kind) {
                case ElementKind.Compound:
                    query = this.regionsAtLevelQueries[level][((int)(mask))];
                    break;
                case ElementKind.Extended:
                    query = this.stringlessRegionsAtLevelQueries[level][((int)(mask))];
                    break;
                case ElementKind.Nested:
                    query = this.exactRegionsAtLevelQueries[level][((int)(mask))];
                    break;
            }
            // The binding names follow the labels compiled into the chosen statement, one per
            // ancestor from the parent upward.
            for (IRegion region = parent; (region != null); region = region.Parent) {
                query.Bind(("region" + region.Level), region.Id);
                mask = (mask >> 1);
            }
            return this.ReadRegions(name, maxResults, null, query, kind, cancelFlag, isCancelled, out result);
        }

        private class LevelOffsetter {
            
            public int levelOffset;
            
            internal object OffsetNumber(object value) {
                if ((value != null)) {
                    value = (int.Parse(value.ToString()) + (this.levelOffset + 1)).ToString();
                }
                return value;
            }
        }
        
        /// <summary>
        /// Only a level 0 search with includeLowerLevels binds 0, which also admits every negative
        /// subregion level. Every other case binds -999, so the level clause matches only rows at
        /// that level or at -999 and below.
        /// </summary>
        private void BindLessThanLevel(int level, Zennetia.GeoBase.Database.PreparedStatement statement, bool includeLowerLevels) {
            if (includeLowerLevels) {
                if ((level == 0)) {
                    statement.Bind("lessthanlevel", level);
                }
                else {
                    statement.Bind("lessthanlevel", -999);
                }
            }
            else {
                statement.Bind("lessthanlevel", -999);
            }
        }
        
        /// <summary>
        /// Bit k of the result stands for level level + 1 + k. Example: levelCount 3, parent at
        /// level 2, searching level 0: (0b111 &gt;&gt; 2) &lt;&lt; 2 = 0b100, and &gt;&gt; 1 gives
        /// 0b10, so only level 2 is bound. A parent at level 1 gives 0b11 instead. With no parent
        /// the mask is 0, so nothing is bound.
        /// </summary>
        private static uint MaskLevels(int level, IRegion parent, uint mask) {
            if ((parent != null)) {
                int parentLevel = parent.Level;
                mask = ((mask >> parentLevel) << parentLevel);
                mask = (mask >> (level + 1));
            }
            else {
                mask = 0;
            }
            return mask;
        }

        /// <summary>
        /// Wraps each found region as RegionData, together with the caller's cancellation callback.
        /// </summary>
        private class RegionDataFactory {
            
            public System.Func<bool> isCancelled;
            
            internal Zennetia.GeoBase.RegionData ToRegionData(IRegion region) {
                return new Zennetia.GeoBase.RegionData(region, this.isCancelled);
            }
        }

        /// <summary>
        /// Holds shared delegates in static fields. The first caller creates each one with ??= and
        /// later calls reuse it. The ConvertAll calls show that Function takes its result type
        /// first, so UintToInt holds an int-to-uint conversion.
        /// </summary>
        [System.Serializable()]
        private sealed class DelegateCache
        {
            public static System.Predicate<IRegion> AcceptAllRegions;
            public static Zennetia.GeoBase.Util.Function<uint, int> UintToInt;
            public static Zennetia.GeoBase.Util.Function<string, NameParsing.NameToken> NameTextMapper;
            public static System.Predicate<StreetCandidate> PrimaryCandidateFilter;
            public static Zennetia.GeoBase.Util.Function<string, NameParsing.NameToken> NameTextMapperAlternate;
            public static readonly DelegateCache Instance = new DelegateCache();

            internal bool IsAnyRegion(IRegion region)
            {
                return true;
            }

            internal uint ToUnsigned(int value)
            {
                return ((uint)value);
            }

            internal string GetTokenText(NameParsing.NameToken token)
            {
                return token.Text;
            }

            internal bool IsPrimaryCandidate(StreetCandidate candidate)
            {
                return candidate.IsPrimary;
            }

            internal string GetTokenTextAlternate(NameParsing.NameToken token)
            {
                return token.Text;
            }
        }
        
        /// <summary>
        /// A null name becomes empty. For every kind except Extended, the normalized name is bound
        /// to rname, and prefix kinds also get its lexical increment as rname2. In per-level mode
        /// the name is uppercased first. Region-info mode keeps only children of parent, while
        /// per-level mode keeps every row.
        /// </summary>
        private Zennetia.GeoBase.RegionData[] ReadRegions(string name, uint maxResults, IRegion parent, Zennetia.GeoBase.Database.PreparedStatement statement, ElementKind kind, CancelSource.CancellationFlag cancelFlag, System.Func<bool> isCancelled, out Zennetia.GeoBase.SearchResult result) {
            RegionDataFactory factory = new RegionDataFactory();
            factory.isCancelled = isCancelled;
            if ((name == null)) {
                name = string.Empty;
            }
            IRegion[] regions;
            if ((kind 
                        != ElementKind.Extended)) {
                string searchName = Zennetia.GeoBase.StringUtil.Normalize(name);
                if ((this.HasRegionInfoDatabase == false)) {
                    searchName = searchName.ToUpper();
                }
                if ((kind 
                            != ElementKind.Extended)) {
                    statement.Bind("rname", searchName);
                    if ((kind 
                                != ElementKind.Nested)) {
                        statement.Bind("rname2", Zennetia.GeoBase.StringUtil.LexicalIncrement(searchName));
                    }
                }
            }
            // The statement itself already restricts results to ancestors in per-level mode.
            // Region-info mode has no such binding, so it filters by parent instead.
            if (this.HasRegionInfoDatabase) {
                regions = this.ReadChildRegions(statement, maxResults, parent, cancelFlag, out result);
            }
            else {
                regions = this.ReadAllRegions(statement, maxResults, cancelFlag, out result);
            }
            return Zennetia.GeoBase.ArrayUtils.ConvertAll(regions, new Zennetia.GeoBase.Util.Function<Zennetia.GeoBase.RegionData, IRegion>(factory.ToRegionData));
        }
        
        /// <summary>
        /// Subregion levels run from -1 down to -subregionLevelCount, and a lower level throws
        /// NoMoreRegionsException. The region mask and the subregion mask together choose a
        /// precompiled statement. Then each ancestor is bound as "subregion" plus its index, or as
        /// "region" plus its level, matching the labels that PrepareSubregionQueries compiled in.
        /// </summary>
        private Zennetia.GeoBase.RegionData[] FindSubregions(int level, uint maxResults, IRegion parent, string name, ElementKind kind, System.Func<bool> isCancelled, out Zennetia.GeoBase.SearchResult result) {
            this.CheckNotDisposed();
            if ((level < -this.subregionLevelCount)) {
                throw new Zennetia.GeoBase.Exceptions.NoMoreRegionsException();
            }
            // With no parent, parentLevel stays 0, so the branch below clears the subregion mask.
            // The region mask is already 0 in that case.
            int parentLevel = 0;
            if ((parent != null)) {
                parentLevel = parent.Level;
            }
            int subregionLevel = level;
            uint regionMask = ((1u << this.levelCount) - 1u);
            uint subregionMask = ((1u << this.subregionLevelCount) - 1u);
            if ((parent == null)) {
                regionMask = 0;
            }
            // A parent at a region level (0 or above) means no subregion ancestors can be bound.
            // Only the region bits from the parent's level upward stay set, and subregionLevel
            // stays the searched level.
            if ((parentLevel > -1)) {
                subregionMask = 0;
                regionMask = ((regionMask >> parentLevel) << parentLevel);
                subregionLevel = level;
            }
            else {
                // Keeps the subregion bits from the parent's index upward, then drops those at or
                // below the searched level. Example: subregionLevelCount 2, parent at -1,
                // searching -2: 0b11 >> 1 << 1 = 0b10, and >> 1 gives 0b1, so subregion1 is bound.
                subregionMask = ((subregionMask >> (parentLevel + this.subregionLevelCount)) << (parentLevel + this.subregionLevelCount));
                subregionMask = (subregionMask >> (this.SubregionIndex(level) + 1));
            }
            Zennetia.GeoBase.Database.PreparedStatement query = null;
            switch (kind) {
                case ElementKind.Compound:
                    // The middle index equals SubregionIndex(subregionLevel). Example: with 2
                    // subregion levels, -2 maps to 0 and -1 maps to 1.
                    query = this.subregionsAtLevelQueries[((int)(regionMask))][(subregionLevel + this.subregionLevelCount)][((int)(subregionMask))];
                    break;
                case ElementKind.Extended:
                    query = this.stringlessSubregionsAtLevelQueries[((int)(regionMask))][(subregionLevel + this.subregionLevelCount)][((int)(subregionMask))];
                    break;
                case ElementKind.Nested:
                    query = this.exactSubregionsAtLevelQueries[((int)(regionMask))][(subregionLevel + this.subregionLevelCount)][((int)(subregionMask))];
                    break;
            }
            for (IRegion region = parent; (region != null); region = region.Parent) {
                if ((region.Level < 0)) {
                    query.Bind(("subregion" + this.SubregionIndex(region.Level)), region.Id);
                }
                else {
                    query.Bind(("region" + region.Level), region.Id);
                }
            }
            // A fresh CancelSource flag is passed, so row reading here checks that flag rather
            // than one from the caller. The caller's isCancelled still reaches the RegionData
            // objects.
            return this.ReadRegions(name, maxResults, null, query, kind, new CancelSource().GetFlag(), isCancelled, out result);
        }

        /// <summary>
        /// Holds the per-call state of a region-database street search. AddStreetsFor is the
        /// callback for each name variant, and each B-tree row flows through
        /// StreetRowCollector.ReadRow into candidates. The result field is overwritten on every
        /// call, so it ends with the outcome of the last search.
        /// </summary>
        private class StreetSearchContext {
            
            public DrillDownGeocoder owner;
            
            public System.Collections.Generic.IList<IRegion> regions;
            
            public System.Collections.Generic.ICollection<StreetCandidate> candidates;
            
            public bool allowFallback;
            
            public bool allowPartial;
            
            public System.Collections.Generic.Dictionary<string, StreetCandidate> streetsByKey;
            
            public string nameFilter;
            
            public CancelSource.CancellationFlag cancelFlag;
            
            public Zennetia.GeoBase.SearchResult result;
            
            public System.Action<string, Zennetia.GeoBase.Set<string>> addStreetsForName;
            
            internal void AddStreetsFor(string streetName, Zennetia.GeoBase.Set<string> streetNames) {
                StreetRowCollector collector = new StreetRowCollector();
                collector.context = this;
                collector.streetNames = streetNames;
                collector.streets = new System.Collections.Generic.List<Zennetia.GeoBase.StreetData>();
                Zennetia.GeoBase.Set<int> clusterIds = new Zennetia.GeoBase.Set<int>();
                // Reassigned inside the loop, so collector.region ends as the last region in the
                // list. Every candidate in this search is built with that region.
                collector.region = this.regions[0];
                foreach (IRegion region in this.regions) {
                    this.owner.clusterIdsQuery.Bind("rid", region.Id);
                    while (this.owner.clusterIdsQuery.Read()) {
                        clusterIds.Add(this.owner.clusterIdsQuery.ReadInt(0));
                    }
                    collector.region = region;
                }
                using (StringBTreeSearcher searcher = new StringBTreeSearcher()) {
                    StringBTreeSearcher.RowCallback callback = new StringBTreeSearcher.RowCallback(collector.ReadRow);
                    // An empty name matches every entry with no limit. A non-empty name is
                    // searched with a limit of 220 rows.
                    StringSearchFlags flags = ((streetName.Length > 0) ? StringSearchFlags.None : StringSearchFlags.MatchAll);
                    int limit = ((streetName.Length > 0) ? 220 : int.MaxValue);
                    // The B-tree name is "ddgc_stringbtree_" followed by the country id, and rows
                    // are restricted to the collected cluster ids.
                    this.result = searcher.Search(this.owner.dataFile, ("ddgc_stringbtree_" + this.owner.countryId), flags, streetName, new StringBTreeSearcher.OffsetFilter(clusterIds), limit, callback, null);
                }
            }
        }
        
        /// <summary>
        /// Predicate for region-info mode that keeps only regions reporting IsChildOf the stored
        /// parent.
        /// </summary>
        private sealed class ChildRegionFilter
        {
            public IRegion parentRegion;

            internal bool IsChildOfParent(IRegion region)
            {
                return region.IsChildOf(this.parentRegion);
            }
        }

        /// <summary>
        /// Accepts ids not present in excludedIds. exclusionFilter caches the delegate for this
        /// instance.
        /// </summary>
        private sealed class ExcludedIdFilter
        {
            public Zennetia.GeoBase.Set<uint> excludedIds;
            public System.Predicate<uint> exclusionFilter;

            internal bool IsNotExcluded(uint id)
            {
                return (this.excludedIds.Contains(id) == false);
            }
        }
        
        /// <summary>
        /// Overload that keeps every row, using the shared accept-all delegate.
        /// </summary>
        private IRegion[] ReadAllRegions(Zennetia.GeoBase.Database.PreparedStatement statement, uint maxResults, CancelSource.CancellationFlag cancelFlag, out Zennetia.GeoBase.SearchResult result) {
            return this.ReadAllRegions(statement, maxResults, DelegateCache.AcceptAllRegions ?? (DelegateCache.AcceptAllRegions = new System.Predicate<IRegion>(DelegateCache.Instance.IsAnyRegion)), cancelFlag, out result);
        }
        
        /// <summary>
        /// Rows are keyed by region id, so a repeated id keeps the last row read and does not add
        /// to the count.
        /// </summary>
        private IRegion[] ReadAllRegions(Zennetia.GeoBase.Database.PreparedStatement statement, uint maxResults, System.Predicate<IRegion> predicate, CancelSource.CancellationFlag cancelFlag, out Zennetia.GeoBase.SearchResult result) {
            this.CheckNotDisposed();
            System.Collections.Generic.Dictionary<int, IRegion> found = new System.Collections.Generic.Dictionary<int, IRegion>();
            result = this.ReadRegionRows(statement, maxResults, predicate, cancelFlag, found);
            return Zennetia.GeoBase.ArrayUtils.ToArray(found.Values);
        }
        
        /// <summary>
        /// Turns each B-tree row into a StreetCandidate. The street record is read only for its
        /// left and right zips. Every candidate goes into streets, but it enters the shared
        /// candidates only when fallback is allowed or the candidate lies inside the region. The
        /// returned value is the candidates count after the row.
        /// </summary>
        private sealed class StreetRowCollector
        {
            public Zennetia.GeoBase.Set<string> streetNames;
            public IRegion region;
            public System.Collections.Generic.List<Zennetia.GeoBase.StreetData> streets;
            public StreetSearchContext context;

            internal int ReadRow(Zennetia.GeoBase.Indexes.StringBTreeSearchRow row, out Zennetia.GeoBase.SearchResult result) {
                StreetCandidate candidate = new StreetCandidate(this.context.owner.countryId, this.streetNames.ToArray(), this.region) {
                    DataFile = this.context.owner.dataFile};
                candidate.SetOffset(row.Offset);
                Zennetia.GeoBase.Street street = Zennetia.GeoBase.GBMarshalHelper.QueryStreet(new Zennetia.GeoBase.FeatureInfo() { file = this.context.owner.dataFile, offset = row.Offset });
                this.streets.Add(candidate);
                int count = this.context.candidates.Count;
                if ((this.context.allowFallback || (candidate.IsOutsideRegion == false))) {
                    // AddCandidate updates count by ref, and the hasRoom check below reads that
                    // updated value.
                    CountryIndex.AddCandidate(this.context.allowPartial, this.context.candidates, (candidate.IsOutsideRegion == false), this.context.streetsByKey, ref count, this.context.nameFilter, row.Offset, new uint[2] { street.LeftZip, street.RightZip}, candidate);
                }
                // Cancellation takes precedence. Otherwise the search continues until the count
                // reaches MaxStreetResults, 100.
                bool hasRoom = (count < MaxStreetResults);
                if (this.context.cancelFlag.IsCancelled) {
                    result = Zennetia.GeoBase.SearchResult.SearchCancelled;
                }
                else {
                    if (hasRoom) {
                        result = Zennetia.GeoBase.SearchResult.Searching;
                    }
                    else {
                        result = Zennetia.GeoBase.SearchResult.TooManyResults;
                    }
                }
                return this.context.candidates.Count;
            }
        }
        
        /// <summary>
        /// Reads until cancellation or until maxResults accepted regions are held. Running out of
        /// rows returns SearchCompleted without a Reset. Stopping early Resets the statement and
        /// returns TooManyResults, or SearchCancelled if cancelled. Example: maxResults 2 with
        /// exactly 2 matching rows stops after the second row and reports TooManyResults. A
        /// maxResults of 0 reads nothing.
        /// </summary>
        private Zennetia.GeoBase.SearchResult ReadRegionRows(Zennetia.GeoBase.Database.PreparedStatement statement, uint maxResults, System.Predicate<IRegion> predicate, CancelSource.CancellationFlag cancelFlag, System.Collections.Generic.Dictionary<int, IRegion> found) {
            while (((cancelFlag.IsCancelled == false) 
                        && (found.Count < maxResults))) {
                bool hasRow = statement.Read();
                if ((hasRow == false)) {
                    return Zennetia.GeoBase.SearchResult.SearchCompleted;
                }
                IRegion region = new StatementRegion(this, statement);
                if (predicate(region)) {
                    found[region.Id] = region;
                }
            }
            statement.Reset();
            if ((cancelFlag.IsCancelled == false)) {
                return Zennetia.GeoBase.SearchResult.TooManyResults;
            }
            return Zennetia.GeoBase.SearchResult.SearchCancelled;
        }
        
        /// <summary>
        /// Region-info mode path that keeps only children of parentRegion.
        /// </summary>
        private IRegion[] ReadChildRegions(Zennetia.GeoBase.Database.PreparedStatement statement, uint maxResults, IRegion parentRegion, CancelSource.CancellationFlag cancelFlag, out Zennetia.GeoBase.SearchResult result) {
            ChildRegionFilter filter = new ChildRegionFilter();
            filter.parentRegion = parentRegion;
            return this.ReadAllRegions(statement, maxResults, new System.Predicate<IRegion>(filter.IsChildOfParent), cancelFlag, out result);
        }
        
        /// <summary>
        /// Maps a negative subregion level to an array index. Example: with 2 subregion levels, -2
        /// becomes 0 and -1 becomes 1.
        /// </summary>
        private int SubregionIndex(int level) {
            return (level + this.subregionLevelCount);
        }
        
        /// <summary>
        /// Returns null for the top level or a ParentId of -1. Region-info mode loads the parent
        /// row straight from ParentId. Per-level mode first asks the level's parent-id query for
        /// the parent id, then loads that row with the displayname or plain info query.
        /// </summary>
        internal override IRegion GetParentRegion(IRegion region) {
            this.CheckNotDisposed();
            if ((region.Level == (this.levelCount - 1))) {
                return null;
            }
            if ((region.ParentId == -1)) {
                return null;
            }
            IRegion parent;
            if (this.HasRegionInfoDatabase) {
                // The statement is Reset before binding, because a previous call leaves it
                // positioned on a row.
                this.regionByIdQuery.Reset();
                this.regionByIdQuery.Bind("id", region.ParentId);
                this.regionByIdQuery.Read();
                parent = new StatementRegion(this, this.regionByIdQuery);
                return parent;
            }
            Zennetia.GeoBase.Database.PreparedStatement query;
            if ((region.Level < 0)) {
                query = this.parentIdOfSubregionQueries[this.SubregionIndex(region.Level)];
            }
            else {
                query = this.parentIdOfRegionQueries[region.Level];
            }
            query.Bind("id", region.Id);
            query.Read();
            int parentId = query.ReadInt(0);
            query.Reset();
            if ((parentId == -1)) {
                return null;
            }
            // The displayname variant is used when the schema has that column.
            Zennetia.GeoBase.Database.PreparedStatement infoQuery = this.regionInfoByIdWithDisplayNameQuery;
            if ((this.HasDisplayName() == false)) {
                infoQuery = this.regionInfoByIdQuery;
            }
            infoQuery.Bind("rid", parentId);
            infoQuery.Read();
            IRegion parentRegion = new StatementRegion(this, infoQuery);
            infoQuery.Reset();
            return parentRegion;
        }
        
        /// <summary>
        /// Results are cached per region id, including empty arrays, so repeated requests skip the
        /// query. Each id is read as an int and cast to uint. Negative and positive levels use
        /// separate statement arrays.
        /// </summary>
        internal override uint[] GetFakeZipIds(IRegion region) {
            this.CheckNotDisposed();
            uint[] ids;
            if (this.fakeZipCache.TryGetValue(region.Id, out ids)) {
                return ids;
            }
            Zennetia.GeoBase.Database.PreparedStatement query;
            if ((region.Level < 0)) {
                query = this.fakeZipFromSubregionQueries[this.SubregionIndex(region.Level)];
            }
            else {
                query = this.fakeZipFromRegionQueries[region.Level];
            }
            query.Bind("id", region.Id);
            System.Collections.Generic.List<uint> list = new System.Collections.Generic.List<uint>();
            while (query.Read()) {
                list.Add(((uint)(query.ReadInt(0))));
            }
            ids = list.ToArray();
            this.fakeZipCache[region.Id] = ids;
            return ids;
        }
        
        /// <summary>
        /// Same lookup as GetFakeZipIds but for neighbouring fake zips, without caching.
        /// </summary>
        internal override uint[] GetNeighbouringFakeZipIds(IRegion region) {
            this.CheckNotDisposed();
            Zennetia.GeoBase.Database.PreparedStatement query;
            if ((region.Level < 0)) {
                query = this.neighbouringFakeZipFromSubregionQueries[this.SubregionIndex(region.Level)];
            }
            else {
                query = this.neighbouringFakeZipFromRegionQueries[region.Level];
            }
            query.Bind("id", region.Id);
            System.Collections.Generic.List<uint> ids = new System.Collections.Generic.List<uint>();
            while (query.Read()) {
                ids.Add(((uint)(query.ReadInt(0))));
            }
            return ids.ToArray();
        }
        
        /// <summary>
        /// A region may return several rows. Each row holds two packed 64-bit coordinates, and the
        /// smallest box containing both becomes one entry.
        /// </summary>
        internal override Zennetia.GeoBase.BoundingBox[] GetBoundingBoxes(IRegion region) {
            this.CheckNotDisposed();
            System.Collections.Generic.List<Zennetia.GeoBase.BoundingBox> boxes = new System.Collections.Generic.List<Zennetia.GeoBase.BoundingBox>();
            this.regionLocationQuery.Bind("rid", region.Id);
            while (this.regionLocationQuery.Read()) {
                Zennetia.GeoBase.LatLon first = new Zennetia.GeoBase.LatLon(((ulong)(this.regionLocationQuery.ReadInt64(0))));
                Zennetia.GeoBase.LatLon second = new Zennetia.GeoBase.LatLon(((ulong)(this.regionLocationQuery.ReadInt64(1))));
                Zennetia.GeoBase.BoundingBox box = Zennetia.GeoBase.BoundingBox.FromPoints(new Zennetia.GeoBase.LatLon[] {
                            first,
                            second});
                boxes.Add(box);
            }
            return boxes.ToArray();
        }
        
        /// <summary>
        /// Only region-info mode has names to return, so per-level mode always returns an empty
        /// list. A region counts as top-level when it has parentid -1 and a level of 0 or more.
        /// </summary>
        internal override System.Collections.Generic.List<string> GetTopLevelRegionNames() {
            System.Collections.Generic.List<string> names = new System.Collections.Generic.List<string>();
            if (this.HasRegionInfoDatabase) {
                using (Zennetia.GeoBase.Database.PreparedStatement statement = this.regionInfoConnection.Prepare("SELECT name from regioninfo WHERE parentid = -1 AND level >= 0")) {
                    try {
                        while (statement.Read()) {
                            string name = statement.ReadText(0);
                            names.Add(name);
                        }
                    }
                    finally {
                        statement.Reset();
                    }
                }
            }
            return names;
        }
        
        /// <summary>
        /// The postcode with spaces removed and uppercased is used only on the region-database
        /// path. The per-level path passes the postcode as given. FinishStreetSearch runs after
        /// both paths, except when the per-level primary search returns early.
        /// </summary>
        internal override Zennetia.GeoBase.SearchResult SearchStreets(string streetName, int maxResults, CancelSource.CancellationFlag cancelFlag, System.Collections.Generic.List<StreetCandidate> candidates, System.Collections.Generic.List<IRegion> regions, string qualifier, bool allowPartial, string postcode, bool allowFallback) {
            string originalName = streetName;
            streetName = Zennetia.GeoBase.StringUtil.Normalize(streetName);
            string normalizedPostcode = ((postcode != null) ? postcode.Replace(" ", string.Empty).ToUpper() : null);
            Zennetia.GeoBase.SearchResult result;
            if (this.HasRegionInfoDatabase) {
                result = this.SearchStreetsInRegionDatabase(streetName, candidates, regions, allowPartial, normalizedPostcode, allowFallback, cancelFlag);
            }
            else {
                ExcludedIdFilter filter = new ExcludedIdFilter();
                filter.excludedIds = new Zennetia.GeoBase.Set<uint>();
                Zennetia.GeoBase.Set<uint> neighbourIds = new Zennetia.GeoBase.Set<uint>();
                foreach (IRegion region in regions) {
                    // The cast requires every region in regions to be a StatementRegion. Its fake
                    // zips form the primary search set.
                    filter.excludedIds.AddRange(((StatementRegion)(region)).FakeZips);
                }
                result = this.SearchStreetNames(streetName, candidates, true, filter.excludedIds.ToArray(), maxResults, cancelFlag, qualifier, allowPartial, postcode);
                if (((result == Zennetia.GeoBase.SearchResult.TooManyResults) 
                            || (result == Zennetia.GeoBase.SearchResult.SearchCancelled))) {
                    return result;
                }
                // Fallback runs only when the primary search completed with no candidates. It
                // searches neighbouring fake zips that were not already searched, marked as
                // non-primary. The result of this second search is not assigned, so the method
                // still returns the primary search's result.
                if ((allowFallback 
                            && ((result == Zennetia.GeoBase.SearchResult.SearchCompleted) 
                            && (candidates.Count == 0)))) {
                    foreach (IRegion region in regions) {
                        neighbourIds.AddRange(Zennetia.GeoBase.ArrayUtils.FindAll(((StatementRegion)(region)).NeighbouringFakeZips, filter.exclusionFilter ?? (filter.exclusionFilter = new System.Predicate<uint>(filter.IsNotExcluded))));
                    }
                    this.SearchStreetNames(streetName, candidates, false, neighbourIds.ToArray(), maxResults, cancelFlag, qualifier, allowPartial, postcode);
                }
            }
            this.FinishStreetSearch(regions, candidates, originalName, postcode);
            return result;
        }
        
        /// <summary>
        /// Each token of the normalized name is searched. If PostcodeLookup expands it, every
        /// expansion is searched, and a trailing space on the token is carried onto each expansion.
        /// If that yields nothing and no terminal result was seen, the token itself is searched.
        /// The found dictionary is shared by every search in this call. The returned result is the
        /// one from the last search made.
        /// </summary>
        internal Zennetia.GeoBase.SearchResult SearchStreetNames(string streetName, System.Collections.Generic.List<StreetCandidate> candidates, bool isPrimary, uint[] fakeZipIds, int maxResults, CancelSource.CancellationFlag cancelFlag, string qualifier, bool allowPartial, string postcode) {
            Zennetia.GeoBase.SearchResult result = Zennetia.GeoBase.SearchResult.SearchCompleted;
            System.Collections.Generic.Dictionary<string, StreetCandidate> found = new System.Collections.Generic.Dictionary<string, StreetCandidate>();
            streetName = Zennetia.GeoBase.StringUtil.Normalize(streetName);
            string[] names = Zennetia.GeoBase.ArrayUtils.ConvertAll<NameParsing.NameToken, string>(NameTokenizer.Tokenize(streetName, true), DelegateCache.NameTextMapper ?? (DelegateCache.NameTextMapper = new Zennetia.GeoBase.Util.Function<string, NameParsing.NameToken>(DelegateCache.Instance.GetTokenText)));
            foreach (string name in names) {
                string upperName = name.ToUpper();
                StreetCandidate[] streets;
                string[] expandedNames;
                Zennetia.GeoBase.Set<string> postcodes;
                if (PostcodeLookup.TryExpand(upperName, out expandedNames, out postcodes)) {
                    System.Collections.Generic.List<StreetCandidate> expanded = new System.Collections.Generic.List<StreetCandidate>();
                    foreach (string expandedName in expandedNames) {
                        string searchName = CountryIndex.NormalizeStreetName(expandedName.ToUpper());
                        if (((upperName.Length > 0) 
                                    && (upperName[(upperName.Length - 1)] == ' '))) {
                            searchName = (searchName + " ");
                        }
                        StreetCandidate[] matches;
                        result = Zennetia.GeoBase.GBMarshalHelper.GetStreetsFromFakeZip(this.dataFile, isPrimary, fakeZipIds, maxResults, cancelFlag, searchName, out matches, allowPartial, postcode, postcodes, found);
                        if ((result == Zennetia.GeoBase.SearchResult.SearchCancelled)) {
                            return result;
                        }
                        expanded.AddRange(matches);
                    }
                    streets = expanded.ToArray();
                }
                else {
                    streets = new StreetCandidate[0];
                }
                if ((((streets.Length == 0) 
                            && (result != Zennetia.GeoBase.SearchResult.TooManyResults)) 
                            && ((result != Zennetia.GeoBase.SearchResult.Timeout) 
                            && (result != Zennetia.GeoBase.SearchResult.SearchCancelled)))) {
                    result = Zennetia.GeoBase.GBMarshalHelper.GetStreetsFromFakeZip(this.dataFile, isPrimary, fakeZipIds, maxResults, cancelFlag, upperName, out streets, allowPartial, postcode, postcodes, found);
                }

                // When any match is primary, only the primary matches are kept for this token.
                // Otherwise all matches are added.
                StreetCandidate[] primary = Zennetia.GeoBase.ArrayUtils.FindAll(streets, DelegateCache.PrimaryCandidateFilter ?? (DelegateCache.PrimaryCandidateFilter = new System.Predicate<StreetCandidate>(DelegateCache.Instance.IsPrimaryCandidate)));
                if ((primary.Length != 0)) {
                    candidates.AddRange(primary);
                }
                else {
                    candidates.AddRange(streets);
                }
            }
            return result;
        }
        
        /// <summary>
        /// Looks up fake zip ids for the postcode, which also decides whether partial matches are
        /// allowed. It then runs SearchStreetNames as a primary search capped at 220 with an empty
        /// qualifier.
        /// </summary>
        internal override Zennetia.GeoBase.SearchResult SearchFakeZip(string streetName, System.Collections.Generic.List<StreetCandidate> candidates, CancelSource.CancellationFlag cancelFlag, string postcode) {
            bool allowPartial;
            int[] ids = this.GetFakeZipsForPostcode(postcode, out allowPartial);
            uint[] fakeZipIds = Zennetia.GeoBase.ArrayUtils.ConvertAll<int, uint>(ids, DelegateCache.UintToInt ?? (DelegateCache.UintToInt = new Zennetia.GeoBase.Util.Function<uint, int>(DelegateCache.Instance.ToUnsigned)));
            return this.SearchStreetNames(streetName, candidates, true, fakeZipIds, 220, cancelFlag, string.Empty, allowPartial, postcode);
        }
        
        /// <summary>
        /// Collects the context for AddStreetsFor, then passes that callback to ForEachNameVariant
        /// for each token of the name. The callback delegate is created once and kept on the
        /// context. The return value is whatever the last search stored, or Searching if no search
        /// ran.
        /// </summary>
        private Zennetia.GeoBase.SearchResult SearchStreetsInRegionDatabase(string streetName, System.Collections.Generic.ICollection<StreetCandidate> candidates, System.Collections.Generic.IList<IRegion> regions, bool allowPartial, string postcode, bool allowFallback, CancelSource.CancellationFlag cancelFlag) {
            StreetSearchContext context = new StreetSearchContext();
            context.owner = this;
            context.regions = regions;
            context.candidates = candidates;
            context.allowFallback = allowFallback;
            context.allowPartial = allowPartial;
            context.nameFilter = postcode;
            context.cancelFlag = cancelFlag;
            context.result = Zennetia.GeoBase.SearchResult.Searching;
            context.streetsByKey = new System.Collections.Generic.Dictionary<string, StreetCandidate>();
            string[] names = Zennetia.GeoBase.ArrayUtils.ConvertAll<NameParsing.NameToken, string>(NameTokenizer.Tokenize(streetName, true), DelegateCache.NameTextMapperAlternate ?? (DelegateCache.NameTextMapperAlternate = new Zennetia.GeoBase.Util.Function<string, NameParsing.NameToken>(DelegateCache.Instance.GetTokenTextAlternate)));
            foreach (string name in names) {
                this.ForEachNameVariant(name, context.addStreetsForName ?? (context.addStreetsForName = new System.Action<string, Zennetia.GeoBase.Set<string>>(context.AddStreetsFor)));
            }
            return context.result;
        }
    }
}
