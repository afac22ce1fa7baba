/*
 * libgeobase stand-in: the street table loader (format in README.md) and the lookups over the
 * in-memory model declared in geobase.h.
 */
#define _GNU_SOURCE
#include <ctype.h>
#include <errno.h>
#include <math.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include "geobase.h"

#define MAX_FIELDS 20

double gb_distance_m(gb_point a, gb_point b)
{
	const double r = 6371008.8, rad = M_PI / 180.0;
	double dlat = (b.lat - a.lat) * rad, dlon = (b.lon - a.lon) * rad;
	double h = sin(dlat / 2) * sin(dlat / 2)
		+ cos(a.lat * rad) * cos(b.lat * rad) * sin(dlon / 2) * sin(dlon / 2);
	return 2 * r * asin(sqrt(h < 1 ? h : 1));
}

/* ---- parsing helpers ---- */

typedef struct {
	const char *file;
	int line;
	GBError *error;
	char **message;
} parser;

static int bad(parser *p, const char *what, const char *value)
{
	return gb_fail(p->error, p->message, GB_CorruptData, "%s: line %d: %s%s%s%s", p->file,
		p->line, what, value ? " '" : "", value ? value : "", value ? "'" : "");
}

static char *trim(char *s)
{
	char *e;

	while (isspace((unsigned char)*s))
		s++;
	e = s + strlen(s);
	while (e > s && isspace((unsigned char)e[-1]))
		*--e = '\0';
	return s;
}

static int split(char *s, char sep, char **out, int max)
{
	int n = 0;

	for (;;) {
		char *next = strchr(s, sep);
		if (next)
			*next = '\0';
		if (n < max)
			out[n] = trim(s);
		n++;
		if (!next)
			return n;
		s = next + 1;
	}
}

static int parse_long(const char *s, long lo, long hi, long *out)
{
	char *end;

	errno = 0;
	*out = strtol(s, &end, 10);
	return *s && !*end && !errno && *out >= lo && *out <= hi;
}

static int parse_double(const char *s, double lo, double hi, double *out)
{
	char *end;

	*out = strtod(s, &end);
	return *s && !*end && isfinite(*out) && *out >= lo && *out <= hi;
}

static int parse_point(char *s, gb_point *pt)
{
	char *ll[2];

	return split(s, ',', ll, 2) == 2 && parse_double(ll[0], -90, 90, &pt->lat)
		&& parse_double(ll[1], -180, 180, &pt->lon);
}

/* "first-last" or empty. */
static int parse_range(char *s, gb_range *r)
{
	char *dash;
	long a, b;

	r->first = r->last = 0;
	if (!*s)
		return 1;
	dash = strchr(s + 1, '-');
	if (!dash)
		return 0;
	*dash = '\0';
	if (!parse_long(trim(s), 1, 999999999, &a) || !parse_long(trim(dash + 1), 1, 999999999, &b))
		return 0;
	r->first = (int)a;
	r->last = (int)b;
	return 1;
}

static const char *const type_names[] = { "SUPER_HWY", "MJR_HWY", "SEC_HWY", "ART_RDS", "STREETS" };
static const char *const flag_names[] = {
	"oneway", "toll", "ferry", "ramp", "roundabout", "tunnel", "bridge", "notrucks", "private"
};

static int grow(void **arr, int *cap, int n, size_t size)
{
	void *p;
	int ncap;

	if (n < *cap)
		return 1;
	ncap = *cap ? *cap * 2 : 16;
	p = realloc(*arr, (size_t)ncap * size);
	if (!p)
		return 0;
	*arr = p;
	*cap = ncap;
	return 1;
}

/* ---- id lookups: open addressing, slots hold index + 1 ---- */

static unsigned slot_of(uint32_t id, int nslots)
{
	return (unsigned)((id * 2654435761u) & (unsigned)(nslots - 1));
}

static int lookup(const int *slots, int nslots, uint32_t id, const void *base, size_t size,
	size_t id_offset)
{
	unsigned i;

	if (!nslots)
		return -1;
	for (i = slot_of(id, nslots); slots[i]; i = (i + 1) & (unsigned)(nslots - 1)) {
		const char *item = (const char *)base + (size_t)(slots[i] - 1) * size;
		if (*(const uint32_t *)(item + id_offset) == id)
			return slots[i] - 1;
	}
	return -1;
}

