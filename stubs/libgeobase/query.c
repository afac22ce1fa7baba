/*
 * libgeobase stand-in: data queries over the street tables of the current repository
 * (GBInterop: GeoBaseQueryStreets[AtPoints], GeoBaseNextStreet, GeoBaseCleanupQueryStreets,
 * GeoBaseLookupStreet, GeoBaseFreeStreetResult, GeoBaseQueryLinks, the feature queries
 * GeoBaseQuery{Polygons,Lines,Points}[Nearest] and GeoBaseEndQuery, speed limits and the
 * regional speed-limit profiles).
 *
 * A street is one link of a table: FeatureInfo.offset is the link id, FeatureInfo.file the
 * table's file_no, and it has one link (link number 0). Map features are the table's feature
 * records; speed limits come from its limit records, else from the regional profile of the
 * link's country and street type, else from the link's travel speed (estimated).
 */
#define _GNU_SOURCE
#include <ctype.h>
#include <float.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include "geobase.h"

#define MAX_TABLES 256

/* ------------------------------------------------------------------------------------------
 * Helpers
 * ---------------------------------------------------------------------------------------- */

/* A gb_string id is the UTF-8 text itself. Weak: another area may define the same. */
__attribute__((weak))
const char *_interop_GBToStringPointer(gb_string s, GBError *error, char **message)
{
	gb_ok(error, message);
	return s.id;
}

/* Managed Rectangle: fixed-point corners, x1/y1 the low ones. */
typedef struct { uint32_t x1, y1, x2, y2; } q_rect;

static int cancelled(const int *cancel)
{
	return cancel && *cancel;
}

static int rect_meets_points(const q_rect *r, const gb_point *pts, int n)
{
	uint32_t x1 = UINT32_MAX, y1 = UINT32_MAX, x2 = 0, y2 = 0;
	int i;

	for (i = 0; i < n; i++) {
		gb_latlon p = gb_latlon_from_point(pts[i]);
		if (p.x < x1) x1 = p.x;
		if (p.x > x2) x2 = p.x;
		if (p.y < y1) y1 = p.y;
		if (p.y > y2) y2 = p.y;
	}
	return n > 0 && x1 <= r->x2 && x2 >= r->x1 && y1 <= r->y2 && y2 >= r->y1;
}

/* Metres from p to the segment a-b (flat earth around p, fine at street scale). */
static double segment_distance_m(gb_point p, gb_point a, gb_point b)
{
	const double m = 111194.9;	/* metres per degree of latitude */
	double k = cos(p.lat * M_PI / 180.0);
	double ax = (a.lon - p.lon) * m * k, ay = (a.lat - p.lat) * m;
	double bx = (b.lon - p.lon) * m * k, by = (b.lat - p.lat) * m;
	double dx = bx - ax, dy = by - ay, len2 = dx * dx + dy * dy, t = 0;

	if (len2 > 0) {
		t = -(ax * dx + ay * dy) / len2;
		t = t < 0 ? 0 : t > 1 ? 1 : t;
	}
	return hypot(ax + t * dx, ay + t * dy);
}

static double polyline_distance_m(gb_point p, const gb_point *pts, int n)
{
	double best = n ? gb_distance_m(p, pts[0]) : DBL_MAX;
	int i;

	for (i = 1; i < n; i++) {
		double d = segment_distance_m(p, pts[i - 1], pts[i]);
		if (d < best)
			best = d;
	}
	return best;
}

/* Even-odd test of p against the ring. */
static int ring_contains(gb_point p, const gb_point *ring, int n)
{
	int i, j, in = 0;

	for (i = 0, j = n - 1; i < n; j = i++)
		if ((ring[i].lat > p.lat) != (ring[j].lat > p.lat)
			&& p.lon < (ring[j].lon - ring[i].lon) * (p.lat - ring[i].lat) / (ring[j].lat - ring[i].lat) + ring[i].lon)
			in = !in;
	return in;
}

static double feature_distance_m(gb_point p, const gb_feature *f)
{
	double d;

	if (f->kind == GB_FEATURE_POLYGON) {
		if (ring_contains(p, f->points, f->npoints))
			return 0;
		d = polyline_distance_m(p, f->points, f->npoints);
		return fmin(d, segment_distance_m(p, f->points[f->npoints - 1], f->points[0]));
	}
	return polyline_distance_m(p, f->points, f->npoints);
}

