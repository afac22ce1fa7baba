/*
 * libgeobase stand-in: the street table's point addresses, constraints, custom tables and labels
 * (GBInterop: GeoBaseQueryPointAddressesDisplay, GetPointAddressListInterop,
 * GeoBaseQueryConstraintsAtPoint, GeoBaseQueryCustom{Polygons,Lines,Points}Offsets,
 * GeoBaseQueryLabels), and the table records they read for the loader (point_address,
 * constraint; custom, custom_index and custom_normalize, which the managed SimpleRepository
 * reads itself). Query results are owned by their handle until GeoBaseEndQuery.
 */
#define _GNU_SOURCE
#include <ctype.h>
#include <errno.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include "geobase.h"

#define MAX_TABLES 256
#define MAX_ITEMS 256
#define COLUMN_SIZE 36	/* an int type and a 32-byte name */
enum { FDT_BOOL = 2, FDT_LONG = 6, FDT_STRING_POINTER = 7 };	/* GISObject.FieldDataType */
enum { FT_POINT = 4 };	/* FeatureType */

/* Managed Rectangle: fixed-point corners, x1/y1 the low ones. */
typedef struct { uint32_t x1, y1, x2, y2; } c_rect;

/* ------------------------------------------------------------------------------------------
 * Records
 * ---------------------------------------------------------------------------------------- */

static int parse_id(const char *s, uint32_t *out)
{
	char *end;
	unsigned long v;

	errno = 0;
	v = strtoul(s, &end, 10);
	if (!isdigit((unsigned char)*s) || *end || errno || v < 1 || v > 0xFFFFFFFFul)
		return 0;
	*out = (uint32_t)v;
	return 1;
}

static int parse_degrees(const char *s, double limit, double *out)
{
	char *end;

	*out = strtod(s, &end);
	return *s && !*end && *out >= -limit && *out <= limit;
}

/* Splits s at sep into trimmed parts (none for an empty s); the count, or -1 past max. */
static int split(char *s, char sep, char **out, int max)
{
	int n = 0;

	while (*s) {
		char *next = strchr(s, sep), *e;
		if (next)
			*next = '\0';
		if (n == max)
			return -1;
		while (isspace((unsigned char)*s))
			s++;
		for (e = s + strlen(s); e > s && isspace((unsigned char)e[-1]); )
			*--e = '\0';
		out[n++] = s;
		if (!next)
			break;
		s = next + 1;
	}
	return n;
}

/* Room for one more element in an array of n (grown by doubling from 8). */
static int grow(void **arr, int n, size_t size)
{
	void *p;

	if (n && (n < 8 || (n & (n - 1))))
		return 1;
	p = realloc(*arr, (size_t)(n ? 2 * n : 8) * size);
	if (p)
		*arr = p;
	return p != NULL;
}

/* The point of the link nearest p (flat earth around p), and the side of the link p lies on. */
static gb_point nearest_on_link(const gb_link *l, gb_point p, int *right)
{
	const double m = 111194.9;	/* metres per degree of latitude */
	double k = cos(p.lat * M_PI / 180.0), best = -1;
	gb_point at = l->shape[0];
	int i;

	for (i = 1; i < l->nshape; i++) {
		gb_point a = l->shape[i - 1], b = l->shape[i];
		double ax = (a.lon - p.lon) * m * k, ay = (a.lat - p.lat) * m;
		double dx = (b.lon - a.lon) * m * k, dy = (b.lat - a.lat) * m;
		double len2 = dx * dx + dy * dy, t = len2 > 0 ? -(ax * dx + ay * dy) / len2 : 0, d;
		t = t < 0 ? 0 : t > 1 ? 1 : t;
		d = hypot(ax + t * dx, ay + t * dy);
		if (best < 0 || d < best) {
			best = d;
			at.lat = a.lat + t * (b.lat - a.lat);
			at.lon = a.lon + t * (b.lon - a.lon);
			/* right of a -> b: the cross product of b - a and p - a is negative */
			*right = dx * -ay - dy * -ax < 0;
		}
	}
	return at;
}

