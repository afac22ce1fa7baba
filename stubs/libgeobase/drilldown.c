/* Stand-in for the native GeoBase library's street-name lookup that the drill-down and
 * autocomplete street data (StreetData.LoadBaseNames) use. */
#include <string.h>
#include "geobase.h"

/* The names of street fi (a link) into names (gb_names), in order; the other slots stay empty.
 * As in the street records (query.c), a name is its own base name. */
void _interop_GetStreetBasenames(gb_feature_info fi, gb_names *names, GBError *error, char **message)
{
	gb_repos *r = gb_repos_find(fi.file);
	const gb_link *l = r && r->table ? gb_table_link_by_id(r->table, fi.offset) : NULL;
	int i;

	gb_ok(error, message);
	if (!l) {
		gb_fail(error, message, GB_InvalidArgument, "no street %u in repository %u", fi.offset, fi.file);
		return;
	}
	for (i = 0; i < 8; i++) {
		names->name[i] = i < l->nnames ? l->names[i] : NULL;
		names->start[i] = 0;
		names->len[i] = i < l->nnames ? (int)strlen(l->names[i]) : 0;
	}
}
