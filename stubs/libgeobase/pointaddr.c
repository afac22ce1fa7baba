/*
 * libgeobase stand-in: the point-address data that GeoBase reads through PointAddressBinary_*
 * (BinaryPointAddressData), built from the street table's point_address records (custom.c reads
 * them), laid out as README.md tells.
 *
 * The point-address data of the current repository is one run of offsets: 0 the header, then
 * one offset per link that has point addresses (its id), then the nodes of the address tries.
 * The first trie holds every point address of the repository, then each link has a trie of its
 * own. A trie spells the number in lower case, byte by byte, then a 0 label; the node that label
 * leads to holds the ids of the links with that number.
 */
#define _GNU_SOURCE
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include "geobase.h"

#define MAX_TABLES 64

/* ---- the point-address data of the current repository ---- */

/* PointAddressBinary_gen.h's structs, as GBMarshalHelper.Geocode.cs reads them. */
typedef struct {
	uint8_t versionMajor, versionMinor;	/* PointAddressConstants: 0.0 */
	uint8_t flags;		/* PointAddressFileFlags: SizeUnder2Gb (1) */
	uint32_t linkIdTrieOffset;	/* where the link ids start */
	uint32_t addressTriesOffset;	/* the trie of every address */
} pa_header;

typedef struct {
	uint64_t linkId;
	uint32_t addressTrieOffset;	/* the trie of the link's own addresses */
	uint32_t leftAddressMin, leftAddressMax, rightAddressMin, rightAddressMax;	/* 0: none */
	uint8_t parity;		/* Parity: 1 even, 2 odd, 3 both, over every number of the link */
} pa_link_record;

typedef struct __attribute__((packed)) {
	uint8_t label;
	uint32_t offset;
} pa_trie_child;		/* AddressTrieChild */

typedef struct {
	pa_trie_child *children;	/* offsets are node indexes while building */
	int nchildren;
	uint64_t *values;
	int nvalues;
} pa_node;

typedef struct {
	const gb_link **links;	/* the links with point addresses, tables in order, first seen first */
	const gb_table **link_tables;
	int *link_tries;	/* per link: the node its trie starts at */
	int nlinks;
	pa_node *nodes;		/* nodes[0]: the trie of every address */
	int nnodes;
} pa_data;

static int new_node(pa_data *d)
{
	pa_node *nodes = realloc(d->nodes, (size_t)(d->nnodes + 1) * sizeof *nodes);

	if (!nodes)
		return -1;
	d->nodes = nodes;
	memset(&nodes[d->nnodes], 0, sizeof *nodes);
	return d->nnodes++;
}

/* Adds the number, lower case and ended by a 0 label, under the trie at `node`. */
static int insert(pa_data *d, int node, const char *number, uint64_t link_id)
{
	const unsigned char *s = (const unsigned char *)number;
	uint64_t *values;
	pa_node *at;
	int i, next;

	for (;; s++) {
		uint8_t label = (uint8_t)(*s >= 'A' && *s <= 'Z' ? *s + 32 : *s);
		at = &d->nodes[node];
		for (i = 0; i < at->nchildren && at->children[i].label != label; i++)
			;
		if (i < at->nchildren) {
			next = (int)at->children[i].offset;
		} else {
			pa_trie_child *c;
			if ((next = new_node(d)) < 0)
				return 0;
			at = &d->nodes[node];
			c = realloc(at->children, (size_t)(at->nchildren + 1) * sizeof *c);
			if (!c)
				return 0;
			at->children = c;
			c[at->nchildren].label = label;
			c[at->nchildren++].offset = (uint32_t)next;
		}
		node = next;
		if (!*s)
			break;
	}
	at = &d->nodes[node];
	for (i = 0; i < at->nvalues; i++)
		if (at->values[i] == link_id)
			return 1;
	values = realloc(at->values, (size_t)(at->nvalues + 1) * sizeof *values);
	if (!values)
		return 0;
	at->values = values;
	values[at->nvalues++] = link_id;
	return 1;
}

static void pa_free(pa_data *d)
{
	int i;

	for (i = 0; i < d->nnodes; i++) {
		free(d->nodes[i].children);
		free(d->nodes[i].values);
	}
	free(d->nodes);
	free(d->links);
	free(d->link_tables);
	free(d->link_tries);
}

