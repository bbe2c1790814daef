namespace Zennetia.GeoBase
{
    /// <summary>
    /// SQL of the drill-down geocoder database (ddgc_XX.gbd): metadata(name, value);
    /// regioninfo(regionid, parentid, name, level, searchname[, displayname]);
    /// regionlocation(regionid, minpoint, maxpoint) with packed LatLons; regionlevelinfo(id,
    /// region0 .. regionN-1, subregion0 .. subregionM-1), one row per combination of region ids
    /// (region0 the lowest level, subregion index 0 the deepest); rlidtofakezip(fakezip, rlid);
    /// rlidnearbyfakezip(fakezip, rlid); pctofakezip(prefix, fakezip).
    /// Templates are filled by StringUtil.Substitute: each {...} block in turn, '#' standing for
    /// the value. Queries returning regions select id, level, name, parent id.
    /// </summary>
    internal static class DrillDownGeocoderSchema
    {
        internal const string RevisionString = "3";

        internal const string SelectData = "SELECT value FROM metadata WHERE name = @name";

        internal const string GetRegionInfoSQL = "SELECT sql FROM sqlite_master WHERE type = 'table' AND name = 'regioninfo'";

        internal const string SelectRegionLocation = "SELECT minpoint, maxpoint FROM regionlocation WHERE regionid = @rid";

        internal const string SelectRegionInfoByID = "SELECT regionid, level, name, parentid FROM regioninfo WHERE regionid = @rid";

        internal const string SelectRegionInfoByIDWithDisplayname = "SELECT regionid, level, displayname, parentid FROM regioninfo WHERE regionid = @rid";

        /// <summary>Blocks: the ancestor levels to list, the region's level, the top level.</summary>
        internal const string SelectRegionLevelInfoByRegion = "SELECT id{, region#} FROM regionlevelinfo WHERE {region# = @rid} AND {region#} IS NOT NULL";

        /// <summary>Blocks: the level, the ancestor levels that must be set.</summary>
        internal const string SelectRegionInfoFromRegionLevelID = "SELECT ri.regionid, ri.level, ri.name, ri.parentid FROM regionlevelinfo rli INNER JOIN regioninfo ri ON ri.regionid = rli.{region#} WHERE rli.id = @id{ AND rli.region# IS NOT NULL}";

        internal const string SelectRegionInfoFromRegionLevelIDDisplayName = "SELECT ri.regionid, ri.level, ri.displayname, ri.parentid FROM regionlevelinfo rli INNER JOIN regioninfo ri ON ri.regionid = rli.{region#} WHERE rli.id = @id{ AND rli.region# IS NOT NULL}";

        /// <summary>Blocks: the top level, the levels below it, the subregion indexes.</summary>
        internal const string SelectIDFromRegionLevelInfo = "SELECT id FROM regionlevelinfo WHERE {region# = @region#}{ AND region# = @region#}{ AND subregion# = @subregion#}";

        /// <summary>Blocks: the level, the ancestor levels bound as @regionN.</summary>
        internal const string SelectRegionsAtLevel = "SELECT ri.regionid, ri.level, ri.displayname, ri.parentid FROM regioninfo ri WHERE {ri.level = # AND ri.regionid IN (SELECT region# FROM regionlevelinfo WHERE 1 = 1}{ AND region# = @region#}) AND ri.searchname >= @rname AND ri.searchname < @rname2 ORDER BY ri.searchname";

        internal const string SelectRegionsAtLevelStringless = "SELECT ri.regionid, ri.level, ri.displayname, ri.parentid FROM regioninfo ri WHERE {ri.level = # AND ri.regionid IN (SELECT region# FROM regionlevelinfo WHERE 1 = 1}{ AND region# = @region#}) ORDER BY ri.searchname";

        internal const string SelectExactRegionsAtLevel = "SELECT ri.regionid, ri.level, ri.displayname, ri.parentid FROM regioninfo ri WHERE {ri.level = # AND ri.regionid IN (SELECT region# FROM regionlevelinfo WHERE 1 = 1}{ AND region# = @region#}) AND ri.searchname = @rname";

        /// <summary>Blocks: the subregion index, the region ancestors, the subregion ancestors.</summary>
        internal const string SelectSubregionsAtLevel = "SELECT ri.regionid, ri.level, ri.displayname, ri.parentid FROM regioninfo ri WHERE ri.regionid IN (SELECT {subregion#} FROM regionlevelinfo WHERE 1 = 1{ AND region# = @region#}{ AND subregion# = @subregion#}) AND ri.searchname >= @rname AND ri.searchname < @rname2 ORDER BY ri.searchname";

        internal const string SelectSubregionsAtLevelStringless = "SELECT ri.regionid, ri.level, ri.displayname, ri.parentid FROM regioninfo ri WHERE ri.regionid IN (SELECT {subregion#} FROM regionlevelinfo WHERE 1 = 1{ AND region# = @region#}{ AND subregion# = @subregion#}) ORDER BY ri.searchname";

        internal const string SelectExactSubregionsAtLevel = "SELECT ri.regionid, ri.level, ri.displayname, ri.parentid FROM regioninfo ri WHERE ri.regionid IN (SELECT {subregion#} FROM regionlevelinfo WHERE 1 = 1{ AND region# = @region#}{ AND subregion# = @subregion#}) AND ri.searchname = @rname";

        /// <summary>Blocks: the parent level, the level.</summary>
        internal const string SelectParentIdOfRegion = "SELECT IFNULL({region#}, -1) FROM regionlevelinfo WHERE {region#} = @id LIMIT 1";

        /// <summary>Blocks: region level 0 (for the top subregion index), the parent index, the index.</summary>
        internal const string SelectParentIdOfSubregion = "SELECT IFNULL({region#}{subregion#}, -1) FROM regionlevelinfo WHERE {subregion#} = @id LIMIT 1";

        /// <summary>Blocks: the level.</summary>
        internal const string SelectFakezipFromRegion = "SELECT DISTINCT fz.fakezip FROM rlidtofakezip fz INNER JOIN regionlevelinfo rli ON rli.id = fz.rlid WHERE rli.{region#} = @id";

        /// <summary>Blocks: the level, twice: nearby fake zips that are not the region's own.</summary>
        internal const string SelectNeighbouringFakezipFromRegion = "SELECT DISTINCT fz.fakezip FROM rlidnearbyfakezip fz INNER JOIN regionlevelinfo rli ON rli.id = fz.rlid WHERE rli.{region#} = @id AND fz.fakezip NOT IN (SELECT own.fakezip FROM rlidtofakezip own INNER JOIN regionlevelinfo orli ON orli.id = own.rlid WHERE orli.{region#} = @id)";

        internal const string SelectFakezipFromSubregion = "SELECT DISTINCT fz.fakezip FROM rlidtofakezip fz INNER JOIN regionlevelinfo rli ON rli.id = fz.rlid WHERE rli.{subregion#} = @id";

        internal const string SelectNeighbouringFakezipFromSubregion = "SELECT DISTINCT fz.fakezip FROM rlidnearbyfakezip fz INNER JOIN regionlevelinfo rli ON rli.id = fz.rlid WHERE rli.{subregion#} = @id AND fz.fakezip NOT IN (SELECT own.fakezip FROM rlidtofakezip own INNER JOIN regionlevelinfo orli ON orli.id = own.rlid WHERE orli.{subregion#} = @id)";
    }
}