static void insert(int *slots, int nslots, uint32_t id, int index)
{
	unsigned i = slot_of(id, nslots);

	while (slots[i])
		i = (i + 1) & (unsigned)(nslots - 1);
	slots[i] = index + 1;
}

static int node_index(const gb_table *t, uint32_t id)
{
	return lookup(t->node_slots, t->nslots, id, t->nodes, sizeof(gb_node), offsetof(gb_node, id));
}

const gb_node *gb_table_node_by_id(const gb_table *t, uint32_t id)
{
	int i = node_index(t, id);
	return i < 0 ? NULL : &t->nodes[i];
}

const gb_link *gb_table_link_by_id(const gb_table *t, uint32_t id)
{
	int i = lookup(t->link_slots, t->nslots, id, t->links, sizeof(gb_link), offsetof(gb_link, id));
	return i < 0 ? NULL : &t->links[i];
}

const char *gb_table_info(const gb_table *t, const char *key)
{
	int i;

	for (i = 0; i < t->ninfo; i++)
		if (!strcasecmp(t->info[i].key, key))
			return t->info[i].value;
	return NULL;
}

/* The slot arrays are sized for the final counts, so they are rebuilt as the table grows. */
static int ensure_slots(gb_table *t, int needed)
{
	int n = 64, i;

	if (needed * 2 <= t->nslots)
		return 1;
	while (n < needed * 2)
		n *= 2;
	free(t->node_slots);
	free(t->link_slots);
	t->node_slots = calloc((size_t)n, sizeof(int));
	t->link_slots = calloc((size_t)n, sizeof(int));
	if (!t->node_slots || !t->link_slots)
		return 0;
	t->nslots = n;
	for (i = 0; i < t->nnodes; i++)
		insert(t->node_slots, n, t->nodes[i].id, i);
	for (i = 0; i < t->nlinks; i++)
		insert(t->link_slots, n, t->links[i].id, i);
	return 1;
}

static void extend_box(gb_table *t, gb_point p)
{
	if (p.lat < t->min.lat) t->min.lat = p.lat;
	if (p.lon < t->min.lon) t->min.lon = p.lon;
	if (p.lat > t->max.lat) t->max.lat = p.lat;
	if (p.lon > t->max.lon) t->max.lon = p.lon;
}

/* ---- records ---- */

static int read_info(parser *p, gb_table *t, char **f, int n, int *cap)
{
	if (n != 3 || !*f[1])
		return bad(p, "expected 'info | key | value'", NULL);
	if (!grow((void **)&t->info, cap, t->ninfo, sizeof(gb_info)))
		return 0;
	t->info[t->ninfo].key = strdup(f[1]);
	t->info[t->ninfo].value = strdup(f[2]);
	t->ninfo++;
	return 1;
}

static int read_country(parser *p, gb_table *t, char **f, int n, int *cap)
{
	long code;
	gb_country *c;
	int i;

	if (n != 4)
		return bad(p, "expected 'country | name | number | right or left'", NULL);
	if (!*f[1])
		return bad(p, "empty country name", NULL);
	for (i = 0; i < t->ncountries; i++)
		if (!strcasecmp(t->countries[i].name, f[1]))
			return bad(p, "country declared twice:", f[1]);
	if (!parse_long(f[2], 1, 100000, &code))
		return bad(p, "bad country number", f[2]);
	if (strcasecmp(f[3], "right") && strcasecmp(f[3], "left"))
		return bad(p, "driving side must be right or left, not", f[3]);
	if (!grow((void **)&t->countries, cap, t->ncountries, sizeof(gb_country)))
		return 0;
	c = &t->countries[t->ncountries++];
	c->code = (int)code;
	c->name = strdup(f[1]);
	c->right_hand = !strcasecmp(f[3], "right");
	return 1;
}

static int read_node(parser *p, gb_table *t, char **f, int n, int *cap)
{
	long id;
	gb_node *node;

	if (n != 4)
		return bad(p, "expected 'node | id | lat | lon'", NULL);
	if (!parse_long(f[1], 1, 0xFFFFFFFFL, &id))
		return bad(p, "bad node id", f[1]);
	if (node_index(t, (uint32_t)id) >= 0)
		return bad(p, "node declared twice:", f[1]);
	if (!grow((void **)&t->nodes, cap, t->nnodes, sizeof(gb_node))
		|| !ensure_slots(t, t->nnodes + 1 > t->nlinks ? t->nnodes + 1 : t->nlinks))
		return 0;
	node = &t->nodes[t->nnodes];
	memset(node, 0, sizeof *node);
	node->id = (uint32_t)id;
	if (!parse_double(f[2], -90, 90, &node->pos.lat))
		return bad(p, "bad latitude", f[2]);
	if (!parse_double(f[3], -180, 180, &node->pos.lon))
		return bad(p, "bad longitude", f[3]);
	insert(t->node_slots, t->nslots, node->id, t->nnodes++);
	extend_box(t, node->pos);
	return 1;
}

