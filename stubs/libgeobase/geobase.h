/*
 * libgeobase stand-in: shared header.
 *
 * This is a plain stand-in for the native GeoBase map engine, which can't be had. Every .c file
 * in this folder is built into libgeobase.so (and geobase.dll, a shim that loads the same
 * library) by libgeobase.targets. Every C file includes this header.
 *
 * Conventions (see README.md):
 *  - every exported function is named _interop_<Name> and ends with (GBError *error,
 *    char **message), the managed "out GBError, out IntPtr" pair. Call gb_ok() first, and
 *    gb_fail() on a fault; the message is malloc'd and freed by _interop_FreeErrorMessage.
 *  - map data is the street table (streets.txt) of each repository folder, loaded into the
 *    in-memory model below. Work on the current repository with gb_repos_current() and
 *    gb_repos_tables().
 */
#ifndef GEOBASE_STANDIN_H
#define GEOBASE_STANDIN_H

#include <math.h>
#include <stddef.h>
#include <stdint.h>
#include <stdio.h>

/* ------------------------------------------------------------------------------------------
 * Errors: the same numbers as Zennetia.GeoBase.Internal.GBError.
 * ---------------------------------------------------------------------------------------- */
typedef enum {
	GB_None = 0,
	GB_Unknown = 1,
	GB_OutOfMemory = 2,
	GB_CorruptData = 3,
	GB_CouldNotOpenFile = 4,
	GB_MaxOpenGBFSFilesExceeded = 5,
	GB_FileNotFound = 6,
	GB_InvalidFileName = 7,
	GB_InsufficientFilePermissions = 8,
	GB_RoutingMustHaveTwoOrMoreDifferentStops = 9,
	GB_RoutingOutOfMemory = 10,
	GB_CouldNotMapFile = 11,
	GB_NotImplemented = 12,
	GB_InvalidCamFile = 13,
	GB_InvalidAuxiliaryLayer = 14,
	GB_InvalidRegexp = 15,
	GB_NoSuchRepository = 16,
	GB_InvalidArgument = 17,
	GB_InvalidState = 18,
	GB_InvalidOperation = 19,
	GB_HexadeciTreeNotInitialized = 20,
	GB_HexadeciTreeLookupFailed = 21,
	GB_FailedToDecodePNG = 22,
	GB_TemporaryInputOutputOperation = 23,
	GB_InternalRouteError = 24,
	GB_LinkEditError = 25,
	GB_SetLinkSpeedOutOfRange = 26,
	GB_SetLinkSpeedNotSupported = 27,
	GB_WritingNotSupported = 28,
	GB_WriteFailed = 29,
	GB_ReadFailed = 30,
	GB_SeekFailed = 31,
	GB_GetFileSizeFailed = 32,
	GB_PathNotFound = 33,
	GB_FailedToFindPNGInCache = 34,
	GB_JournalFileTooOld = 35,
	GB_JournalFileVersionNotEqual = 36,
	GB_JournalDataSetHashNotEqual = 37,
	GB_AbortRequested = 38,
	GB_RouterExceededMemoryLimit = 39,
	GB_MapStyleVersionMismatch = 40,
	GB_InvalidRepositoryManifest = 41,
	GB_InvalidAccessPath = 42,
	GB_RouteStopTooFarAway = 43,
	GB_LinkWithIdNotFound = 44,
	GB_DataQueryCanceled = 45,
	GB_DataQueryLimitReached = 46
} GBError;

/* Sets *error = GB_None and *message = NULL. Every exported function calls it first. */
void gb_ok(GBError *error, char **message);
/* Sets *error = code and *message = a malloc'd, printf-formatted text. Returns 0 so that
 * "return gb_fail(...)" works in functions returning a count or a handle. */
int gb_fail(GBError *error, char **message, GBError code, const char *fmt, ...)
	__attribute__((format(printf, 4, 5)));
/* Maps an errno value from a failed open/stat to the matching GBError. */
GBError gb_errno_error(int err);

/* The managed stack at the moment of the call (through the extractor the managed start-up
 * registers), written into buf; "" when none is registered. For internal-error messages. */
void gb_managed_stack(char *buf, int size);

