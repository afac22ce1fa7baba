/*
 * libgeobase stand-in: routing (Routing/RoutingInterop.cs). A plain stand-in for the native
 * router: the street tables of the current repository become a network of intersections (one
 * per table node) and directed links; each route stop becomes a stop intersection joined to the
 * two ends of its nearest link. Routes, matrices and the intersection data the managed
 * directions code reads come from one search: Dijkstra over (intersection, arriving link)
 * states, so one-way links, turn constraints and U-turn rules hold. Costs are centiseconds of
 * travel time (fastest) or metres (shortest, pedestrian); strategy toggles (tolls, ferries,
 * U-turns, driving direction, allowed vehicle types, keep-out zones, custom costs, traffic) and the
 * vehicle spec (trucks on "notrucks" links) change them. Layouts of the marshalled structs:
 * README.md.
 */
#define _GNU_SOURCE
#include <errno.h>
#include <float.h>
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include "geobase.h"

/* ------------------------------------------------------------------------------------------
 * The structs the managed code reads (Routing.cs, Types.cs, RoutingEnums.cs, VehicleSpec.cs).
 * ---------------------------------------------------------------------------------------- */

/* LinkCost */
typedef struct { uint32_t cost, meters, time; } rt_cost;

/* IntersectionAppearanceUnmanaged */
typedef struct { rt_cost cost; void *route, *inter, *ptr; } rt_app_marshal;

/* IntersectionUnmanaged */
typedef struct {
	int is_waypoint, is_endpoint, is_real;
	gb_latlon location;
	int type;		/* IntersectionClass */
	void *links;		/* LinkUnmanaged*: the newest link, the others through prev */
	void *native;
} rt_inter_marshal;

enum { RT_INTERSECTION = 0, RT_VIRTUAL = 1, RT_STOP = 2, RT_OVERLAY = 3 };

/* link_flags (LocalRoutingStructs.cs): bflags holds the map-data flag number that
 * ReposGetFullFlags expands (rt_flag_number). */
typedef struct { uint32_t bflags; uint8_t cflags[12]; } rt_link_flags;

/* LinkUnmanaged */
typedef struct rt_link {
	struct rt_inter *other;
	gb_feature_info street;
	uint16_t link_no;
	uint16_t distance;	/* units of 2 m */
	struct rt_link *prev;
	const rt_link_flags *flags;
	uint32_t link_id;
	uint32_t is_mask;
} rt_link;

/* RouteStopFullUnmanaged */
typedef struct {
	gb_latlon location;
	double *costs, *distances, *times;
	int num_costs;
	float heading;
	int is_waypoint;
	int time_since_previous_stop;
	float speed;
	int direct_to_next;
	uint32_t num_approaches;
	void *approaches;
	uint32_t num_departures;
	void *departures;
} rt_stop_full;

/* VehicleSpec */
#define RT_LOAD_LENGTH 20
typedef struct {
	int32_t dims[18];	/* Height_cm .. NumberOfTrailers */
	int32_t vehicle_type;	/* VehicleType */
	uint32_t load_count;
	struct { int32_t type; uint32_t weight; } load[RT_LOAD_LENGTH];
} rt_vehicle_spec;

enum {
	RT_VT_AUTO = 1 << 0, RT_VT_PEDESTRIAN = 1 << 4,
	RT_VT_TRUCK = (1 << 9) | (1 << 10) | (1 << 11) | (1 << 12) | (1 << 13) | (1 << 14) | (1 << 15)
};

/* RouteCalcInfo */
typedef struct { int links_evaluated, universes, appearances, constraint_reruns; } rt_calc_info;

/* RunResult */
enum { RT_NO_ROUTE = 0, RT_FOUND = 1, RT_MAX_COST = 2, RT_ABORTED = 3 };

/* RouteTypes */
enum { RT_POINT_TO_POINT = 0, RT_MATRIX = 1, RT_HIGHLIGHT = 2 };

/* LinkCost.UndesirableLinkPenalty: what an avoided link (toll, ferry, private) costs extra. */
#define RT_UNDESIRABLE 10000000.0

/* The route flag record (RouteFlag.Record), built by ReposGetFullFlags. */
typedef struct {
	uint32_t bits;
	uint8_t func_class, dir_travel, speed_cat, lane_cat, route_type, ferry_type, divider, reserved;
	uint16_t implied_speed_limit, country;
	int32_t speed_units, speed_limit_source;
} rt_route_flag;

enum {
	RF_ROUNDABOUT = 2, RF_RAMP = 3, RF_CONTRACC = 4, RF_BRIDGE = 7, RF_TUNNEL = 8, RF_PRIVATE = 9,
	RF_PAVED = 10, RF_AR_AUTO = 12, RF_AR_BUS = 13, RF_AR_CARPOOL = 14, RF_AR_DELIV = 15,
	RF_AR_EMERVEH = 16, RF_AR_PEDEST = 17, RF_AR_TAXIS = 18, RF_AR_TRAFF = 19, RF_AR_TRUCK = 20
};
#define RT_SPEED_UNIT_KPH 262160

/* ------------------------------------------------------------------------------------------
 * Strategies, profiles, behaviours: the settings the managed RoutingStrategy hands down.
 * ---------------------------------------------------------------------------------------- */
enum { RT_FASTEST, RT_SHORTEST, RT_PEDESTRIAN };

typedef void (*rt_custom_func)(gb_latlon start, gb_latlon end, float length, const void *flags,
	const void *last_flags, uint64_t link_id, rt_cost cumulative, rt_cost *link_cost,
	gb_feature_info street, uint32_t link_no, int64_t ctime, int timezone, void *user);
typedef int (*rt_keepout_func)(gb_latlon location);
typedef void (*rt_progress_func)(double complete, const char *doing);

/* A routing profile: a speed per function class (1-6) and speed category (1-8), RoutingProfile's
 * GetIndex order; 0: the link's own speed. */
typedef struct {
	double kmh[6][8];
	rt_vehicle_spec spec;
	int has_spec;
} rt_profile;

/* RoutingProfile's default speeds (mph), for a strategy asked for a profile it was not given. */
static const double rt_default_mph[8] = { 85, 65, 50, 40, 35, 25, 20, 5 };

typedef struct {
	int kind;
	uint32_t uturn_penalty_cs;
	int allow_uturns, deadend_uturns;	/* DeadendUTurnBehavior: 0 implied, 1 allowed, 2 forbidden */
	int use_tolls, use_ferries;
	int enable_constraints, obey_preferred, ignore_direction, forbid_road_crossing;
	int enhance_shortest, enable_heuristic, always_expand, discard_bad_aps;
	float extra_ratio;
	double peripheral_radius_km, astar_mps;
	uint32_t allowed_types[7];	/* per function class 1..6 (the street types are 1..5); 0: every type */
	void *link_edits;
	void *link_speed_override;	/* the traffic override (TrafficSetLinkSpeedOverride) */
	rt_custom_func custom;
	void *custom_obj;
	void *key_predicate;
	rt_keepout_func keepout;
	rt_profile *profile;		/* set by the caller; its speeds replace the links' */
	rt_profile *default_profile;	/* the one FindRoutingUnmanagedProfileWithVehicleSpec makes */
} rt_strategy;

void **gb_strategy_link_speed_override(void *strategy)
{
	return strategy ? &((rt_strategy *)strategy)->link_speed_override : NULL;
}

/* ------------------------------------------------------------------------------------------
 * The network.
 * ---------------------------------------------------------------------------------------- */
typedef struct rt_edge {
	rt_link pub;		/* first: an rt_edge* is the LinkUnmanaged* handed out */
	rt_link_flags flags;
	int index;		/* in router->edges */
	struct rt_inter *from;
	gb_table *table;
	const gb_link *tl;
	int forward;		/* runs the table link from its from-node to its to-node */
	int wrong_way;		/* against a one-way link */
	double length_m;
} rt_edge;

typedef struct rt_inter {
	int type, is_real, is_endpoint, is_waypoint;
	gb_latlon loc;
	rt_link *links;		/* newest first, through prev */
	rt_link *base_links;	/* a node's own links, before stop links were added */
	gb_table *table;
	const gb_node *node;	/* real intersections */
	const gb_link *tl;	/* virtual and stop intersections: the link they lie on, */
	double along_m;		/* how far along it from its from-node, */
	int segment;		/* on which segment of its shape */
	int stop_index;		/* stops: the index of the full stop; -1 otherwise */
} rt_inter;

typedef struct rt_app {
	rt_cost cost;
	struct rt_app *route;
	rt_inter *inter;
} rt_app;

typedef struct {
	uint64_t from;
	uint64_t *ids;
	int nids;
	gb_latlon start, first, end;
	uint32_t speed_mph, penalty_cs;
} rt_constraint;

typedef struct {
	gb_latlon location;
	int is_waypoint;
	rt_inter *inter;
} rt_stop;

typedef struct gb_router {
	gb_repos *repos;	/* holds a reference while the network is loaded */
	gb_table *tables[64];
	int ntables;
	rt_inter **nodes;	/* real intersections, every table */
	int nnodes;
	int *node_base;		/* per table: index of its first node in nodes */
	rt_edge **edges;
	int nedges, capedges, nbase_edges;
	rt_inter **virt;	/* stop and virtual intersections, in creation order */
	int nvirt, capvirt;
	rt_stop *stops;
	int nstops, capstops;
	rt_app **apps;
	int napps, capapps;
	rt_strategy *strategy;	/* the strategy of the last load or calculation */
	rt_vehicle_spec spec;
	double current_time;	/* seconds since 1970 UTC */
	rt_constraint *constraints;
	int nconstraints, capconstraints;
	rt_progress_func progress;
	int record_journal;
	char *journal_file;
	uint64_t *bonded;
	int nbonded;
	uint32_t *access_keys;
	int naccess_keys;
	void *behavior;
	rt_calc_info info;
} gb_router;

/* Every intersection handed out, so that a pointer kept by the managed side after its network
 * was rebuilt is recognised as stale instead of read. */
static pthread_mutex_t registry_lock = PTHREAD_MUTEX_INITIALIZER;
static void **registry;
static size_t registry_cap, registry_count;

static size_t ptr_slot(const void *p, size_t cap)
{
	uintptr_t v = (uintptr_t)p;
	v ^= v >> 17;
	v *= 0x9E3779B97F4A7C15ull;
	return (size_t)(v >> 7) & (cap - 1);
}

