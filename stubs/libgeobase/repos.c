/*
 * libgeobase stand-in: repositories (RepositoryInterop: MRepos*, IRepos*, Repos*).
 * A simple repository is a folder holding a street table, or a .gbfs file holding one (gbfs.c);
 * a multi repository holds others.
 */
#define _GNU_SOURCE
#include <dirent.h>
#include <errno.h>
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>
#include "geobase.h"

static pthread_mutex_t repos_lock = PTHREAD_MUTEX_INITIALIZER;
static gb_repos *live;			/* every repository not yet freed */
static uint32_t last_id;
static gb_repos *default_repos;		/* holds a reference */
static __thread gb_repos *thread_repos;	/* holds a reference */

static gb_repos *repos_new(int multi, const char *path)
{
	gb_repos *r = calloc(1, sizeof *r);

	if (!r)
		return NULL;
	r->multi = multi;
	r->path = strdup(path ? path : "");
	pthread_mutex_lock(&repos_lock);
	r->id = ++last_id;
	r->next_live = live;
	live = r;
	pthread_mutex_unlock(&repos_lock);
	return r;
}

void gb_repos_addref(gb_repos *r)
{
	if (r)
		__atomic_add_fetch(&r->refs, 1, __ATOMIC_SEQ_CST);
}

void gb_repos_release(gb_repos *r)
{
	gb_repos **p;
	int i;

	if (!r || __atomic_sub_fetch(&r->refs, 1, __ATOMIC_SEQ_CST) > 0)
		return;
	pthread_mutex_lock(&repos_lock);
	for (p = &live; *p; p = &(*p)->next_live)
		if (*p == r) {
			*p = r->next_live;
			break;
		}
	pthread_mutex_unlock(&repos_lock);
	for (i = 0; i < r->nsubs; i++)
		gb_repos_release(r->subs[i]);
	if (r->free_ext)
		r->free_ext(r);
	free(r->subs);
	gb_table_free(r->table);
	free(r->path);
	free(r);
}

static int is_live(gb_repos *r)
{
	gb_repos *p;

	pthread_mutex_lock(&repos_lock);
	for (p = live; p && p != r; p = p->next_live)
		;
	pthread_mutex_unlock(&repos_lock);
	return p != NULL;
}

/* Every exported function taking an IRepository* checks it with this first. */
static int check(gb_repos *r, int want_multi, const char *fn, GBError *error, char **message)
{
	gb_ok(error, message);
	if (!r || !is_live(r))
		return gb_fail(error, message, GB_NoSuchRepository, "%s: no such repository", fn);
	if (want_multi && !r->multi)
		return gb_fail(error, message, GB_InvalidArgument, "%s: not a multi repository", fn);
	return 1;
}

gb_repos *gb_repos_find(uint32_t id)
{
	gb_repos *p;

	pthread_mutex_lock(&repos_lock);
	for (p = live; p && !(p->id == id && !p->multi); p = p->next_live)
		;
	pthread_mutex_unlock(&repos_lock);
	return p;
}

int gb_repos_tables(gb_repos *r, gb_table **out, int max)
{
	int i, n = 0;

	if (!r)
		return 0;
	if (!r->multi) {
		if (!r->table)
			return 0;
		if (max > 0)
			out[0] = r->table;
		return 1;
	}
	for (i = 0; i < r->nsubs; i++)
		n += gb_repos_tables(r->subs[i], out + (n < max ? n : max), n < max ? max - n : 0);
	return n;
}

gb_repos *gb_repos_create(const char *path)
{
	return repos_new(0, path);
}

/* ---- opening folders ---- */

static int is_dir(const char *path)
{
	struct stat st;
	return !stat(path, &st) && S_ISDIR(st.st_mode);
}

static gb_repos *open_simple(const char *folder, GBError *error, char **message)
{
	gb_repos *r;

	gb_ok(error, message);
	if (!is_dir(folder) && !gb_is_gbfs(folder)) {
		gb_fail(error, message, GB_PathNotFound, "repository folder not found: %s", folder);
		return NULL;
	}
	r = repos_new(0, folder);
	if (!r) {
		gb_fail(error, message, GB_OutOfMemory, "out of memory");
		return NULL;
	}
	r->table = gb_table_load(folder, r->id, error, message);
	if (!r->table) {
		r->refs = 1;
		gb_repos_release(r);
		return NULL;
	}
	return r;
}