/* Splits a postcode through the managed splitter registered at start-up (Postcoder.SplitPostcode,
 * which reads `postcode` as a gb_string: GBToStringPointer must give the text back). Returns 1 when the
 * repository file_no has a rule for the country, 0 when not or when none is registered. */
int gb_split_postcode(int file_no, int country, const char *postcode,
	char *prefix, char *suffix, int bufsize);

/* The folder the managed assembly runs from (SetGeoBaseNetPath), else the folder of this
 * library. Never NULL. */
const char *gb_net_path(void);

/* ------------------------------------------------------------------------------------------
 * The street table: the in-memory model of one repository's streets.txt (format: README.md).
 * Everything is read-only once loaded; indexes are positions in the table's arrays.
 * ---------------------------------------------------------------------------------------- */
#define GB_STREET_TABLE_FILE "streets.txt"

typedef struct { double lat, lon; } gb_point;	/* degrees, WGS84 */

/* Street types, the bit positions of Zennetia.GeoBase.StreetType (1 << type). */
enum { GB_SUPER_HWY = 0, GB_MJR_HWY = 1, GB_SEC_HWY = 2, GB_ART_RDS = 3, GB_STREETS = 4 };

/* Link flags (gb_link.flags). */
enum {
	GB_LINK_ONEWAY     = 1 << 0,	/* travel only from `from` to `to` */
	GB_LINK_TOLL       = 1 << 1,
	GB_LINK_FERRY      = 1 << 2,
	GB_LINK_RAMP       = 1 << 3,
	GB_LINK_ROUNDABOUT = 1 << 4,
	GB_LINK_TUNNEL     = 1 << 5,
	GB_LINK_BRIDGE     = 1 << 6,
	GB_LINK_NOTRUCKS   = 1 << 7,
	GB_LINK_PRIVATE    = 1 << 8
};

/* An address range along a link, in the from->to direction; first == last == 0: none. */
typedef struct { int first, last; } gb_range;

typedef struct {
	int code;		/* the GeoBase Country number (Zennetia.GeoBase.Country) */
	char *name;		/* the short name links use, e.g. "USA" */
	int right_hand;	/* 1: traffic drives on the right */
} gb_country;

typedef struct {
	uint32_t id;		/* node id from the table */
	gb_point pos;
	int *links;		/* indexes into table->links of every link that starts or ends here */
	int nlinks;
} gb_node;

typedef struct {
	uint32_t id;		/* link id from the table, unique in its table */
	int index;		/* its position in table->links */
	int from, to;		/* indexes into table->nodes */
	gb_point *shape;	/* every point from the from-node to the to-node, both included */
	int nshape;		/* >= 2 */
	double length_m;	/* along the shape */
	double speed_kph;	/* travel speed, > 0 */
	int street_type;	/* GB_SUPER_HWY .. GB_STREETS */
	unsigned flags;		/* GB_LINK_* */
	char **names;		/* names[0] is the primary name; nnames may be 0 */
	int nnames;
	gb_range left, right;	/* house numbers on each side, in the from->to direction */
	char *left_zip, *right_zip;	/* "" when none */
	char *city, *state;		/* "" when none */
	int country;		/* index into table->countries */
	/* From the table's limit and tmc records (0: none). */
	double limit;		/* posted speed limit, in limit_mph ? mph : km/h */
	int limit_mph;
	uint32_t tmc_forward, tmc_backward;	/* packed TMC codes (LinkIdToTMC.PackTMC) */
} gb_link;

/* A map feature of a named table (a feature record): a point, a line or a polygon (one ring). */
enum { GB_FEATURE_POINT, GB_FEATURE_LINE, GB_FEATURE_POLYGON };
typedef struct {
	uint32_t id;		/* unique among the table's features */
	char *table;		/* the feature table it belongs to, e.g. "parks" */
	int kind;		/* GB_FEATURE_* */
	char *name;
	long population;	/* points: the number of inhabitants; 0 for none */
	gb_point *points;	/* the point, the line or the ring (not closed) */
	int npoints;
} gb_feature;

typedef struct {
	char *key, *value;
} gb_info;