#define RT_TOMBSTONE ((void *)1)

static void registry_add(void *p)
{
	size_t i;

	pthread_mutex_lock(&registry_lock);
	if ((registry_count + 1) * 2 > registry_cap) {
		size_t old = registry_cap, k;
		void **prev = registry;
		registry_cap = registry_cap ? registry_cap * 2 : 1024;
		registry = calloc(registry_cap, sizeof *registry);
		registry_count = 0;
		for (k = 0; k < old; k++)
			if (prev[k] && prev[k] != RT_TOMBSTONE) {
				for (i = ptr_slot(prev[k], registry_cap); registry[i]; i = (i + 1) & (registry_cap - 1))
					;
				registry[i] = prev[k];
				registry_count++;
			}
		free(prev);
	}
	for (i = ptr_slot(p, registry_cap); registry[i] && registry[i] != RT_TOMBSTONE; i = (i + 1) & (registry_cap - 1))
		;
	if (!registry[i])
		registry_count++;
	registry[i] = p;
	pthread_mutex_unlock(&registry_lock);
}

static int registry_find(const void *p, int remove)
{
	size_t i;
	int found = 0;

	if (!p)
		return 0;
	pthread_mutex_lock(&registry_lock);
	if (registry_cap)
		for (i = ptr_slot(p, registry_cap); registry[i]; i = (i + 1) & (registry_cap - 1))
			if (registry[i] == p) {
				found = 1;
				if (remove)
					registry[i] = RT_TOMBSTONE;
				break;
			}
	pthread_mutex_unlock(&registry_lock);
	return found;
}

static int cancelled(const int *cancel)
{
	return cancel && __atomic_load_n(cancel, __ATOMIC_RELAXED) == 1;
}

static void *grow_array(void *arr, int *cap, int needed, size_t size)
{
	if (needed <= *cap)
		return arr;
	*cap = *cap ? *cap * 2 : 16;
	if (*cap < needed)
		*cap = needed;
	return realloc(arr, (size_t)*cap * size);
}

static int same_point(gb_latlon a, gb_latlon b)
{
	return a.x == b.x && a.y == b.y;
}

static int empty_point(gb_latlon a)
{
	return a.x == 0 && a.y == 0;
}

/* ---- flag numbers and link attributes ---- */

/* The map-data flag number of a link: its GB_LINK_* flags (bits 0-8), street type (9-11) and
 * speed in km/h (12-22). ReposGetFullFlags turns it into a RouteFlag record. */
static uint32_t rt_flag_number(const gb_link *l)
{
	uint32_t kph = (uint32_t)(l->speed_kph + 0.5);
	if (kph > 2047)
		kph = 2047;
	return (l->flags & 0x1FF) | ((uint32_t)l->street_type << 9) | (kph << 12);
}

static char speed_cat_kph(uint32_t speed)
{
	static const uint32_t bounds[] = { 131, 101, 91, 71, 51, 31, 11 };
	int i;
	for (i = 0; i < 7; i++)
		if (speed >= bounds[i])
			return (char)('1' + i);
	return '8';
}

static void rt_fill_route_flag(uint32_t number, int country, rt_route_flag *r)
{
	unsigned flags = number & 0x1FF;
	int type = (number >> 9) & 7;
	uint32_t kph = number >> 12;

	memset(r, 0, sizeof *r);
	r->bits = (1u << RF_PAVED) | (1u << RF_AR_AUTO) | (1u << RF_AR_BUS) | (1u << RF_AR_CARPOOL)
		| (1u << RF_AR_DELIV) | (1u << RF_AR_EMERVEH) | (1u << RF_AR_TAXIS) | (1u << RF_AR_TRAFF);
	if (!(flags & GB_LINK_NOTRUCKS))
		r->bits |= 1u << RF_AR_TRUCK;
	if (type != GB_SUPER_HWY)
		r->bits |= 1u << RF_AR_PEDEST;
	else
		r->bits |= 1u << RF_CONTRACC;
	if (flags & GB_LINK_ROUNDABOUT)
		r->bits |= 1u << RF_ROUNDABOUT;
	if (flags & GB_LINK_RAMP)
		r->bits |= 1u << RF_RAMP;
	if (flags & GB_LINK_BRIDGE)
		r->bits |= 1u << RF_BRIDGE;
	if (flags & GB_LINK_TUNNEL)
		r->bits |= 1u << RF_TUNNEL;
	if (flags & GB_LINK_PRIVATE)
		r->bits |= 1u << RF_PRIVATE;
	r->func_class = (uint8_t)(type + 1);
	r->dir_travel = (flags & GB_LINK_ONEWAY) ? 'F' : 'B';
	r->speed_cat = (uint8_t)speed_cat_kph(kph);
	r->lane_cat = '1';
	r->route_type = type <= GB_SEC_HWY ? (uint8_t)('1' + type) : ' ';
	r->ferry_type = (flags & GB_LINK_FERRY) ? 'B' : 'H';
	r->divider = 'N';
	r->implied_speed_limit = (uint16_t)kph;
	r->country = (uint16_t)country;
	r->speed_units = RT_SPEED_UNIT_KPH;
}

/* ---- geometry ---- */

/* The point of a link's shape nearest p: its segment, the point, the distance to it and how far
 * along the link (from its from-node) it lies. */
static double rt_project(const gb_link *l, gb_point p, int *segment, gb_point *at, double *along)
{
	double best = DBL_MAX, walked = 0;
	int i;

	for (i = 0; i + 1 < l->nshape; i++) {
		gb_point a = l->shape[i], b = l->shape[i + 1], q;
		double k = cos(p.lat * M_PI / 180.0);
		double ax = a.lon * k, ay = a.lat, bx = b.lon * k, by = b.lat, px = p.lon * k, py = p.lat;
		double dx = bx - ax, dy = by - ay, len2 = dx * dx + dy * dy, t = 0, d, seg;
		if (len2 > 0)
			t = ((px - ax) * dx + (py - ay) * dy) / len2;
		if (t < 0)
			t = 0;
		if (t > 1)
			t = 1;
		q.lat = a.lat + (b.lat - a.lat) * t;
		q.lon = a.lon + (b.lon - a.lon) * t;
		d = gb_distance_m(p, q);
		seg = gb_distance_m(a, b);
		if (d < best) {
			best = d;
			*segment = i;
			*at = q;
			*along = walked + seg * t;
		}
		walked += seg;
	}
	return best;
}

/* The link of the router's tables nearest p, within max_m metres. */
static const gb_link *rt_nearest_link(gb_router *r, gb_point p, double max_m, gb_table **table,
	int *segment, gb_point *at, double *along)
{
	const gb_link *best = NULL;
	double best_d = max_m;
	int t, k;

	for (t = 0; t < r->ntables; t++)
		for (k = 0; k < r->tables[t]->nlinks; k++) {
			const gb_link *l = &r->tables[t]->links[k];
			int seg = 0;
			gb_point q;
			double al = 0, d = rt_project(l, p, &seg, &q, &al);
			if (d < best_d) {
				best_d = d;
				best = l;
				*table = r->tables[t];
				*segment = seg;
				*at = q;
				*along = al;
			}
		}
	return best;
}

/* ---- building the network ---- */

static rt_inter *rt_inter_new(int type)
{
	rt_inter *in = calloc(1, sizeof *in);
	in->type = type;
	in->stop_index = -1;
	registry_add(in);
	return in;
}

static void rt_inter_free(rt_inter *in)
{
	registry_find(in, 1);
	free(in);
}

static rt_edge *rt_edge_add(gb_router *r, rt_inter *from, rt_inter *to, gb_table *t, const gb_link *l,
	int forward, double length_m)
{
	rt_edge *e = calloc(1, sizeof *e);
	double units = length_m / 2.0 + 0.5;

	e->pub.other = to;
	e->pub.street.offset = l->id;
	e->pub.street.file = t->file_no;
	e->pub.link_no = 0;
	e->pub.distance = units > 65535 ? 65535 : (uint16_t)units;
	e->pub.flags = &e->flags;
	e->pub.link_id = l->id;
	e->flags.bflags = rt_flag_number(l);
	e->from = from;
	e->table = t;
	e->tl = l;
	e->forward = forward;
	e->wrong_way = (l->flags & GB_LINK_ONEWAY) && !forward;
	e->length_m = length_m;
	e->pub.prev = from->links;
	from->links = &e->pub;
	r->edges = grow_array(r->edges, &r->capedges, r->nedges + 1, sizeof *r->edges);
	e->index = r->nedges;
	r->edges[r->nedges++] = e;
	return e;
}

static rt_inter *rt_node(gb_router *r, gb_table *t, int node)
{
	int i;
	for (i = 0; i < r->ntables; i++)
		if (r->tables[i] == t)
			return r->nodes[r->node_base[i] + node];
	return NULL;
}

/* Drops what the stops added: their intersections, their links and every appearance. */
static void rt_clear_stops(gb_router *r)
{
	int i;

	for (i = 0; i < r->napps; i++)
		free(r->apps[i]);
	r->napps = 0;
	for (i = r->nbase_edges; i < r->nedges; i++)
		free(r->edges[i]);
	r->nedges = r->nbase_edges;
	for (i = 0; i < r->nnodes; i++)
		r->nodes[i]->links = r->nodes[i]->base_links;
	for (i = 0; i < r->nvirt; i++)
		rt_inter_free(r->virt[i]);
	r->nvirt = 0;
	r->nstops = 0;
}

static void rt_clear_all(gb_router *r)
{
	int i;

	rt_clear_stops(r);
	for (i = 0; i < r->nedges; i++)
		free(r->edges[i]);
	r->nedges = r->nbase_edges = 0;
	for (i = 0; i < r->nnodes; i++)
		rt_inter_free(r->nodes[i]);
	free(r->nodes);
	free(r->node_base);
	r->nodes = NULL;
	r->node_base = NULL;
	r->nnodes = r->ntables = 0;
	if (r->repos)
		gb_repos_release(r->repos);
	r->repos = NULL;
}

/* Loads the tables of the current repository into intersections and links; kept while the
 * repository stays the same. */