static int multi_add(gb_repos *m, gb_repos *sub)
{
	if (m->nsubs == m->capsubs) {
		int cap = m->capsubs ? m->capsubs * 2 : 4;
		gb_repos **p = realloc(m->subs, (size_t)cap * sizeof *p);
		if (!p)
			return 0;
		m->subs = p;
		m->capsubs = cap;
	}
	gb_repos_addref(sub);
	m->subs[m->nsubs++] = sub;
	return 1;
}

static int by_name(const struct dirent **a, const struct dirent **b)
{
	return strcmp((*a)->d_name, (*b)->d_name);
}

static int holds_table(const char *folder)
{
	char *table;
	FILE *fp;

	if (asprintf(&table, "%s/" GB_STREET_TABLE_FILE, folder) < 0)
		return 0;
	fp = gb_gbfs_fopen(table);
	free(table);
	if (fp)
		fclose(fp);
	return fp != NULL;
}

/* Adds the simple repository of `folder` to m; 0 on a fault, with error and message set. */
static int add_folder(gb_repos *m, const char *folder, GBError *error, char **message)
{
	gb_repos *sub = open_simple(folder, error, message);

	if (!sub)
		return 0;
	if (!multi_add(m, sub)) {
		sub->refs = 1;
		gb_repos_release(sub);
		return gb_fail(error, message, GB_OutOfMemory, "out of memory");
	}
	return 1;
}

/* The folder itself when it holds a street table, then each sub-folder and .gbfs file that holds
 * one, by name. */
static gb_repos *load_folder(const char *folder, GBError *error, char **message)
{
	struct dirent **names;
	gb_repos *m;
	char *path;
	int i, n, ok;

	gb_ok(error, message);
	if (!is_dir(folder)) {
		gb_fail(error, message, GB_PathNotFound, "repository folder not found: %s", folder);
		return NULL;
	}
	n = scandir(folder, &names, NULL, by_name);
	if (n < 0) {
		gb_fail(error, message, gb_errno_error(errno), "cannot list %s: %s", folder, strerror(errno));
		return NULL;
	}
	m = repos_new(1, folder);
	ok = m != NULL;
	if (ok && holds_table(folder))
		ok = add_folder(m, folder, error, message);
	for (i = 0; i < n; i++) {
		if (ok && names[i]->d_name[0] != '.') {
			if (asprintf(&path, "%s/%s", folder, names[i]->d_name) < 0)
				ok = 0;
			else {
				if ((is_dir(path) || gb_is_gbfs(path)) && holds_table(path))
					ok = add_folder(m, path, error, message);
				free(path);
			}
		}
		free(names[i]);
	}
	free(names);
	if (!ok) {
		if (*error == GB_None)
			gb_fail(error, message, GB_OutOfMemory, "out of memory");
		if (m) {
			m->refs = 1;
			gb_repos_release(m);
		}
		return NULL;
	}
	return m;	/* handed out with no reference, like every new repository */
}

/* ---- exported: construction ---- */

gb_repos *_interop_MReposLoadFolder(const char *path, GBError *error, char **message)
{
	if (!path) {
		gb_fail(error, message, GB_InvalidArgument, "MReposLoadFolder: no path");
		return NULL;
	}
	return load_folder(path, error, message);
}

gb_repos *_interop_MReposConstruct(GBError *error, char **message)
{
	gb_repos *m;

	gb_ok(error, message);
	m = repos_new(1, "");
	if (!m)
		gb_fail(error, message, GB_OutOfMemory, "out of memory");
	return m;
}

/* One repository from one folder or .gbfs file; nbRetry more tries, retryInterval ms apart,
 * while the folder or its table can't be found (a share that is not mounted yet). */
gb_repos *_interop_ReposGetRepositoryDesktop(const char **filenames, int nbFilenames,
	unsigned nbRetry, unsigned retryInterval, GBError *error, char **message)
{
	gb_repos *r;
	unsigned attempt;

	gb_ok(error, message);
	if (nbFilenames != 1 || !filenames || !filenames[0]) {
		gb_fail(error, message, GB_InvalidArgument, "a repository is one folder; %d names given",
			nbFilenames);
		return NULL;
	}
	for (attempt = 0;; attempt++) {
		r = open_simple(filenames[0], error, message);
		if (r || attempt >= nbRetry
			|| (*error != GB_PathNotFound && *error != GB_NoSuchRepository))
			return r;
		free(*message);
		usleep(retryInterval * 1000u);
	}
}

/* ---- exported: reference counts, default and thread-current ---- */

