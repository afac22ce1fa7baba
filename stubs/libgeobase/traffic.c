/*
 * libgeobase stand-in: traffic (TrafficInterop). A Traffic holds the sources registered with it;
 * a source knows speeds by TMC code (real-time entries, historical files) or asks the managed
 * code (ManagedSourceWrapperCreate). TrafficFillLinkSpeedsMph gives each LinkInfo the speed of
 * the first source that knows it, finding the link's TMC codes in the street tables (tmc
 * records) when the caller gave none. Routing reads a link's speed through
 * gb_traffic_link_speed_mph (the strategy's link speed override is set in routing.c).
 *
 * Historical files are plain text after their 4-character header (README.md):
 *   TMC sources (.gbhb):   TMC code | weekday (0 Sunday .. 6, * any) | from hour | to hour | mph
 *   link sources (.gbhlt, header "gblt"): link id | + or - or * | weekday | from hour | to hour | mph
 */
#define _GNU_SOURCE
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <time.h>
#include "geobase.h"

/* Managed LinkInfo (Traffic/Enums.cs), natural alignment. */
typedef struct {
	gb_feature_info offset;
	uint64_t link_id;
	uint64_t time;		/* Unix seconds */
	uint32_t tmcs[16];	/* packed, 0 ends them */
	const void *route_flags;
	int32_t direction;	/* TrafficDirectionType: 0 not specified, 1 FromRef (backward), 2 ToRef (forward) */
	const void *street;
	const void *time_zone;
	int32_t traffic_speed_mph;	/* -1: unknown */
	int32_t source_traffic_speed_mph;
	uint32_t link_no;
	uint32_t route_flags_word;
	uint8_t category;
	uint32_t *link_is_mask;
	uint8_t traffic_priority;
	int32_t original_here_direction;
} link_info;

enum { DIR_ANY = 0, DIR_FROM_REF = 1, DIR_TO_REF = 2 };
enum { SU_KPH = 262160, SU_MPH = 262148 };	/* SpeedUnit */
enum { KIND_TRAFFIC = 0x54524646, KIND_REALTIME, KIND_MANAGED, KIND_HISTORICAL, KIND_LINK_HISTORICAL };

typedef void (*managed_fill)(link_info *infos, int n);

typedef struct {
	uint64_t start, end;
	uint32_t tmc;
	int speed;
} rt_entry;

/* A historical speed: by TMC code (tmc != 0) or by link id and direction. */
typedef struct {
	uint32_t tmc;
	uint64_t link_id;
	int dir;		/* DIR_* */
	int weekday;		/* -1: any */
	int from_hour, to_hour;
	int mph;
} hist_entry;

typedef struct {
	int kind;
	pthread_mutex_t lock;
	int mph;		/* real-time speeds are in mph (else km/h) */
	rt_entry *entries;
	int n, cap;
	hist_entry *hist;
	int nh, caph;
	managed_fill fill;
} tr_source;

typedef struct {
	int kind;
	pthread_mutex_t lock;
	tr_source **sources;	/* borrowed: each is deleted by its own owner */
	int n, cap;
} tr_traffic;

/* The direction letters of one direction in both notations match: '+' and 'P', '-' and 'N'. */
static int same_tmc(uint32_t a, uint32_t b)
{
	const uint32_t notation = 1u << 18;
	return (a & ~notation) == (b & ~notation);
}

static int kmh_to_mph(double kmh)
{
	return (int)(kmh / 1.609344);
}

static tr_source *source_new(int kind, GBError *error, char **message)
{
	tr_source *s = calloc(1, sizeof *s);

	gb_ok(error, message);
	if (!s) {
		gb_fail(error, message, GB_OutOfMemory, "out of memory");
		return NULL;
	}
	s->kind = kind;
	s->mph = 1;
	pthread_mutex_init(&s->lock, NULL);
	return s;
}

static void source_free(tr_source *s, int kind, const char *fn, GBError *error, char **message)
{
	gb_ok(error, message);
	if (!s)
		return;
	if (s->kind != kind) {
		gb_fail(error, message, GB_InvalidArgument, "%s: not that kind of traffic source", fn);
		return;
	}
	pthread_mutex_destroy(&s->lock);
	free(s->entries);
	free(s->hist);
	free(s);
}

/* ---- a link's TMC codes ---- */

