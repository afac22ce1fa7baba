/*
 * libgeobase stand-in: geocoding over the street table (GeoCoderInterop and the geocoding part of
 * GBInterop): the request allocator, forward geocoding (GeoBaseGeocode), the street-name search
 * (searchStreets), the file type, and the reverse geocoder (GeoBase_ReverseGeoCoder_*).
 *
 * Names are compared in a plain normal form: ASCII letters upper-cased, every other ASCII
 * character but digits a word break, runs of breaks one space. A street name matches a query
 * base name when the base name's words stand as a run of whole words in the name ("MAIN" in
 * "MAIN ST"). House numbers lie along a link in proportion to the distance from its from-node.
 */
#define _GNU_SOURCE
#include <ctype.h>
#include <float.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include "geobase.h"

#define MAX_TABLES 64
#define NAME_MAX_BYTES 256
#define DISPLAY_OFFSET_M 8.0	/* how far beside the street a forward-geocoded point is put */
#define FEET_TO_M 0.3048

/* ---- the allocator ---- */

struct gb_allocator {
	void **blocks;
	int n, cap;
};

void *gb_alloc(gb_allocator *a, size_t size)
{
	void *p;

	if (a->n == a->cap) {
		int cap = a->cap ? a->cap * 2 : 16;
		void **blocks = realloc(a->blocks, cap * sizeof *blocks);
		if (!blocks)
			return NULL;
		a->blocks = blocks;
		a->cap = cap;
	}
	p = calloc(1, size ? size : 1);
	if (p)
		a->blocks[a->n++] = p;
	return p;
}

gb_allocator *_interop_CreateGeocoderAllocator(GBError *error, char **message)
{
	gb_allocator *a;

	gb_ok(error, message);
	a = calloc(1, sizeof *a);
	if (!a)
		gb_fail(error, message, GB_OutOfMemory, "out of memory");
	return a;
}

void _interop_DeleteGeocoderAllocator(gb_allocator *a, GBError *error, char **message)
{
	int i;

	gb_ok(error, message);
	if (!a)
		return;
	for (i = 0; i < a->n; i++)
		free(a->blocks[i]);
	free(a->blocks);
	free(a);
}

void *_interop_Allocator_Alloc(gb_allocator *a, int count, GBError *error, char **message)
{
	void *p;

	gb_ok(error, message);
	if (!a || count < 0) {
		gb_fail(error, message, GB_InvalidArgument, "Allocator_Alloc: no allocator or a negative size");
		return NULL;
	}
	p = gb_alloc(a, (size_t)count);
	if (!p)
		gb_fail(error, message, GB_OutOfMemory, "out of memory");
	return p;
}

/* ---- names ---- */

static void norm(const char *in, char *out, size_t size)
{
	size_t n = 0;
	int space = 0;

	for (; in && *in && n + 2 < size; in++) {
		unsigned char c = (unsigned char)*in;
		if (c < 0x80 && !isalnum(c)) {
			space = n > 0;
			continue;
		}
		if (space)
			out[n++] = ' ';
		space = 0;
		out[n++] = c < 0x80 ? (char)toupper(c) : (char)c;
	}
	out[n] = 0;
}

/* 1 when words (normal form) is a run of whole words of name (normal form). With prefix, the
 * last word of words may be the start of a word of name. */
static int has_words(const char *name, const char *words, int prefix)
{
	size_t len = strlen(words);
	const char *p;

	if (!len)
		return 0;
	for (p = name; (p = strstr(p, words)) != NULL; p++) {
		if (p != name && p[-1] != ' ')
			continue;
		if (prefix || p[len] == 0 || p[len] == ' ')
			return 1;
	}
	return 0;
}

static int same_text(const char *a, const char *b)
{
	char na[NAME_MAX_BYTES], nb[NAME_MAX_BYTES];

	norm(a, na, sizeof na);
	norm(b, nb, sizeof nb);
	return !strcmp(na, nb);
}

static int is_blank(const char *s)
{
	char n[NAME_MAX_BYTES];

	norm(s, n, sizeof n);
	return !n[0];
}

/* A highway name: letters, a dash, digits ("US-36", "I-25"). */
static int is_highway_name(const char *s)
{
	int letters = 0, digits = 0;

	while (isalpha((unsigned char)*s)) {
		s++;
		letters++;
	}
	if (!letters || letters > 3 || *s++ != '-')
		return 0;
	while (isdigit((unsigned char)*s)) {
		s++;
		digits++;
	}
	return digits && !*s;
}

/* ---- geometry: local metres around a latitude ---- */

typedef struct { double x, y; } xy;

static xy to_xy(gb_point p, double lat0)
{
	xy r = { p.lon * 111320.0 * cos(lat0 * M_PI / 180.0), p.lat * 110540.0 };
	return r;
}

static gb_point from_xy(xy v, double lat0)
{
	gb_point r = { v.y / 110540.0, v.x / (111320.0 * cos(lat0 * M_PI / 180.0)) };
	return r;
}

/* Where a point lies against a link. */
typedef struct {
	double dist;	/* metres from the point to the link */
	double along;	/* metres along the link from its from-node to the nearest point */
	double length;	/* metres, the whole link */
	gb_point at;	/* the nearest point on the link */
	int left;	/* the point lies left of the from->to direction */
	int on_segment;	/* the nearest point is not an end the point lies beyond */
	double heading;	/* degrees, the from->to direction at the nearest point */
} gb_snap;