/* The tables of the current repository; 0 (with a fault) when there is none. */
static int current_tables(gb_table **tables, const char *fn, GBError *error, char **message)
{
	gb_repos *r = gb_repos_current();
	int n;

	gb_ok(error, message);
	if (!r)
		return gb_fail(error, message, GB_NoSuchRepository, "%s: no repository is open", fn);
	n = gb_repos_tables(r, tables, MAX_TABLES);
	return n < MAX_TABLES ? n : MAX_TABLES;
}

static const gb_link *find_link(gb_feature_info fi, gb_table **table)
{
	gb_repos *r = gb_repos_find(fi.file);

	*table = r ? r->table : NULL;
	return *table ? gb_table_link_by_id(*table, fi.offset) : NULL;
}

/* ------------------------------------------------------------------------------------------
 * Streets: gb_street results. A result block holds the streets, a zeroed sentinel after the
 * last (NextStreet stops there) and their points; the managed side frees it with
 * GeoBaseCleanupQueryStreets / GeoBaseFreeStreetResult.
 * ---------------------------------------------------------------------------------------- */
typedef struct {
	int count;
	int32_t *points;
	gb_street streets[];
} street_block;

static uint32_t fnv(const char *s)
{
	uint32_t h = 2166136261u;

	for (; *s; s++)
		h = (h ^ (unsigned char)*s) * 16777619u;
	return h;
}

/* Fills s with link l of table t; its delta-encoded points go to pts (2 int32 a point). */
static void fill_street(gb_street *s, const gb_table *t, const gb_link *l, int32_t *pts)
{
	uint32_t x = 0, y = 0;
	int i;

	memset(s, 0, sizeof *s);
	s->offset.offset = l->id;
	s->offset.file = t->file_no;
	s->flags = gb_link_street_flags(l);
	s->num_links = 1;
	s->leftzip = gb_table_fakezip(t, l->left_zip);
	s->rightzip = gb_table_fakezip(t, l->right_zip);
	for (i = 0; i < l->nnames && i < 8; i++) {
		s->names[i].id = l->names[i];
		s->nameid[i] = fnv(l->names[i]);
		s->name_info[i].baseLoc = 0;
		s->name_info[i].baseLen = (int)strlen(l->names[i]);
	}
	for (i = 0; i < l->nshape; i++) {
		gb_latlon p = gb_latlon_from_point(l->shape[i]);
		pts[2 * i] = (int32_t)(p.x - x);
		pts[2 * i + 1] = (int32_t)(p.y - y);
		x = p.x;
		y = p.y;
	}
	s->num_points = l->nshape;
	s->points = pts;
}

static street_block *street_block_new(gb_table **tables, const gb_link **links, int n)
{
	street_block *b;
	size_t npts = 0;
	int i;

	for (i = 0; i < n; i++)
		npts += (size_t)links[i]->nshape * 2;
	b = calloc(1, sizeof *b + (size_t)(n + 1) * sizeof(gb_street));
	if (!b)
		return NULL;
	b->points = malloc((npts ? npts : 1) * sizeof(int32_t));
	if (!b->points) {
		free(b);
		return NULL;
	}
	b->count = n;
	for (i = 0, npts = 0; i < n; i++) {
		fill_street(&b->streets[i], tables[i], links[i], b->points + npts);
		npts += (size_t)links[i]->nshape * 2;
	}
	return b;
}

static void street_block_free(gb_street *first)
{
	street_block *b;

	if (!first)
		return;
	b = (street_block *)((char *)first - offsetof(street_block, streets));
	free(b->points);
	free(b);
}

/* A growing list of (table, link) pairs. */
typedef struct {
	gb_table **tables;
	const gb_link **links;
	int n, cap;
} link_list;

static int link_list_add(link_list *ll, gb_table *t, const gb_link *l)
{
	if (ll->n == ll->cap) {
		int cap = ll->cap ? ll->cap * 2 : 32;
		gb_table **nt = realloc(ll->tables, (size_t)cap * sizeof *nt);
		const gb_link **nl = nt ? realloc(ll->links, (size_t)cap * sizeof *nl) : NULL;
		if (nt)
			ll->tables = nt;
		if (!nl)
			return 0;
		ll->links = nl;
		ll->cap = cap;
	}
	ll->tables[ll->n] = t;
	ll->links[ll->n++] = l;
	return 1;
}