static int read_link(parser *p, gb_table *t, char **f, int n, int *cap)
{
	long id, from_id, to_id;
	double speed;
	gb_link *l;
	char *parts[256];
	int i, np, from, to;

	if (n != 15 && n != 16)
		return bad(p, "expected 'link | id | from | to | speed | type | flags | names | left "
			"| right | left zip | right zip | city | state | country [| shape]'", NULL);
	if (!parse_long(f[1], 1, 0xFFFFFFFFL, &id))
		return bad(p, "bad link id", f[1]);
	if (gb_table_link_by_id(t, (uint32_t)id))
		return bad(p, "link declared twice:", f[1]);
	if (!parse_long(f[2], 1, 0xFFFFFFFFL, &from_id) || (from = node_index(t, (uint32_t)from_id)) < 0)
		return bad(p, "from-node not declared above:", f[2]);
	if (!parse_long(f[3], 1, 0xFFFFFFFFL, &to_id) || (to = node_index(t, (uint32_t)to_id)) < 0)
		return bad(p, "to-node not declared above:", f[3]);
	if (from == to)
		return bad(p, "a link must join two different nodes", NULL);
	if (!parse_double(f[4], 0.1, 1000, &speed))
		return bad(p, "bad speed (km/h)", f[4]);
	if (!grow((void **)&t->links, cap, t->nlinks, sizeof(gb_link))
		|| !ensure_slots(t, t->nnodes > t->nlinks + 1 ? t->nnodes : t->nlinks + 1))
		return 0;
	/* Counted at once, so that gb_table_free frees what a faulty record allocated. */
	l = &t->links[t->nlinks];
	memset(l, 0, sizeof *l);
	l->id = (uint32_t)id;
	l->index = t->nlinks++;
	l->from = from;
	l->to = to;
	l->speed_kph = speed;
	l->street_type = -1;
	for (i = 0; i < 5; i++)
		if (!strcasecmp(f[5], type_names[i]))
			l->street_type = i;
	if (l->street_type < 0)
		return bad(p, "street type must be SUPER_HWY, MJR_HWY, SEC_HWY, ART_RDS or STREETS, not", f[5]);
	if (*f[6] && strcmp(f[6], "-")) {
		np = split(f[6], ',', parts, 256);
		for (i = 0; i < np && i < 256; i++) {
			int k, found = 0;
			for (k = 0; k < 9; k++)
				if (!strcasecmp(parts[i], flag_names[k])) {
					l->flags |= 1u << k;
					found = 1;
				}
			if (!found)
				return bad(p, "unknown flag", parts[i]);
		}
	}
	if (*f[7]) {
		np = split(f[7], ';', parts, 256);
		if (np > 256)
			return bad(p, "too many names", NULL);
		l->names = calloc((size_t)np, sizeof(char *));
		if (!l->names)
			return 0;
		for (i = 0; i < np; i++)
			if (*parts[i])
				l->names[l->nnames++] = strdup(parts[i]);
	}
	if (!parse_range(f[8], &l->left))
		return bad(p, "left address range must be 'first-last' or empty, not", f[8]);
	if (!parse_range(f[9], &l->right))
		return bad(p, "right address range must be 'first-last' or empty, not", f[9]);
	l->left_zip = strdup(f[10]);
	l->right_zip = strdup(f[11]);
	l->city = strdup(f[12]);
	l->state = strdup(f[13]);
	l->country = -1;
	for (i = 0; i < t->ncountries; i++)
		if (!strcasecmp(t->countries[i].name, f[14]))
			l->country = i;
	if (l->country < 0)
		return bad(p, "country not declared above:", f[14]);
	np = n == 16 && *f[15] ? split(f[15], ';', parts, 256) : 0;
	if (np > 254)
		return bad(p, "too many shape points", NULL);
	l->shape = malloc((size_t)(np + 2) * sizeof(gb_point));
	if (!l->shape)
		return 0;
	l->shape[0] = t->nodes[from].pos;
	for (i = 0; i < np; i++) {
		if (!parse_point(parts[i], &l->shape[i + 1]))
			return bad(p, "shape point must be 'lat,lon'", parts[i]);
		extend_box(t, l->shape[i + 1]);
	}
	l->shape[np + 1] = t->nodes[to].pos;
	l->nshape = np + 2;
	for (i = 1; i < l->nshape; i++)
		l->length_m += gb_distance_m(l->shape[i - 1], l->shape[i]);
	insert(t->link_slots, t->nslots, l->id, l->index);
	return 1;
}