static void snap_link(const gb_link *l, gb_point p, gb_snap *s)
{
	double lat0 = p.lat, best = DBL_MAX, along = 0;
	xy q = to_xy(p, lat0);
	int i;

	memset(s, 0, sizeof *s);
	for (i = 0; i + 1 < l->nshape; i++) {
		xy a = to_xy(l->shape[i], lat0), b = to_xy(l->shape[i + 1], lat0);
		double dx = b.x - a.x, dy = b.y - a.y, len2 = dx * dx + dy * dy, seg = sqrt(len2);
		double raw = len2 > 0 ? ((q.x - a.x) * dx + (q.y - a.y) * dy) / len2 : 0;
		double t = raw < 0 ? 0 : raw > 1 ? 1 : raw;
		xy c = { a.x + t * dx, a.y + t * dy };
		double d = hypot(q.x - c.x, q.y - c.y);

		if (d < best) {
			best = d;
			s->dist = d;
			s->along = along + t * seg;
			s->at = from_xy(c, lat0);
			s->left = dx * (q.y - a.y) - dy * (q.x - a.x) > 0;
			s->on_segment = !((i == 0 && raw < 0) || (i + 2 == l->nshape && raw > 1));
			s->heading = fmod(atan2(dx, dy) * 180.0 / M_PI + 360.0, 360.0);
		}
		along += seg;
	}
	s->length = along;
}

/* The point `along` metres from the from-node, and the point `offset` metres beside it (left
 * when offset > 0). */
static void point_along(const gb_link *l, double along, double offset, gb_point *on, gb_point *beside)
{
	double lat0 = l->shape[0].lat;
	int i;

	*on = *beside = l->shape[0];
	for (i = 0; i + 1 < l->nshape; i++) {
		xy a = to_xy(l->shape[i], lat0), b = to_xy(l->shape[i + 1], lat0);
		double dx = b.x - a.x, dy = b.y - a.y, seg = hypot(dx, dy);

		if (along <= seg || i + 2 == l->nshape) {
			double t = seg > 0 ? (along < 0 ? 0 : along > seg ? 1 : along / seg) : 0;
			xy c = { a.x + t * dx, a.y + t * dy };
			xy d = c;
			if (seg > 0) {
				d.x -= dy / seg * offset;
				d.y += dx / seg * offset;
			}
			*on = from_xy(c, lat0);
			*beside = from_xy(d, lat0);
			return;
		}
		along -= seg;
	}
}

static double link_length(const gb_link *l)
{
	double lat0 = l->shape[0].lat, len = 0;
	int i;

	for (i = 0; i + 1 < l->nshape; i++) {
		xy a = to_xy(l->shape[i], lat0), b = to_xy(l->shape[i + 1], lat0);
		len += hypot(b.x - a.x, b.y - a.y);
	}
	return len;
}

/* ---- the tables to search ---- */

/* The tables of the search files (repository ids ending with -1; file_no != -1: that one only),
 * or of the current repository when files is NULL. */
static int search_tables(const int *files, int file_no, gb_table **out, GBError *error, char **message)
{
	int i, n = 0;

	if (!files) {
		gb_repos *r = gb_repos_current();
		if (!r)
			return gb_fail(error, message, GB_NoSuchRepository, "no repository is set");
		n = gb_repos_tables(r, out, MAX_TABLES);
		return n < MAX_TABLES ? n : MAX_TABLES;
	}
	for (i = 0; files[i] != -1 && n < MAX_TABLES; i++) {
		gb_repos *r;
		if (file_no > 0 && files[i] != file_no)
			continue;
		r = gb_repos_find((uint32_t)files[i]);
		if (!r || !r->table) {
			gb_fail(error, message, GB_NoSuchRepository, "no repository with id %d is open", files[i]);
			return -1;
		}
		out[n++] = r->table;
	}
	return n;
}

static int link_country(const gb_table *t, const gb_link *l)
{
	return t->countries[l->country].code;
}

/* ---- forward geocoding ---- */

/* What a query asks for, in normal form. */
typedef struct {
	char base[NAME_MAX_BYTES];	/* street base name; "" without a street */
	char city[NAME_MAX_BYTES];
	char state[NAME_MAX_BYTES], state_short[NAME_MAX_BYTES];
	char zip[NAME_MAX_BYTES];
	int number;
	int country;
	int prefix;			/* base's last word may be cut short */
} gb_query;

static void read_query(const gb_geocode_addr *q, gb_query *g)
{
	char street[NAME_MAX_BYTES];

	memset(g, 0, sizeof *g);
	street[0] = 0;
	if (q->street) {
		size_t len = strlen(q->street);
		if (q->hasNameInfo && q->basenameLen > 0 && (size_t)(q->basenameLoc + q->basenameLen) <= len
			&& q->basenameLen < NAME_MAX_BYTES) {
			memcpy(street, q->street + q->basenameLoc, q->basenameLen);
			street[q->basenameLen] = 0;
		} else {
			snprintf(street, sizeof street, "%s", q->street);
		}
	}
	norm(street, g->base, sizeof g->base);
	norm(q->city, g->city, sizeof g->city);
	norm(q->state, g->state, sizeof g->state);
	norm(q->state_short, g->state_short, sizeof g->state_short);
	if (q->post_code)
		norm(q->post_code, g->zip, sizeof g->zip);
	else if (q->zip > 0)
		snprintf(g->zip, sizeof g->zip, "%05d", q->zip);
	g->number = q->number > 0 ? q->number : 0;
	g->country = q->country;
}