static void link_list_free(link_list *ll)
{
	free(ll->tables);
	free(ll->links);
}

static int type_wanted(const gb_link *l, int types)
{
	return (types & (1 << l->street_type)) != 0;
}

/* Hands the links found out as a street block (*road); returns how many. */
static int streets_out(link_list *ll, void **road, GBError *error, char **message)
{
	street_block *b = street_block_new(ll->tables, ll->links, ll->n);

	link_list_free(ll);
	if (!b) {
		*road = NULL;
		return gb_fail(error, message, GB_OutOfMemory, "out of memory");
	}
	*road = b->streets;
	return b->count;
}

int _interop_GeoBaseQueryStreets(void **road, const q_rect *rect, int types, const int *cancel,
	GBError *error, char **message)
{
	gb_table *tables[MAX_TABLES];
	link_list ll = { 0 };
	int nt = current_tables(tables, "GeoBaseQueryStreets", error, message), i, k;

	*road = NULL;
	if (*error)
		return 0;
	for (i = 0; i < nt; i++)
		for (k = 0; k < tables[i]->nlinks; k++) {
			const gb_link *l = &tables[i]->links[k];
			if (cancelled(cancel)) {
				link_list_free(&ll);
				return gb_fail(error, message, GB_DataQueryCanceled, "GeoBaseQueryStreets: cancelled");
			}
			if (type_wanted(l, types) && rect_meets_points(rect, l->shape, l->nshape)
				&& !link_list_add(&ll, tables[i], l)) {
				link_list_free(&ll);
				return gb_fail(error, message, GB_OutOfMemory, "out of memory");
			}
		}
	return streets_out(&ll, road, error, message);
}

/* The streets with a point (node or shape point) at one of the points, Z levels and overlays
 * aside. */
int _interop_GeoBaseQueryStreetsAtPoints(void **road, const gb_latlon *points, int npoints, int types,
	const int *cancel, GBError *error, char **message)
{
	gb_table *tables[MAX_TABLES];
	link_list ll = { 0 };
	int nt = current_tables(tables, "GeoBaseQueryStreetsAtPoints", error, message), i, k, j, q;

	*road = NULL;
	if (*error)
		return 0;
	for (i = 0; i < nt; i++)
		for (k = 0; k < tables[i]->nlinks; k++) {
			const gb_link *l = &tables[i]->links[k];
			int hit = 0;
			if (cancelled(cancel)) {
				link_list_free(&ll);
				return gb_fail(error, message, GB_DataQueryCanceled, "GeoBaseQueryStreetsAtPoints: cancelled");
			}
			if (!type_wanted(l, types))
				continue;
			for (j = 0; j < l->nshape && !hit; j++) {
				gb_latlon p = gb_latlon_from_point(l->shape[j]);
				for (q = 0; q < npoints && !hit; q++)
					hit = (points[q].x & ~GB_LATLON_LOW_BITS) == p.x && (points[q].y & ~GB_LATLON_LOW_BITS) == p.y;
			}
			if (hit && !link_list_add(&ll, tables[i], l)) {
				link_list_free(&ll);
				return gb_fail(error, message, GB_OutOfMemory, "out of memory");
			}
		}
	return streets_out(&ll, road, error, message);
}

gb_street *_interop_GeoBaseNextStreet(gb_street *s, GBError *error, char **message)
{
	gb_ok(error, message);
	return s && s[1].offset.file ? s + 1 : NULL;
}

void _interop_GeoBaseCleanupQueryStreets(gb_street *first, GBError *error, char **message)
{
	gb_ok(error, message);
	street_block_free(first);
}

/* One street by its FeatureInfo; freed with GeoBaseFreeStreetResult (GBMarshalHelper.QueryStreet). */
gb_street *_interop_GeoBaseLookupStreet(gb_feature_info fi, GBError *error, char **message)
{
	gb_table *t;
	const gb_link *l = find_link(fi, &t);
	street_block *b;

	gb_ok(error, message);
	if (!l) {
		gb_fail(error, message, GB_LinkWithIdNotFound, "GeoBaseLookupStreet: no street %u in repository %u", fi.offset, fi.file);
		return NULL;
	}
	b = street_block_new(&t, &l, 1);
	if (!b)
		gb_fail(error, message, GB_OutOfMemory, "out of memory");
	return b ? b->streets : NULL;
}