void _interop_IReposAddRef(gb_repos *r, GBError *error, char **message)
{
	if (check(r, 0, "IReposAddRef", error, message))
		gb_repos_addref(r);
}

void _interop_IReposRelease(gb_repos *r, GBError *error, char **message)
{
	if (check(r, 0, "IReposRelease", error, message))
		gb_repos_release(r);
}

int _interop_IReposGetRef(gb_repos *r, GBError *error, char **message)
{
	return check(r, 0, "IReposGetRef", error, message) ? __atomic_load_n(&r->refs, __ATOMIC_SEQ_CST) : 0;
}

void _interop_IReposSetDefault(gb_repos *r, GBError *error, char **message)
{
	gb_repos *old;

	if (r && !check(r, 0, "IReposSetDefault", error, message))
		return;
	gb_ok(error, message);
	gb_repos_addref(r);
	pthread_mutex_lock(&repos_lock);
	old = default_repos;
	default_repos = r;
	pthread_mutex_unlock(&repos_lock);
	gb_repos_release(old);
}

/* When none was set, the default is the map data beside the managed assembly: the net path
 * folder loaded as by MReposLoadFolder (an empty multi repository when it holds none). */
static gb_repos *get_default(GBError *error, char **message)
{
	gb_repos *r, *loaded;

	gb_ok(error, message);
	pthread_mutex_lock(&repos_lock);
	r = default_repos;
	pthread_mutex_unlock(&repos_lock);
	if (r)
		return r;
	loaded = load_folder(gb_net_path(), error, message);
	if (!loaded)
		return NULL;
	gb_repos_addref(loaded);
	pthread_mutex_lock(&repos_lock);
	if (!default_repos) {
		default_repos = loaded;
		loaded = NULL;
	}
	r = default_repos;
	pthread_mutex_unlock(&repos_lock);
	if (loaded)
		gb_repos_release(loaded);	/* another thread set one first */
	return r;
}

gb_repos *_interop_IReposGetDefault(GBError *error, char **message)
{
	return get_default(error, message);
}

void _interop_IReposSetThreadCurrent(gb_repos *r, GBError *error, char **message)
{
	gb_repos *old;

	if (r && !check(r, 0, "IReposSetThreadCurrent", error, message))
		return;
	gb_ok(error, message);
	gb_repos_addref(r);
	old = thread_repos;
	thread_repos = r;
	gb_repos_release(old);
}

gb_repos *_interop_IReposGetThreadCurrentOrNull(GBError *error, char **message)
{
	gb_ok(error, message);
	return thread_repos;
}

gb_repos *_interop_IReposGetThreadCurrent(GBError *error, char **message)
{
	gb_ok(error, message);
	return thread_repos ? thread_repos : get_default(error, message);
}

gb_repos *gb_repos_current(void)
{
	GBError error;
	char *message;
	gb_repos *r = _interop_IReposGetThreadCurrent(&error, &message);

	free(message);
	return r;
}

/* ---- exported: multi repositories ---- */

int _interop_IReposIsMulti(gb_repos *r, GBError *error, char **message)
{
	return check(r, 0, "IReposIsMulti", error, message) ? r->multi : 0;
}

int _interop_MReposGetRepositoryCount(gb_repos *r, GBError *error, char **message)
{
	return check(r, 1, "MReposGetRepositoryCount", error, message) ? r->nsubs : 0;
}

gb_repos *_interop_MReposGetRepository(gb_repos *r, int num, GBError *error, char **message)
{
	if (!check(r, 1, "MReposGetRepository", error, message))
		return NULL;
	if (num < 0 || num >= r->nsubs) {
		gb_fail(error, message, GB_InvalidArgument, "MReposGetRepository: no repository %d of %d",
			num, r->nsubs);
		return NULL;
	}
	return r->subs[num];
}

void _interop_MReposAddRepository(gb_repos *r, gb_repos *sub, GBError *error, char **message)
{
	if (!check(r, 1, "MReposAddRepository", error, message)
		|| !check(sub, 0, "MReposAddRepository", error, message))
		return;
	if (sub == r) {
		gb_fail(error, message, GB_InvalidArgument, "a repository can't hold itself");
		return;
	}
	if (!multi_add(r, sub))
		gb_fail(error, message, GB_OutOfMemory, "out of memory");
}