/* point_address | link id | house number | lat | lon */
static int read_point_address(gb_table *t, char **f, int n, const char **why, const char **what)
{
	gb_point_address *pa;
	const gb_link *l;
	uint32_t id;
	gb_point pos;

	if (n != 5)
		return *why = "expected 'point_address | link id | house number | lat | lon'", 0;
	if (!parse_id(f[1], &id) || !(l = gb_table_link_by_id(t, id)))
		return *why = "link not declared above:", *what = f[1], 0;
	if (!*f[2])
		return *why = "empty house number", 0;
	if (!parse_degrees(f[3], 90, &pos.lat) || !parse_degrees(f[4], 180, &pos.lon))
		return *why = "bad point address position", 0;
	if (!grow((void **)&t->point_addresses, t->npoint_addresses, sizeof *pa))
		return 0;
	pa = &t->point_addresses[t->npoint_addresses];
	if (!(pa->number = strdup(f[2])))
		return 0;
	t->npoint_addresses++;
	pa->link = id;
	pa->pos = pos;
	pa->on_street = nearest_on_link(l, pos, &pa->right);
	return 1;
}

/* constraint | from link | links that follow (;) | mph (0: closed) | conditions (type=value;...) */
static int read_constraint(gb_table *t, char **f, int n, const char **why, const char **what)
{
	char *parts[MAX_ITEMS], *eq, *end;
	const gb_link *from, *l;
	gb_constraint *c;
	uint32_t id;
	long long value;
	int i, np, node;

	if (n != 5)
		return *why = "expected 'constraint | from link | links | mph | conditions'", 0;
	if (!parse_id(f[1], &id) || !(from = gb_table_link_by_id(t, id)))
		return *why = "link not declared above:", *what = f[1], 0;
	if (!grow((void **)&t->constraints, t->nconstraints, sizeof *c))
		return 0;
	c = &t->constraints[t->nconstraints++];
	memset(c, 0, sizeof *c);
	c->from = id;
	if ((np = split(f[2], ';', parts, MAX_ITEMS)) < 0)
		return *why = "too many constraint links", 0;
	if (np && !(c->links = malloc((size_t)np * sizeof *c->links)))
		return 0;
	/* Each link joins the one before: start is where the first meets from, end the far end. */
	node = from->from;
	for (i = 0; i < np; i++, c->nlinks++) {
		if (!parse_id(parts[i], &c->links[i]) || !(l = gb_table_link_by_id(t, c->links[i])))
			return *why = "link not declared above:", *what = parts[i], 0;
		if (!i && (l->from == from->to || l->to == from->to))
			node = from->to;
		else if (l->from != node && l->to != node)
			return *why = "constraint link does not join the one before:", *what = parts[i], 0;
		if (!i)
			c->start = t->nodes[node].pos;
		node = gb_link_other_node(l, node);
	}
	if (!np)
		c->start = t->nodes[from->from].pos, node = from->to;
	c->end = t->nodes[node].pos;
	if (!parse_id(f[3], &c->mph) && strcmp(f[3], "0"))
		return *why = "bad constraint speed", *what = f[3], 0;
	if ((np = split(f[4], ';', parts, MAX_ITEMS)) < 0)
		return *why = "too many constraint conditions", 0;
	if (np && !(c->conditions = malloc((size_t)np * sizeof *c->conditions)))
		return 0;
	for (i = 0; i < np; i++, c->nconditions++) {
		if (!(eq = strchr(parts[i], '=')))
			return *why = "condition must be 'type=value':", *what = parts[i], 0;
		*eq++ = '\0';
		value = strtoll(parts[i], &end, 0);
		if (!*parts[i] || *end || value < 1 || value > 255)
			return *why = "bad condition block type", *what = parts[i], 0;
		c->conditions[i].type = (uint8_t)value;
		value = strtoll(eq, &end, 0);
		if (!*eq || *end || value < INT32_MIN || value > UINT32_MAX)
			return *why = "bad condition value", *what = eq, 0;
		c->conditions[i].value = (int32_t)(uint32_t)value;
	}
	return 1;
}