static const gb_link *link_of(const link_info *info, const gb_table **table)
{
	gb_table *tables[256];
	gb_repos *r;
	int i, n;

	*table = NULL;
	if (info->offset.file != UINT32_MAX && (r = gb_repos_find(info->offset.file)) && r->table) {
		*table = r->table;
		return gb_table_link_by_id(r->table, (uint32_t)info->link_id);
	}
	if (!(r = gb_repos_current()))
		return NULL;
	n = gb_repos_tables(r, tables, 256);
	for (i = 0; i < n && i < 256; i++) {
		const gb_link *l = gb_table_link_by_id(tables[i], (uint32_t)info->link_id);
		if (l) {
			*table = tables[i];
			return l;
		}
	}
	return NULL;
}

static void fill_tmcs(link_info *info)
{
	const gb_table *t;
	const gb_link *l;
	int n = 0;

	if (info->tmcs[0] || !info->link_id || !(l = link_of(info, &t)))
		return;
	if (info->direction != DIR_FROM_REF && l->tmc_forward)
		info->tmcs[n++] = l->tmc_forward;
	if (info->direction != DIR_TO_REF && l->tmc_backward)
		info->tmcs[n++] = l->tmc_backward;
}

/* ---- what one source knows ---- */

static int weekday_hour(uint64_t t, int *hour)
{
	time_t tt = (time_t)t;
	struct tm tm;

	gmtime_r(&tt, &tm);
	*hour = tm.tm_hour;
	return tm.tm_wday;
}

static int hist_matches(const hist_entry *h, uint64_t t)
{
	int hour, day = weekday_hour(t, &hour);
	return (h->weekday < 0 || h->weekday == day) && hour >= h->from_hour && hour < h->to_hour;
}

/* The source's speed (mph) for the link, or -1. */
static int source_speed(tr_source *s, const link_info *info)
{
	int i, k, speed = -1;

	pthread_mutex_lock(&s->lock);
	for (k = 0; k < 16 && info->tmcs[k] && speed < 0; k++) {
		/* The entry added last wins. */
		for (i = s->n - 1; i >= 0; i--)
			if (same_tmc(s->entries[i].tmc, info->tmcs[k]) && info->time >= s->entries[i].start && info->time <= s->entries[i].end) {
				speed = s->mph ? s->entries[i].speed : kmh_to_mph(s->entries[i].speed);
				break;
			}
		for (i = 0; i < s->nh && speed < 0; i++)
			if (s->hist[i].tmc && same_tmc(s->hist[i].tmc, info->tmcs[k]) && hist_matches(&s->hist[i], info->time))
				speed = s->hist[i].mph;
	}
	for (i = 0; i < s->nh && speed < 0; i++) {
		const hist_entry *h = &s->hist[i];
		if (!h->tmc && h->link_id == info->link_id && (h->dir == DIR_ANY || info->direction == DIR_ANY || h->dir == info->direction)
			&& hist_matches(h, info->time))
			speed = h->mph;
	}
	pthread_mutex_unlock(&s->lock);
	return speed;
}

/* Fills source_traffic_speed_mph from one source, and traffic_speed_mph where still unknown. */
static void source_fill(tr_source *s, link_info *infos, int n)
{
	int i;

	for (i = 0; i < n; i++)
		infos[i].source_traffic_speed_mph = -1;
	if (s->kind == KIND_MANAGED) {
		if (s->fill)
			s->fill(infos, n);
	} else {
		for (i = 0; i < n; i++)
			infos[i].source_traffic_speed_mph = source_speed(s, &infos[i]);
	}
	for (i = 0; i < n; i++)
		if (infos[i].traffic_speed_mph < 0 && infos[i].source_traffic_speed_mph >= 0)
			infos[i].traffic_speed_mph = infos[i].source_traffic_speed_mph;
}

static void fill(void *traffic_or_source, link_info *infos, int n)
{
	int i;

	for (i = 0; i < n; i++)
		fill_tmcs(&infos[i]);
	if (*(int *)traffic_or_source == KIND_TRAFFIC) {
		tr_traffic *t = traffic_or_source;
		pthread_mutex_lock(&t->lock);
		for (i = 0; i < t->n; i++)
			source_fill(t->sources[i], infos, n);
		pthread_mutex_unlock(&t->lock);
	} else {
		source_fill(traffic_or_source, infos, n);
	}
}

int gb_traffic_link_speed_mph(void *traffic, const gb_table *t, const gb_link *l, int forward, uint64_t time)
{
	link_info info;

	if (!traffic || !l)
		return -1;
	memset(&info, 0, sizeof info);
	info.offset.file = t ? t->file_no : UINT32_MAX;
	info.offset.offset = l->id;
	info.link_id = l->id;
	info.time = time;
	info.direction = forward ? DIR_TO_REF : DIR_FROM_REF;
	info.traffic_speed_mph = -1;
	fill(traffic, &info, 1);
	return info.traffic_speed_mph;
}