static int rt_load_base(gb_router *r, GBError *error, char **message)
{
	gb_repos *repos = gb_repos_current();
	gb_table *tables[64];
	int nt, t, k, total = 0;

	if (!repos)
		return gb_fail(error, message, GB_NoSuchRepository, "routing: no repository is set");
	nt = gb_repos_tables(repos, tables, 64);
	if (nt > 64)
		nt = 64;
	if (r->repos == repos && r->ntables == nt && !memcmp(r->tables, tables, nt * sizeof *tables)) {
		rt_clear_stops(r);
		return 1;
	}
	rt_clear_all(r);
	gb_repos_addref(repos);
	r->repos = repos;
	memcpy(r->tables, tables, nt * sizeof *tables);
	r->ntables = nt;
	r->node_base = calloc(nt + 1, sizeof *r->node_base);
	for (t = 0; t < nt; t++) {
		r->node_base[t] = total;
		total += tables[t]->nnodes;
	}
	r->nodes = calloc(total ? total : 1, sizeof *r->nodes);
	r->nnodes = total;
	for (t = 0; t < nt; t++)
		for (k = 0; k < tables[t]->nnodes; k++) {
			rt_inter *in = rt_inter_new(RT_INTERSECTION);
			in->is_real = 1;
			in->table = tables[t];
			in->node = &tables[t]->nodes[k];
			in->loc = gb_latlon_from_point(in->node->pos);
			r->nodes[r->node_base[t] + k] = in;
		}
	for (t = 0; t < nt; t++)
		for (k = 0; k < tables[t]->nlinks; k++) {
			const gb_link *l = &tables[t]->links[k];
			rt_inter *a = r->nodes[r->node_base[t] + l->from], *b = r->nodes[r->node_base[t] + l->to];
			rt_edge_add(r, a, b, tables[t], l, 1, l->length_m);
			rt_edge_add(r, b, a, tables[t], l, 0, l->length_m);
		}
	r->nbase_edges = r->nedges;
	for (k = 0; k < r->nnodes; k++)
		r->nodes[k]->base_links = r->nodes[k]->links;
	return 1;
}

/* A stop or virtual intersection at loc on the nearest link, joined to both ends of the link
 * and to the stop intersections already on it. */
static rt_inter *rt_add_on_link(gb_router *r, gb_latlon loc, int type, GBError *error, char **message)
{
	gb_point p = gb_latlon_to_point(loc), at;
	gb_table *t = NULL;
	int seg = 0, i;
	double along = 0;
	const gb_link *l = rt_nearest_link(r, p, 5000.0, &t, &seg, &at, &along);
	rt_inter *in, *a, *b;

	if (!l) {
		gb_fail(error, message, GB_RouteStopTooFarAway, "no street within 5 km of %.6f,%.6f", p.lat, p.lon);
		return NULL;
	}
	in = rt_inter_new(type);
	in->loc = loc;
	in->table = t;
	in->tl = l;
	in->along_m = along;
	in->segment = seg;
	a = rt_node(r, t, l->from);
	b = rt_node(r, t, l->to);
	rt_edge_add(r, in, a, t, l, 0, along);
	rt_edge_add(r, in, b, t, l, 1, l->length_m - along);
	rt_edge_add(r, a, in, t, l, 1, along);
	rt_edge_add(r, b, in, t, l, 0, l->length_m - along);
	for (i = 0; i < r->nvirt; i++) {
		rt_inter *o = r->virt[i];
		double d;
		if (o->tl != l)
			continue;
		d = o->along_m - along;
		rt_edge_add(r, in, o, t, l, d >= 0, fabs(d));
		rt_edge_add(r, o, in, t, l, d < 0, fabs(d));
	}
	r->virt = grow_array(r->virt, &r->capvirt, r->nvirt + 1, sizeof *r->virt);
	r->virt[r->nvirt++] = in;
	return in;
}

static int rt_add_stop(gb_router *r, const rt_stop_full *s, int index, int is_waypoint,
	GBError *error, char **message)
{
	rt_inter *in = rt_add_on_link(r, s->location, RT_STOP, error, message);
	rt_stop *stop;

	if (!in)
		return 0;
	in->is_endpoint = 1;
	in->is_waypoint = is_waypoint;
	in->stop_index = index;
	if (index >= r->capstops)
		r->stops = grow_array(r->stops, &r->capstops, index + 1, sizeof *r->stops);
	while (r->nstops <= index) {
		memset(&r->stops[r->nstops], 0, sizeof *r->stops);
		r->nstops++;
	}
	stop = &r->stops[index];
	stop->location = s->location;
	stop->is_waypoint = is_waypoint;
	stop->inter = in;
	return 1;
}

/* ---- the search ---- */

typedef struct {
	double cost, time, meters;
	int pred;		/* the state before: an edge index, or -1 for the source */
	int done;
} rt_label;

typedef struct { double cost; int edge; } rt_heap_item;

typedef struct {
	rt_heap_item *items;
	int n, cap;
} rt_heap;

static void heap_push(rt_heap *h, double cost, int edge)
{
	int i;
	h->items = grow_array(h->items, &h->cap, h->n + 1, sizeof *h->items);
	i = h->n++;
	while (i > 0) {
		int parent = (i - 1) / 2;
		if (h->items[parent].cost <= cost)
			break;
		h->items[i] = h->items[parent];
		i = parent;
	}
	h->items[i].cost = cost;
	h->items[i].edge = edge;
}

static rt_heap_item heap_pop(rt_heap *h)
{
	rt_heap_item top = h->items[0], last = h->items[--h->n];
	int i = 0;
	for (;;) {
		int c = 2 * i + 1;
		if (c >= h->n)
			break;
		if (c + 1 < h->n && h->items[c + 1].cost < h->items[c].cost)
			c++;
		if (h->items[c].cost >= last.cost)
			break;
		h->items[i] = h->items[c];
		i = c;
	}
	if (h->n > 0)
		h->items[i] = last;
	return top;
}

static int is_truck(const rt_vehicle_spec *spec)
{
	return (spec->vehicle_type & RT_VT_TRUCK) != 0;
}

static int dead_end(const rt_inter *in)
{
	return in->is_real && in->node->nlinks <= 1;
}

/* Whether the links of the path ending with edge `last` (reached after state pred) run the
 * constraint's sequence: its from link, then its ids in order. */
static int rt_matches(gb_router *r, const rt_label *labels, int pred, const rt_edge *last, const rt_constraint *c)
{
	uint64_t seq[64];
	int n = 0, i, state = pred;
	uint64_t prev_id;

	seq[n++] = c->from;
	for (i = 0; i < c->nids && n < 64; i++)
		seq[n++] = c->ids[i];
	if (n == 1) {
		/* One link: closed from the start location on (both ways when no start is given). */
		int forward = -1;
		if (last->pub.link_id != c->from)
			return 0;
		if (!empty_point(c->start)) {
			if (same_point(c->start, gb_latlon_from_point(last->table->nodes[last->tl->from].pos)))
				forward = 1;
			else if (same_point(c->start, gb_latlon_from_point(last->table->nodes[last->tl->to].pos)))
				forward = 0;
		}
		return forward < 0 || forward == last->forward;
	}
	if (last->pub.link_id != seq[n - 1])
		return 0;
	prev_id = last->pub.link_id;
	for (i = n - 2; i >= 0; i--) {
		const rt_edge *e;
		/* Consecutive pieces of one link (a stop's part links) count as that one link. */
		do {
			if (state < 0)
				return 0;
			e = r->edges[state];
			state = labels[state].pred;
		} while (e->pub.link_id == prev_id && e->pub.link_id != seq[i]);
		if (e->pub.link_id != seq[i])
			return 0;
		prev_id = e->pub.link_id;
	}
	return 1;
}

/* The cost, time (centiseconds) and metres of taking edge f after state pred; 0 when the
 * strategy, vehicle or a constraint forbids it. */
static int rt_step(gb_router *r, const rt_strategy *s, const rt_label *labels, int pred, const rt_edge *f,
	double *cost, double *time_cs, double *meters)
{
	const gb_link *l = f->tl;
	int type = l->street_type, i;
	double kph = l->speed_kph, penalty = 0, time_penalty = 0;
	int mph;

	r->info.links_evaluated++;
	if (f->wrong_way && !s->ignore_direction && s->kind != RT_PEDESTRIAN)
		return 0;
	if ((l->flags & GB_LINK_NOTRUCKS) && is_truck(&r->spec) && s->kind != RT_PEDESTRIAN)
		return 0;
	if (s->kind == RT_PEDESTRIAN && type == GB_SUPER_HWY)
		return 0;
	if (type + 1 <= 5 && s->allowed_types[type + 1] && r->spec.vehicle_type
		&& !(s->allowed_types[type + 1] & (uint32_t)r->spec.vehicle_type))
		return 0;
	if (s->keepout && s->keepout(f->pub.other->loc))
		return 0;
	if (pred >= 0) {
		const rt_edge *e = r->edges[pred];
		/* U-turn: back along the link just taken. */
		if (e->tl == l && e->forward != f->forward && e->pub.other->is_real) {
			int dead = dead_end(e->pub.other);
			int allowed = dead ? (s->deadend_uturns != 2) : s->allow_uturns;
			if (!allowed)
				return 0;
			time_penalty += s->uturn_penalty_cs;
		}
	}
	if (s->enable_constraints)
		for (i = 0; i < r->nconstraints; i++) {
			const rt_constraint *c = &r->constraints[i];
			if (!rt_matches(r, labels, pred, f, c))
				continue;
			if (c->speed_mph == 0 && c->penalty_cs == 0)
				return 0;
			if (c->speed_mph && c->speed_mph * 1.609344 < kph)
				kph = c->speed_mph * 1.609344;
			time_penalty += c->penalty_cs;
		}
	if (s->kind == RT_PEDESTRIAN)
		kph = 5.0;
	else if (s->link_speed_override
		&& (mph = gb_traffic_link_speed_mph(s->link_speed_override, f->table, l, f->forward,
			(uint64_t)(r->current_time + (pred >= 0 ? labels[pred].time / 100.0 : 0)))) > 0)
		kph = mph * 1.609344;	/* traffic: the speed when the link is reached */
	else if (s->profile) {
		int cat = speed_cat_kph((uint32_t)(l->speed_kph + 0.5)) - '1';
		if (s->profile->kmh[type][cat] > 0)
			kph = s->profile->kmh[type][cat];
	}
	if ((l->flags & GB_LINK_TOLL) && !s->use_tolls)
		penalty += RT_UNDESIRABLE;
	if ((l->flags & GB_LINK_FERRY) && !s->use_ferries)
		penalty += RT_UNDESIRABLE;
	if (l->flags & GB_LINK_PRIVATE)
		penalty += RT_UNDESIRABLE;
	*meters = f->length_m;
	*time_cs = f->length_m / (kph / 3.6) * 100.0 + time_penalty;
	*cost = (s->kind == RT_FASTEST ? *time_cs : f->length_m + time_penalty / 100.0) + penalty;
	if (s->custom) {
		rt_route_flag flag, last_flag;
		rt_cost cum = { 0, 0, 0 }, lc = { (uint32_t)*cost, (uint32_t)*meters, (uint32_t)*time_cs };
		const void *lastp = NULL;
		gb_latlon start = f->from->loc, end = f->pub.other->loc;
		rt_fill_route_flag(f->flags.bflags, 0, &flag);
		if (pred >= 0) {
			rt_fill_route_flag(r->edges[pred]->flags.bflags, 0, &last_flag);
			lastp = &last_flag;
			cum.cost = (uint32_t)labels[pred].cost;
			cum.meters = (uint32_t)labels[pred].meters;
			cum.time = (uint32_t)labels[pred].time;
		}
		s->custom(start, end, (float)f->length_m, &flag, lastp, f->pub.link_id, cum, &lc, f->pub.street,
			0, (int64_t)r->current_time, 0, s->custom_obj);
		*cost = lc.cost;
		*time_cs = lc.time;
		*meters = lc.meters;
		if (lc.cost & 0x80000000u)
			return 0;
	}
	return 1;
}