void _interop_GeoBaseFreeStreetResult(gb_street *s, GBError *error, char **message)
{
	gb_ok(error, message);
	street_block_free(s);
}

/* The streets meeting rect, into buffer; *size is its capacity, and is set to the number found,
 * or to minus that number when they don't fit. */
void _interop_GeoBaseQueryLinks(const q_rect *rect, gb_feature_info *buffer, int *size, const int *cancel,
	GBError *error, char **message)
{
	gb_table *tables[MAX_TABLES];
	int nt = current_tables(tables, "GeoBaseQueryLinks", error, message), i, k, n = 0;

	if (*error)
		return;
	for (i = 0; i < nt; i++)
		for (k = 0; k < tables[i]->nlinks; k++) {
			const gb_link *l = &tables[i]->links[k];
			if (cancelled(cancel)) {
				gb_fail(error, message, GB_DataQueryCanceled, "GeoBaseQueryLinks: cancelled");
				return;
			}
			if (!rect_meets_points(rect, l->shape, l->nshape))
				continue;
			if (n < *size) {
				buffer[n].offset = l->id;
				buffer[n].file = tables[i]->file_no;
				buffer[n].pad = 0;
			}
			n++;
		}
	*size = n <= *size ? n : -n;
}

/* ------------------------------------------------------------------------------------------
 * Map features: GeoBaseQuery{Polygons,Lines,Points}[Nearest]. The results are a gb_native_list
 * of gb_native_feature with two columns, "name" (FdtStringPointer) and "population" (FdtInt),
 * all owned by the query handle until GeoBaseEndQuery.
 * ---------------------------------------------------------------------------------------- */
enum { FDT_INT = 3, FDT_STRING_POINTER = 7 };	/* GISObject.FieldDataType */
enum { FT_LINE = 1, FT_POLYGON = 2, FT_POINT = 4 };	/* FeatureType */
#define COLUMN_SIZE 36	/* an int type and a 32-byte name */

typedef struct {
	void **blocks;
	int n, cap;
} query_handle;

static void *qalloc(query_handle *q, size_t size)
{
	void *p;

	if (q->n == q->cap) {
		int cap = q->cap ? q->cap * 2 : 64;
		void **nb = realloc(q->blocks, (size_t)cap * sizeof *nb);
		if (!nb)
			return NULL;
		q->blocks = nb;
		q->cap = cap;
	}
	p = calloc(1, size ? size : 1);
	if (p)
		q->blocks[q->n++] = p;
	return p;
}

static void query_free(query_handle *q)
{
	int i;

	if (!q)
		return;
	for (i = 0; i < q->n; i++)
		free(q->blocks[i]);
	free(q->blocks);
	free(q);
}

static gb_native_line_string *native_line(query_handle *q, const gb_point *pts, int n)
{
	gb_native_line_string *ls = qalloc(q, sizeof *ls);
	int i;

	if (!ls || !(ls->points = qalloc(q, (size_t)n * sizeof(gb_latlon))))
		return NULL;
	for (i = 0; i < n; i++)
		ls->points[i] = gb_latlon_from_point(pts[i]);
	ls->num_points = (uint32_t)n;
	return ls;
}

