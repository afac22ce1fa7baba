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

#include <stddef.h>
#include <stdint.h>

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
} gb_link;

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
} gb_table;

/* Loads <folder>/streets.txt. NULL on a fault, with error and message set
 * (GB_NoSuchRepository: no table in the folder; GB_CorruptData: "line N: ..."). */
gb_table *gb_table_load(const char *folder, uint32_t file_no, GBError *error, char **message);
void gb_table_free(gb_table *t);

/* Lookups by id from the table; NULL when absent. */
const gb_link *gb_table_link_by_id(const gb_table *t, uint32_t id);
const gb_node *gb_table_node_by_id(const gb_table *t, uint32_t id);
/* The value of an info record, or NULL. */
const char *gb_table_info(const gb_table *t, const char *key);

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
 * Repositories (IRepository* on the managed side): a simple repository is one folder with its
 * street table; a multi repository holds other repositories. Reference counted; the process
 * default and the thread-current repository each hold a reference.
 * ---------------------------------------------------------------------------------------- */
typedef struct gb_repos {
	int multi;		/* 0: simple, 1: multi */
	int refs;
	uint32_t id;		/* ReposGetId; for a simple repository also table->file_no */
	char *path;		/* the folder */
	gb_table *table;	/* simple only */
	struct gb_repos **subs;	/* multi only */
	int nsubs, capsubs;
	struct gb_repos *next_live;	/* registry of live repositories */
} gb_repos;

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
 * File streams (GBFS_FILE / GBFSFileHandle*): plain files, in a repository folder or anywhere.
 * ---------------------------------------------------------------------------------------- */
typedef struct gb_file gb_file;
gb_file *gb_file_open(const char *path, GBError *error, char **message);
void gb_file_close(gb_file *f);

#endif