static int state_matches(const gb_query *g, const gb_link *l)
{
	char s[NAME_MAX_BYTES];

	if (!g->state[0] && !g->state_short[0])
		return 1;
	norm(l->state, s, sizeof s);
	return (g->state[0] && !strcmp(s, g->state)) || (g->state_short[0] && !strcmp(s, g->state_short));
}

static int zip_matches(const char *zip, const gb_link *l)
{
	char a[NAME_MAX_BYTES], b[NAME_MAX_BYTES];

	norm(l->left_zip, a, sizeof a);
	norm(l->right_zip, b, sizeof b);
	return !strcmp(a, zip) || !strcmp(b, zip);
}

/* The index of the link's name that holds the base name, or -1. */
static int matching_name(const gb_query *g, const gb_link *l)
{
	char n[NAME_MAX_BYTES];
	int i;

	for (i = 0; i < l->nnames; i++) {
		norm(l->names[i], n, sizeof n);
		if (has_words(n, g->base, g->prefix))
			return i;
	}
	return -1;
}

/* A link found, with the name that matched. */
typedef struct {
	const gb_table *t;
	const gb_link *l;
	int name;
	int group;
} gb_hit;

typedef struct {
	gb_hit *hits;
	int n, cap;
} gb_hits;

static int add_hit(gb_hits *h, const gb_table *t, const gb_link *l, int name)
{
	if (h->n == h->cap) {
		int cap = h->cap ? h->cap * 2 : 32;
		gb_hit *hits = realloc(h->hits, cap * sizeof *hits);
		if (!hits)
			return 0;
		h->hits = hits;
		h->cap = cap;
	}
	h->hits[h->n].t = t;
	h->hits[h->n].l = l;
	h->hits[h->n].name = name;
	h->hits[h->n].group = -1;
	h->n++;
	return 1;
}

enum { GROUP_STREET, GROUP_CITY, GROUP_ZIP, GROUP_STATE };

static const char *group_zip(const gb_hit *h, const char *zip)
{
	if (zip && zip[0]) {
		char a[NAME_MAX_BYTES];
		norm(h->l->left_zip, a, sizeof a);
		return !strcmp(a, zip) ? h->l->left_zip : h->l->right_zip;
	}
	return h->l->right_zip[0] ? h->l->right_zip : h->l->left_zip;
}

static int same_group(const gb_hit *a, const gb_hit *b, int kind, const char *zip)
{
	if (a->t != b->t || link_country(a->t, a->l) != link_country(b->t, b->l))
		return 0;
	switch (kind) {
	case GROUP_STREET:
		return same_text(a->l->names[a->name], b->l->names[b->name]) && same_text(a->l->city, b->l->city)
			&& same_text(a->l->state, b->l->state);
	case GROUP_CITY:
		return same_text(a->l->city, b->l->city) && same_text(a->l->state, b->l->state);
	case GROUP_ZIP:
		return same_text(group_zip(a, zip), group_zip(b, zip));
	default:
		return same_text(a->l->state, b->l->state);
	}
}

/* Numbers the groups; returns how many there are. */
static int make_groups(gb_hits *h, int kind, const char *zip)
{
	int i, j, groups = 0;

	for (i = 0; i < h->n; i++) {
		if (h->hits[i].group >= 0)
			continue;
		h->hits[i].group = groups;
		for (j = i + 1; j < h->n; j++)
			if (h->hits[j].group < 0 && same_group(&h->hits[i], &h->hits[j], kind, zip))
				h->hits[j].group = groups;
		groups++;
	}
	return groups;
}

static void set_point(uint32_t *lat, uint32_t *lon, gb_point p)
{
	gb_latlon ll = gb_latlon_from_point(p);
	*lat = ll.y;
	*lon = ll.x;
}

static void fill_common(gb_geocode_addr *r, const gb_hit *h, int match_type)
{
	const gb_link *l = h->l;

	r->street_offset.offset = l->id;
	r->street_offset.file = h->t->file_no;
	r->file_no = (int)h->t->file_no;
	r->match_type = match_type;
	r->city = l->city;
	r->state = l->state;
	r->state_short = strlen(l->state) == 2 ? l->state : NULL;
	r->isShortState = strlen(l->state) == 2;
	r->country = link_country(h->t, l);
}

/* The links' bounding box into the record; returns its centre. */
static gb_point fill_bounds(gb_geocode_addr *r, const gb_hits *h, int group)
{
	gb_point lo = { 90, 180 }, hi = { -90, -180 }, c;
	int i, k;

	for (i = 0; i < h->n; i++) {
		const gb_link *l = h->hits[i].l;
		if (h->hits[i].group != group)
			continue;
		for (k = 0; k < l->nshape; k++) {
			lo.lat = fmin(lo.lat, l->shape[k].lat);
			lo.lon = fmin(lo.lon, l->shape[k].lon);
			hi.lat = fmax(hi.lat, l->shape[k].lat);
			hi.lon = fmax(hi.lon, l->shape[k].lon);
		}
	}
	r->hasBounds = 1;
	r->boundsBottom = gb_fixed_from_degrees(lo.lat);
	r->boundsLeft = gb_fixed_from_degrees(lo.lon);
	r->boundsTop = gb_fixed_from_degrees(hi.lat);
	r->boundsRight = gb_fixed_from_degrees(hi.lon);
	c.lat = (lo.lat + hi.lat) / 2;
	c.lon = (lo.lon + hi.lon) / 2;
	return c;
}