int gb_table_read_more(gb_table *t, char **f, int n, const char **why, const char **what)
{
	*why = *what = NULL;
	if (!strcasecmp(f[0], "point_address"))
		return read_point_address(t, f, n, why, what);
	if (!strcasecmp(f[0], "constraint"))
		return read_constraint(t, f, n, why, what);
	/* Read by the managed SimpleRepository.CustomTables. */
	if (!strcasecmp(f[0], "custom"))
		return n == 3 && *f[1] ? 1 : (*why = "expected 'custom | table | kind'", 0);
	if (!strcasecmp(f[0], "custom_index"))
		return n == 4 && *f[1] && *f[2] ? 1 : (*why = "expected 'custom_index | table | index | kind'", 0);
	if (!strcasecmp(f[0], "custom_normalize"))
		return n == 5 && *f[3] ? 1 : (*why = "expected 'custom_normalize | table | index | pattern | replacement'", 0);
	return -1;
}

void gb_table_free_more(gb_table *t)
{
	int i;

	for (i = 0; i < t->npoint_addresses; i++)
		free(t->point_addresses[i].number);
	free(t->point_addresses);
	for (i = 0; i < t->nconstraints; i++) {
		free(t->constraints[i].links);
		free(t->constraints[i].conditions);
	}
	free(t->constraints);
}

/* ------------------------------------------------------------------------------------------
 * Queries
 * ---------------------------------------------------------------------------------------- */

/* The tables of the current repository; -1 (with a fault) when there is none. */
static int current_tables(gb_table **tables, const char *fn, GBError *error, char **message)
{
	gb_repos *r = gb_repos_current();
	int n;

	gb_ok(error, message);
	if (!r)
		return gb_fail(error, message, GB_NoSuchRepository, "%s: no repository is open", fn) - 1;
	n = gb_repos_tables(r, tables, MAX_TABLES);
	return n < MAX_TABLES ? n : MAX_TABLES;
}

static int in_rect(const c_rect *r, gb_point p)
{
	gb_latlon l = gb_latlon_from_point(p);
	return l.x >= r->x1 && l.x <= r->x2 && l.y >= r->y1 && l.y <= r->y2;
}

static int meets_rect(const c_rect *r, const gb_point *pts, int n)
{
	gb_point lo = pts[0], hi = pts[0];
	c_rect box;
	int i;

	for (i = 1; i < n; i++) {
		lo.lat = fmin(lo.lat, pts[i].lat), lo.lon = fmin(lo.lon, pts[i].lon);
		hi.lat = fmax(hi.lat, pts[i].lat), hi.lon = fmax(hi.lon, pts[i].lon);
	}
	box.x1 = gb_latlon_from_point(lo).x, box.y1 = gb_latlon_from_point(lo).y;
	box.x2 = gb_latlon_from_point(hi).x, box.y2 = gb_latlon_from_point(hi).y;
	return box.x1 <= r->x2 && box.x2 >= r->x1 && box.y1 <= r->y2 && box.y2 >= r->y1;
}

typedef void *(*alloc_fn)(void *owner, size_t size);

static void *allocator_alloc(void *a, size_t size)
{
	return gb_alloc(a, size);
}

static void column(uint8_t *columns, int i, int type, const char *name)
{
	*(int32_t *)(columns + i * COLUMN_SIZE) = type;
	strcpy((char *)columns + i * COLUMN_SIZE + 4, name);
}

/* A point address as a Point feature: geometry two LatLon, its point on the street then the house;
 * columns "number" (FdtStringPointer), "link" (FdtLong) and "right" (FdtBool). */