/* ---- Traffic ---- */

tr_traffic *_interop_TrafficCreateUnmanaged(GBError *error, char **message)
{
	tr_traffic *t = calloc(1, sizeof *t);

	gb_ok(error, message);
	if (!t) {
		gb_fail(error, message, GB_OutOfMemory, "out of memory");
		return NULL;
	}
	t->kind = KIND_TRAFFIC;
	pthread_mutex_init(&t->lock, NULL);
	return t;
}

void _interop_TrafficDeleteUnmanaged(tr_traffic *t, GBError *error, char **message)
{
	gb_ok(error, message);
	if (!t)
		return;
	if (t->kind != KIND_TRAFFIC) {
		gb_fail(error, message, GB_InvalidArgument, "TrafficDeleteUnmanaged: not a traffic object");
		return;
	}
	pthread_mutex_destroy(&t->lock);
	free(t->sources);
	free(t);
}

void _interop_TrafficRegisterSource(tr_traffic *t, tr_source *s, GBError *error, char **message)
{
	gb_ok(error, message);
	if (!t || t->kind != KIND_TRAFFIC || !s || s->kind < KIND_REALTIME || s->kind > KIND_LINK_HISTORICAL) {
		gb_fail(error, message, GB_InvalidArgument, "TrafficRegisterSource: not a traffic object and source");
		return;
	}
	pthread_mutex_lock(&t->lock);
	if (t->n == t->cap) {
		int cap = t->cap ? t->cap * 2 : 4;
		tr_source **p = realloc(t->sources, (size_t)cap * sizeof *p);
		if (!p) {
			pthread_mutex_unlock(&t->lock);
			gb_fail(error, message, GB_OutOfMemory, "out of memory");
			return;
		}
		t->sources = p;
		t->cap = cap;
	}
	t->sources[t->n++] = s;
	pthread_mutex_unlock(&t->lock);
}

/* traffic: a Traffic, or one source. */
void _interop_TrafficFillLinkSpeedsMph(void *traffic, link_info *infos, int n, GBError *error, char **message)
{
	gb_ok(error, message);
	if (!traffic) {
		gb_fail(error, message, GB_InvalidArgument, "TrafficFillLinkSpeedsMph: no traffic");
		return;
	}
	fill(traffic, infos, n);
}

void _interop_TrafficSourceFillLinkSpeedsMph(tr_source *s, link_info *infos, int n, GBError *error, char **message)
{
	_interop_TrafficFillLinkSpeedsMph(s, infos, n, error, message);
}

/* ---- real-time sources ---- */

tr_source *_interop_RealTimeTrafficSourceCreate(GBError *error, char **message)
{
	return source_new(KIND_REALTIME, error, message);
}

void _interop_RealTimeTrafficSourceDelete(tr_source *s, GBError *error, char **message)
{
	source_free(s, KIND_REALTIME, "RealTimeTrafficSourceDelete", error, message);
}

void _interop_RealTimeSetTrafficUnits(tr_source *s, int units, GBError *error, char **message)
{
	gb_ok(error, message);
	if (!s || s->kind != KIND_REALTIME) {
		gb_fail(error, message, GB_InvalidArgument, "RealTimeSetTrafficUnits: not a real-time source");
		return;
	}
	s->mph = units != SU_KPH;
}

/* A speed (in the source's units) for the TMC code from start to end (Unix seconds). */
void _interop_RealTimeAddEntry(tr_source *s, uint64_t start, uint64_t end, uint32_t tmc, int speed,
	GBError *error, char **message)
{
	gb_ok(error, message);
	if (!s || s->kind != KIND_REALTIME) {
		gb_fail(error, message, GB_InvalidArgument, "RealTimeAddEntry: not a real-time source");
		return;
	}
	pthread_mutex_lock(&s->lock);
	if (s->n == s->cap) {
		int cap = s->cap ? s->cap * 2 : 64;
		rt_entry *p = realloc(s->entries, (size_t)cap * sizeof *p);
		if (!p) {
			pthread_mutex_unlock(&s->lock);
			gb_fail(error, message, GB_OutOfMemory, "out of memory");
			return;
		}
		s->entries = p;
		s->cap = cap;
	}
	s->entries[s->n++] = (rt_entry){ start, end, tmc, speed };
	pthread_mutex_unlock(&s->lock);
}

/* ---- managed sources ---- */