/* The hit of the group nearest p, and the point on it nearest p. */
static const gb_hit *nearest_in_group(const gb_hits *h, int group, gb_point p, gb_snap *snap)
{
	const gb_hit *best = NULL;
	gb_snap s;
	int i;

	for (i = 0; i < h->n; i++) {
		if (h->hits[i].group != group)
			continue;
		snap_link(h->hits[i].l, p, &s);
		if (!best || s.dist < snap->dist) {
			best = &h->hits[i];
			*snap = s;
		}
	}
	return best;
}

static void widen_range(gb_geocode_addr *r, gb_range g)
{
	int lo = g.first < g.last ? g.first : g.last, hi = g.first < g.last ? g.last : g.first;

	if (!hi)
		return;
	if (!r->min_number || lo < r->min_number)
		r->min_number = lo;
	if (hi > r->max_number)
		r->max_number = hi;
}

/* One record per group: the whole street, city, postcode area or state. */
static void area_record(gb_geocode_addr *r, const gb_hits *h, int group, int kind, const char *zip)
{
	gb_point centre;
	gb_snap snap = { 0 };
	const gb_hit *at;
	int i;

	memset(r, 0, sizeof *r);
	centre = fill_bounds(r, h, group);
	at = nearest_in_group(h, group, centre, &snap);
	fill_common(r, at, kind == GROUP_STREET ? GB_MATCH_STREET : kind == GROUP_CITY ? GB_MATCH_CITY
		: kind == GROUP_ZIP ? GB_MATCH_ZIP : GB_MATCH_STATE);
	set_point(&r->lat, &r->lon, snap.at);
	set_point(&r->intersect_lat, &r->intersect_lon, snap.at);
	if (kind == GROUP_STREET) {
		r->street = at->l->names[at->name];
		for (i = 0; i < h->n; i++)
			if (h->hits[i].group == group) {
				widen_range(r, h->hits[i].l->left);
				widen_range(r, h->hits[i].l->right);
			}
		r->post_code = group_zip(at, zip);
	} else if (kind == GROUP_ZIP) {
		r->post_code = group_zip(at, zip);
	}
	if (kind == GROUP_STATE)
		r->city = NULL;
	if (kind == GROUP_STATE || kind == GROUP_CITY)
		r->post_code = NULL;
}

/* 1 when the side's range holds the number (same parity as its first number). */
static int range_holds(gb_range g, int number)
{
	int lo = g.first < g.last ? g.first : g.last, hi = g.first < g.last ? g.last : g.first;

	return hi && number >= lo && number <= hi && ((number - g.first) % 2 == 0);
}

/* The record of a house number on a link's side. */
static void number_record(gb_geocode_addr *r, const gb_hit *h, int left, int number)
{
	const gb_link *l = h->l;
	gb_range g = left ? l->left : l->right;
	double t = g.last != g.first ? (double)(number - g.first) / (g.last - g.first) : 0.5;
	gb_point on, beside;

	memset(r, 0, sizeof *r);
	fill_common(r, h, GB_MATCH_STREET);
	r->street = l->names[h->name];
	r->number = number;
	r->min_number = g.first < g.last ? g.first : g.last;
	r->max_number = g.first < g.last ? g.last : g.first;
	r->post_code = left ? l->left_zip : l->right_zip;
	point_along(l, t * link_length(l), left ? DISPLAY_OFFSET_M : -DISPLAY_OFFSET_M, &on, &beside);
	set_point(&r->lat, &r->lon, beside);
	set_point(&r->intersect_lat, &r->intersect_lon, on);
}

/* Every record the query finds; *out from the allocator. Returns the count, -1 on a fault. */
static int geocode(gb_allocator *a, const gb_query *g, int type, gb_table **tables, int ntables,
	int max, gb_geocode_addr **out, GBError *error, char **message)
{
	gb_hits h = { 0 };
	int with_number = g->number > 0 && (type == GB_SEARCH_ZIP || type == GB_SEARCH_CITY || type == GB_SEARCH_STREET);
	int kind, groups, i, j, n = 0;
	gb_geocode_addr *results;

	if (g->base[0])
		kind = GROUP_STREET;
	else if (type == GB_SEARCH_CITY || type == GB_SEARCH_CITY_NONUM)
		kind = g->city[0] ? GROUP_CITY : -1;
	else if (type == GB_SEARCH_ZIP || type == GB_SEARCH_ZIP_NONUM || type == GB_SEARCH_ZIP_WITHSUFFIX)
		kind = g->zip[0] ? GROUP_ZIP : -1;
	else if (type == GB_SEARCH_STATE || type == GB_SEARCH_REGION)
		kind = g->state[0] || g->state_short[0] ? GROUP_STATE : -1;
	else
		kind = -1;
	*out = NULL;
	if (kind < 0)
		return 0;

	for (i = 0; i < ntables; i++) {
		const gb_table *t = tables[i];
		for (j = 0; j < t->nlinks; j++) {
			const gb_link *l = &t->links[j];
			char city[NAME_MAX_BYTES];
			int name = -1;

			if (g->country && link_country(t, l) != g->country)
				continue;
			if (!state_matches(g, l))
				continue;
			norm(l->city, city, sizeof city);
			if ((kind == GROUP_CITY || (kind == GROUP_STREET && (type == GB_SEARCH_CITY || type == GB_SEARCH_CITY_NONUM)))
				&& g->city[0] && strcmp(city, g->city))
				continue;
			if ((kind == GROUP_ZIP || (kind == GROUP_STREET && (type == GB_SEARCH_ZIP || type == GB_SEARCH_ZIP_NONUM
				|| type == GB_SEARCH_ZIP_WITHSUFFIX))) && g->zip[0] && !zip_matches(g->zip, l))
				continue;
			if (kind == GROUP_STREET && (name = matching_name(g, l)) < 0)
				continue;
			if (!add_hit(&h, t, l, name < 0 ? 0 : name)) {
				free(h.hits);
				gb_fail(error, message, GB_OutOfMemory, "out of memory");
				return -1;
			}
		}
	}

	groups = make_groups(&h, kind, g->zip);
	results = groups ? gb_alloc(a, groups * sizeof *results) : NULL;
	if (groups && !results) {
		free(h.hits);
		gb_fail(error, message, GB_OutOfMemory, "out of memory");
		return -1;
	}
	for (i = 0; i < groups && (max <= 0 || n < max); i++) {
		int found = 0;
		/* a house number: the first link of the street whose range holds it */
		for (j = 0; with_number && !found && j < h.n; j++) {
			if (h.hits[j].group != i)
				continue;
			if (range_holds(h.hits[j].l->right, g->number)) {
				number_record(&results[n++], &h.hits[j], 0, g->number);
				found = 1;
			} else if (range_holds(h.hits[j].l->left, g->number)) {
				number_record(&results[n++], &h.hits[j], 1, g->number);
				found = 1;
			}
		}
		if (!found)
			area_record(&results[n++], &h, i, kind, g->zip);
	}
	free(h.hits);
	*out = results;
	return n;
}