/* ---- records of other areas: map features (query.c), posted limits (query.c), TMC codes
 * (traffic.c) ---- */

static const char *const feature_kinds[] = { "point", "line", "polygon" };

/* feature | id | table | kind | name | population | points */
static int read_feature(parser *p, gb_table *t, char **f, int n, int *cap)
{
	char *parts[1024];
	gb_feature *ft;
	long id, population = 0;
	int i, np;

	if (n != 7)
		return bad(p, "expected 'feature | id | table | point, line or polygon | name | population | points'", NULL);
	if (!parse_long(f[1], 1, 0xFFFFFFFFL, &id))
		return bad(p, "bad feature id", f[1]);
	if (!*f[2])
		return bad(p, "empty feature table name", NULL);
	if (*f[5] && !parse_long(f[5], 0, 2000000000L, &population))
		return bad(p, "bad population", f[5]);
	np = split(f[6], ';', parts, 1024);
	if (np > 1024)
		return bad(p, "too many feature points", NULL);
	if (!grow((void **)&t->features, cap, t->nfeatures, sizeof(gb_feature)))
		return 0;
	ft = &t->features[t->nfeatures];
	memset(ft, 0, sizeof *ft);
	ft->kind = -1;
	for (i = 0; i < 3; i++)
		if (!strcasecmp(f[3], feature_kinds[i]))
			ft->kind = i;
	if (ft->kind < 0)
		return bad(p, "feature kind must be point, line or polygon, not", f[3]);
	if (np != 1 && ft->kind == GB_FEATURE_POINT)
		return bad(p, "a point feature has one point", NULL);
	if ((np < 2 && ft->kind == GB_FEATURE_LINE) || (np < 3 && ft->kind == GB_FEATURE_POLYGON))
		return bad(p, "too few points for the feature", NULL);
	for (i = 0; i < t->nfeatures; i++)
		if (t->features[i].id == (uint32_t)id && !strcasecmp(t->features[i].table, f[2]))
			return bad(p, "feature declared twice:", f[1]);
	/* Counted at once, so that gb_table_free frees what a faulty record allocated. */
	t->nfeatures++;
	ft->id = (uint32_t)id;
	ft->table = strdup(f[2]);
	ft->name = strdup(f[4]);
	ft->population = population;
	ft->points = malloc((size_t)np * sizeof(gb_point));
	if (!ft->table || !ft->name || !ft->points)
		return 0;
	for (i = 0; i < np; i++) {
		if (!parse_point(parts[i], &ft->points[i]))
			return bad(p, "feature point must be 'lat,lon'", parts[i]);
		extend_box(t, ft->points[i]);
	}
	ft->npoints = np;
	return 1;
}

/* limit | link id | speed | kph or mph */
static int read_limit(parser *p, gb_table *t, char **f, int n)
{
	gb_link *l;
	long id;

	if (n != 4)
		return bad(p, "expected 'limit | link id | speed | kph or mph'", NULL);
	if (!parse_long(f[1], 1, 0xFFFFFFFFL, &id) || !(l = (gb_link *)gb_table_link_by_id(t, (uint32_t)id)))
		return bad(p, "link not declared above:", f[1]);
	if (!parse_double(f[2], 1, 1000, &l->limit))
		return bad(p, "bad speed limit", f[2]);
	if (strcasecmp(f[3], "kph") && strcasecmp(f[3], "mph"))
		return bad(p, "speed limit unit must be kph or mph, not", f[3]);
	l->limit_mph = !strcasecmp(f[3], "mph");
	return 1;
}

/* A TMC code as LinkIdToTMC.PackTMC packs it: [+-]table(hex) segment(2) direction(+-PN)
 * location(5), e.g. "+108P04123"; 0 when malformed. */