/* Dijkstra from src until every target is settled (ntargets 0: all), or past max_cost.
 * labels has one entry per edge; reached[i] is the state that reached targets[i], or -1. */
static int rt_search(gb_router *r, const rt_strategy *s, rt_inter *src, rt_inter **targets, int ntargets,
	int want, double max_cost, const int *cancel, rt_label *labels, int *reached)
{
	rt_heap heap = { 0 };
	int i, found = 0, passed_max = 0, result;
	rt_link *lk;

	r->info.universes++;
	for (i = 0; i < r->nedges; i++) {
		labels[i].cost = DBL_MAX;
		labels[i].pred = -1;
		labels[i].done = 0;
	}
	for (i = 0; i < ntargets; i++)
		reached[i] = targets[i] == src ? -2 : -1;
	for (i = 0; i < ntargets; i++)
		if (reached[i] == -2)
			found++;
	for (lk = src->links; lk; lk = lk->prev) {
		rt_edge *f = (rt_edge *)lk;
		double c, t, m;
		if (!rt_step(r, s, labels, -1, f, &c, &t, &m))
			continue;
		if (c < labels[f->index].cost) {
			labels[f->index].cost = c;
			labels[f->index].time = t;
			labels[f->index].meters = m;
			labels[f->index].pred = -1;
			heap_push(&heap, c, f->index);
		}
	}
	while (heap.n > 0 && found < want) {
		rt_heap_item it = heap_pop(&heap);
		rt_edge *e = r->edges[it.edge];
		rt_inter *v = e->pub.other;
		if (labels[it.edge].done || it.cost > labels[it.edge].cost)
			continue;
		if (cancelled(cancel)) {
			free(heap.items);
			return RT_ABORTED;
		}
		if (it.cost > max_cost) {
			passed_max = 1;
			break;
		}
		labels[it.edge].done = 1;
		if (v->type != RT_INTERSECTION) {
			for (i = 0; i < ntargets; i++)
				if (targets[i] == v && reached[i] == -1) {
					reached[i] = it.edge;
					found++;
				}
			continue;	/* a route passes no stop it is not going to */
		}
		for (lk = v->links; lk; lk = lk->prev) {
			rt_edge *f = (rt_edge *)lk;
			double c, t, m;
			if (labels[f->index].done || !rt_step(r, s, labels, it.edge, f, &c, &t, &m))
				continue;
			c += labels[it.edge].cost;
			if (c < labels[f->index].cost) {
				labels[f->index].cost = c;
				labels[f->index].time = labels[it.edge].time + t;
				labels[f->index].meters = labels[it.edge].meters + m;
				labels[f->index].pred = it.edge;
				heap_push(&heap, c, f->index);
			}
		}
	}
	free(heap.items);
	if (found >= want || (ntargets && found == ntargets))
		result = RT_FOUND;
	else
		result = passed_max ? RT_MAX_COST : RT_NO_ROUTE;
	return result;
}

static rt_app *rt_app_new(gb_router *r, rt_inter *in, rt_app *route, double cost, double meters, double time)
{
	rt_app *a = calloc(1, sizeof *a);
	a->inter = in;
	a->route = route;
	a->cost.cost = cost >= 4294967295.0 ? 0xFFFFFFFFu : (uint32_t)(cost + 0.5);
	a->cost.meters = meters >= 4294967295.0 ? 0xFFFFFFFFu : (uint32_t)(meters + 0.5);
	a->cost.time = time >= 4294967295.0 ? 0xFFFFFFFFu : (uint32_t)(time + 0.5);
	r->apps = grow_array(r->apps, &r->capapps, r->napps + 1, sizeof *r->apps);
	r->apps[r->napps++] = a;
	r->info.appearances++;
	return a;
}

static int rt_app_known(gb_router *r, const void *p)
{
	int i;
	for (i = r->napps - 1; i >= 0; i--)
		if (r->apps[i] == p)
			return 1;
	return 0;
}

static rt_strategy *rt_default_strategy(void);

static rt_strategy *rt_use_strategy(gb_router *r, void *strat)
{
	if (strat)
		r->strategy = strat;
	if (!r->strategy)
		r->strategy = rt_default_strategy();
	return r->strategy;
}

/* ------------------------------------------------------------------------------------------
 * Addresses of links (RoutingGetIntersectionInfo, GeoBaseQueryLinkInfo).
 * ---------------------------------------------------------------------------------------- */

/* Per link, its names and region as the consecutive strings gb_address points to; built once
 * and kept with the table's lifetime of the process (tables are never rewritten). */
typedef struct rt_link_text {
	const gb_link *link;
	char *names;		/* consecutive */
	uint8_t *kinds;
	char *regions;		/* consecutive: the state */
	struct rt_link_text *next;
} rt_link_text;

static pthread_mutex_t text_lock = PTHREAD_MUTEX_INITIALIZER;
static rt_link_text *texts[1024];

static const rt_link_text *rt_text(const gb_link *l)
{
	size_t h = ptr_slot(l, 1024), len = 0;
	rt_link_text *t;
	int i;
	char *p;

	pthread_mutex_lock(&text_lock);
	for (t = texts[h]; t && t->link != l; t = t->next)
		;
	if (!t) {
		t = calloc(1, sizeof *t);
		t->link = l;
		for (i = 0; i < l->nnames; i++)
			len += strlen(l->names[i]) + 1;
		t->names = p = calloc(len + 1, 1);
		t->kinds = calloc(l->nnames + 1, 1);
		for (i = 0; i < l->nnames; i++) {
			const char *n = l->names[i];
			strcpy(p, n);
			p += strlen(n) + 1;
			/* A name such as "US-36" or "CO-7" is a highway's number. */
			if (strchr(n, '-') && n[0] >= 'A' && n[0] <= 'Z' && strspn(n, "ABCDEFGHIJKLMNOPQRSTUVWXYZ-0123456789") == strlen(n))
				t->kinds[i] = 0x10;
		}
		t->regions = strdup(l->state);
		t->next = texts[h];
		texts[h] = t;
	}
	pthread_mutex_unlock(&text_lock);
	return t;
}

/* Fills a gb_address for a point `along` metres along link l (the street number there, by
 * interpolation on the side of the driving direction's right). */
static void rt_fill_address(gb_table *t, const gb_link *l, double along, gb_address *a)
{
	const rt_link_text *text = rt_text(l);
	const gb_range *range = l->right.first || l->right.last ? &l->right : &l->left;
	double f = l->length_m > 0 ? along / l->length_m : 0;

	memset(a, 0, sizeof *a);
	a->offset.offset = l->id;
	a->offset.file = t->file_no;
	if (range->first || range->last) {
		int n = (int)(range->first + (range->last - range->first) * f + 0.5);
		if ((n & 1) != (range->first & 1))
			n += (range->last >= range->first) ? 1 : -1;
		a->street_number = n;
	} else
		a->street_number = -1;
	a->street_name = l->nnames ? strdup(l->names[0]) : NULL;
	a->names = text->names;
	a->name_count = l->nnames;
	a->name_kinds = text->kinds;
	a->file_type = GB_FINDADDRESS_SHORT_POSTCODE;
	if (l->state[0] && l->state[1])
		a->region = (const void *)(uintptr_t)((uint8_t)l->state[0] | ((uint8_t)l->state[1] << 8));
	else
		a->file_type |= GB_FINDADDRESS_NO_REGION;
	a->city = l->city;
	a->regions = text->regions;
	a->region_count = l->state[0] ? 1 : 0;
	a->zip_code = atoi(l->right_zip[0] ? l->right_zip : l->left_zip);
	a->post_code = l->right_zip[0] ? l->right_zip : l->left_zip;
	a->country = t->countries[l->country].code;
}

/* ------------------------------------------------------------------------------------------
 * Exported: strategies, profiles, behaviours.
 * ---------------------------------------------------------------------------------------- */

static rt_strategy *rt_strategy_new(int kind)
{
	rt_strategy *s = calloc(1, sizeof *s);
	s->kind = kind;
	s->allow_uturns = 1;
	s->use_tolls = 1;
	s->use_ferries = 1;
	s->enable_constraints = kind != RT_PEDESTRIAN;
	s->obey_preferred = 1;
	s->enable_heuristic = 1;
	s->ignore_direction = kind == RT_PEDESTRIAN;
	s->uturn_penalty_cs = 8000;
	return s;
}

static rt_strategy *rt_default_strategy(void)
{
	static rt_strategy *fallback;
	if (!fallback)
		fallback = rt_strategy_new(RT_FASTEST);
	return fallback;
}

#define STRAT(name) rt_strategy *s = (rt_strategy *)(name); gb_ok(error, message); \
	if (!s) { gb_fail(error, message, GB_InvalidArgument, "no strategy"); return; }
#define STRAT_R(name, zero) rt_strategy *s = (rt_strategy *)(name); gb_ok(error, message); \
	if (!s) { gb_fail(error, message, GB_InvalidArgument, "no strategy"); return zero; }

void *_interop_RoutingUnmanagedStrategyFastest(GBError *error, char **message)
{
	gb_ok(error, message);
	return rt_strategy_new(RT_FASTEST);
}