int _interop_GeoBaseGeocode(gb_allocator *allocator, gb_geocode_addr *address, int *searchFiles,
	gb_geocode_addr **result, int search_type, int requestId, int *currentRequestId,
	GBError *error, char **message)
{
	gb_table *tables[MAX_TABLES];
	gb_query g;
	int n;

	gb_ok(error, message);
	*result = NULL;
	if (!allocator || !address || !searchFiles)
		return gb_fail(error, message, GB_InvalidArgument, "GeoBaseGeocode: no allocator, address or search files");
	if (currentRequestId && *currentRequestId != requestId)
		return gb_fail(error, message, GB_AbortRequested, "the geocode request was superseded");
	n = search_tables(searchFiles, address->file_no, tables, error, message);
	if (n < 0)
		return 0;
	read_query(address, &g);
	n = geocode(allocator, &g, search_type, tables, n, 0, result, error, message);
	return n < 0 ? 0 : n;
}

uint32_t _interop_searchStreets(gb_search_street_params *p, GBError *error, char **message)
{
	gb_table *tables[MAX_TABLES];
	gb_geocode_addr geocode_query = { 0 }, *found = NULL;
	gb_allocator a = { 0 };
	gb_query g;
	int n, i;

	gb_ok(error, message);
	p->results = NULL;
	p->num_results = 0;
	if (p->file_no > 0) {
		int files[2] = { p->file_no, -1 };
		n = search_tables(files, -1, tables, error, message);
	} else {
		n = search_tables(NULL, -1, tables, error, message);
	}
	if (n <= 0)
		return 0;
	geocode_query.street = p->name;
	geocode_query.country = p->country;
	read_query(&geocode_query, &g);
	g.prefix = 1;
	n = geocode(&a, &g, GB_SEARCH_STREET_NONUM, tables, n, p->max_results, &found, error, message);
	if (n > 0 && (p->results = malloc(n * sizeof *found)) != NULL) {
		memcpy(p->results, found, n * sizeof *found);
		p->num_results = (uint32_t)n;
	} else if (n > 0) {
		gb_fail(error, message, GB_OutOfMemory, "out of memory");
	}
	for (i = 0; i < a.n; i++)
		free(a.blocks[i]);
	free(a.blocks);
	return p->num_results;
}

void _interop_searchStreetsCleanup(gb_search_street_params *p, GBError *error, char **message)
{
	gb_ok(error, message);
	free(p->results);
	p->results = NULL;
	p->num_results = 0;
}

/* CountryFileStructure of a table: FullStateNames unless every state is a two-letter code,
 * HasRealZips when the postcodes are numbers. */
int _interop_GeoBaseGetFileType(int file_no, GBError *error, char **message)
{
	gb_repos *r;
	int i, full = 0, zips = 1;

	gb_ok(error, message);
	r = gb_repos_find((uint32_t)file_no);
	if (!r || !r->table)
		return gb_fail(error, message, GB_NoSuchRepository, "no repository with id %d is open", file_no);
	for (i = 0; i < r->table->nlinks; i++) {
		const gb_link *l = &r->table->links[i];
		const char *z;
		if (l->state[0] && strlen(l->state) != 2)
			full = 1;
		for (z = l->left_zip; *z; z++)
			zips &= isdigit((unsigned char)*z) != 0;
		for (z = l->right_zip; *z; z++)
			zips &= isdigit((unsigned char)*z) != 0;
	}
	return (full ? 1 : 0) | (zips ? 8 : 0);
}

/* ---- reverse geocoding ---- */

enum { RGC_MUST_HAVE_NAME = 1, RGC_REAL_LINKS_ONLY = 2, RGC_VEHICLES_ALLOWED_ONLY = 4 };