typedef struct gb_table {
	char *folder;		/* the repository folder */
	uint32_t file_no;	/* the repository id (FeatureInfo.file of what it holds) */
	gb_info *info;		/* the table's info records, in file order */
	int ninfo;
	gb_country *countries;	/* declared countries, in file order */
	int ncountries;
	gb_node *nodes;
	int nnodes;
	gb_link *links;
	int nlinks;
	gb_point min, max;	/* bounding box of every node and shape point */
	uint32_t hash;		/* FNV-1a hash of the file's bytes */
	/* id lookups (open addressing), use the functions below */
	int *node_slots, *link_slots;
	int nslots;
	gb_feature *features;	/* feature records, in file order */
	int nfeatures;
	struct gb_point_address *point_addresses;	/* point_address records (custom.c) */
	int npoint_addresses;
	struct gb_constraint *constraints;	/* constraint records (custom.c) */
	int nconstraints;
} gb_table;

/* A house at its own place along a link (a point_address record). */
typedef struct gb_point_address {
	uint32_t link;		/* the link's id */
	char *number;		/* the house number as written */
	gb_point pos;		/* the house: where it is displayed */
	gb_point on_street;	/* the point of the link nearest it */
	int right;		/* 1: it lies right of the link (from -> to) */
} gb_point_address;

/* A constraint of the map data (a constraint record): from a link on along the links that follow,
 * under the condition blocks (ConstraintBlockType, value). */
typedef struct gb_constraint {
	uint32_t from;
	uint32_t *links;
	int nlinks;
	gb_point start, end;	/* where from meets the first link (no links: from's from-node) and the far end */
	uint32_t mph;		/* 0: closed */
	struct { uint8_t type; int32_t value; } *conditions;
	int nconditions;
} gb_constraint;

/* The records custom.c reads for the table loader: 1 read, 0 a fault (why and what tell it; why
 * NULL: out of memory), -1 a record kind it doesn't hold. gb_table_free_more frees what they keep. */
int gb_table_read_more(gb_table *t, char **f, int n, const char **why, const char **what);
void gb_table_free_more(gb_table *t);

/* Loads <folder>/streets.txt. NULL on a fault, with error and message set
 * (GB_NoSuchRepository: no table in the folder; GB_CorruptData: "line N: ..."). */
gb_table *gb_table_load(const char *folder, uint32_t file_no, GBError *error, char **message);
void gb_table_free(gb_table *t);

/* Lookups by id from the table; NULL when absent. */
const gb_link *gb_table_link_by_id(const gb_table *t, uint32_t id);
const gb_node *gb_table_node_by_id(const gb_table *t, uint32_t id);
/* The value of an info record, or NULL. */
const char *gb_table_info(const gb_table *t, const char *key);
/* A TMC code ("+108P04123") packed as LinkIdToTMC.PackTMC packs it; 0 when malformed. */
uint32_t gb_pack_tmc(const char *code);

/* Adjacency helpers. */
static inline int gb_link_other_node(const gb_link *l, int node)
{
	return l->from == node ? l->to : l->from;
}
/* 1 when the link may be travelled leaving node `node` (one-way links only from `from`). */
static inline int gb_link_allows_from(const gb_link *l, int node)
{
	return !(l->flags & GB_LINK_ONEWAY) || l->from == node;
}
/* Travel time in seconds at the link's speed. */
static inline double gb_link_seconds(const gb_link *l)
{
	return l->length_m / (l->speed_kph / 3.6);
}
/* The flags word of a managed Street: street type in the low 3 bits, 0x10 ramp,
 * 0x80 roundabout (see Street.StreetTypeFromFlags). */
static inline int gb_link_street_flags(const gb_link *l)
{
	return l->street_type | ((l->flags & GB_LINK_RAMP) ? 0x10 : 0)
		| ((l->flags & GB_LINK_ROUNDABOUT) ? 0x80 : 0);
}

/* Great-circle distance in metres. */
double gb_distance_m(gb_point a, gb_point b);

/* ------------------------------------------------------------------------------------------
 * LatLon: the managed Zennetia.GeoBase.LatLon, passed by value or pointer wherever a native
 * function takes or returns a point. Fixed point: x = (lon + 180) * 11930464,
 * y = (lat + 180) * 11930464, rounded to a multiple of 16 (round half to even, as .NET's
 * Math.Round). The 4 low bits of x are the Z level, those of y the overlay number. The managed
 * AsInt64 packs a point as ((uint64_t)y << 32) | x. Use these helpers; don't convert by hand.
 * ---------------------------------------------------------------------------------------- */