static gb_native_feature *native_feature(query_handle *q, const gb_table *t, const gb_feature *f)
{
	gb_native_feature *nf = qalloc(q, sizeof *nf);
	uint8_t *col;

	if (!nf)
		return NULL;
	nf->offset.offset = f->id;
	nf->offset.file = t->file_no;
	if (f->kind == GB_FEATURE_POINT) {
		gb_latlon *p = qalloc(q, sizeof *p);
		if (!p)
			return NULL;
		*p = gb_latlon_from_point(f->points[0]);
		nf->type = FT_POINT;
		nf->geometry = p;
	} else if (f->kind == GB_FEATURE_LINE) {
		nf->type = FT_LINE;
		nf->geometry = native_line(q, f->points, f->npoints);
	} else {
		gb_native_polygon *poly = qalloc(q, sizeof *poly);
		gb_point *ring = qalloc(q, (size_t)(f->npoints + 1) * sizeof(gb_point));
		if (!poly || !ring || !(poly->rings.items = qalloc(q, sizeof(void *))))
			return NULL;
		/* The managed ring is closed. */
		memcpy(ring, f->points, (size_t)f->npoints * sizeof(gb_point));
		ring[f->npoints] = f->points[0];
		poly->rings.items[0] = native_line(q, ring, f->npoints + 1);
		poly->rings.count = 1;
		nf->type = FT_POLYGON;
		nf->geometry = poly;
	}
	if (!nf->geometry)
		return NULL;
	nf->columnData.numColumns = 2;
	nf->columnData.columns = col = qalloc(q, 2 * COLUMN_SIZE);
	nf->columnData.values = qalloc(q, sizeof(char *) + sizeof(int32_t));
	if (!col || !nf->columnData.values)
		return NULL;
	*(int32_t *)col = FDT_STRING_POINTER;
	strcpy((char *)col + 4, "name");
	*(int32_t *)(col + COLUMN_SIZE) = FDT_INT;
	strcpy((char *)col + COLUMN_SIZE + 4, "population");
	memcpy(nf->columnData.values, &f->name, sizeof(char *));
	*(int32_t *)(nf->columnData.values + sizeof(char *)) = (int32_t)f->population;
	return nf;
}

void *gb_query_new(void) { return calloc(1, sizeof(query_handle)); }
void *gb_query_alloc(void *q, size_t size) { return qalloc(q, size); }
gb_native_feature *gb_query_feature(void *q, const gb_table *t, const gb_feature *f) { return native_feature(q, t, f); }
void gb_query_free(void *q) { query_free(q); }

typedef struct {
	const gb_table *table;
	const gb_feature *feature;
	double distance;
} found_feature;

static int by_distance(const void *a, const void *b)
{
	double da = ((const found_feature *)a)->distance, db = ((const found_feature *)b)->distance;
	return da < db ? -1 : da > db;
}

static int table_wanted(const gb_feature *f, const char *table)
{
	return !strcasecmp(f->table, table) || (f->kind == GB_FEATURE_POINT && !strcasecmp(table, "all"));
}

/* Runs one feature query: the features of kind in `table` that meet rect (rect given), or, with
 * near given, every one within max_m of it (0: any distance) nearest first. min_pop: points
 * with fewer inhabitants are left out. */
static void feature_query(const char *fn, int kind, const char *table, const q_rect *rect, const gb_latlon *near,
	double max_m, long min_pop, const int *cancel, query_handle **handle, gb_native_list **results,
	GBError *error, char **message)
{
	gb_table *tables[MAX_TABLES];
	int nt = current_tables(tables, fn, error, message), i, k, n = 0, cap = 0;
	found_feature *found = NULL;
	gb_point at = near ? gb_latlon_to_point(*near) : (gb_point){ 0, 0 };
	query_handle *q;

	*handle = NULL;
	*results = NULL;
	if (*error)
		return;
	if (!table) {
		gb_fail(error, message, GB_InvalidArgument, "%s: no table name", fn);
		return;
	}
	for (i = 0; i < nt; i++)
		for (k = 0; k < tables[i]->nfeatures; k++) {
			const gb_feature *f = &tables[i]->features[k];
			double d = 0;
			if (cancelled(cancel)) {
				free(found);
				gb_fail(error, message, GB_DataQueryCanceled, "%s: cancelled", fn);
				return;
			}
			if (f->kind != kind || !table_wanted(f, table) || f->population < min_pop)
				continue;
			if (rect && !rect_meets_points(rect, f->points, f->npoints))
				continue;
			if (near && (d = feature_distance_m(at, f)) > max_m && max_m > 0)
				continue;
			if (n == cap) {
				found_feature *nf = realloc(found, (size_t)(cap = cap ? cap * 2 : 16) * sizeof *nf);
				if (!nf) {
					free(found);
					gb_fail(error, message, GB_OutOfMemory, "out of memory");
					return;
				}
				found = nf;
			}
			found[n++] = (found_feature){ tables[i], f, d };
		}
	if (near)
		qsort(found, (size_t)n, sizeof *found, by_distance);
	q = calloc(1, sizeof *q);
	*results = q ? qalloc(q, sizeof **results) : NULL;
	if (*results)
		(*results)->items = qalloc(q, (size_t)n * sizeof(void *));
	for (i = 0; *results && (*results)->items && i < n; i++)
		if (!((*results)->items[i] = native_feature(q, found[i].table, found[i].feature)))
			break;
	free(found);
	if (!*results || !(*results)->items || i < n) {
		query_free(q);
		*results = NULL;
		gb_fail(error, message, GB_OutOfMemory, "out of memory");
		return;
	}
	(*results)->count = n;
	*handle = q;
}