void *_interop_RoutingUnmanagedStrategyShortest(GBError *error, char **message)
{
	gb_ok(error, message);
	return rt_strategy_new(RT_SHORTEST);
}

void *_interop_RoutingUnmanagedStrategyForPedestrian(GBError *error, char **message)
{
	gb_ok(error, message);
	return rt_strategy_new(RT_PEDESTRIAN);
}

void _interop_RoutingDeleteStrategy(void *strat, GBError *error, char **message)
{
	gb_ok(error, message);
	if (strat)
		free(((rt_strategy *)strat)->default_profile);
	free(strat);
}

void _interop_RoutingStrategySetUTurnPenalty(void *strat, uint32_t penalty, GBError *error, char **message)
{
	STRAT(strat);
	s->uturn_penalty_cs = penalty;
}

void _interop_RoutingStrategyAllowUTurns(void *strat, int allow, GBError *error, char **message)
{
	STRAT(strat);
	s->allow_uturns = allow & 1;
}

void _interop_RoutingStrategyAllowUTurnsAtDeadend(void *strat, int behavior, GBError *error, char **message)
{
	STRAT(strat);
	s->deadend_uturns = behavior;
}

void _interop_RoutingStrategySetTollRoads(void *strat, int use, GBError *error, char **message)
{
	STRAT(strat);
	s->use_tolls = use != 0;
}

void _interop_RoutingStrategySetUseFerries(void *strat, int use, GBError *error, char **message)
{
	STRAT(strat);
	s->use_ferries = use & 1;
}

void _interop_RoutingStrategyEnableConstraints(void *strat, int enable, GBError *error, char **message)
{
	STRAT(strat);
	s->enable_constraints = enable & 1;
}

void _interop_RoutingStrategyObeyPreferredConstraints(void *strat, int obey, GBError *error, char **message)
{
	STRAT(strat);
	s->obey_preferred = obey & 1;
}

void _interop_RoutingStrategyIgnoreDrivingDirection(void *strat, int ignore, GBError *error, char **message)
{
	STRAT(strat);
	s->ignore_direction = ignore & 1;
}

void _interop_RoutingStrategyForbidRoadCrossing(void *strat, int forbid, GBError *error, char **message)
{
	STRAT(strat);
	s->forbid_road_crossing = forbid;
}

void _interop_RoutingStrategyEnhanceShortestRouting(void *strat, int value, GBError *error, char **message)
{
	STRAT(strat);
	s->enhance_shortest = value;
}

void _interop_RoutingStrategyExtraProcessingRatio(void *strat, float value, GBError *error, char **message)
{
	STRAT(strat);
	s->extra_ratio = value;
}

void _interop_RoutingStrategySetRoutePeripheralNonpenalizedRadiusKm(void *strat, double radius, GBError *error, char **message)
{
	STRAT(strat);
	s->peripheral_radius_km = radius;
}

double _interop_RoutingStrategyGetRoutePeripheralNonpenalizedRadiusKm(void *strat, GBError *error, char **message)
{
	STRAT_R(strat, 0);
	return s->peripheral_radius_km;
}

void _interop_RoutingStrategySetAstarSpeedMetersPerSecond(void *strat, double mps, GBError *error, char **message)
{
	STRAT(strat);
	s->astar_mps = mps;
}

double _interop_RoutingStrategyGetAstarSpeedMetersPerSecond(void *strat, GBError *error, char **message)
{
	STRAT_R(strat, 0);
	return s->astar_mps;
}

void _interop_RoutingStrategySetEnableHeuristic(void *strat, int enable, GBError *error, char **message)
{
	STRAT(strat);
	s->enable_heuristic = enable & 1;
}

void _interop_RoutingStrategyGetEnableHeuristic(void *strat, int *enable, GBError *error, char **message)
{
	STRAT(strat);
	*enable = s->enable_heuristic;
}

void _interop_RoutingStrategySetAlwaysExpandSuperLinks(void *strat, int value, GBError *error, char **message)
{
	STRAT(strat);
	s->always_expand = value & 1;
}

void _interop_RoutingStrategyGetAlwaysExpandSuperLinks(void *strat, int *value, GBError *error, char **message)
{
	STRAT(strat);
	*value = s->always_expand;
}

void _interop_RoutingStrategySetDiscardBadAPs(void *strat, int value, GBError *error, char **message)
{
	STRAT(strat);
	s->discard_bad_aps = value & 1;
}

void _interop_RoutingStrategyGetDiscardBadAPs(void *strat, int *value, GBError *error, char **message)
{
	STRAT(strat);
	*value = s->discard_bad_aps;
}

void _interop_RoutingStrategySetAllowedVehicleTypes(void *strat, uint32_t func_class, uint32_t types, GBError *error, char **message)
{
	STRAT(strat);
	if (func_class < 1 || func_class > 6) {
		gb_fail(error, message, GB_InvalidArgument, "function class %u is not 1 to 6", func_class);
		return;
	}
	s->allowed_types[func_class] = types;
}

void _interop_RoutingStrategyGetAllowedVehicleTypes(void *strat, uint32_t func_class, uint32_t *types, GBError *error, char **message)
{
	STRAT(strat);
	if (func_class < 1 || func_class > 6) {
		gb_fail(error, message, GB_InvalidArgument, "function class %u is not 1 to 6", func_class);
		return;
	}
	*types = s->allowed_types[func_class];
}

void _interop_RoutingStrategySetLinkEdits(void *strat, void *edits, GBError *error, char **message)
{
	STRAT(strat);
	s->link_edits = edits;
}

void _interop_RoutingSetStrategyCustomFunc(void *strat, rt_custom_func func, void *obj, GBError *error, char **message)
{
	STRAT(strat);
	s->custom = func;
	s->custom_obj = obj;
}

void _interop_RoutingSetStrategyKeyAccessPredicate(void *strat, void *pred, GBError *error, char **message)
{
	STRAT(strat);
	s->key_predicate = pred;
}

void _interop_RoutingSetKeepout(void *strat, rt_keepout_func func, GBError *error, char **message)
{
	STRAT(strat);
	s->keepout = func;
}

void *_interop_RoutingUnmanagedProfile(int use_all_super_links, GBError *error, char **message)
{
	gb_ok(error, message);
	(void)use_all_super_links;
	return calloc(1, sizeof(rt_profile));
}

void *_interop_RoutingUnmanagedProfileWithVehicleSpec(rt_vehicle_spec spec, int use_all_super_links, GBError *error, char **message)
{
	rt_profile *p = _interop_RoutingUnmanagedProfile(use_all_super_links, error, message);
	p->spec = spec;
	p->has_spec = 1;
	return p;
}

void _interop_RoutingUnmanagedProfileSetVehicleSpec(void *profile, rt_vehicle_spec spec, GBError *error, char **message)
{
	rt_profile *p = profile;
	gb_ok(error, message);
	if (p) {
		p->spec = spec;
		p->has_spec = 1;
	}
}

/* speedsKmh: 48 speeds, for function classes 1-6 of speed categories 1-8 each. */
void _interop_RoutingUnmanagedProfileSetSpeedsKmh(void *profile, const double *speeds, GBError *error, char **message)
{
	rt_profile *p = profile;
	int i;
	gb_ok(error, message);
	if (p && speeds)
		for (i = 0; i < 48; i++)
			p->kmh[i / 8][i % 8] = speeds[i];
}

/* RoutingProfile.SetSpeed hands the speed in mph. */
void _interop_RoutingProfileSetSpeed(void *profile, uint32_t speed_cat, uint32_t func_class, double speed_mph, GBError *error, char **message)
{
	rt_profile *p = profile;
	gb_ok(error, message);
	if (!p || speed_cat < 1 || speed_cat > 8 || func_class < 1 || func_class > 6) {
		gb_fail(error, message, GB_InvalidArgument, "no speed category %u, function class %u", speed_cat, func_class);
		return;
	}
	p->kmh[func_class - 1][speed_cat - 1] = speed_mph * 1.609344;
}

void _interop_RoutingProfileGetSpeedKmh(void *profile, uint32_t speed_cat, uint32_t func_class, double *speed, GBError *error, char **message)
{
	rt_profile *p = profile;
	gb_ok(error, message);
	*speed = 0;
	if (p && speed_cat >= 1 && speed_cat <= 8 && func_class >= 1 && func_class <= 6)
		*speed = p->kmh[func_class - 1][speed_cat - 1];
}

void _interop_RoutingDeleteProfile(void *profile, GBError *error, char **message)
{
	gb_ok(error, message);
	free(profile);
}

void _interop_RoutingStrategySetProfile(void *strat, int country, void *profile, GBError *error, char **message)
{
	STRAT(strat);
	(void)country;
	s->profile = profile;
}

void _interop_RoutingStrategySetProfileWithVehicleSpec(void *strat, int country, void *profile, GBError *error, char **message)
{
	STRAT(strat);
	(void)country;
	s->profile = profile;
}

void *_interop_FindRoutingUnmanagedProfileWithVehicleSpec(void *strat, rt_vehicle_spec spec, GBError *error, char **message)
{
	int fc, sc;
	STRAT_R(strat, NULL);
	(void)spec;
	if (s->profile)
		return s->profile;
	if (!s->default_profile) {
		s->default_profile = calloc(1, sizeof *s->default_profile);
		for (fc = 0; fc < 6; fc++)
			for (sc = 0; sc < 8; sc++)
				s->default_profile->kmh[fc][sc] = rt_default_mph[sc] * 1.609344;
	}
	return s->default_profile;
}

void *_interop_RoutingUnmanagedBehaviorDijkstra(GBError *error, char **message)
{
	gb_ok(error, message);
	return calloc(1, sizeof(int));
}

void _interop_RoutingDeleteBehavior(void *behavior, GBError *error, char **message)
{
	gb_ok(error, message);
	free(behavior);
}

/* ------------------------------------------------------------------------------------------
 * Exported: the router.
 * ---------------------------------------------------------------------------------------- */

#define ROUTER(name) gb_router *r = (gb_router *)(name); gb_ok(error, message); \
	if (!r) { gb_fail(error, message, GB_InvalidArgument, "no router"); return; }
#define ROUTER_R(name, zero) gb_router *r = (gb_router *)(name); gb_ok(error, message); \
	if (!r) { gb_fail(error, message, GB_InvalidArgument, "no router"); return zero; }