uint32_t gb_pack_tmc(const char *code)
{
	uint32_t tmc = 0, table, segment, location, dir;
	const char *s = code;
	char dirs[] = "+-PN", *d;
	int i;

	if (*s == '+') { tmc |= 0x80000000u; s++; }
	else if (*s == '-') { tmc |= 0x40000000u; s++; }
	if (strlen(s) != 9 || !isxdigit((unsigned char)s[0]) || !(d = strchr(dirs, toupper((unsigned char)s[3]))) || !*d)
		return 0;
	for (i = 1; i < 9; i++)
		if (i != 3 && !isdigit((unsigned char)s[i]))
			return 0;
	table = (uint32_t)strtoul((char[]){ s[0], 0 }, NULL, 16);
	segment = (uint32_t)(s[1] - '0') * 10 + (uint32_t)(s[2] - '0');
	dir = (uint32_t)(d - dirs);
	location = (uint32_t)strtoul(s + 4, NULL, 10);
	return tmc + (table << 26) + (segment << 19) + (dir << 17) + location;
}

/* tmc | link id | forward code | backward code (either may be empty) */
static int read_tmc(parser *p, gb_table *t, char **f, int n)
{
	gb_link *l;
	long id;

	if (n != 4)
		return bad(p, "expected 'tmc | link id | forward code | backward code'", NULL);
	if (!parse_long(f[1], 1, 0xFFFFFFFFL, &id) || !(l = (gb_link *)gb_table_link_by_id(t, (uint32_t)id)))
		return bad(p, "link not declared above:", f[1]);
	if (*f[2] && !(l->tmc_forward = gb_pack_tmc(f[2])))
		return bad(p, "bad TMC code", f[2]);
	if (*f[3] && !(l->tmc_backward = gb_pack_tmc(f[3])))
		return bad(p, "bad TMC code", f[3]);
	return 1;
}

/* Every node's list of touching links. */
static int build_adjacency(gb_table *t)
{
	int i;

	for (i = 0; i < t->nlinks; i++) {
		t->nodes[t->links[i].from].nlinks++;
		t->nodes[t->links[i].to].nlinks++;
	}
	for (i = 0; i < t->nnodes; i++) {
		t->nodes[i].links = calloc((size_t)t->nodes[i].nlinks + 1, sizeof(int));
		if (!t->nodes[i].links)
			return 0;
		t->nodes[i].nlinks = 0;
	}
	for (i = 0; i < t->nlinks; i++) {
		gb_node *a = &t->nodes[t->links[i].from], *b = &t->nodes[t->links[i].to];
		a->links[a->nlinks++] = i;
		b->links[b->nlinks++] = i;
	}
	return 1;
}

static char *read_file(const char *folder, const char *path, size_t *len, GBError *error, char **message)
{
	FILE *fp = gb_gbfs_fopen(path);	/* also the table in a .gbfs file */
	char *buf = NULL;
	long size;

	if (!fp) {
		if (errno == ENOENT)
			gb_fail(error, message, GB_NoSuchRepository,
				"not a repository: %s holds no " GB_STREET_TABLE_FILE, folder);
		else
			gb_fail(error, message, gb_errno_error(errno), "cannot open %s: %s", path, strerror(errno));
		return NULL;
	}
	if (fseek(fp, 0, SEEK_END) || (size = ftell(fp)) < 0 || fseek(fp, 0, SEEK_SET)) {
		gb_fail(error, message, GB_GetFileSizeFailed, "cannot size %s", path);
	} else if (!(buf = malloc((size_t)size + 1))) {
		gb_fail(error, message, GB_OutOfMemory, "out of memory reading %s", path);
	} else if (fread(buf, 1, (size_t)size, fp) != (size_t)size) {
		gb_fail(error, message, GB_ReadFailed, "cannot read %s", path);
		free(buf);
		buf = NULL;
	} else {
		buf[size] = '\0';
		*len = (size_t)size;
	}
	fclose(fp);
	return buf;
}