static double heading_diff(double a, double b)
{
	double d = fabs(fmod(a - b + 540.0, 360.0) - 180.0);
	return d;
}

static int names_include(const gb_link *l, const char **names, int count)
{
	int i, k;

	for (i = 0; i < count; i++)
		for (k = 0; names && names[i] && k < l->nnames; k++)
			if (same_text(names[i], l->names[k]))
				return 1;
	return 0;
}

/* The link the point is on, by the arguments' mode; NULL when none is near enough. Links within
 * alignSearchLimit metres of the nearest one are told apart by the names last travelled on, then
 * by how well they line up with the heading. */
static const gb_link *find_link(gb_table **tables, int ntables, const gb_reverse_geocode_args *args, int mode,
	const gb_table **table, gb_snap *snap)
{
	gb_point p = gb_latlon_to_point(args->location);
	double limit = args->global ? DBL_MAX : args->maxDistance * FEET_TO_M;
	double nearest = DBL_MAX, best_score = DBL_MAX;
	int heading_known = args->heading >= 0 && args->heading < 360;
	const gb_link *best = NULL;
	gb_snap s;
	int pass, i, j;

	for (pass = 0; pass < 2; pass++)
		for (i = 0; i < ntables; i++)
			for (j = 0; j < tables[i]->nlinks; j++) {
				const gb_link *l = &tables[i]->links[j];
				double score;
				if ((mode & RGC_MUST_HAVE_NAME) && !l->nnames)
					continue;
				if ((mode & RGC_VEHICLES_ALLOWED_ONLY) && (l->flags & GB_LINK_PRIVATE))
					continue;
				snap_link(l, p, &s);
				if (s.dist > limit)
					continue;
				if (pass == 0) {
					nearest = fmin(nearest, s.dist);
					continue;
				}
				if (s.dist > nearest + args->alignSearchLimit)
					continue;
				score = s.dist;
				if (heading_known) {
					double d = heading_diff(args->heading, s.heading);
					if (!(l->flags & GB_LINK_ONEWAY))
						d = fmin(d, 180.0 - d);
					score += d / 90.0 * args->alignSearchLimit;
				}
				if (names_include(l, args->lastNames, args->numLastNames))
					score -= args->alignSearchLimit;
				if (score < best_score) {
					best_score = score;
					best = l;
					*table = tables[i];
					*snap = s;
				}
			}
	return best;
}

static char *join_names(const gb_link *l, size_t *size)
{
	size_t n = 0;
	char *all;
	int i;

	for (i = 0; i < l->nnames; i++)
		n += strlen(l->names[i]) + 1;
	all = malloc(n ? n : 1);
	*size = 0;
	for (i = 0; all && i < l->nnames; i++) {
		strcpy(all + *size, l->names[i]);
		*size += strlen(l->names[i]) + 1;
	}
	return all;
}

/* The house number at `along` metres on the side, of the side's parity; 0 without a range. */
static int number_at(gb_range g, double along, double length)
{
	double t = length > 0 ? along / length : 0;
	int span = g.last - g.first, steps;

	if (!g.first && !g.last)
		return 0;
	steps = (int)lround(t * span / 2.0);
	return g.first + 2 * steps;
}

static int reverse_geocode(gb_address *result, gb_geocode_extra_info *extra, const gb_reverse_geocode_args *args,
	GBError *error, char **message)
{
	gb_table *tables[MAX_TABLES];
	const gb_table *t = NULL;
	const gb_link *l;
	gb_snap s;
	int n;
	size_t size;
	gb_range side;
	const char *zip;

	memset(result, 0, sizeof *result);
	if (extra)
		memset(extra, 0, sizeof *extra);
	n = search_tables(NULL, -1, tables, error, message);
	if (n <= 0)
		return 0;
	l = find_link(tables, n, args, args->mode, &t, &s);
	if (args->fallbackThresholdMeters > 0 && (!l || s.dist > args->fallbackThresholdMeters)) {
		const gb_table *t2 = NULL;
		gb_snap s2;
		const gb_link *l2 = find_link(tables, n, args, args->fallbackMode, &t2, &s2);
		if (l2 && (!l || s2.dist < s.dist)) {
			l = l2;
			t = t2;
			s = s2;
		}
	}
	if (!l)
		return 0;

	side = s.left ? l->left : l->right;
	zip = s.left ? l->left_zip : l->right_zip;
	result->offset.offset = l->id;
	result->offset.file = t->file_no;
	result->street_number = number_at(side, s.along, s.length);
	result->country = t->countries[l->country].code;
	result->city = l->city;
	if (l->nnames) {
		uint8_t *kinds = malloc(l->nnames);
		int i;
		result->street_name = strdup(l->names[0]);
		result->names = join_names(l, &size);
		result->name_count = l->nnames;
		for (i = 0; kinds && i < l->nnames; i++)
			kinds[i] = is_highway_name(l->names[i]) ? 0x10 : 0;
		result->name_kinds = kinds;
	}
	if (result->street_number > 0 && asprintf((char **)&result->full_street_number, "%d", result->street_number) < 0)
		result->full_street_number = NULL;
	if (strlen(l->state) == 2) {
		result->region = (const void *)(uintptr_t)((unsigned char)l->state[0] | ((unsigned char)l->state[1] << 8));
	} else if (!is_blank(l->state)) {
		result->file_type |= GB_FINDADDRESS_STRUCTURED_FILE | GB_FINDADDRESS_SETTLEMENT_FILE;
		result->regions = strdup(l->state);
		result->region_count = 1;
		result->subregions = strdup(l->city);
		result->subregion_count = 1;
	} else {
		result->file_type |= GB_FINDADDRESS_NO_REGION;
	}
	if (strlen(zip) == 5 && strspn(zip, "0123456789") == 5) {
		result->file_type |= GB_FINDADDRESS_SHORT_POSTCODE;
		result->zip_code = atoi(zip);
	}
	if (extra) {
		gb_point from = t->nodes[l->from].pos, to = t->nodes[l->to].pos;
		extra->link_no = 0;
		extra->on_segment = s.on_segment;
		extra->left = s.left;
		extra->point = gb_latlon_from_point(s.at);
		extra->node = gb_latlon_from_point(s.along * 2 < s.length ? from : to);
	}
	return 1;
}