void *_interop_CreateRouting(GBError *error, char **message)
{
	gb_router *r = calloc(1, sizeof *r);
	gb_ok(error, message);
	r->spec.vehicle_type = RT_VT_AUTO;
	return r;
}

void _interop_DeleteRouting(void *routing, GBError *error, char **message)
{
	int i;
	ROUTER(routing);
	rt_clear_all(r);
	free(r->edges);
	free(r->virt);
	free(r->stops);
	free(r->apps);
	for (i = 0; i < r->nconstraints; i++)
		free(r->constraints[i].ids);
	free(r->constraints);
	free(r->journal_file);
	free(r->bonded);
	free(r->access_keys);
	free(r);
}

void _interop_RoutingSetBehavior(void *routing, void *behavior, GBError *error, char **message)
{
	ROUTER(routing);
	r->behavior = behavior;
}

void _interop_RoutingSetCurrentTime(void *routing, double seconds, GBError *error, char **message)
{
	ROUTER(routing);
	r->current_time = seconds;
}

void _interop_RoutingGetCurrentTime(void *routing, double *seconds, GBError *error, char **message)
{
	ROUTER(routing);
	*seconds = r->current_time;
}

void _interop_RoutingSetVehicleSpec(void *routing, rt_vehicle_spec spec, GBError *error, char **message)
{
	ROUTER(routing);
	r->spec = spec;
}

void _interop_RoutingGetVehicleSpec(void *routing, rt_vehicle_spec *spec, GBError *error, char **message)
{
	ROUTER(routing);
	*spec = r->spec;
}

void _interop_RoutingSetRouteProgress(void *routing, rt_progress_func progress, GBError *error, char **message)
{
	ROUTER(routing);
	r->progress = progress;
}

void _interop_RoutingSetRecordJournal(void *routing, int record, GBError *error, char **message)
{
	ROUTER(routing);
	r->record_journal = record;
}

void _interop_RoutingSetJournalFile(void *routing, const char *file, GBError *error, char **message)
{
	ROUTER(routing);
	free(r->journal_file);
	r->journal_file = file ? strdup(file) : NULL;
}

void _interop_RoutingResumeJournal(void *routing, GBError *error, char **message)
{
	ROUTER(routing);
	r->record_journal = 1;
}

/* Writes the stops of the network to the journal file, one "lat lon waypoint" line each. */
void _interop_RoutingEndJournal(void *routing, const rt_stop_full *stops, int n, GBError *error, char **message)
{
	FILE *f;
	int i;
	ROUTER(routing);
	if (!r->journal_file || !r->record_journal)
		return;
	f = fopen(r->journal_file, "w");
	if (!f) {
		gb_fail(error, message, gb_errno_error(errno), "can't write the journal %s", r->journal_file);
		return;
	}
	for (i = 0; i < n; i++) {
		gb_point p = gb_latlon_to_point(stops[i].location);
		fprintf(f, "%.7f %.7f %d\n", p.lat, p.lon, stops[i].is_waypoint);
	}
	fclose(f);
}

/* Reads the journal back: its stops make the network again. */
void _interop_RoutingReplayJournal(void *routing, void *strat, int *count, const int *cancel, GBError *error, char **message)
{
	FILE *f;
	double lat, lon;
	int wp, n = 0;
	ROUTER(routing);
	(void)cancel;
	*count = 0;
	rt_use_strategy(r, strat);
	if (!r->journal_file || !(f = fopen(r->journal_file, "r"))) {
		gb_fail(error, message, GB_FileNotFound, "no journal file %s", r->journal_file ? r->journal_file : "");
		return;
	}
	if (!rt_load_base(r, error, message)) {
		fclose(f);
		return;
	}
	while (fscanf(f, "%lf %lf %d", &lat, &lon, &wp) == 3) {
		rt_stop_full s = { 0 };
		s.location = gb_latlon_from_degrees(lat, lon);
		if (!rt_add_stop(r, &s, n, wp, error, message))
			break;
		n++;
	}
	fclose(f);
	*count = n;
}

void _interop_RoutingGetFullStops(void *routing, rt_stop_full *stops, GBError *error, char **message)
{
	int i;
	ROUTER(routing);
	for (i = 0; i < r->nstops; i++) {
		memset(&stops[i], 0, sizeof stops[i]);
		stops[i].location = r->stops[i].location;
		stops[i].is_waypoint = r->stops[i].is_waypoint;
		stops[i].heading = 1001.0f;
	}
}

void _interop_RoutingSetBondedLinks(void *routing, const uint64_t *links, int n, GBError *error, char **message)
{
	ROUTER(routing);
	free(r->bonded);
	r->bonded = NULL;
	r->nbonded = 0;
	if (n > 0 && links) {
		r->bonded = malloc(n * sizeof *r->bonded);
		memcpy(r->bonded, links, n * sizeof *r->bonded);
		r->nbonded = n;
	}
}

typedef struct { uint32_t *keys; int count; } rt_key_list;

void _interop_RoutingSetCustomRoutingAccessKeys(void *routing, const rt_key_list *keys, GBError *error, char **message)
{
	ROUTER(routing);
	free(r->access_keys);
	r->access_keys = NULL;
	r->naccess_keys = 0;
	if (keys && keys->count > 0) {
		r->access_keys = malloc(keys->count * sizeof *r->access_keys);
		memcpy(r->access_keys, keys->keys, keys->count * sizeof *r->access_keys);
		r->naccess_keys = keys->count;
	}
}

void _interop_RoutingInitNetwork(void *routing, rt_stop_full *stops, int n, void *strat, int quick, int type,
	const int *cancel, GBError *error, char **message)
{
	int i;
	ROUTER(routing);
	(void)quick;
	(void)type;
	rt_use_strategy(r, strat);
	if (!rt_load_base(r, error, message))
		return;
	for (i = 0; i < n; i++) {
		if (cancelled(cancel))
			return;
		if (!rt_add_stop(r, &stops[i], i, stops[i].is_waypoint, error, message))
			return;
	}
}

/* The network for directions along given points: the stops, as for a route. */
void _interop_RoutingInitNetworkForDirections(void *routing, rt_stop_full *stops, int n, void *strat,
	const uint64_t *points, int npoints, const int *cancel, GBError *error, char **message)
{
	(void)points;
	(void)npoints;
	_interop_RoutingInitNetwork(routing, stops, n, strat, 1, RT_POINT_TO_POINT, cancel, error, message);
}

void _interop_RoutingAddStopNode(void *routing, rt_stop_full *stop, int index, int is_waypoint, const int *cancel,
	GBError *error, char **message)
{
	ROUTER(routing);
	(void)cancel;
	if (!r->repos && !rt_load_base(r, error, message))
		return;
	if (index < 0)
		index = r->nstops;
	rt_add_stop(r, stop, index, is_waypoint & 1, error, message);
}

/* Every stop sees the whole table already: nothing to add. */
void _interop_RoutingAddStreetLinksAroundLocations(void *routing, int type, rt_stop_full *stops, int n, int quick,
	const int *cancel, GBError *error, char **message)
{
	ROUTER(routing);
	(void)type; (void)stops; (void)n; (void)quick; (void)cancel;
}

/* Obsolete in the managed code; makes the stop intersections from scratch. */
void _interop_RoutingBuildStopNodes(void *routing, rt_stop_full *stops, int n, GBError *error, char **message)
{
	_interop_RoutingInitNetwork(routing, stops, n, NULL, 1, RT_POINT_TO_POINT, NULL, error, message);
}

void _interop_RoutingClearNetwork(void *routing, GBError *error, char **message)
{
	ROUTER(routing);
	rt_clear_stops(r);
}

/* The network keeps its stops and intersections; a new calculation needs nothing reset. */
void _interop_RoutingResetNetwork(void *routing, int type, GBError *error, char **message)
{
	ROUTER(routing);
	(void)type;
}

void _interop_RoutingCullRoute(void *routing, void **start, void **end, const int *cancel, GBError *error, char **message)
{
	ROUTER(routing);
	(void)start; (void)end; (void)cancel;
}

void _interop_RoutingStitchMultiCountrySuperLinks(void *routing, const int *cancel, GBError *error, char **message)
{
	ROUTER(routing);
	(void)cancel;
}

size_t _interop_RoutingGetTotalMemoryUsage(void *routing, GBError *error, char **message)
{
	ROUTER_R(routing, 0);
	return sizeof *r + (size_t)r->nedges * sizeof(rt_edge) + (size_t)(r->nnodes + r->nvirt) * sizeof(rt_inter)
		+ (size_t)r->napps * sizeof(rt_app);
}

void _interop_RoutingGetCalcInfo(void *routing, rt_calc_info *info, GBError *error, char **message)
{
	ROUTER(routing);
	*info = r->info;
}

int _interop_RoutingCalculateRoute(void *routing, void *strat, int start_leg, int nlegs, int leg_start_secs, int type,
	rt_cost max_cost, int max_memory, void **start_app, void **end_app, double *seconds, int illegal_retry,
	void **violations, int *culled, const int *cancel, GBError *error, char **message)
{
	rt_strategy *s;
	rt_label *labels;
	rt_app *app = NULL, *first = NULL;
	int leg, result = RT_FOUND;
	double base_cost = 0, base_time = 0, base_meters = 0;
	/* Appearances carry the time from the start of the whole route: the leg starts after
	 * leg_start_secs; the time handed back is the leg's own. */
	double offset = leg_start_secs > 0 ? leg_start_secs * 100.0 : 0;
	ROUTER_R(routing, 0);
	(void)type; (void)max_memory; (void)illegal_retry;
	*violations = NULL;
	*culled = 0;
	*start_app = *end_app = NULL;
	s = rt_use_strategy(r, strat);
	if (start_leg < 0 || nlegs < 1 || start_leg + nlegs > r->nstops - 1) {
		gb_fail(error, message, GB_RoutingMustHaveTwoOrMoreDifferentStops,
			"legs %d to %d need stops the network doesn't hold (%d)", start_leg, start_leg + nlegs, r->nstops);
		return 0;
	}
	labels = malloc((r->nedges ? r->nedges : 1) * sizeof *labels);
	for (leg = start_leg; leg < start_leg + nlegs; leg++) {
		rt_inter *src = r->stops[leg].inter, *dst = r->stops[leg + 1].inter;
		int reached, path[4096], n = 0, e;
		if (!src || !dst) {
			free(labels);
			gb_fail(error, message, GB_InvalidState, "stop %d is not in the network", !src ? leg : leg + 1);
			return 0;
		}
		result = rt_search(r, s, src, &dst, 1, 1, (double)max_cost.cost - base_cost, cancel, labels, &reached);
		if (result != RT_FOUND)
			break;
		if (!first)
			first = app = rt_app_new(r, src, NULL, 0, 0, offset);
		for (e = reached; e >= 0 && n < 4096; e = labels[e].pred)
			path[n++] = e;
		while (n-- > 0) {
			rt_label *lb = &labels[path[n]];
			app = rt_app_new(r, r->edges[path[n]]->pub.other, app, base_cost + lb->cost,
				base_meters + lb->meters, offset + base_time + lb->time);
		}
		if (reached >= 0) {
			base_cost += labels[reached].cost;
			base_time += labels[reached].time;
			base_meters += labels[reached].meters;
		}
		if (r->progress)
			r->progress((double)(leg - start_leg + 1) / nlegs, "Calculating route");
	}
	free(labels);
	if (result != RT_FOUND)
		return result;
	*start_app = first;
	*end_app = app;
	*seconds = base_time;
	return RT_FOUND;
}