tr_source *_interop_ManagedSourceWrapperCreate(managed_fill cb, GBError *error, char **message)
{
	tr_source *s = source_new(KIND_MANAGED, error, message);

	if (s)
		s->fill = cb;
	return s;
}

void _interop_ManagedSourceWrapperDelete(tr_source *s, GBError *error, char **message)
{
	source_free(s, KIND_MANAGED, "ManagedSourceWrapperDelete", error, message);
}

/* ---- historical sources ---- */

tr_source *_interop_HistoricalTrafficCreate(GBError *error, char **message)
{
	return source_new(KIND_HISTORICAL, error, message);
}

void _interop_HistoricalTrafficDelete(tr_source *s, GBError *error, char **message)
{
	source_free(s, KIND_HISTORICAL, "HistoricalTrafficDelete", error, message);
}

tr_source *_interop_LinkHistoricalTrafficCreate(GBError *error, char **message)
{
	return source_new(KIND_LINK_HISTORICAL, error, message);
}

void _interop_LinkHistoricalTrafficDelete(tr_source *s, GBError *error, char **message)
{
	source_free(s, KIND_LINK_HISTORICAL, "LinkHistoricalTrafficDelete", error, message);
}

static char *field(char **s)
{
	char *start = *s, *bar = strchr(start, '|'), *end;

	if (bar)
		*bar = '\0';
	*s = bar ? bar + 1 : start + strlen(start);
	while (*start == ' ' || *start == '\t')
		start++;
	end = start + strlen(start);
	while (end > start && (end[-1] == ' ' || end[-1] == '\t' || end[-1] == '\r' || end[-1] == '\n'))
		*--end = '\0';
	return start;
}

/* Reads the entries of a historical file into s; the first line is the header. */
static void load_historical(tr_source *s, const char *path, int by_link, const char *fn, GBError *error, char **message)
{
	FILE *fp;
	char line[512];
	int lineno = 0;

	gb_ok(error, message);
	if (!s || s->kind != (by_link ? KIND_LINK_HISTORICAL : KIND_HISTORICAL)) {
		gb_fail(error, message, GB_InvalidArgument, "%s: not that kind of traffic source", fn);
		return;
	}
	if (!(fp = fopen(path, "r"))) {
		gb_fail(error, message, GB_CouldNotOpenFile, "%s: cannot open %s", fn, path);
		return;
	}
	pthread_mutex_lock(&s->lock);
	while (fgets(line, sizeof line, fp)) {
		char *rest = line, *f[6];
		hist_entry h;
		int i, nf = by_link ? 6 : 5;

		if (++lineno == 1 || line[0] == '#' || line[strspn(line, " \t\r\n")] == '\0')
			continue;
		for (i = 0; i < nf; i++)
			f[i] = field(&rest);
		memset(&h, 0, sizeof h);
		if (by_link) {
			h.link_id = strtoull(f[0], NULL, 10);
			h.dir = !strcmp(f[1], "+") ? DIR_TO_REF : !strcmp(f[1], "-") ? DIR_FROM_REF : DIR_ANY;
		} else {
			h.tmc = gb_pack_tmc(f[0]);
		}
		h.weekday = !strcmp(f[nf - 4], "*") ? -1 : atoi(f[nf - 4]);
		h.from_hour = atoi(f[nf - 3]);
		h.to_hour = atoi(f[nf - 2]);
		h.mph = atoi(f[nf - 1]);
		if ((by_link ? !h.link_id : !h.tmc) || h.weekday > 6 || h.from_hour < 0 || h.to_hour > 24 || h.from_hour >= h.to_hour || h.mph < 0) {
			gb_fail(error, message, GB_CorruptData, "%s: line %d: bad historical speed", path, lineno);
			break;
		}
		if (s->nh == s->caph) {
			int cap = s->caph ? s->caph * 2 : 64;
			hist_entry *p = realloc(s->hist, (size_t)cap * sizeof *p);
			if (!p) {
				gb_fail(error, message, GB_OutOfMemory, "out of memory");
				break;
			}
			s->hist = p;
			s->caph = cap;
		}
		s->hist[s->nh++] = h;
	}
	pthread_mutex_unlock(&s->lock);
	fclose(fp);
}

void _interop_HistoricalTrafficLoadFile(tr_source *s, const char *path, GBError *error, char **message)
{
	load_historical(s, path, 0, "HistoricalTrafficLoadFile", error, message);
}

void _interop_LinkHistoricalTrafficLoadFile(tr_source *s, const char *path, GBError *error, char **message)
{
	load_historical(s, path, 1, "LinkHistoricalTrafficLoadFile", error, message);
}