/* The link's place among the links with point addresses, added when new. */
static int add_link(pa_data *d, const gb_table *t, const gb_link *l)
{
	int i;

	for (i = 0; i < d->nlinks; i++)
		if (d->links[i] == l)
			return i;
	if ((d->link_tries[d->nlinks] = new_node(d)) < 0)
		return -1;
	d->links[d->nlinks] = l;
	d->link_tables[d->nlinks] = t;
	return d->nlinks++;
}

/* Builds the point-address data of the current repository. 0 with error set on a fault. */
static int pa_load(pa_data *d, gb_allocator *alloc, GBError *error, char **message)
{
	gb_table *tables[MAX_TABLES];
	int i, k, n, li, total = 0;

	gb_ok(error, message);
	memset(d, 0, sizeof *d);
	if (!alloc)
		return gb_fail(error, message, GB_InvalidArgument, "PointAddressBinary: no allocator");
	n = gb_repos_tables(gb_repos_current(), tables, MAX_TABLES);
	n = n < MAX_TABLES ? n : MAX_TABLES;
	for (i = 0; i < n; i++)
		total += tables[i]->npoint_addresses;
	d->links = calloc((size_t)total + 1, sizeof *d->links);
	d->link_tables = calloc((size_t)total + 1, sizeof *d->link_tables);
	d->link_tries = calloc((size_t)total + 1, sizeof *d->link_tries);
	if (!d->links || !d->link_tables || !d->link_tries || new_node(d) < 0) {
		pa_free(d);
		return gb_fail(error, message, GB_OutOfMemory, "out of memory");
	}
	for (i = 0; i < n; i++)
		for (k = 0; k < tables[i]->npoint_addresses; k++) {
			const gb_point_address *a = &tables[i]->point_addresses[k];
			const gb_link *l = gb_table_link_by_id(tables[i], a->link);
			if ((li = add_link(d, tables[i], l)) < 0 || !insert(d, 0, a->number, l->id)
				|| !insert(d, d->link_tries[li], a->number, l->id)) {
				pa_free(d);
				return gb_fail(error, message, GB_OutOfMemory, "out of memory");
			}
		}
	return 1;
}

static uint32_t node_offset(const pa_data *d, int node)
{
	return (uint32_t)(d->nlinks + 1 + node);
}

/* The header of the current repository's point-address data; NULL when it has no point address. */
pa_header *_interop_PointAddressBinary_GetHeader(gb_allocator *alloc, GBError *error, char **message)
{
	pa_data d;
	pa_header *h = NULL;

	if (!pa_load(&d, alloc, error, message))
		return NULL;
	if (d.nlinks && (h = gb_alloc(alloc, sizeof *h))) {
		h->flags = 1;
		h->linkIdTrieOffset = 1;
		h->addressTriesOffset = node_offset(&d, 0);
	} else if (d.nlinks) {
		gb_fail(error, message, GB_OutOfMemory, "out of memory");
	}
	pa_free(&d);
	return h;
}

/* The point addresses of the link with this id: the house numbers on each side (of those that
 * start with a digit), their parity and the link's own trie; NULL when it has no point address. */
pa_link_record *_interop_PointAddressBinary_GetLinkRecord(gb_allocator *alloc, uint64_t linkId,
	GBError *error, char **message)
{
	pa_data d;
	pa_link_record *rec = NULL;
	int i, k;

	if (!pa_load(&d, alloc, error, message))
		return NULL;
	for (i = 0; i < d.nlinks && d.links[i]->id != linkId; i++)
		;
	if (i < d.nlinks && !(rec = gb_alloc(alloc, sizeof *rec)))
		gb_fail(error, message, GB_OutOfMemory, "out of memory");
	if (rec) {
		const gb_table *t = d.link_tables[i];
		rec->linkId = linkId;
		rec->addressTrieOffset = node_offset(&d, d.link_tries[i]);
		for (k = 0; k < t->npoint_addresses; k++) {
			const gb_point_address *a = &t->point_addresses[k];
			uint32_t *lo = a->right ? &rec->rightAddressMin : &rec->leftAddressMin;
			uint32_t *hi = a->right ? &rec->rightAddressMax : &rec->leftAddressMax;
			uint32_t num;
			if (a->link != d.links[i]->id || a->number[0] < '0' || a->number[0] > '9')
				continue;
			num = (uint32_t)strtoul(a->number, NULL, 10);
			if (!*lo || num < *lo)
				*lo = num;
			if (num > *hi)
				*hi = num;
			rec->parity |= num % 2 ? 2 : 1;
		}
	}
	pa_free(&d);
	return rec;
}