/* One row of the stop matrix: from stop `row` to every stop (or those listed in indexes). */
void _interop_RoutingCalculateMatrix(void *routing, rt_stop_full *stops, int nstops, rt_stop_full *row_stop, int row,
	void *strat, int calc_time_dist, int max_stops, rt_cost max_cost, int obey_constraints, const int *indexes,
	int nindexes, const int *cancel, GBError *error, char **message)
{
	rt_strategy *s, copy;
	rt_inter **targets;
	rt_label *labels;
	int *reached, *column, ntargets = 0, i, result;
	ROUTER(routing);
	(void)stops;
	s = rt_use_strategy(r, strat);
	if (row < 0 || row >= r->nstops || nstops > r->nstops || !r->stops[row].inter) {
		gb_fail(error, message, GB_InvalidArgument, "matrix row %d of %d stops; the network holds %d", row, nstops, r->nstops);
		return;
	}
	copy = *s;
	copy.enable_constraints = s->enable_constraints && obey_constraints;
	row_stop->num_costs = nstops;
	row_stop->costs = malloc(nstops * sizeof(double));
	if (calc_time_dist) {
		row_stop->distances = malloc(nstops * sizeof(double));
		row_stop->times = malloc(nstops * sizeof(double));
	}
	targets = malloc(nstops * sizeof *targets);
	column = malloc(nstops * sizeof *column);
	reached = malloc(nstops * sizeof *reached);
	for (i = 0; i < nstops; i++) {
		int wanted = !indexes || nindexes <= 0;
		int k;
		for (k = 0; !wanted && k < nindexes; k++)
			wanted = indexes[k] == i;
		row_stop->costs[i] = i == row ? 0 : (double)0xFFFFFFFEu;
		if (calc_time_dist) {
			row_stop->distances[i] = i == row ? 0 : (double)0xFFFFFFFFu;
			row_stop->times[i] = i == row ? 0 : (double)0xFFFFFFFFu;
		}
		if (wanted && i != row && r->stops[i].inter) {
			targets[ntargets] = r->stops[i].inter;
			column[ntargets++] = i;
		}
	}
	labels = malloc((r->nedges ? r->nedges : 1) * sizeof *labels);
	result = rt_search(r, &copy, r->stops[row].inter, targets, ntargets,
		max_stops < ntargets ? (max_stops < 0 ? 0 : max_stops) : ntargets, (double)max_cost.cost, cancel, labels, reached);
	if (result == RT_ABORTED)
		row_stop->costs[row] = -1;	/* the managed side reads a negative diagonal as cancelled */
	else
		for (i = 0; i < ntargets; i++) {
			rt_label *lb;
			if (reached[i] < 0)
				continue;
			lb = &labels[reached[i]];
			row_stop->costs[column[i]] = lb->cost;
			if (calc_time_dist) {
				row_stop->distances[column[i]] = lb->meters;
				row_stop->times[column[i]] = lb->time / 100.0;
			}
		}
	free(labels);
	free(targets);
	free(column);
	free(reached);
}

void _interop_RoutingFreeStopCosts(rt_stop_full *stop, int calc_time_dist, GBError *error, char **message)
{
	gb_ok(error, message);
	(void)calc_time_dist;
	free(stop->costs);
	free(stop->distances);
	free(stop->times);
	stop->costs = stop->distances = stop->times = NULL;
}

/* ---- intersections and appearances ---- */

void _interop_RoutingGetIntersectionAppearance(void *routing, void *appearance, rt_app_marshal *out, GBError *error, char **message)
{
	rt_app *a = appearance;
	ROUTER(routing);
	if (!rt_app_known(r, a)) {
		gb_fail(error, message, GB_InvalidArgument, "not an appearance of this router's network");
		return;
	}
	out->cost = a->cost;
	out->route = a->route;
	out->inter = a->inter;
	out->ptr = a;
}

void _interop_RoutingGetIntersection(void *routing, void *inter, rt_inter_marshal *out, GBError *error, char **message)
{
	rt_inter *in = inter;
	ROUTER(routing);
	if (!registry_find(in, 0)) {
		gb_fail(error, message, GB_InvalidArgument, "not an intersection of a loaded network");
		return;
	}
	out->is_waypoint = in->is_waypoint;
	out->is_endpoint = in->is_endpoint;
	out->is_real = in->is_real;
	out->location = in->loc;
	out->type = in->type;
	out->links = in->links;
	out->native = in;
}

int _interop_RoutingIntersectionIsDeadend(void *inter, GBError *error, char **message)
{
	rt_inter *in = inter;
	gb_ok(error, message);
	return registry_find(in, 0) && dead_end(in);
}

/* The details of a link (LinkUnmanaged), as LinkGetUniDetails hands them on. */
void _interop_LinkGetUniDetails(void *routing, void *link, uint32_t *distance, uint64_t *link_id, const void **flags,
	uint16_t *link_no, gb_feature_info *street, void **other, void **prev, uint32_t *is_mask, GBError *error, char **message)
{
	rt_link *l = link;
	ROUTER(routing);
	if (!l) {
		gb_fail(error, message, GB_InvalidArgument, "no link");
		return;
	}
	*distance = l->distance;
	*link_id = l->link_id;
	*flags = l->flags;
	*link_no = l->link_no;
	*street = l->street;
	*other = l->other;
	*prev = l->prev;
	*is_mask = l->is_mask;
}

int _interop_LinkIsSuper(void *link, void **other, void **prev, GBError *error, char **message)
{
	rt_link *l = link;
	gb_ok(error, message);
	if (l) {
		*other = l->other;
		*prev = l->prev;
	}
	return 0;
}

static rt_inter *rt_find_at(gb_router *r, gb_latlon loc)
{
	int i;
	for (i = r->nvirt - 1; i >= 0; i--)
		if (same_point(r->virt[i]->loc, loc))
			return r->virt[i];
	for (i = 0; i < r->nnodes; i++)
		if (same_point(r->nodes[i]->loc, loc))
			return r->nodes[i];
	return NULL;
}

void *_interop_RoutingQueryIntersectionAtPoint(void *routing, gb_latlon loc, GBError *error, char **message)
{
	ROUTER_R(routing, NULL);
	return rt_find_at(r, loc);
}

void *_interop_RoutingGetOrCreateIntersectionAtPoint(void *routing, gb_latlon loc, GBError *error, char **message)
{
	rt_inter *in;
	ROUTER_R(routing, NULL);
	if (!r->repos && !rt_load_base(r, error, message))
		return NULL;
	in = rt_find_at(r, loc);
	return in ? in : rt_add_on_link(r, loc, RT_VIRTUAL, error, message);
}

void _interop_RoutingEnsureIntersectionExists(void *routing, gb_latlon loc, GBError *error, char **message)
{
	_interop_RoutingGetOrCreateIntersectionAtPoint(routing, loc, error, message);
}

int _interop_RoutingGetNumVirtuals(void *routing, GBError *error, char **message)
{
	ROUTER_R(routing, 0);
	return r->nvirt;
}

void _interop_RoutingGetVirtual(void *routing, int num, void **inter, GBError *error, char **message)
{
	ROUTER(routing);
	if (num < 0 || num >= r->nvirt) {
		gb_fail(error, message, GB_InvalidArgument, "virtual intersection %d of %d", num, r->nvirt);
		return;
	}
	*inter = r->virt[num];
}

/* The address of the link a virtual (or stop) intersection lies on, and where on it. */
void _interop_RoutingGetIntersectionInfo(void *routing, gb_latlon loc, gb_address *gba, gb_geocode_extra_info *gei,
	GBError *error, char **message)
{
	rt_inter *in;
	gb_table *t = NULL;
	const gb_link *l;
	gb_point at;
	int seg = 0;
	double along = 0;
	ROUTER(routing);
	in = rt_find_at(r, loc);
	if (in && in->tl) {
		t = in->table;
		l = in->tl;
		seg = in->segment;
		along = in->along_m;
	} else if (!(l = rt_nearest_link(r, gb_latlon_to_point(loc), 5000.0, &t, &seg, &at, &along))) {
		gb_fail(error, message, GB_RouteStopTooFarAway, "no street near the intersection");
		return;
	}
	rt_fill_address(t, l, along, gba);
	gei->link_no = 0;
	gei->on_segment = seg;
}

/* ---- constraints ---- */

typedef struct {
	gb_latlon start, end;
	uint64_t *ids;
	void *blocks;
	uint32_t speed_mph, penalty_cs;
	uint16_t nids, flags;
	int32_t is_dynamic;
} rt_constraint_data;

static void rt_add_constraint(gb_router *r, uint64_t from, const uint64_t *ids, int n, gb_latlon start,
	gb_latlon first, gb_latlon end, uint32_t mph, uint32_t penalty)
{
	rt_constraint *c;
	r->constraints = grow_array(r->constraints, &r->capconstraints, r->nconstraints + 1, sizeof *r->constraints);
	c = &r->constraints[r->nconstraints++];
	memset(c, 0, sizeof *c);
	c->from = from;
	c->nids = n > 0 ? n : 0;
	if (c->nids) {
		c->ids = malloc(c->nids * sizeof *c->ids);
		memcpy(c->ids, ids, c->nids * sizeof *c->ids);
	}
	c->start = start;
	c->first = first;
	c->end = end;
	c->speed_mph = mph;
	c->penalty_cs = penalty;
}