void _interop_GeoBaseQueryPolygons(query_handle **handle, gb_native_list **results, const char *table, double simp_m,
	const q_rect *rect, const int *cancel, GBError *error, char **message)
{
	(void)simp_m;
	feature_query("GeoBaseQueryPolygons", GB_FEATURE_POLYGON, table, rect, NULL, 0, 0, cancel, handle, results, error, message);
}

void _interop_GeoBaseQueryLines(query_handle **handle, gb_native_list **results, const char *table, double simp_m,
	const q_rect *rect, const int *cancel, GBError *error, char **message)
{
	(void)simp_m;
	feature_query("GeoBaseQueryLines", GB_FEATURE_LINE, table, rect, NULL, 0, 0, cancel, handle, results, error, message);
}

void _interop_GeoBaseQueryPoints(query_handle **handle, gb_native_list **results, const char *table, uint32_t min_pop,
	const q_rect *rect, const int *cancel, GBError *error, char **message)
{
	feature_query("GeoBaseQueryPoints", GB_FEATURE_POINT, table, rect, NULL, 0, min_pop, cancel, handle, results, error, message);
}

void _interop_GeoBaseQueryPolygonsNearest(query_handle **handle, gb_native_list **results, const char *table,
	double simp_m, gb_latlon loc, const int *cancel, GBError *error, char **message)
{
	(void)simp_m;
	feature_query("GeoBaseQueryPolygonsNearest", GB_FEATURE_POLYGON, table, NULL, &loc, 0, 0, cancel, handle, results, error, message);
}

void _interop_GeoBaseQueryLinesNearest(query_handle **handle, gb_native_list **results, const char *table,
	double simp_m, gb_latlon loc, const int *cancel, GBError *error, char **message)
{
	(void)simp_m;
	feature_query("GeoBaseQueryLinesNearest", GB_FEATURE_LINE, table, NULL, &loc, 0, 0, cancel, handle, results, error, message);
}

void _interop_GeoBaseQueryPointsNearest(query_handle **handle, gb_native_list **results, const char *table,
	uint32_t min_pop, double max_m, gb_latlon loc, const int *cancel, GBError *error, char **message)
{
	feature_query("GeoBaseQueryPointsNearest", GB_FEATURE_POINT, table, NULL, &loc, max_m, min_pop, cancel, handle, results, error, message);
}

void _interop_GeoBaseEndQuery(query_handle *handle, GBError *error, char **message)
{
	gb_ok(error, message);
	query_free(handle);
}

/* ------------------------------------------------------------------------------------------
 * Regional speed-limit profiles (RegionalSpeedLimits_gen.json):
 *   {"countries": [{"country": <Country number>, "units": "mph" or "kph",
 *                   "limits": {"SUPER_HWY": n, "MJR_HWY": n, "SEC_HWY": n, "ART_RDS": n, "STREETS": n},
 *                   "trucks": {<street type>: n, ...}}, ...]}
 * "trucks" (optional) holds the lower limits of trucks. Unknown members are skipped.
 * ---------------------------------------------------------------------------------------- */
typedef struct {
	int country;
	int mph;
	double limits[5], trucks[5];
} sl_region;

typedef struct {
	sl_region *regions;
	int n;
} sl_profile;

typedef struct {
	const char *s;
	const char *err;
} json;

static void ws(json *j)
{
	while (isspace((unsigned char)*j->s))
		j->s++;
}

static int expect(json *j, char c)
{
	ws(j);
	if (*j->s != c) {
		j->err = j->s;
		return 0;
	}
	j->s++;
	return 1;
}

/* A string into buf (escapes kept as the character after the backslash). */
static int json_string(json *j, char *buf, size_t size)
{
	size_t n = 0;

	if (!expect(j, '"'))
		return 0;
	while (*j->s && *j->s != '"') {
		if (*j->s == '\\' && j->s[1])
			j->s++;
		if (n + 1 < size)
			buf[n++] = *j->s;
		j->s++;
	}
	buf[n] = '\0';
	return expect(j, '"');
}