typedef struct { uint32_t x, y; } gb_latlon;

#define GB_LATLON_UNITS_PER_DEGREE 11930464.0
#define GB_LATLON_LOW_BITS 0xFu

/* Degrees to fixed point (LatLon.from_real): low bits clear, clamped into a uint32. */
static inline uint32_t gb_fixed_from_degrees(double degrees)
{
	double raw = nearbyint((degrees + 180.0) * GB_LATLON_UNITS_PER_DEGREE / 16.0) * 16.0;
	if (!(raw > 0))
		return 0;
	if (raw > (double)(UINT32_MAX - GB_LATLON_LOW_BITS))
		return UINT32_MAX - GB_LATLON_LOW_BITS;
	return (uint32_t)raw;
}
/* Fixed point to degrees (LatLon.to_real); the low bits are dropped. */
static inline double gb_fixed_to_degrees(uint32_t raw)
{
	return (raw & ~GB_LATLON_LOW_BITS) / GB_LATLON_UNITS_PER_DEGREE - 180.0;
}
static inline gb_latlon gb_latlon_from_degrees(double lat, double lon)
{
	gb_latlon p = { gb_fixed_from_degrees(lon), gb_fixed_from_degrees(lat) };
	return p;
}
static inline gb_latlon gb_latlon_from_point(gb_point p)
{
	return gb_latlon_from_degrees(p.lat, p.lon);
}
static inline gb_point gb_latlon_to_point(gb_latlon p)
{
	gb_point r = { gb_fixed_to_degrees(p.y), gb_fixed_to_degrees(p.x) };
	return r;
}
static inline uint32_t gb_latlon_zlevel(gb_latlon p) { return p.x & GB_LATLON_LOW_BITS; }
static inline uint32_t gb_latlon_overlay(gb_latlon p) { return p.y & GB_LATLON_LOW_BITS; }
static inline uint64_t gb_latlon_as_int64(gb_latlon p) { return ((uint64_t)p.y << 32) | p.x; }

/* ------------------------------------------------------------------------------------------
 * The structs the managed code marshals (GBMarshalHelper.Structs.cs and the files it names).
 * Field order and types match the C# declarations; 64-bit: pointers are 8 bytes.
 * Strings are UTF-8. "Borrowed" pointers stay owned by the library.
 * ---------------------------------------------------------------------------------------- */

/* FeatureInfo: a feature (street, link, user record) in a repository: file = the repository id,
 * offset = the feature's number in it (for a street: its link id). pad is unused. */
typedef struct { uint32_t offset, file, pad; } gb_feature_info;

/* gb_string: a string handle. In the stand-in the id is the UTF-8 text itself, and
 * _interop_GBToStringPointer(gb_string) returns it. */
typedef struct { const void *id; } gb_string;

/* MoreNameInformation / PosLenPair: byte positions and lengths inside a UTF-8 street name. */
typedef struct { uint8_t pos, len; } gb_pos_len;
typedef struct { gb_pos_len prefix, typ_bef, typ_aft, suffix; } gb_more_name_info;

/* GBMarshalHelper.gb_name_info: where the base name lies (bytes); hasNameInfo 0: mno empty. */
typedef struct {
	gb_more_name_info mno;
	int baseLen, baseLoc;
	int hasNameInfo;
} gb_name_info;

/* Delta-encoded points (gb_street.points, LocalStreetLink points; GBMarshalHelper.DeDeltaPoints):
 * per point two int32 (dx, dy) in LatLon units, the first from the given start (gb_street: 0,0),
 * each next from the point before. With gb_street.flags2 & GB_STREET_POINTS_Z, each pair is
 * followed by an int32 Z level, added into that point's x. */
#define GB_STREET_POINTS_Z 0x8

/* GBMarshalHelper.gb_street: one street (GeoBaseLookupStreet, GeoBaseQueryStreets/NextStreet).
 * Names packed from slot 0; a NULL id ends them. Borrowed until the query's cleanup. */
typedef struct {
	gb_feature_info offset;
	int flags;		/* gb_link_street_flags() */
	int flags2;		/* GB_STREET_POINTS_Z */
	uint32_t num_links;
	uint32_t leftzip, rightzip;	/* fake zips of each side */
	gb_string names[8];
	uint32_t nameid[8];
	gb_name_info name_info[8];
	int num_points;
	const int32_t *points;	/* delta-encoded from 0,0 */
} gb_street;