void _interop_RoutingCreateConstraintWithSpeedLimit(void *routing, uint64_t from, const uint64_t *ids, int n, gb_latlon start,
	gb_latlon first, gb_latlon end, uint32_t mph, GBError *error, char **message)
{
	ROUTER(routing);
	rt_add_constraint(r, from, ids, n, start, first, end, mph, 0);
}

void _interop_RoutingCreateConstraintWithTimePenalty(void *routing, uint64_t from, const uint64_t *ids, int n, gb_latlon start,
	gb_latlon first, gb_latlon end, uint32_t penalty, GBError *error, char **message)
{
	ROUTER(routing);
	rt_add_constraint(r, from, ids, n, start, first, end, 0, penalty ? penalty : 1);
}

/* The constraints that start at loc, as a NULL-ended array of LinkConstraintData pointers; ids[0]
 * is the from link. */
void _interop_RoutingGetConstraints(void *routing, gb_latlon loc, void **out, uint32_t time, void *tz, int valid_only,
	GBError *error, char **message)
{
	rt_constraint_data **list;
	int i, n = 0;
	ROUTER(routing);
	(void)time; (void)tz; (void)valid_only;
	list = calloc(r->nconstraints + 1, sizeof *list);
	for (i = 0; i < r->nconstraints; i++) {
		rt_constraint *c = &r->constraints[i];
		rt_constraint_data *d;
		if (!same_point(c->start, loc))
			continue;
		d = calloc(1, sizeof *d);
		d->start = c->start;
		d->end = c->end;
		d->nids = (uint16_t)(c->nids + 1);
		d->ids = malloc(d->nids * sizeof *d->ids);
		d->ids[0] = c->from;
		if (c->nids)
			memcpy(d->ids + 1, c->ids, c->nids * sizeof *d->ids);
		d->speed_mph = c->speed_mph;
		d->penalty_cs = c->penalty_cs;
		list[n++] = d;
	}
	*out = list;
}

void _interop_RoutingFreeConstraints(void *routing, void *entries, GBError *error, char **message)
{
	rt_constraint_data **list = entries;
	int i;
	gb_ok(error, message);
	(void)routing;
	for (i = 0; list && list[i]; i++) {
		free(list[i]->ids);
		free(list[i]);
	}
	free(list);
}

/* ---- access paths: the stand-in discards none ---- */

size_t _interop_RoutingGetNumberOfDiscardedAPEntries(void *routing, GBError *error, char **message)
{
	ROUTER_R(routing, 0);
	return 0;
}

void *_interop_RoutingGetDiscardedAPsPtr(void *routing, int index, GBError *error, char **message)
{
	ROUTER_R(routing, NULL);
	gb_fail(error, message, GB_InvalidArgument, "no discarded access path %d", index);
	return NULL;
}

void _interop_RoutingGetDiscardedAPMessage(void *routing, int index, char *buffer, int size, GBError *error, char **message)
{
	ROUTER(routing);
	gb_fail(error, message, GB_InvalidArgument, "no discarded access path %d", index);
	if (size > 0)
		buffer[0] = 0;
}

/* ------------------------------------------------------------------------------------------
 * Links of the map data: GeoBaseQueryLinkInfo (RoutingInterop), GeoBaseBuildLink/UnrefLink
 * (GBInterop, LocalStreetLink) and ReposGetFullFlags (the flag number of a link as a RouteFlag
 * record). Marked weak: the data-query area may hold the same entry points.
 * ---------------------------------------------------------------------------------------- */

static const gb_link *rt_street_link(gb_feature_info street, gb_table **table)
{
	gb_repos *r = gb_repos_find(street.file);
	const gb_link *l;
	if (!r || !r->table)
		return NULL;
	l = gb_table_link_by_id(r->table, street.offset);
	if (l)
		*table = r->table;
	return l;
}

/* The address of a link and, with a buffer, its points as x,y pairs. 0 when there is no such link. */
int _interop_GeoBaseQueryLinkInfo(gb_feature_info street, uint32_t link_no, gb_address *result, uint32_t *points,
	int *num_points, uint32_t max_points, GBError *error, char **message)
{
	gb_table *t = NULL;
	const gb_link *l;
	int i;
	gb_ok(error, message);
	if (link_no != 0 || !(l = rt_street_link(street, &t)))
		return 0;
	rt_fill_address(t, l, l->length_m / 2, result);
	result->street_number = -1;
	*num_points = 0;
	if (points) {
		int n = l->nshape < (int)max_points ? l->nshape : (int)max_points;
		for (i = 0; i < n; i++) {
			gb_latlon p = gb_latlon_from_point(l->shape[i]);
			points[2 * i] = p.x;
			points[2 * i + 1] = p.y;
		}
		*num_points = n;
	}
	return 1;
}

/* UnmanagedStreetLink (StreetLink.cs). */
typedef struct {
	int32_t time_zone, start_z, end_z, l_addr_ref, l_addr_nref, r_addr_ref, r_addr_nref;
	int32_t extra_data;
	uint64_t link_id;
	int32_t num_names;
	int32_t flags;
	uint32_t start_x, start_y;
	int32_t *points;
	int32_t num_points;
	const char *lzip, *rzip;
	char *pc1, *pc2;
	const char **names;	/* the caller's buffer of 100 pointers */
	void *si;
	gb_latlon iterator;
	void *iterator_next;
	int32_t iterator_count;
} rt_unmanaged_link;

__attribute__((weak))
void _interop_GeoBaseBuildLink(gb_feature_info street, uint32_t link_no, rt_unmanaged_link *out, GBError *error, char **message)
{
	gb_table *t = NULL;
	const gb_link *l;
	int i;
	gb_ok(error, message);
	if (link_no != 0 || !(l = rt_street_link(street, &t))) {
		gb_fail(error, message, GB_LinkWithIdNotFound, "no link %u of street %u in repository %u", link_no, street.offset, street.file);
		return;
	}
	out->time_zone = 255;
	out->start_z = out->end_z = 0;
	out->l_addr_ref = l->left.first;
	out->l_addr_nref = l->left.last;
	out->r_addr_ref = l->right.first;
	out->r_addr_nref = l->right.last;
	out->extra_data = 0;
	out->link_id = l->id;
	out->num_names = l->nnames < 100 ? l->nnames : 100;
	for (i = 0; i < out->num_names; i++)
		out->names[i] = l->names[i];
	out->flags = (int32_t)rt_flag_number(l);
	{
		gb_latlon first = gb_latlon_from_point(l->shape[0]), prev = first;
		out->start_x = first.x;
		out->start_y = first.y;
		out->points = malloc(2 * l->nshape * sizeof *out->points);
		for (i = 0; i < l->nshape; i++) {
			gb_latlon p = gb_latlon_from_point(l->shape[i]);
			out->points[2 * i] = (int32_t)(p.x - prev.x);
			out->points[2 * i + 1] = (int32_t)(p.y - prev.y);
			prev = p;
		}
		out->num_points = l->nshape - 1;
	}
	out->lzip = l->left_zip;
	out->rzip = l->right_zip;
}

__attribute__((weak))
void _interop_GeoBaseUnrefLink(rt_unmanaged_link *link, GBError *error, char **message)
{
	gb_ok(error, message);
	free(link->points);
	link->points = NULL;
}

__attribute__((weak))
void *_interop_ReposGetFullFlags(gb_repos *repos, int flag, GBError *error, char **message)
{
	static __thread rt_route_flag record;
	gb_table *t = NULL;
	gb_ok(error, message);
	if (!repos) {
		gb_fail(error, message, GB_NoSuchRepository, "ReposGetFullFlags: no repository");
		return NULL;
	}
	gb_repos_tables(repos, &t, 1);
	rt_fill_route_flag((uint32_t)flag, t && t->ncountries ? t->countries[0].code : 0, &record);
	return &record;
}

/* NameInformation (Movement.FullPrimaryTargetStreet): a street name of a table by its id, the
 * FNV-1a hash of the name (as query.c numbers a street's names). The street table holds no name
 * parts, so only the base name, the whole name, is known (hasNameInfo 0). */
__attribute__((weak))
void *_interop_CreateNameInformation(int file_no, uint32_t name_id, GBError *error, char **message)
{
	gb_repos *r = gb_repos_find((uint32_t)file_no);
	int k, i;
	gb_ok(error, message);
	for (k = 0; r && r->table && k < r->table->nlinks; k++)
		for (i = 0; i < r->table->links[k].nnames; i++) {
			const char *name = r->table->links[k].names[i];
			uint32_t h = 2166136261u;
			const char *c;
			for (c = name; *c; c++)
				h = (h ^ (unsigned char)*c) * 16777619u;
			if (h == name_id) {
				gb_name_info *info = calloc(1, sizeof *info);
				info->baseLoc = 0;
				info->baseLen = (int)strlen(name);
				return info;
			}
		}
	gb_fail(error, message, GB_InvalidArgument, "no name %u in repository %d", name_id, file_no);
	return NULL;
}

__attribute__((weak))
void _interop_GetMoreNameInformation(void *ni, gb_name_info *info, GBError *error, char **message)
{
	gb_ok(error, message);
	if (ni)
		*info = *(gb_name_info *)ni;
	else
		gb_fail(error, message, GB_InvalidArgument, "no name information");
}

__attribute__((weak))
void _interop_DeleteNameInformation(void *ni, GBError *error, char **message)
{
	gb_ok(error, message);
	free(ni);
}

/* ------------------------------------------------------------------------------------------
 * The traffic link-speed override a strategy carries (TrafficInterop): routes take a link's speed
 * from it (gb_traffic_link_speed_mph, traffic.c) where it knows one.
 * ---------------------------------------------------------------------------------------- */

void _interop_TrafficSetLinkSpeedOverride(void *traffic, void *strat, GBError *error, char **message)
{
	void **slot = gb_strategy_link_speed_override(strat);
	gb_ok(error, message);
	if (slot)
		*slot = traffic;
}

void *_interop_TrafficGetLinkSpeedOverride(void *strat, GBError *error, char **message)
{
	void **slot = gb_strategy_link_speed_override(strat);
	gb_ok(error, message);
	return slot ? *slot : NULL;
}

void _interop_TrafficRemoveLinkSpeedOverride(void *strat, GBError *error, char **message)
{
	void **slot = gb_strategy_link_speed_override(strat);
	gb_ok(error, message);
	if (slot)
		*slot = NULL;
}