static int json_number(json *j, double *out)
{
	char *end;

	ws(j);
	*out = strtod(j->s, &end);
	if (end == j->s) {
		j->err = j->s;
		return 0;
	}
	j->s = end;
	return 1;
}

static int json_skip(json *j)
{
	char buf[8];
	double d;

	ws(j);
	if (*j->s == '"')
		return json_string(j, buf, sizeof buf);
	if (*j->s == '{' || *j->s == '[') {
		char close = *j->s == '{' ? '}' : ']';
		j->s++;
		ws(j);
		if (*j->s == close)
			return ++j->s, 1;
		do {
			if (close == '}' && (!json_string(j, buf, sizeof buf) || !expect(j, ':')))
				return 0;
			if (!json_skip(j))
				return 0;
			ws(j);
		} while (*j->s == ',' && j->s++);
		return expect(j, close);
	}
	if (!strncmp(j->s, "true", 4) || !strncmp(j->s, "null", 4))
		return j->s += 4, 1;
	if (!strncmp(j->s, "false", 5))
		return j->s += 5, 1;
	return json_number(j, &d);
}

static const char *const street_types[] = { "SUPER_HWY", "MJR_HWY", "SEC_HWY", "ART_RDS", "STREETS" };

/* {"<street type>": n, ...} into limits. */
static int json_limits(json *j, double *limits)
{
	char key[32];
	int i;

	if (!expect(j, '{'))
		return 0;
	ws(j);
	if (*j->s == '}')
		return ++j->s, 1;
	do {
		int known = 0;
		if (!json_string(j, key, sizeof key) || !expect(j, ':'))
			return 0;
		for (i = 0; i < 5; i++)
			if (!strcasecmp(key, street_types[i])) {
				known = 1;
				if (!json_number(j, &limits[i]))
					return 0;
			}
		if (!known && !json_skip(j))
			return 0;
		ws(j);
	} while (*j->s == ',' && j->s++);
	return expect(j, '}');
}

static int json_region(json *j, sl_region *r)
{
	char key[32], units[8];
	double country;

	memset(r, 0, sizeof *r);
	if (!expect(j, '{'))
		return 0;
	do {
		if (!json_string(j, key, sizeof key) || !expect(j, ':'))
			return 0;
		if (!strcmp(key, "country")) {
			if (!json_number(j, &country))
				return 0;
			r->country = (int)country;
		} else if (!strcmp(key, "units")) {
			if (!json_string(j, units, sizeof units))
				return 0;
			r->mph = !strcasecmp(units, "mph");
		} else if (!strcmp(key, "limits")) {
			if (!json_limits(j, r->limits))
				return 0;
		} else if (!strcmp(key, "trucks")) {
			if (!json_limits(j, r->trucks))
				return 0;
		} else if (!json_skip(j)) {
			return 0;
		}
		ws(j);
	} while (*j->s == ',' && j->s++);
	return expect(j, '}');
}

static int json_profile(json *j, sl_profile *p)
{
	char key[32];

	if (!expect(j, '{'))
		return 0;
	ws(j);
	if (*j->s == '}')
		return ++j->s, 1;
	do {
		if (!json_string(j, key, sizeof key) || !expect(j, ':'))
			return 0;
		if (strcmp(key, "countries")) {
			if (!json_skip(j))
				return 0;
		} else {
			int cap = 0;
			if (!expect(j, '['))
				return 0;
			ws(j);
			if (*j->s != ']')
				do {
					if (p->n == cap) {
						sl_region *nr = realloc(p->regions, (size_t)(cap = cap ? cap * 2 : 8) * sizeof *nr);
						if (!nr)
							return 0;
						p->regions = nr;
					}
					if (!json_region(j, &p->regions[p->n++]))
						return 0;
					ws(j);
				} while (*j->s == ',' && j->s++);
			if (!expect(j, ']'))
				return 0;
		}
		ws(j);
	} while (*j->s == ',' && j->s++);
	return expect(j, '}');
}