gb_table *gb_table_load(const char *folder, uint32_t file_no, GBError *error, char **message)
{
	char *path, *text, *line, *next;
	size_t len, i;
	gb_table *t;
	parser p;
	int ok = 1, seen_header = 0, cap_info = 0, cap_countries = 0, cap_nodes = 0, cap_links = 0;
	int cap_features = 0;

	gb_ok(error, message);
	if (asprintf(&path, "%s/%s", folder, GB_STREET_TABLE_FILE) < 0) {
		gb_fail(error, message, GB_OutOfMemory, "out of memory");
		return NULL;
	}
	text = read_file(folder, path, &len, error, message);
	t = text ? calloc(1, sizeof *t) : NULL;
	if (!t) {
		if (text)
			gb_fail(error, message, GB_OutOfMemory, "out of memory");
		free(text);
		free(path);
		return NULL;
	}
	t->folder = strdup(folder);
	t->file_no = file_no;
	t->hash = 2166136261u;
	for (i = 0; i < len; i++)
		t->hash = (t->hash ^ (unsigned char)text[i]) * 16777619u;
	t->min.lat = t->min.lon = 1000;
	t->max.lat = t->max.lon = -1000;
	p.file = path;
	p.line = 0;
	p.error = error;
	p.message = message;

	for (line = text; ok && line; line = next) {
		char *f[MAX_FIELDS], *s;
		const char *why, *what;
		int n, more;

		p.line++;
		next = strchr(line, '\n');
		if (next)
			*next++ = '\0';
		s = trim(line);
		if (!*s || *s == '#')
			continue;
		n = split(s, '|', f, MAX_FIELDS);
		if (n > MAX_FIELDS) {
			ok = bad(&p, "too many fields", NULL);
		} else if (!seen_header) {
			ok = n == 2 && !strcasecmp(f[0], "table") && !strcmp(f[1], "1")
				? (seen_header = 1) : bad(&p, "the first record must be 'table | 1'", NULL);
		} else if ((!strcasecmp(f[0], "info") || !strcasecmp(f[0], "country")) && t->nnodes) {
			ok = bad(&p, "info and country records come before the first node", NULL);
		} else if (!strcasecmp(f[0], "info")) {
			ok = read_info(&p, t, f, n, &cap_info);
		} else if (!strcasecmp(f[0], "country")) {
			ok = read_country(&p, t, f, n, &cap_countries);
		} else if (!strcasecmp(f[0], "node")) {
			ok = read_node(&p, t, f, n, &cap_nodes);
		} else if (!strcasecmp(f[0], "link")) {
			ok = read_link(&p, t, f, n, &cap_links);
		} else if (!strcasecmp(f[0], "feature")) {
			ok = read_feature(&p, t, f, n, &cap_features);
		} else if (!strcasecmp(f[0], "limit")) {
			ok = read_limit(&p, t, f, n);
		} else if (!strcasecmp(f[0], "tmc")) {
			ok = read_tmc(&p, t, f, n);
		} else if ((more = gb_table_read_more(t, f, n, &why, &what)) >= 0) {
			ok = more ? 1 : why ? bad(&p, why, what) : 0;
		} else {
			ok = bad(&p, "unknown record", f[0]);
		}
		if (!ok && *error == GB_None)
			gb_fail(error, message, GB_OutOfMemory, "out of memory loading %s", path);
	}
	if (ok && !seen_header)
		ok = bad(&p, "the first record must be 'table | 1'", NULL);
	if (ok && !build_adjacency(t))
		ok = gb_fail(error, message, GB_OutOfMemory, "out of memory loading %s", path);
	free(text);
	free(path);
	if (!ok) {
		gb_table_free(t);
		return NULL;
	}
	return t;
}

void gb_table_free(gb_table *t)
{
	int i, k;

	if (!t)
		return;
	for (i = 0; i < t->ninfo; i++) {
		free(t->info[i].key);
		free(t->info[i].value);
	}
	for (i = 0; i < t->ncountries; i++)
		free(t->countries[i].name);
	for (i = 0; i < t->nnodes; i++)
		free(t->nodes[i].links);
	for (i = 0; i < t->nlinks; i++) {
		gb_link *l = &t->links[i];
		for (k = 0; k < l->nnames; k++)
			free(l->names[k]);
		free(l->names);
		free(l->shape);
		free(l->left_zip);
		free(l->right_zip);
		free(l->city);
		free(l->state);
	}
	for (i = 0; i < t->nfeatures; i++) {
		free(t->features[i].table);
		free(t->features[i].name);
		free(t->features[i].points);
	}
	free(t->features);
	gb_table_free_more(t);
	free(t->info);
	free(t->countries);
	free(t->nodes);
	free(t->links);
	free(t->node_slots);
	free(t->link_slots);
	free(t->folder);
	free(t);
}