/* Up to pageSize link ids from startOffset on; *nextPageOffset is where the next page starts, 0
 * after the last. */
uint64_t *_interop_PointAddressBinary_GetLinkIds(gb_allocator *alloc, uint32_t startOffset, int pageSize,
	int *count, uint32_t *nextPageOffset, GBError *error, char **message)
{
	pa_data d;
	uint64_t *ids = NULL;
	int i;

	*count = 0;
	*nextPageOffset = 0;
	if (!pa_load(&d, alloc, error, message))
		return NULL;
	if (pageSize < 1 || startOffset < 1 || startOffset > (uint32_t)d.nlinks + 1) {
		gb_fail(error, message, GB_InvalidArgument, "PointAddressBinary_GetLinkIds: no link ids at offset %u (page size %d)",
			startOffset, pageSize);
	} else {
		int first = (int)startOffset - 1, n = d.nlinks - first < pageSize ? d.nlinks - first : pageSize;
		if (n && !(ids = gb_alloc(alloc, (size_t)n * sizeof *ids))) {
			gb_fail(error, message, GB_OutOfMemory, "out of memory");
		} else {
			for (i = 0; i < n; i++)
				ids[i] = d.links[first + i]->id;
			*count = n;
			*nextPageOffset = first + n < d.nlinks ? startOffset + (uint32_t)n : 0;
		}
	}
	pa_free(&d);
	return ids;
}

/* The trie node at startOffset: the ids of the links whose number ends there and its children
 * (label, offset of the child node). */
void _interop_PointAddressBinary_GetAddressTrieLevel(gb_allocator *alloc, uint32_t startOffset, int *valueCount,
	int *childCount, uint64_t **values, pa_trie_child **children, GBError *error, char **message)
{
	pa_data d;
	const pa_node *node;
	int i;

	*valueCount = *childCount = 0;
	*values = NULL;
	*children = NULL;
	if (!pa_load(&d, alloc, error, message))
		return;
	if (startOffset < node_offset(&d, 0) || startOffset >= node_offset(&d, d.nnodes)) {
		gb_fail(error, message, GB_InvalidArgument, "PointAddressBinary_GetAddressTrieLevel: no trie node at offset %u",
			startOffset);
		pa_free(&d);
		return;
	}
	node = &d.nodes[startOffset - node_offset(&d, 0)];
	if ((node->nvalues && !(*values = gb_alloc(alloc, (size_t)node->nvalues * sizeof **values)))
		|| (node->nchildren && !(*children = gb_alloc(alloc, (size_t)node->nchildren * sizeof **children)))) {
		gb_fail(error, message, GB_OutOfMemory, "out of memory");
	} else {
		for (i = 0; i < node->nvalues; i++)
			(*values)[i] = node->values[i];
		for (i = 0; i < node->nchildren; i++) {
			(*children)[i].label = node->children[i].label;
			(*children)[i].offset = node_offset(&d, (int)node->children[i].offset);
		}
		*valueCount = node->nvalues;
		*childCount = node->nchildren;
	}
	pa_free(&d);
}

/* Whether the repository's point addresses hold the street number as written (any case). */
int _interop_PointAddressBinary_IsPossibleStreetNumber(gb_allocator *alloc, gb_repos *repos, const char *streetNumber,
	GBError *error, char **message)
{
	gb_table *tables[MAX_TABLES];
	int i, k, n;

	gb_ok(error, message);
	if (!repos || !streetNumber)
		return gb_fail(error, message, GB_InvalidArgument, "PointAddressBinary_IsPossibleStreetNumber: no repository or number");
	n = gb_repos_tables(repos, tables, MAX_TABLES);
	for (i = 0; i < n && i < MAX_TABLES; i++)
		for (k = 0; k < tables[i]->npoint_addresses; k++)
			if (!strcasecmp(tables[i]->point_addresses[k].number, streetNumber))
				return 1;
	return 0;
}