void _interop_MReposRemoveRepository(gb_repos *r, gb_repos *sub, GBError *error, char **message)
{
	int i;

	if (!check(r, 1, "MReposRemoveRepository", error, message))
		return;
	for (i = 0; i < r->nsubs; i++)
		if (r->subs[i] == sub) {
			memmove(&r->subs[i], &r->subs[i + 1], (size_t)(r->nsubs - i - 1) * sizeof *r->subs);
			r->nsubs--;
			gb_repos_release(sub);
			return;
		}
}

/* ---- exported: identity, files and countries ---- */

uint32_t _interop_ReposGetId(gb_repos *r, GBError *error, char **message)
{
	return check(r, 0, "ReposGetId", error, message) ? r->id : 0;
}

gb_repos *_interop_ReposFindRepository(int id, GBError *error, char **message)
{
	gb_repos *r;

	gb_ok(error, message);
	r = gb_repos_find((uint32_t)id);
	if (!r)
		gb_fail(error, message, GB_NoSuchRepository, "no repository with id %d is open", id);
	return r;
}

const char *_interop_ReposGetFilename(gb_repos *r, GBError *error, char **message)
{
	return check(r, 0, "ReposGetFilename", error, message) ? r->path : NULL;
}

int _interop_IReposGetDatasetHashCode(gb_repos *r, GBError *error, char **message)
{
	uint32_t hash = 0;
	int i;

	if (!check(r, 0, "IReposGetDatasetHashCode", error, message))
		return 0;
	if (!r->multi)
		return r->table ? (int)r->table->hash : 0;
	/* Independent of the order the repositories were added in. */
	for (i = 0; i < r->nsubs; i++)
		hash += (uint32_t)_interop_IReposGetDatasetHashCode(r->subs[i], error, message);
	return (int)hash;
}

/* The repository whose folder holds `filename` (r itself, or the first nested one), or NULL. */
static gb_repos *holder(gb_repos *r, const char *filename)
{
	gb_repos *found = NULL;
	char *path;
	FILE *fp;
	int i;

	if (!r->multi) {
		if (asprintf(&path, "%s/%s", r->path, filename) < 0)
			return NULL;
		fp = gb_gbfs_fopen(path);
		if (fp && !is_dir(path))
			found = r;
		if (fp)
			fclose(fp);
		free(path);
		return found;
	}
	for (i = 0; i < r->nsubs && !found; i++)
		found = holder(r->subs[i], filename);
	return found;
}

int _interop_ReposFileExists(gb_repos *r, const char *filename, GBError *error, char **message)
{
	return check(r, 0, "ReposFileExists", error, message) && filename && holder(r, filename);
}

int _interop_ReposHasFile(gb_repos *r, const char *filename, GBError *error, char **message)
{
	return _interop_ReposFileExists(r, filename, error, message);
}

gb_file *_interop_ReposGetFileReader(gb_repos *r, const char *filename, GBError *error, char **message)
{
	gb_repos *h;
	gb_file *f;
	char *path;

	if (!check(r, 0, "ReposGetFileReader", error, message))
		return NULL;
	if (!filename || !*filename) {
		gb_fail(error, message, GB_InvalidFileName, "ReposGetFileReader: no file name");
		return NULL;
	}
	h = holder(r, filename);
	if (!h) {
		gb_fail(error, message, GB_FileNotFound, "%s: no file %s in the repository", r->path, filename);
		return NULL;
	}
	if (asprintf(&path, "%s/%s", h->path, filename) < 0) {
		gb_fail(error, message, GB_OutOfMemory, "out of memory");
		return NULL;
	}
	f = gb_file_open(path, error, message);
	free(path);
	return f;
}

void _interop_ReposFreeFileReader(gb_repos *r, gb_file *file, GBError *error, char **message)
{
	gb_ok(error, message);
	gb_file_close(file);
}

/* The countries the repository's links lie in, in table order: the countryId-th one, or 0
 * (Country.Unknown) past the last. */
int _interop_ReposGetCountryById(gb_repos *r, int countryId, GBError *error, char **message)
{
	gb_table *tables[256];
	int seen[1024], nseen = 0, nt, i, k, j;

	if (!check(r, 0, "ReposGetCountryById", error, message))
		return 0;
	nt = gb_repos_tables(r, tables, 256);
	for (i = 0; i < nt && i < 256; i++)
		for (k = 0; k < tables[i]->nlinks; k++) {
			int code = tables[i]->countries[tables[i]->links[k].country].code;
			for (j = 0; j < nseen && seen[j] != code; j++)
				;
			if (j == nseen && nseen < 1024) {
				if (nseen == countryId)
					return code;
				seen[nseen++] = code;
			}
		}
	return 0;
}