static gb_native_feature *point_address_feature(alloc_fn alloc, void *owner, const gb_table *t,
	const gb_point_address *pa)
{
	gb_native_feature *nf = alloc(owner, sizeof *nf);
	gb_latlon *pts = alloc(owner, 2 * sizeof *pts);
	uint8_t *columns = alloc(owner, 3 * COLUMN_SIZE), *values = alloc(owner, sizeof(char *) + 12);
	int64_t link = pa->link;
	uint32_t right = (uint32_t)pa->right;

	if (!nf || !pts || !columns || !values)
		return NULL;
	nf->offset.offset = (uint32_t)(pa - t->point_addresses) + 1;
	nf->offset.file = t->file_no;
	nf->type = FT_POINT;
	pts[0] = gb_latlon_from_point(pa->on_street);
	pts[1] = gb_latlon_from_point(pa->pos);
	nf->geometry = pts;
	column(columns, 0, FDT_STRING_POINTER, "number");
	column(columns, 1, FDT_LONG, "link");
	column(columns, 2, FDT_BOOL, "right");
	memcpy(values, &pa->number, sizeof(char *));
	memcpy(values + sizeof(char *), &link, sizeof link);
	memcpy(values + sizeof(char *) + sizeof link, &right, sizeof right);
	nf->columnData.columns = columns;
	nf->columnData.values = values;
	nf->columnData.numColumns = 3;
	return nf;
}

/* A list of n items, from owner's memory. */
static gb_native_list *new_list(alloc_fn alloc, void *owner, int n)
{
	gb_native_list *list = alloc(owner, sizeof *list);

	if (list && !(list->items = alloc(owner, (size_t)n * sizeof(void *) + 1)))
		return NULL;
	return list;
}

/* Ends a feature query: hands out the handle and its list, or frees it on a fault. */
static void end_query(void *q, gb_native_list *list, void **handle, gb_native_list **results,
	GBError *error, char **message)
{
	if (!*error && (!q || !list))
		gb_fail(error, message, GB_OutOfMemory, "out of memory");
	if (*error) {
		gb_query_free(q);
		q = list = NULL;
	}
	*handle = q;
	*results = list;
}

void _interop_GeoBaseQueryPointAddressesDisplay(void **handle, gb_native_list **results, const c_rect *rect,
	GBError *error, char **message)
{
	gb_table *tables[MAX_TABLES];
	int nt = current_tables(tables, "GeoBaseQueryPointAddressesDisplay", error, message), i, k, n = 0;
	void *q = NULL;
	gb_native_list *list = NULL;

	for (i = 0; i < nt; i++)
		for (k = 0; k < tables[i]->npoint_addresses; k++)
			n += in_rect(rect, tables[i]->point_addresses[k].pos);
	if (nt >= 0 && (q = gb_query_new()) && (list = new_list(gb_query_alloc, q, n)))
		for (i = 0; list && i < nt; i++)
			for (k = 0; list && k < tables[i]->npoint_addresses; k++)
				if (in_rect(rect, tables[i]->point_addresses[k].pos)
					&& !(list->items[list->count++] = point_address_feature(gb_query_alloc, q, tables[i], &tables[i]->point_addresses[k])))
					list = NULL;
	end_query(q, list, handle, results, error, message);
}

/* The point addresses of a link of the current repository (country 0: in any country), as a
 * gb_native_list of point-address features in the allocator's memory. */
gb_native_list *_interop_GetPointAddressListInterop(gb_allocator *a, uint64_t link_id, int country,
	GBError *error, char **message)
{
	gb_table *tables[MAX_TABLES];
	int nt = current_tables(tables, "GetPointAddressListInterop", error, message), i, k, n = 0, pass;
	gb_native_list *list = NULL;

	for (pass = 0; pass < 2 && nt >= 0; pass++) {
		if (pass && !(list = new_list(allocator_alloc, a, n)))
			break;
		for (i = 0; i < nt; i++) {
			const gb_link *l = link_id <= UINT32_MAX ? gb_table_link_by_id(tables[i], (uint32_t)link_id) : NULL;
			if (!l || (country && tables[i]->countries[l->country].code != country))
				continue;
			for (k = 0; k < tables[i]->npoint_addresses; k++) {
				const gb_point_address *pa = &tables[i]->point_addresses[k];
				if (pa->link != l->id)
					continue;
				if (!pass)
					n++;
				else if (!(list->items[list->count++] = point_address_feature(allocator_alloc, a, tables[i], pa)))
					return gb_fail(error, message, GB_OutOfMemory, "out of memory"), NULL;
			}
		}
	}
	if (nt >= 0 && !list)
		gb_fail(error, message, GB_OutOfMemory, "out of memory");
	return list;
}