/* GBMarshalHelper.gb_streetpoints (GeoBaseLookupStreetPoints; GeoBaseFreeStreetPointsResult). */
typedef struct {
	gb_feature_info offset;
	gb_latlon *points;
	uint32_t num_points;
} gb_streetpoints;

/* GBMarshalHelper.NativeLineString (GeoBaseLookupLinkEnds, feature geometry). */
typedef struct {
	gb_latlon *points;
	uint32_t num_points;
} gb_native_line_string;

/* GBMarshalHelper.NativeList / NativePolygon: rings are gb_native_line_string*, outer first. */
typedef struct { void **items; int count; } gb_native_list;
typedef struct { gb_native_list rings; } gb_native_polygon;

/* GBMarshalHelper.NativeColumnData / NativeFeature: numColumns headers (an int FieldDataType,
 * then a 32-byte name) and the values packed back to back in that order. geometry is a
 * gb_latlon* (FeatureType Point), gb_native_line_string* (Line) or gb_native_polygon* (Polygon). */
typedef struct {
	uint8_t *columns;
	uint8_t *values;
	int numColumns;
} gb_native_column_data;
typedef struct {
	gb_feature_info offset;
	int type;		/* FeatureType */
	void *geometry;
	gb_native_column_data columnData;
} gb_native_feature;

/* GBMarshalHelper.GB_FINDADDRESS_Mask: gb_address.file_type. */
enum {
	GB_FINDADDRESS_STRUCTURED_FILE = 0x01,	/* regions/subregions, not city + region code */
	GB_FINDADDRESS_NO_REGION       = 0x02,
	GB_FINDADDRESS_SETTLEMENT_FILE = 0x04,	/* subregions are filled */
	GB_FINDADDRESS_MATCHED_REGION  = 0x08,	/* region is a gb_string id, not a code */
	GB_FINDADDRESS_SHORT_POSTCODE  = 0x10,	/* zip_code holds a 5-digit postcode */
	GB_FINDADDRESS_FULL_POSTCODE   = 0x20,	/* post_code holds the full postcode */
	GB_FINDADDRESS_FILE_NO_FOLLOWS = 0x40
};

/* GBMarshalHelper.gb_address: an address found by the reverse geocoder or the router
 * (GeoBase_ReverseGeoCoder_Rgc/RgcFull, RoutingGetIntersectionInfo, GeoBaseQueryLinkInfo).
 * street_name is malloc'd by the callee and freed by the managed marshaller (never by
 * GeoBase_ReverseGeoCoder_Cleanup); every other pointer is the library's until Cleanup.
 * "consecutive" strings are count UTF-8 strings stored one after the other, each NUL-ended. */
typedef struct {
	gb_feature_info offset;	/* the street */
	int street_number;
	char *street_name;		/* primary name; NULL: no street */
	const char *full_street_number;	/* as written ("12B"); NULL: none */
	const char *names;		/* consecutive: every name, names[0] == street_name */
	int name_count;
	const uint8_t *name_kinds;	/* per name: low 4 bits DirectionOnSign, 0x10 highway name */
	int file_type;		/* GB_FINDADDRESS_* */
	const void *region;	/* two ASCII letters in the low bytes, or a gb_string id (MATCHED_REGION) */
	const char *city;
	const char *regions;	/* consecutive, largest first */
	int region_count;
	const char *subregions;	/* consecutive */
	int subregion_count;
	int zip_code;
	const void *post_code;	/* gb_string id */
	int country;		/* Country */
} gb_address;

/* GBMarshalHelper.geocode_extra_info. */
typedef struct {
	uint32_t link_no;	/* the link of gb_address.offset the point snapped to */
	int on_segment;		/* 1: on the link, 0: beyond its ends. RoutingGetIntersectionInfo gives
			 * the index of the shape segment instead (VirtualIntersection.PointsTo) */
	gb_latlon point;	/* the point on the link nearest the location */
	gb_latlon node;		/* the end of the link nearest that point */
	int left;		/* 1: the location lies left of the link (from -> to) */
} gb_geocode_extra_info;