int _interop_GeoBase_ReverseGeoCoder_RgcFull(gb_address *result, gb_geocode_extra_info *extra,
	const gb_reverse_geocode_args *args, GBError *error, char **message)
{
	gb_ok(error, message);
	if (!result || !args)
		return gb_fail(error, message, GB_InvalidArgument, "GeoBase_ReverseGeoCoder_RgcFull: no result or arguments");
	return reverse_geocode(result, extra, args, error, message);
}

/* With ReverseGeoCodeArgs' defaults: anywhere, real links only, no heading. */
int _interop_GeoBase_ReverseGeoCoder_Rgc(gb_address *result, gb_latlon location, GBError *error, char **message)
{
	gb_reverse_geocode_args args = { 0 };

	gb_ok(error, message);
	if (!result)
		return gb_fail(error, message, GB_InvalidArgument, "GeoBase_ReverseGeoCoder_Rgc: no result");
	args.location = location;
	args.speed = -1;
	args.global = 1;
	args.mode = RGC_REAL_LINKS_ONLY;
	args.heading = DBL_MAX;
	args.maxDistance = 1;
	args.alignSearchLimit = 30;
	return reverse_geocode(result, NULL, &args, error, message);
}

/* Frees what the reverse geocoder allocated, but street_name, which the managed marshaller owns. */
void _interop_GeoBase_ReverseGeoCoder_Cleanup(gb_address *address, GBError *error, char **message)
{
	gb_ok(error, message);
	if (!address)
		return;
	free((void *)address->full_street_number);
	free((void *)address->names);
	free((void *)address->name_kinds);
	free((void *)address->regions);
	free((void *)address->subregions);
	address->full_street_number = NULL;
	address->names = NULL;
	address->name_kinds = NULL;
	address->regions = NULL;
	address->subregions = NULL;
	address->name_count = address->region_count = address->subregion_count = 0;
}

/* ---- names: the characters that split words ---- */

/* The characters that break a search string into words without being searched for
 * (DrillDownGeoCoder.SplitChars): the same breaks as the names' normal form uses. */
const char *_interop_DdgcSplitChars(GBError *error, char **message)
{
	gb_ok(error, message);
	return " -/.'\"()";
}

/* ---- postcodes ---- */

/* The table's fake zip of a postcode: its 1-based place among the distinct postcodes of the
 * links, left before right, in file order; 0 for none. */
static const char *zip_at(const gb_table *t, int pos)
{
	return pos & 1 ? t->links[pos / 2].right_zip : t->links[pos / 2].left_zip;
}

uint32_t gb_table_fakezip(const gb_table *t, const char *zip)
{
	uint32_t n = 0;
	int pos, k;

	if (is_blank(zip))
		return 0;
	for (pos = 0; pos < 2 * t->nlinks; pos++) {
		const char *z = zip_at(t, pos);
		int seen = is_blank(z);
		for (k = 0; k < pos && !seen; k++)
			seen = same_text(zip_at(t, k), z);
		if (seen)
			continue;
		n++;
		if (same_text(z, zip))
			return n;
	}
	return 0;
}

/* PostcodeReader*: the postcodes of one table in one country. */
typedef struct {
	const gb_table *t;
	int country;
} gb_postcode_reader;

gb_postcode_reader *_interop_CreatePostcodeReader(int fileNo, int country, GBError *error, char **message)
{
	gb_repos *r;
	gb_postcode_reader *reader;

	gb_ok(error, message);
	r = gb_repos_find((uint32_t)fileNo);
	if (!r || !r->table) {
		gb_fail(error, message, GB_NoSuchRepository, "no repository with id %d is open", fileNo);
		return NULL;
	}
	reader = calloc(1, sizeof *reader);
	if (!reader) {
		gb_fail(error, message, GB_OutOfMemory, "out of memory");
		return NULL;
	}
	reader->t = r->table;
	reader->country = country;
	return reader;
}

void _interop_DisposePostcodeReader(gb_postcode_reader *reader, GBError *error, char **message)
{
	gb_ok(error, message);
	free(reader);
}

/* The fake zips of the postcode whose indexed part (the "prefix" of the country's postcode
 * pattern) is `prefix`: at most *count of them; *count becomes how many were written. */