/* The features of the custom table `table` of repository file_no at the given positions (their
 * feature ids), in that order; each must be of kind. */
static void custom_query(const char *fn, int kind, const char *table, uint32_t file_no, const uint32_t *offsets,
	int count, const int *cancel, void **handle, gb_native_list **results, GBError *error, char **message)
{
	gb_repos *r = gb_repos_find(file_no);
	gb_table *t = r ? r->table : NULL;
	void *q = gb_query_new();
	gb_native_list *list = q ? new_list(gb_query_alloc, q, count) : NULL;
	int i, k;

	gb_ok(error, message);
	if (!t)
		gb_fail(error, message, GB_NoSuchRepository, "%s: no repository %u", fn, file_no);
	else if (!table)
		gb_fail(error, message, GB_InvalidArgument, "%s: no table name", fn);
	for (i = 0; list && !*error && i < count; i++) {
		const gb_feature *f = NULL;
		if (cancel && *cancel) {
			gb_fail(error, message, GB_DataQueryCanceled, "%s: cancelled", fn);
			break;
		}
		for (k = 0; k < t->nfeatures && !f; k++)
			if (t->features[k].id == offsets[i] && !strcasecmp(t->features[k].table, table))
				f = &t->features[k];
		if (!f || f->kind != kind)
			gb_fail(error, message, GB_CorruptData, "%s: table %s holds no such feature %u", fn, table, offsets[i]);
		else if (!(list->items[list->count++] = gb_query_feature(q, t, f)))
			list = NULL;
	}
	end_query(q, list, handle, results, error, message);
}

void _interop_GeoBaseQueryCustomPolygonsOffsets(void **handle, gb_native_list **results, const char *table, double simp_m,
	uint32_t file_no, const uint32_t *offsets, int count, const int *cancel, GBError *error, char **message)
{
	(void)simp_m;
	custom_query("GeoBaseQueryCustomPolygonsOffsets", GB_FEATURE_POLYGON, table, file_no, offsets, count, cancel,
		handle, results, error, message);
}

void _interop_GeoBaseQueryCustomLinesOffsets(void **handle, gb_native_list **results, const char *table, double simp_m,
	uint32_t file_no, const uint32_t *offsets, int count, const int *cancel, GBError *error, char **message)
{
	(void)simp_m;
	custom_query("GeoBaseQueryCustomLinesOffsets", GB_FEATURE_LINE, table, file_no, offsets, count, cancel,
		handle, results, error, message);
}

void _interop_GeoBaseQueryCustomPointsOffsets(void **handle, gb_native_list **results, const char *table,
	uint32_t file_no, const uint32_t *offsets, int count, const int *cancel, GBError *error, char **message)
{
	custom_query("GeoBaseQueryCustomPointsOffsets", GB_FEATURE_POINT, table, file_no, offsets, count, cancel,
		handle, results, error, message);
}