/* GBMarshalHelper.ReverseGeocodeInteropArgs: ReverseGeoCodeArgs. mode: ReverseGeoCodeMode flags
 * (0 all links, 1 must have a name, 2 real links only, 4 vehicles allowed only). */
typedef struct {
	gb_latlon location;
	double speed;		/* mph; -1: unknown */
	int global;
	int mode;
	double fallbackThresholdMeters;
	int fallbackMode;
	double crossStreetDist;
	double heading;		/* degrees; DBL_MAX: unknown */
	const char **lastNames;
	int numLastNames;
	double maxDistance;
	double alignSearchLimit;	/* metres */
	int useRoadWidth;
} gb_reverse_geocode_args;

/* Internal.gb_geocode_addr: a forward-geocode query (GeoBaseGeocode's address) and each record it
 * finds. In a query, street is the street name; with hasNameInfo its base name is the
 * basenameLen bytes at basenameLoc. number 0: none; file_no -1 (or 0): every file of the search files.
 * In a result the strings are borrowed from the street table. lat/lon, intersect_lat/lon are
 * LatLon units (the display point beside the street, and the point on it); match_type is a
 * GeoCodeMatch. */
typedef struct {
	gb_feature_info street_offset;
	int file_no;
	int number, min_number, max_number;
	int match_type;
	int subregion_count;
	const char *street;
	gb_more_name_info parsing;
	int basenameLen, basenameLoc, hasNameInfo;
	const char *city;
	const char *state;
	const char *state_short;
	const char *county;
	const char *subregions;	/* consecutive */
	const char *post_code;
	const char *post_code_suffix;
	int zip;
	uint32_t lat, lon, intersect_lat, intersect_lon;
	int country;
	int isShortState;
	int file_type;		/* CountryFileStructure */
	int hasBounds;
	uint32_t boundsBottom, boundsLeft, boundsTop, boundsRight;
} gb_geocode_addr;

/* GeoCoding's SEARCH_TYPE: what GeoBaseGeocode looks for. With a street, ZIP and CITY look in the
 * query's postcode or city, STREET anywhere; _NONUM ignores the house number. Without a street,
 * ZIP, CITY, STATE and REGION find the area itself. */
enum { GB_SEARCH_ZIP, GB_SEARCH_CITY, GB_SEARCH_STREET, GB_SEARCH_ZIP_NONUM, GB_SEARCH_CITY_NONUM,
	GB_SEARCH_STREET_NONUM, GB_SEARCH_STATE, GB_SEARCH_REGION, GB_SEARCH_ZIP_WITHSUFFIX };

/* GeoCodeMatch. */
enum { GB_MATCH_STREET, GB_MATCH_CITY, GB_MATCH_STATE, GB_MATCH_STATE_ALONE, GB_MATCH_ZIP,
	GB_MATCH_SUBURB, GB_MATCH_REGION, GB_MATCH_FULL_POSTCODE, GB_MATCH_POINT_ADDRESS };

/* GBMarshalHelper.gb_searchStreetParams (searchStreets returns num_results, one record per street
 * of a city, as a street search of GeoBaseGeocode gives them; searchStreetsCleanup frees results). */
typedef struct {
	const char *name;	/* the start of a street name: whole words, the last one maybe cut short */
	int file_no;		/* 0: every table of the current repository */
	int country;		/* 0: any */
	int max_results;
	gb_geocode_addr *results;
	uint32_t num_results;
} gb_search_street_params;

/* GBMarshalHelper.Names (GetStreetBasenames): 8 slots, a NULL name for an empty one; start/len:
 * the base name's bytes in each name. */
typedef struct {
	const void *name[8];	/* gb_string ids */
	int start[8];
	int len[8];
} gb_names;

/* Callbacks: GBMarshalHelper.FailDelegate (GeoBaseFailHandler) and sendBackPostCodeDelegate
 * (GeoBaseGetFullPostcodesOnStreet: once per postcode, its house-number range and suffix). */
typedef void (*gb_fail_handler)(const char *message);
typedef void (*gb_send_back_postcode)(int min, int max, const char *suffix, int suffixlen);

/* A postcode's fake zip in the table (gb_street.leftzip/rightzip, PostcodeReader): its 1-based
 * place among the table's distinct postcodes (each link's left, then right, in file order), 0
 * for none. */