sl_profile *_interop_GeoBaseParseRegionalSpeedProfile(const char *text, GBError *error, char **message)
{
	sl_profile *p = calloc(1, sizeof *p);
	json j = { text ? text : "", NULL };

	gb_ok(error, message);
	if (!p) {
		gb_fail(error, message, GB_OutOfMemory, "out of memory");
		return NULL;
	}
	if (!json_profile(&j, p) || (ws(&j), *j.s)) {
		gb_fail(error, message, GB_CorruptData, "regional speed limits: bad JSON at offset %ld",
			(long)((j.err ? j.err : j.s) - (text ? text : "")));
		free(p->regions);
		free(p);
		return NULL;
	}
	return p;
}

void _interop_GeoBaseFreeRegionalSpeedProfile(sl_profile *p, GBError *error, char **message)
{
	gb_ok(error, message);
	if (p) {
		free(p->regions);
		free(p);
	}
}

/* ------------------------------------------------------------------------------------------
 * Speed limits
 * ---------------------------------------------------------------------------------------- */
/* VehicleSpec, as marshalled. */
typedef struct {
	int32_t dims[18];	/* Height_cm .. NumberOfTrailers */
	int32_t vehicle_type;
	uint32_t load_count;
	struct { int32_t type; uint32_t weight; } load[20];
} q_vehicle_spec;

#define VT_TRUCKS (0x7Fu << 9)	/* VehicleType.Truck: StraightTruck .. OtherLCV */
enum { SU_KPH = 262160, SU_MPH = 262148 };	/* SpeedUnit */
enum { SLS_INVALID = 0, SLS_ESTIMATED = 'E', SLS_POSTED = 'Y', SLS_REGIONAL = 'R' };	/* SpeedLimitSource */

static void link_speed_limit(const gb_table *t, const gb_link *l, const q_vehicle_spec *spec, const sl_profile *p,
	double *speed, int *units, int *source)
{
	int i, truck = (spec->vehicle_type & VT_TRUCKS) != 0;

	if (l->limit > 0) {
		*speed = l->limit;
		*units = l->limit_mph ? SU_MPH : SU_KPH;
		*source = SLS_POSTED;
		return;
	}
	for (i = 0; p && i < p->n; i++) {
		const sl_region *r = &p->regions[i];
		double limit = truck && r->trucks[l->street_type] > 0 ? r->trucks[l->street_type] : r->limits[l->street_type];
		if (r->country == t->countries[l->country].code && limit > 0) {
			*speed = limit;
			*units = r->mph ? SU_MPH : SU_KPH;
			*source = SLS_REGIONAL;
			return;
		}
	}
	*speed = l->speed_kph;
	*units = SU_KPH;
	*source = SLS_ESTIMATED;
}

/* The limit on the link nearest to location (within 100 m); source Invalid when none is. The
 * heading and time don't change it. */
void _interop_GetSpeedLimit(gb_latlon location, double heading, q_vehicle_spec spec, const sl_profile *profile,
	int64_t time, double *speed, int *units, int *source, GBError *error, char **message)
{
	gb_table *tables[MAX_TABLES];
	int nt = current_tables(tables, "GetSpeedLimit", error, message), i, k;
	gb_point at = gb_latlon_to_point(location);
	const gb_link *best = NULL;
	const gb_table *best_table = NULL;
	double best_d = 100;

	(void)heading;
	(void)time;
	*speed = 0;
	*units = 0;
	*source = SLS_INVALID;
	for (i = 0; i < nt; i++)
		for (k = 0; k < tables[i]->nlinks; k++) {
			const gb_link *l = &tables[i]->links[k];
			double d = polyline_distance_m(at, l->shape, l->nshape);
			if (d <= best_d) {
				best_d = d;
				best = l;
				best_table = tables[i];
			}
		}
	if (best)
		link_speed_limit(best_table, best, &spec, profile, speed, units, source);
}

void _interop_GetSpeedLimitFromLink(gb_feature_info street, uint32_t linkno, int forwards, q_vehicle_spec spec,
	const sl_profile *profile, int64_t time, double *speed, int *units, int *source, GBError *error, char **message)
{
	gb_table *t;
	const gb_link *l = find_link(street, &t);

	(void)forwards;
	(void)time;
	gb_ok(error, message);
	*speed = 0;
	*units = 0;
	*source = SLS_INVALID;
	if (!l || linkno != 0) {
		gb_fail(error, message, GB_LinkWithIdNotFound, "GetSpeedLimitFromLink: no link %u of street %u", linkno, street.offset);
		return;
	}
	link_speed_limit(t, l, &spec, profile, speed, units, source);
}