/* Labels: the point and line features of the table that meet the box. */
void _interop_GeoBaseQueryLabels(void **handle, gb_native_list **results, const char *table, double simp_m,
	const c_rect *rect, const int *cancel, GBError *error, char **message)
{
	gb_table *tables[MAX_TABLES];
	int nt = current_tables(tables, "GeoBaseQueryLabels", error, message), i, k, pass, n = 0;
	void *q = NULL;
	gb_native_list *list = NULL;

	(void)simp_m;
	if (nt >= 0 && !table)
		gb_fail(error, message, GB_InvalidArgument, "GeoBaseQueryLabels: no table name");
	for (pass = 0; pass < 2 && !*error; pass++) {
		if (pass && (!(q = gb_query_new()) || !(list = new_list(gb_query_alloc, q, n))))
			break;
		for (i = 0; i < nt; i++)
			for (k = 0; k < tables[i]->nfeatures; k++) {
				const gb_feature *f = &tables[i]->features[k];
				if (cancel && *cancel) {
					gb_fail(error, message, GB_DataQueryCanceled, "GeoBaseQueryLabels: cancelled");
					i = nt;
					break;
				}
				if (f->kind == GB_FEATURE_POLYGON || strcasecmp(f->table, table) || !meets_rect(rect, f->points, f->npoints))
					continue;
				if (!pass)
					n++;
				else if (list && !(list->items[list->count++] = gb_query_feature(q, tables[i], f)))
					list = NULL;
			}
	}
	end_query(q, list, handle, results, error, message);
}

/* Constraints: LinkConstraintData as the managed NativeRouting.MarshalConstraints reads it. */
typedef struct condition_block {
	uint8_t type;
	int32_t value;
	struct condition_block *next;
} condition_block;

typedef struct {
	gb_latlon start, end;
	uint64_t *ids;		/* the from link, then the links that follow */
	condition_block *blocks;
	uint32_t speed_mph, penalty_cs;
	uint16_t nids, flags;
	int32_t is_dynamic;
} link_constraint_data;

static int same_place(gb_latlon a, gb_latlon b)
{
	return ((a.x ^ b.x) | (a.y ^ b.y)) <= GB_LATLON_LOW_BITS;
}

/* The constraints of the current repository that start at loc, as a NULL-ended array of
 * LinkConstraintData pointers owned by the handle. */
void _interop_GeoBaseQueryConstraintsAtPoint(void **handle, link_constraint_data ***results, gb_latlon loc,
	GBError *error, char **message)
{
	gb_table *tables[MAX_TABLES];
	int nt = current_tables(tables, "GeoBaseQueryConstraintsAtPoint", error, message), i, k, b, n = 0;
	void *q = NULL;
	link_constraint_data **list = NULL;

	*handle = *results = NULL;
	for (i = 0; i < nt; i++)
		for (k = 0; k < tables[i]->nconstraints; k++)
			n += same_place(gb_latlon_from_point(tables[i]->constraints[k].start), loc);
	if (nt < 0)
		return;
	if (!(q = gb_query_new()) || !(list = gb_query_alloc(q, (size_t)(n + 1) * sizeof *list)))
		goto oom;
	for (i = 0, n = 0; i < nt; i++)
		for (k = 0; k < tables[i]->nconstraints; k++) {
			const gb_constraint *c = &tables[i]->constraints[k];
			link_constraint_data *d;
			if (!same_place(gb_latlon_from_point(c->start), loc))
				continue;
			if (!(d = list[n++] = gb_query_alloc(q, sizeof *d))
				|| !(d->ids = gb_query_alloc(q, (size_t)(c->nlinks + 1) * sizeof *d->ids)))
				goto oom;
			d->start = gb_latlon_from_point(c->start);
			d->end = gb_latlon_from_point(c->end);
			d->nids = (uint16_t)(c->nlinks + 1);
			d->ids[0] = c->from;
			for (b = 0; b < c->nlinks; b++)
				d->ids[b + 1] = c->links[b];
			d->speed_mph = c->mph;
			for (b = c->nconditions - 1; b >= 0; b--) {
				condition_block *block = gb_query_alloc(q, sizeof *block);
				if (!block)
					goto oom;
				block->type = c->conditions[b].type;
				block->value = c->conditions[b].value;
				block->next = d->blocks;
				d->blocks = block;
			}
		}
	*handle = q;
	*results = list;
	return;
oom:
	gb_query_free(q);
	gb_fail(error, message, GB_OutOfMemory, "out of memory");
}