uint32_t gb_table_fakezip(const gb_table *t, const char *zip);

/* Allocator* (CreateGeocoderAllocator, Allocator_Alloc): memory that lives until the allocator
 * is deleted. gb_alloc gives zeroed bytes, NULL when out of memory. */
typedef struct gb_allocator gb_allocator;
void *gb_alloc(gb_allocator *a, size_t size);

/* A query handle as the feature queries (query.c) make it, which GeoBaseEndQuery frees: memory
 * it owns (zeroed), and a map feature as those queries give it (columns "name", "population"). */
void *gb_query_new(void);
void *gb_query_alloc(void *q, size_t size);
gb_native_feature *gb_query_feature(void *q, const gb_table *t, const gb_feature *f);
void gb_query_free(void *q);

/* ------------------------------------------------------------------------------------------
 * Repositories (IRepository* on the managed side): a simple repository is one folder with its
 * street table; a multi repository holds other repositories. Reference counted; the process
 * default and the thread-current repository each hold a reference.
 * ---------------------------------------------------------------------------------------- */
typedef struct gb_repos {
	int multi;		/* 0: simple, 1: multi */
	int refs;
	uint32_t id;		/* ReposGetId; for a simple repository also table->file_no */
	char *path;		/* the folder, or the .gbfs file */
	gb_table *table;	/* simple only */
	struct gb_repos **subs;	/* multi only */
	int nsubs, capsubs;
	struct gb_repos *next_live;	/* registry of live repositories */
	/* Data of another kind of repository (gbdb.c: a transactional repository's database;
	 * table is NULL then). free_ext, when set, frees it with the repository. */
	void *ext;
	void (*free_ext)(struct gb_repos *r);
} gb_repos;

/* A new simple repository over `path` with no street table (for repositories of another kind,
 * which set ext). Handed out with no reference; NULL when out of memory. */
gb_repos *gb_repos_create(const char *path);

void gb_repos_addref(gb_repos *r);
void gb_repos_release(gb_repos *r);
/* The thread-current repository, else the process default (loaded from gb_net_path() when
 * none was set; NULL if that folder can't be read). Borrowed: no reference is added. */
gb_repos *gb_repos_current(void);
/* The simple repository with this id (a file_no), or NULL. Borrowed. */
gb_repos *gb_repos_find(uint32_t id);
/* Fills out[0..max) with the street tables under r (r itself, or every simple repository
 * nested in a multi, depth first) and returns how many there are (may exceed max). */
int gb_repos_tables(gb_repos *r, gb_table **out, int max);

/* ------------------------------------------------------------------------------------------
 * Traffic (traffic.c): the speed in mph that a Traffic (TrafficCreateUnmanaged) or a traffic
 * source gives link l of table t at `time` (Unix seconds), travelling from its from-node
 * (forward) or towards it; -1 when none knows. For routing: the strategy's link speed override.
 * ---------------------------------------------------------------------------------------- */
int gb_traffic_link_speed_mph(void *traffic, const gb_table *t, const gb_link *l, int forward, uint64_t time);

/* ------------------------------------------------------------------------------------------
 * Routing (routing.c): the slot in which a routing strategy (RoutingStrategy.UnmanagedStrategy)
 * keeps the traffic link-speed override TrafficSetLinkSpeedOverride gives it; NULL for none.
 * ---------------------------------------------------------------------------------------- */
void **gb_strategy_link_speed_override(void *strategy);

/* ------------------------------------------------------------------------------------------
 * File streams (GBFS_FILE / GBFSFileHandle*): plain files, in a repository folder or anywhere,
 * and the files of a .gbfs file.
 * ---------------------------------------------------------------------------------------- */
typedef struct gb_file gb_file;
gb_file *gb_file_open(const char *path, GBError *error, char **message);
void gb_file_close(gb_file *f);
/* A .gbfs file (a regular file so named) is a GBFS: a tar archive of a repository's files.
 * gb_gbfs_fopen opens a path for reading: <name>.gbfs/<file> is that file of the archive (a
 * copy), any other path the plain file. NULL, with errno set, when there is none. */
int gb_is_gbfs(const char *path);
FILE *gb_gbfs_fopen(const char *path);

#endif
