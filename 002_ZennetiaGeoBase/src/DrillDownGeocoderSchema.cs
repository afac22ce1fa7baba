#region Header

/* =====================================================================
 * Summary: Contains SQL statements and data associated with the geocoder
 * =====================================================================
 */

#endregion

using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase
{
    /// <summary>
    ///     Provides table and sql schema for the database to store machine generated shapefile region data
    /// </summary>
    [Unobfuscated]
    internal static class DrillDownGeocoderSchema
    {
        #region Fields
        /// <summary>
        /// The revision text is written into this statement as a literal rather than bound as a
        /// parameter, and it repeats RevisionString exactly, so editing one without the other makes
        /// the stored Revision row disagree with RevisionString.
        /// </summary>
        internal static readonly string InsertRevisionData = "INSERT INTO datainfo (name,value) VALUES ('Revision','" +
                                                             "$Revision: 16901 $" + "')";

        internal static readonly string RevisionString = "$Revision: 16901 $";

        /// <summary>
        /// Unlike the other CREATE TABLE statements this has no IF NOT EXISTS, so running it on a
        /// database that already has datainfo makes SQLite raise an error; the table holds the
        /// name/value text pairs written by InsertData and InsertRevisionData and read by
        /// SelectData.
        /// </summary>
        internal static readonly string CreateDataInfoTable = "CREATE TABLE datainfo (name TEXT, value TEXT)";

        /// <summary>
        /// id is INTEGER PRIMARY KEY, so it is SQLite's rowid and a second insert with the same id
        /// fails, while name carries no uniqueness rule and lookups by name can return several
        /// rows.
        /// </summary>
        internal static readonly string CreateRegionInfoTable =
            "CREATE TABLE IF NOT EXISTS regioninfo (id INTEGER PRIMARY KEY, name TEXT, regiontype INTEGER, " +
            "displayname TEXT)";

        /// <summary>
        /// The "|$ ... |" segments and "#" marks are not SQLite syntax, so this and every statement
        /// containing them must be rewritten before SQLite can run it. As written only id is
        /// declared; columns such as region0, which InsertRegionLevelInfo and
        /// SelectRegionLevelInfoByRegion name directly, exist only once those segments are
        /// expanded.
        /// </summary>
        internal static readonly string CreateRegionLevelTable =
            "CREATE TABLE IF NOT EXISTS regionlevelinfo (id INTEGER PRIMARY KEY" +
            "|$ ,region# INTEGER||$ ,subregion# INTEGER|)";

        /// <summary>
        /// regionid is not a key, so one region can own several rows here and SelectRegionLocation
        /// may return more than one pair.
        /// </summary>
        internal static readonly string CreateBoundingBoxTable =
            "CREATE TABLE IF NOT EXISTS boundingboxes (regionid INTEGER, latlon1 INTEGER, latlon2 INTEGER)";

        /// <summary>
        /// fakezip is the primary key, so each fakezip belongs to exactly one rlid, while one rlid
        /// may own many fakezips.
        /// </summary>
        internal static readonly string CreateRLToFakeZipTable =
            "CREATE TABLE IF NOT EXISTS rlidtofakezip (fakezip INTEGER PRIMARY KEY, rlid INTEGER)";

        /// <summary>
        /// There is no key or uniqueness rule here, so the same rlid/fakezip pair can be stored
        /// more than once; queries that need unique results add DISTINCT.
        /// </summary>
        internal static readonly string CreateRLNeighbouringFakeZipTable =
            "CREATE TABLE IF NOT EXISTS rlidnearbyfakezip (rlid INTEGER, fakezip INTEGER)";

        /// <summary>
        /// No index on pclocations is created in this class, so SelectLocationFromPostcode scans
        /// the table; one prefix may also be stored with several locations.
        /// </summary>
        internal static readonly string CreatePostcodeLocations =
            "CREATE TABLE IF NOT EXISTS pclocations (prefix TEXT, location INTEGER)";

        /// <summary>
        /// As with rlidtofakezip, fakezip is unique but a prefix can map to many fakezips;
        /// IndexPrefixesOnFakeZips serves lookups by prefix.
        /// </summary>
        internal static readonly string CreatePCFakeZipTable =
            "CREATE TABLE IF NOT EXISTS pctofakezip (fakezip INTEGER PRIMARY KEY, prefix TEXT)";

        internal static readonly string InsertData = "INSERT INTO datainfo (name,value) VALUES (@name,@value)";
        /// <summary>
        /// Returns no row when the name is absent and one row per stored match, since name has no
        /// unique constraint in datainfo.
        /// </summary>
        internal static readonly string SelectData = "SELECT value FROM datainfo WHERE name = @name";

        /// <summary>
        /// id is supplied explicitly instead of being assigned by SQLite, so a repeated id violates
        /// the primary key and the insert fails.
        /// </summary>
        internal static readonly string InsertRegionInfo = "INSERT INTO regioninfo (id, name, regiontype, displayname) " +
                                                           "VALUES (@id,@name,@regiontype,@displayname)";

        /// <summary>
        /// Because name is not unique in regioninfo, this can yield several ids.
        /// </summary>
        internal static readonly string SelectIDFromRegionInfo = "SELECT id FROM regioninfo WHERE name = @name";

        /// <summary>
        /// region0 is written literally and the remaining columns come from the template segments,
        /// so after expansion the column list and the VALUES list must still pair up in the same
        /// order.
        /// </summary>
        internal static readonly string InsertRegionLevelInfo =
            "INSERT INTO regionlevelinfo (id, region0|$, region#||$, subregion#|) " +
            "VALUES (@id, @region0|$,@region#||$,@subregion#|)";

        internal static readonly string SelectIDFromRegionLevelInfo =
            "SELECT id FROM regionlevelinfo WHERE |$region# = @region#| |$AND region# = @region# | |$AND subregion# = @subregion# | ";
        
        /// <summary>
        /// The composite index follows the template column order, so it helps lookups whose
        /// equality tests start from the first column, as in SelectIDFromRegionLevelInfo.
        /// </summary>
        internal static readonly string IndexRegionLevelInfo =
            "CREATE INDEX idx_regionlevelinfo ON regionlevelinfo (|$region#||$, region#||$, subregion#|)";

        internal static readonly string SelectRegionLevelInfoByRegion =
            "SELECT region0|$, region#| FROM regionlevelinfo WHERE |$region#| = @id |$AND region# = @state|";

        internal static readonly string SelectRegionInfoFromRegionLevelID =
            "SELECT DISTINCT ri.id, ri.regiontype, ri.name " +
            "FROM regioninfo AS ri INNER JOIN regionlevelinfo AS rli ON |$rli.region#| = ri.id " +
            "WHERE ri.regiontype = @regiontype |$ AND rli.region# = @region#| ORDER BY ri.name";

        /// <summary>
        /// Same join and filter as SelectRegionInfoFromRegionLevelID, but it returns displayname
        /// while still sorting by name, so the order follows the stored name, not the text
        /// returned.
        /// </summary>
        internal static readonly string SelectRegionInfoFromRegionLevelIDDisplayName =
            "SELECT DISTINCT ri.id, ri.regiontype, ri.displayname " +
            "FROM regioninfo AS ri INNER JOIN regionlevelinfo AS rli ON |$rli.region#| = ri.id " +
            "WHERE ri.regiontype = @regiontype |$ AND rli.region# = @region#| ORDER BY ri.name";

        internal static readonly string SelectRegionNameAndTypeFromID =
            "SELECT name,regiontype FROM regioninfo WHERE id = @rid";

        internal static readonly string SelectAllRegionIDs = "SELECT id FROM regioninfo";

        internal static readonly string SelectRegionInfoByRegionLevelAndSearch =
            "SELECT DISTINCT ri.id, ri.regiontype, ri.name|$, rli.region#| " +
            "FROM regionlevelinfo rli CROSS JOIN regioninfo ri " +
            "WHERE ri.name >= @rname AND ri.name < @rname2 " +
            "|$ AND rli.region# = @region#| AND |$rli.region#| = ri.id";

        /// <summary>
        /// Returns at most one row because id is the primary key; the leading space does not change
        /// the statement.
        /// </summary>
        internal static readonly string SelectRegionInfoByID =
            " SELECT ri.id, ri.regiontype, ri.name FROM regioninfo ri WHERE ri.id = @rid";

        internal static readonly string SelectRegionInfoByIDWithDisplayname =
            " SELECT ri.id, ri.regiontype, ri.displayname FROM regioninfo ri WHERE ri.id = @rid";

        /// <summary>
        /// The range test still runs on name, so a search matches the stored name even where
        /// displayname differs from it.
        /// </summary>
        internal static readonly string SelectRegionInfoByRegionLevelAndSearchDisplayName =
            "SELECT DISTINCT ri.id, ri.regiontype, ri.displayname|$, rli.region#| " +
            "FROM regionlevelinfo rli CROSS JOIN regioninfo ri " +
            "WHERE ri.name >= @rname AND ri.name < @rname2 " +
            "|$ AND rli.region# = @region#| AND |$rli.region#| = ri.id";

        /// <summary>
        /// DISTINCT collapses repeats when several regioninfo rows share the same name and display
        /// name.
        /// </summary>
        internal static readonly string SelectRegionDisplayNameByName =
            "SELECT DISTINCT displayname FROM regioninfo WHERE name = @rname";

        internal static readonly string InsertBoundingBox =
            "INSERT INTO boundingboxes (regionid, latlon1, latlon2) VALUES (@rid,@latlon1,@latlon2)";

        /// <summary>
        /// This and the other CREATE INDEX statements lack IF NOT EXISTS, so each can succeed only
        /// once per database; this index serves the regionid lookup in SelectRegionLocation.
        /// </summary>
        internal static readonly string IndexBoundingBoxes = "CREATE INDEX idx_boundingboxes ON boundingboxes(regionid)";

        internal static readonly string SelectRegionLocation =
            "SELECT latlon1, latlon2 FROM boundingboxes WHERE regionid = @rid";

        internal static readonly string InsertPostcodeLocation =
            "INSERT INTO pclocations (prefix, location) VALUES (@prefix,@location)";

        internal static readonly string SelectLocationFromPostcode =
            "SELECT pcl.location FROM pclocations pcl WHERE pcl.prefix = @prefix";

        internal static readonly string InsertRLIDAndFakeZip = "INSERT INTO rlidtofakezip (fakezip, rlid) VALUES " +
                                                               "(@fakezip,@rlid) ";

        internal static readonly string InsertRLNeighbouringFakeZip =
            "INSERT INTO rlidnearbyfakezip (rlid, fakezip) VALUES " +
            "(@rlid,@fakezip) ";
        
        internal static readonly string InsertPCFakeZip = "INSERT INTO pctofakezip (fakezip, prefix) VALUES " +
                                                          "(@fakezip,@prefix) ";

        internal static readonly string IndexPrefixesOnFakeZips = "CREATE INDEX idx_fakezipprefix ON pctofakezip (prefix)";

        internal static readonly string IndexRLIDOnFakeZips = "CREATE INDEX idx_fakeziprlid ON rlidtofakezip (rlid)";

        internal static readonly string IndexRLIDOnNeighbouringFakeZips = "CREATE INDEX idx_neighbouringfakeziprlid ON rlidnearbyfakezip (rlid)";

        /// <summary>
        /// The prefix is matched exactly with =, not as a range, and the result can hold many
        /// fakezips.
        /// </summary>
        internal static readonly string SelectFakeZipsFromPostcode =
            "SELECT fakezip FROM pctofakezip WHERE prefix = @prefix";

        internal static readonly string SelectFakeZipsFromRLID =
            "SELECT fakezip FROM rlidtofakezip WHERE rlid = @rlid ";
        
        /// <summary>
        /// Without DISTINCT this returns a fakezip more than once if the same pair was inserted
        /// repeatedly.
        /// </summary>
        internal static readonly string SelectNeighbouringFakeZipsFromRLID =
            "SELECT fakezip FROM rlidnearbyfakezip WHERE rlid = @rlid";

        /// <summary>
        /// COUNT always produces exactly one row, so an unknown prefix yields 0 rather than no row.
        /// </summary>
        internal static readonly string CountPostcodes =
            "SELECT COUNT(fakezip) FROM pctofakezip WHERE prefix = @prefix LIMIT 1";

        /// <summary>
        /// Reads the CREATE TABLE text SQLite keeps for regioninfo; no row comes back if the table
        /// does not exist.
        /// </summary>
        internal static readonly string GetRegionInfoSQL =
            "SELECT sql FROM sqlite_master WHERE type = 'table' AND name = 'regioninfo'";

        internal static readonly string ExplainQuery = "EXPLAIN @query";

        /// <summary>
        /// SQLite rebuilds the whole database file for VACUUM and refuses to run it inside an open
        /// transaction.
        /// </summary>
        internal static readonly string Vacuum = "VACUUM";

        internal static readonly string SelectNeighbouringFakezipFromRegion =
            "SELECT DISTINCT rf.fakezip FROM rlidnearbyfakezip rf " +
            " WHERE rf.rlid = (select id from regionlevelinfo rl where |$region#| = @id) and " +
            "rf.fakezip not in (SELECT rff.fakezip FROM rlidtofakezip rff WHERE " +
            "rff.rlid = (select id from regionlevelinfo rl where |$region#| = @id))";

        /// <summary>
        /// Unlike the region version, this joins every matching level row and does not remove
        /// fakezips that the subregion itself owns.
        /// </summary>
        internal static readonly string SelectNeighbouringFakezipFromSubregion =
            " SELECT DISTINCT rf.fakezip FROM rlidnearbyfakezip rf " +
            "INNER JOIN regionlevelinfo rli ON rli.id = rf.rlid " +
            "WHERE rli.|$subregion#| = @id";

        internal static readonly string SelectFakezipFromRegion =
            " SELECT DISTINCT rf.fakezip FROM rlidtofakezip rf " +
            "INNER JOIN regionlevelinfo rli ON rli.id = rf.rlid " +
            "WHERE rli.|$region#| = @id";
        
        internal static readonly string SelectFakezipFromSubregion =
            " SELECT DISTINCT rf.fakezip FROM rlidtofakezip rf " +
            "INNER JOIN regionlevelinfo rli ON rli.id = rf.rlid " +
            "WHERE rli.|$subregion#| = @id";

        /// <summary>
        /// ri.id is joined to the region template column, so the rows returned describe regions;
        /// the name filter is the same half-open range as in
        /// SelectRegionInfoByRegionLevelAndSearch, and sorting is by name, not displayname.
        /// </summary>
        internal static readonly string SelectRegionsAtLevel = " SELECT ri.id, ri.regiontype, ri.displayname " +
                                                               "FROM regioninfo ri " +
                                                               "INNER JOIN regionlevelinfo rli " +
                                                               "ON ri.id = rli.|$region#| " +
                                                               "WHERE ri.name >= @rname AND ri.name < @rname2" +
                                                               "|$ AND rli.region# = @region#| " +
                                                               "ORDER BY ri.name";

        /// <summary>
        /// Here ri.id is joined to the subregion column, so the names returned are of subregions,
        /// and the optional segments narrow the result by parent region and by subregion.
        /// </summary>
        internal static readonly string SelectSubregionsAtLevel = " SELECT ri.id, ri.regiontype, ri.displayname " +
                                                                  "FROM regionlevelinfo rli " +
                                                                  "INNER JOIN regioninfo ri " +
                                                                  "ON ri.id = rli.|$subregion#| " +
                                                                  "WHERE ri.name >= @rname AND ri.name < @rname2" +
                                                                  "|$ AND rli.region# = @region#| " +
                                                                  "|$ AND rli.subregion# = @subregion#|" +
                                                                  "ORDER BY ri.name";

        /// <summary>
        /// "WHERE 1=1" is always true, so each optional AND segment can follow it without special
        /// handling of a first condition; with no name filter, every region at the level is
        /// returned.
        /// </summary>
        internal static readonly string SelectRegionsAtLevelStringless = " SELECT ri.id, ri.regiontype, ri.displayname " +
                                                               "FROM regioninfo ri " +
                                                               "INNER JOIN regionlevelinfo rli " +
                                                               "ON ri.id = rli.|$region#| " +
                                                               "WHERE 1=1 " +
                                                               "|$ AND rli.region# = @region#| " +
                                                               "ORDER BY ri.name";

        /// <summary>
        /// Subregion counterpart of SelectRegionsAtLevelStringless, joining on the subregion column
        /// instead.
        /// </summary>
        internal static readonly string SelectSubregionsAtLevelStringless = " SELECT ri.id, ri.regiontype, ri.displayname " +
                                                                  "FROM regioninfo ri " +
                                                                  "INNER JOIN regionlevelinfo rli " +
                                                                  "ON ri.id = rli.|$subregion#| " +
                                                                  "WHERE 1=1 " +
                                                                  "|$ AND rli.region# = @region#| " +
                                                                  "|$ AND rli.subregion# = @subregion#|" +
                                                                  "ORDER BY ri.name";

        internal static readonly string SelectExactRegionsAtLevel = " SELECT ri.id, ri.regiontype, ri.displayname " +
                                                                    "FROM regioninfo ri " +
                                                                    "INNER JOIN regionlevelinfo rli " +
                                                                    "ON ri.id = rli.|$region#| " +
                                                                    "WHERE ri.name = @rname " +
                                                                    "|$ AND rli.region# = @region#| " +
                                                                    "ORDER BY ri.name";

        /// <summary>
        /// Subregion counterpart of SelectExactRegionsAtLevel, with the same exact-name rule.
        /// </summary>
        internal static readonly string SelectExactSubregionsAtLevel = " SELECT ri.id, ri.regiontype, ri.displayname " +
                                                                       "FROM regioninfo ri " +
                                                                       "INNER JOIN regionlevelinfo rli " +
                                                                       "ON ri.id = rli.|$subregion#| " +
                                                                       "WHERE ri.name = @rname " +
                                                                       "|$ AND rli.region# = @region#| " +
                                                                       "|$ AND rli.subregion# = @subregion#|" +
                                                                       "ORDER BY ri.name";
        
        internal static readonly string SelectParentIdOfRegion =
            " SELECT DISTINCT |$region#| FROM regionlevelinfo WHERE |$region#| = @id";
        internal static readonly string SelectParentIdOfSubregion =
            " SELECT DISTINCT |$region0||$subregion#| FROM regionlevelinfo WHERE |$subregion#| = @id";
        #endregion

    }
}