void _interop_PostcodeReaderGetFakezipsFromPrefix(gb_postcode_reader *reader, const char *prefix, uint32_t *fakezips,
	uint32_t *count, GBError *error, char **message)
{
	uint32_t capacity = *count, n = 0;
	int i, side;

	gb_ok(error, message);
	*count = 0;
	if (!reader || !prefix || is_blank(prefix))
		return;
	for (i = 0; i < reader->t->nlinks && n < capacity; i++) {
		const gb_link *l = &reader->t->links[i];
		if (reader->country && link_country(reader->t, l) != reader->country)
			continue;
		for (side = 0; side < 2 && n < capacity; side++) {
			const char *z = side ? l->right_zip : l->left_zip;
			uint32_t fakezip, k;
			int known = 0;
			if (!same_text(z, prefix))
				continue;
			fakezip = gb_table_fakezip(reader->t, z);
			for (k = 0; k < n; k++)
				known |= fakezips[k] == fakezip;
			if (!known)
				fakezips[n++] = fakezip;
		}
	}
	*count = n;
}

/* The postcode area numbered `fakezip` (gb_table_fakezip): its postcode (the return value, NULL
 * when the table has no such area), the city of the first link side that has it (*cityname),
 * the state (NUL-ended in `state`, at least 64 bytes) and, when addr is given, the area as a
 * reverse-geocoded address without a street: city, region code, postcode and country. Every
 * string is borrowed from the table. */
const char *_interop_GeoBaseGetCityState(int file_no, int fakezip, const char **cityname, char *state, gb_address *addr,
	GBError *error, char **message)
{
	gb_repos *r;
	const gb_table *t;
	int pos, k, n = 0;

	gb_ok(error, message);
	r = gb_repos_find((uint32_t)file_no);
	if (!r || !r->table) {
		gb_fail(error, message, GB_NoSuchRepository, "no repository with id %d is open", file_no);
		return NULL;
	}
	t = r->table;
	for (pos = 0; fakezip > 0 && pos < 2 * t->nlinks; pos++) {
		const char *z = zip_at(t, pos);
		const gb_link *l = &t->links[pos / 2];
		int seen = is_blank(z);
		for (k = 0; k < pos && !seen; k++)
			seen = same_text(zip_at(t, k), z);
		if (seen || ++n != fakezip)
			continue;
		if (cityname)
			*cityname = l->city;
		if (state)
			snprintf(state, 64, "%s", l->state);
		if (addr) {
			memset(addr, 0, sizeof *addr);
			addr->city = l->city;
			addr->country = link_country(t, l);
			if (strlen(l->state) == 2)
				addr->region = (const void *)(uintptr_t)((unsigned char)l->state[0] | ((unsigned char)l->state[1] << 8));
			else
				addr->file_type |= GB_FINDADDRESS_NO_REGION;
			if (strlen(z) == 5 && strspn(z, "0123456789") == 5) {
				addr->file_type |= GB_FINDADDRESS_SHORT_POSTCODE;
				addr->zip_code = atoi(z);
			}
		}
		return z;
	}
	return NULL;
}

/* ---- a street's number and link ends (the autocomplete and drill-down street data) ---- */

static const gb_link *street_link(gb_feature_info fi, GBError *error, char **message)
{
	gb_repos *r = gb_repos_find(fi.file);
	const gb_link *l = r && r->table ? gb_table_link_by_id(r->table, fi.offset) : NULL;

	if (!l)
		gb_fail(error, message, GB_InvalidArgument, "no street %u in repository %u", fi.offset, fi.file);
	return l;
}

/* Where house number `number` lies on the street (a link): *result 8 m beside it on the side
 * whose range holds it, *intersection on it, *linkIndex its link (0), the number as text in
 * matched. Left untouched when neither side holds it. */
void _interop_internalManagedGetPointFromNum(gb_feature_info fi, int number, const char *full, char *matched,
	int matchLen, gb_latlon *result, gb_latlon *intersection, int *linkIndex, GBError *error, char **message)
{
	const gb_link *l;
	int left;
	gb_range g;
	gb_point on, beside;

	gb_ok(error, message);
	(void)full;
	if (!(l = street_link(fi, error, message)))
		return;
	left = range_holds(l->left, number);
	if (!left && !range_holds(l->right, number))
		return;
	g = left ? l->left : l->right;
	point_along(l, (g.last != g.first ? (double)(number - g.first) / (g.last - g.first) : 0.5) * link_length(l),
		left ? DISPLAY_OFFSET_M : -DISPLAY_OFFSET_M, &on, &beside);
	*result = gb_latlon_from_point(beside);
	*intersection = gb_latlon_from_point(on);
	*linkIndex = 0;
	if (matched && matchLen > 0)
		snprintf(matched, (size_t)matchLen, "%d", number);
}

/* The ends of the street's links: its one link's from- and to-node. */
gb_native_line_string *_interop_GeoBaseLookupLinkEnds(gb_feature_info fi, GBError *error, char **message)
{
	const gb_link *l;
	gb_native_line_string *ends;

	gb_ok(error, message);
	if (!(l = street_link(fi, error, message)))
		return NULL;
	ends = malloc(sizeof *ends + 2 * sizeof(gb_latlon));
	if (!ends) {
		gb_fail(error, message, GB_OutOfMemory, "out of memory");
		return NULL;
	}
	ends->points = (gb_latlon *)(ends + 1);
	ends->points[0] = gb_latlon_from_point(l->shape[0]);
	ends->points[1] = gb_latlon_from_point(l->shape[l->nshape - 1]);
	ends->num_points = 2;
	return ends;
}

void _interop_GeoBaseFreeLinkEndsResult(gb_native_line_string *ends, GBError *error, char **message)
{
	gb_ok(error, message);
	free(ends);
}
