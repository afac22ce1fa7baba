/*
 * libgeobase stand-in: the user-table database (GBDBInterop: gbdb_*) and transactional
 * repositories (TransactionalInterop: GBTx*, TransactionalRepository_Set*Query).
 *
 * The gbdb_* functions are the sqlite3 API under another name, so each one hands on to SQLite.
 * Every connection this file opens also gets the spatial index module the managed Table class
 * creates its R-tree indexes with (Table.CreateRTreeIndex):
 *
 *     CREATE VIRTUAL TABLE <index> USING rtree(<table>, <key column>, <column>, ...)
 *
 * It indexes columns of another table, which SQLite's own rtree module can't, so it replaces
 * it on these connections. The index is a read-only view of <table>: its columns are the key
 * and the named columns, and a query on it selects the rows of <table> that meet the
 * constraints on those columns (=, <, <=, >, >=), through a statement with bound values.
 */
#define _GNU_SOURCE
#include <sqlite3.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include "geobase.h"

/* ------------------------------------------------------------------------------------------
 * The spatial index module
 * ---------------------------------------------------------------------------------------- */
typedef struct {
	sqlite3_vtab base;
	sqlite3 *db;
	char *table;		/* the indexed table */
	char **columns;		/* columns[0] is the key */
	int ncolumns;
} rt_vtab;

typedef struct {
	sqlite3_vtab_cursor base;
	sqlite3_stmt *stmt;
	int eof;
} rt_cursor;

static int is_identifier(const char *s)
{
	if (!*s)
		return 0;
	for (; *s; s++)
		if (!(*s == '_' || (*s >= 'a' && *s <= 'z') || (*s >= 'A' && *s <= 'Z') || (*s >= '0' && *s <= '9')))
			return 0;
	return 1;
}

static void rt_free(rt_vtab *v)
{
	int i;

	if (!v)
		return;
	for (i = 0; i < v->ncolumns; i++)
		free(v->columns[i]);
	free(v->columns);
	free(v->table);
	sqlite3_free(v);
}

/* The SELECT of the key and every indexed column from the table, with `where` (may be ""). */
static char *rt_select(rt_vtab *v, const char *where)
{
	char *sql = sqlite3_mprintf("SELECT \"%w\"", v->columns[0]);
	int i;

	for (i = 1; sql && i < v->ncolumns; i++) {
		char *next = sqlite3_mprintf("%s, \"%w\"", sql, v->columns[i]);
		sqlite3_free(sql);
		sql = next;
	}
	if (sql) {
		char *next = sqlite3_mprintf("%s FROM \"%w\"%s%s", sql, v->table, *where ? " WHERE " : "", where);
		sqlite3_free(sql);
		sql = next;
	}
	return sql;
}

static int rt_connect(sqlite3 *db, void *aux, int argc, const char *const *argv,
	sqlite3_vtab **out, char **err)
{
	rt_vtab *v;
	char *schema, *sql;
	sqlite3_stmt *check = NULL;
	int i, rc;

	(void)aux;
	/* argv: module, database, index name, then the arguments. */
	if (argc < 6) {
		*err = sqlite3_mprintf("rtree: wants (table, key column, column, ...)");
		return SQLITE_ERROR;
	}
	for (i = 3; i < argc; i++)
		if (!is_identifier(argv[i])) {
			*err = sqlite3_mprintf("rtree: not a plain name: %s", argv[i]);
			return SQLITE_ERROR;
		}
	v = sqlite3_malloc(sizeof *v);
	if (!v)
		return SQLITE_NOMEM;
	memset(v, 0, sizeof *v);
	v->db = db;
	v->table = strdup(argv[3]);
	v->ncolumns = argc - 4;
	v->columns = calloc((size_t)v->ncolumns, sizeof *v->columns);
	if (!v->table || !v->columns) {
		rt_free(v);
		return SQLITE_NOMEM;
	}
	for (i = 0; i < v->ncolumns; i++)
		if (!(v->columns[i] = strdup(argv[4 + i]))) {
			rt_free(v);
			return SQLITE_NOMEM;
		}
	/* The table must hold every column. */
	sql = rt_select(v, "");
	rc = sql ? sqlite3_prepare_v2(db, sql, -1, &check, NULL) : SQLITE_NOMEM;
	sqlite3_free(sql);
	sqlite3_finalize(check);
	if (rc != SQLITE_OK) {
		*err = sqlite3_mprintf("rtree: %s", sqlite3_errmsg(db));
		rt_free(v);
		return SQLITE_ERROR;
	}
	schema = sqlite3_mprintf("CREATE TABLE x(\"%w\" INTEGER", v->columns[0]);
	for (i = 1; schema && i < v->ncolumns; i++) {
		char *next = sqlite3_mprintf("%s, \"%w\"", schema, v->columns[i]);
		sqlite3_free(schema);
		schema = next;
	}
	if (schema) {
		char *next = sqlite3_mprintf("%s)", schema);
		sqlite3_free(schema);
		schema = next;
	}
	rc = schema ? sqlite3_declare_vtab(db, schema) : SQLITE_NOMEM;
	sqlite3_free(schema);
	if (rc != SQLITE_OK) {
		rt_free(v);
		return rc;
	}
	*out = &v->base;
	return SQLITE_OK;
}

static int rt_disconnect(sqlite3_vtab *vtab)
{
	rt_free((rt_vtab *)vtab);
	return SQLITE_OK;
}

static const char *rt_op(unsigned char op)
{
	switch (op) {
	case SQLITE_INDEX_CONSTRAINT_EQ: return "=";
	case SQLITE_INDEX_CONSTRAINT_GT: return ">";
	case SQLITE_INDEX_CONSTRAINT_LE: return "<=";
	case SQLITE_INDEX_CONSTRAINT_LT: return "<";
	case SQLITE_INDEX_CONSTRAINT_GE: return ">=";
	default: return NULL;
	}
}

/* The constraints it can use become the WHERE clause (idxStr), their values its arguments. */
static int rt_best_index(sqlite3_vtab *vtab, sqlite3_index_info *info)
{
	rt_vtab *v = (rt_vtab *)vtab;
	char *where = sqlite3_mprintf("");
	int i, n = 0;

	for (i = 0; where && i < info->nConstraint; i++) {
		const struct sqlite3_index_constraint *c = &info->aConstraint[i];
		const char *op = rt_op(c->op);
		char *next;

		if (!c->usable || !op || c->iColumn < 0 || c->iColumn >= v->ncolumns)
			continue;
		next = sqlite3_mprintf("%s%s\"%w\" %s ?", where, n ? " AND " : "", v->columns[c->iColumn], op);
		sqlite3_free(where);
		where = next;
		info->aConstraintUsage[i].argvIndex = ++n;
	}
	if (!where)
		return SQLITE_NOMEM;
	info->idxStr = where;
	info->needToFreeIdxStr = 1;
	info->idxNum = n;
	/* Fewer rows are expected the more constraints narrow them. */
	info->estimatedCost = 1000000.0 / (1 + n * n * 100);
	info->estimatedRows = 1000000 / (1 + n * n * 100);
	return SQLITE_OK;
}

static int rt_open(sqlite3_vtab *vtab, sqlite3_vtab_cursor **out)
{
	rt_cursor *c = sqlite3_malloc(sizeof *c);

	(void)vtab;
	if (!c)
		return SQLITE_NOMEM;
	memset(c, 0, sizeof *c);
	c->eof = 1;
	*out = &c->base;
	return SQLITE_OK;
}

static int rt_close(sqlite3_vtab_cursor *cur)
{
	rt_cursor *c = (rt_cursor *)cur;

	sqlite3_finalize(c->stmt);
	sqlite3_free(c);
	return SQLITE_OK;
}

static int rt_step(rt_cursor *c)
{
	int rc = sqlite3_step(c->stmt);

	c->eof = rc != SQLITE_ROW;
	if (rc == SQLITE_ROW || rc == SQLITE_DONE)
		return SQLITE_OK;
	return rc;
}

static int rt_filter(sqlite3_vtab_cursor *cur, int idxNum, const char *idxStr, int argc, sqlite3_value **argv)
{
	rt_cursor *c = (rt_cursor *)cur;
	rt_vtab *v = (rt_vtab *)cur->pVtab;
	char *sql;
	int i, rc;

	(void)idxNum;
	sqlite3_finalize(c->stmt);
	c->stmt = NULL;
	sql = rt_select(v, idxStr ? idxStr : "");
	if (!sql)
		return SQLITE_NOMEM;
	rc = sqlite3_prepare_v2(v->db, sql, -1, &c->stmt, NULL);
	sqlite3_free(sql);
	if (rc != SQLITE_OK) {
		sqlite3_free(v->base.zErrMsg);
		v->base.zErrMsg = sqlite3_mprintf("rtree: %s", sqlite3_errmsg(v->db));
		return rc;
	}
	for (i = 0; i < argc; i++)
		if ((rc = sqlite3_bind_value(c->stmt, i + 1, argv[i])) != SQLITE_OK)
			return rc;
	return rt_step(c);
}

static int rt_next(sqlite3_vtab_cursor *cur)
{
	return rt_step((rt_cursor *)cur);
}

static int rt_eof(sqlite3_vtab_cursor *cur)
{
	return ((rt_cursor *)cur)->eof;
}

static int rt_column(sqlite3_vtab_cursor *cur, sqlite3_context *ctx, int i)
{
	sqlite3_result_value(ctx, sqlite3_column_value(((rt_cursor *)cur)->stmt, i));
	return SQLITE_OK;
}

static int rt_rowid(sqlite3_vtab_cursor *cur, sqlite3_int64 *rowid)
{
	*rowid = sqlite3_column_int64(((rt_cursor *)cur)->stmt, 0);
	return SQLITE_OK;
}

static sqlite3_module rt_module = {
	.iVersion = 1,
	.xCreate = rt_connect,
	.xConnect = rt_connect,
	.xBestIndex = rt_best_index,
	.xDisconnect = rt_disconnect,
	.xDestroy = rt_disconnect,
	.xOpen = rt_open,
	.xClose = rt_close,
	.xFilter = rt_filter,
	.xNext = rt_next,
	.xEof = rt_eof,
	.xColumn = rt_column,
	.xRowid = rt_rowid,
};

/* Opens a connection with the index module; SQLite's result code. */
static int db_open(const char *filename, sqlite3 **db, int flags, const char *vfs)
{
	int rc = sqlite3_open_v2(filename, db, flags, vfs);

	if (rc == SQLITE_OK)
		rc = sqlite3_create_module(*db, "rtree", &rt_module, NULL);
	return rc;
}

/* ------------------------------------------------------------------------------------------
 * gbdb_*: the sqlite3 API
 * ---------------------------------------------------------------------------------------- */
int _interop_gbdb_open_v2(const char *filename, sqlite3 **db, int flags, const char *vfs,
	GBError *error, char **message)
{
	gb_ok(error, message);
	return db_open(filename, db, flags, vfs);
}

int _interop_gbdb_exec(sqlite3 *db, const char *sql, int (*callback)(void *, int, char **, char **),
	void *arg, char **err, GBError *error, char **message)
{
	gb_ok(error, message);
	return sqlite3_exec(db, sql, callback, arg, err);
}

int _interop_gbdb_prepare(sqlite3 *db, const char *sql, int nbyte, sqlite3_stmt **stmt,
	const char **tail, GBError *error, char **message)
{
	gb_ok(error, message);
	return sqlite3_prepare_v2(db, sql, nbyte, stmt, tail);
}

int _interop_gbdb_bind_int(sqlite3_stmt *s, int col, int val, GBError *error, char **message)
{
	gb_ok(error, message);
	return sqlite3_bind_int(s, col, val);
}

int _interop_gbdb_bind_int64(sqlite3_stmt *s, int col, sqlite3_int64 val, GBError *error, char **message)
{
	gb_ok(error, message);
	return sqlite3_bind_int64(s, col, val);
}

int _interop_gbdb_bind_double(sqlite3_stmt *s, int col, double val, GBError *error, char **message)
{
	gb_ok(error, message);
	return sqlite3_bind_double(s, col, val);
}

int _interop_gbdb_bind_blob(sqlite3_stmt *s, int col, const void *data, int len, void (*destructor)(void *),
	GBError *error, char **message)
{
	gb_ok(error, message);
	return sqlite3_bind_blob(s, col, data, len, destructor);
}

int _interop_gbdb_bind_text(sqlite3_stmt *s, int col, const char *text, int n, GBError *error, char **message)
{
	gb_ok(error, message);
	return sqlite3_bind_text(s, col, text, n, SQLITE_TRANSIENT);
}

int _interop_gbdb_bind_null(sqlite3_stmt *s, int col, GBError *error, char **message)
{
	gb_ok(error, message);
	return sqlite3_bind_null(s, col);
}

/* The binds_* functions bind by parameter name ("@name"); an unknown name is SQLITE_RANGE. */
int _interop_gbdb_binds_blob(sqlite3_stmt *s, const char *name, const void *data, int len,
	void (*destructor)(void *), GBError *error, char **message)
{
	gb_ok(error, message);
	return sqlite3_bind_blob(s, sqlite3_bind_parameter_index(s, name), data, len, destructor);
}

int _interop_gbdb_binds_int(sqlite3_stmt *s, const char *name, int val, GBError *error, char **message)
{
	gb_ok(error, message);
	return sqlite3_bind_int(s, sqlite3_bind_parameter_index(s, name), val);
}

int _interop_gbdb_binds_int64(sqlite3_stmt *s, const char *name, sqlite3_int64 val, GBError *error, char **message)
{
	gb_ok(error, message);
	return sqlite3_bind_int64(s, sqlite3_bind_parameter_index(s, name), val);
}

int _interop_gbdb_binds_double(sqlite3_stmt *s, const char *name, double val, GBError *error, char **message)
{
	gb_ok(error, message);
	return sqlite3_bind_double(s, sqlite3_bind_parameter_index(s, name), val);
}

int _interop_gbdb_binds_text(sqlite3_stmt *s, const char *name, const char *text, int n,
	GBError *error, char **message)
{
	gb_ok(error, message);
	return sqlite3_bind_text(s, sqlite3_bind_parameter_index(s, name), text, n, SQLITE_TRANSIENT);
}

int _interop_gbdb_binds_null(sqlite3_stmt *s, const char *name, GBError *error, char **message)
{
	gb_ok(error, message);
	return sqlite3_bind_null(s, sqlite3_bind_parameter_index(s, name));
}

int _interop_gbdb_step(sqlite3_stmt *s, GBError *error, char **message)
{
	gb_ok(error, message);
	return sqlite3_step(s);
}

int _interop_gbdb_reset(sqlite3_stmt *s, GBError *error, char **message)
{
	gb_ok(error, message);
	return sqlite3_reset(s);
}

const char *_interop_gbdb_errmsg(sqlite3 *db, GBError *error, char **message)
{
	gb_ok(error, message);
	return sqlite3_errmsg(db);
}

int _interop_gbdb_finalize(sqlite3_stmt *s, GBError *error, char **message)
{
	gb_ok(error, message);
	return sqlite3_finalize(s);
}

int _interop_gbdb_column_count(sqlite3_stmt *s, GBError *error, char **message)
{
	gb_ok(error, message);
	return sqlite3_column_count(s);
}

int _interop_gbdb_column_bytes(sqlite3_stmt *s, int col, GBError *error, char **message)
{
	gb_ok(error, message);
	return sqlite3_column_bytes(s, col);
}

const void *_interop_gbdb_column_blob(sqlite3_stmt *s, int col, GBError *error, char **message)
{
	gb_ok(error, message);
	return sqlite3_column_blob(s, col);
}

const char *_interop_gbdb_column_name(sqlite3_stmt *s, int col, GBError *error, char **message)
{
	gb_ok(error, message);
	return sqlite3_column_name(s, col);
}

int _interop_gbdb_column_type(sqlite3_stmt *s, int col, GBError *error, char **message)
{
	gb_ok(error, message);
	return sqlite3_column_type(s, col);
}

int _interop_gbdb_column_int(sqlite3_stmt *s, int col, GBError *error, char **message)
{
	gb_ok(error, message);
	return sqlite3_column_int(s, col);
}

void _interop_gbdb_column_int64(sqlite3_stmt *s, int col, sqlite3_int64 *val, GBError *error, char **message)
{
	gb_ok(error, message);
	*val = sqlite3_column_int64(s, col);
}

void _interop_gbdb_column_double(sqlite3_stmt *s, int col, double *val, GBError *error, char **message)
{
	gb_ok(error, message);
	*val = sqlite3_column_double(s, col);
}

/* The text as a gb_string id: in the stand-in a gb_string id is the UTF-8 text itself. */
const unsigned char *_interop_gbdb_column_text(sqlite3_stmt *s, int col, GBError *error, char **message)
{
	gb_ok(error, message);
	return sqlite3_column_text(s, col);
}

int _interop_gbdb_close(sqlite3 *db, GBError *error, char **message)
{
	gb_ok(error, message);
	return sqlite3_close(db);
}

void _interop_gbdb_last_insert_rowid(sqlite3 *db, sqlite3_int64 *rowid, GBError *error, char **message)
{
	gb_ok(error, message);
	*rowid = sqlite3_last_insert_rowid(db);
}

int _interop_gbdb_total_changes(sqlite3 *db, GBError *error, char **message)
{
	gb_ok(error, message);
	return sqlite3_total_changes(db);
}

/* ------------------------------------------------------------------------------------------
 * Transactional repositories: a repository (gb_repos, no street table) over one database file.
 * The managed TransactionalRepository registers two callbacks that answer feature queries on
 * its tables (a rectangle, a nearest point); they are kept with the repository.
 * ---------------------------------------------------------------------------------------- */
typedef struct {
	sqlite3 *db;
	void *rectangle_query;	/* QueryRectangleDelegate */
	void *nearest_query;	/* QueryNearestDelegate */
} gb_tx;

static void tx_free(gb_repos *r)
{
	gb_tx *tx = r->ext;

	if (tx) {
		sqlite3_close_v2(tx->db);
		free(tx);
	}
	r->ext = NULL;
}

static gb_repos *tx_open(const char *filename, int flags, GBError *error, char **message)
{
	gb_repos *r;
	gb_tx *tx;
	sqlite3 *db = NULL;
	char *in_repos = NULL;
	const char *bang;
	int rc;

	gb_ok(error, message);
	if (!filename || !*filename) {
		gb_fail(error, message, GB_InvalidFileName, "GBTx: no file name");
		return NULL;
	}
	bang = strrchr(filename, '!');
	/* "<repository>!<file>" names a file of a repository: here, a file in its folder. */
	if (bang && asprintf(&in_repos, "%.*s/%s", (int)(bang - filename), filename, bang + 1) < 0)
		in_repos = NULL;
	rc = db_open(in_repos ? in_repos : filename, &db, flags, NULL);
	free(in_repos);
	if (rc != SQLITE_OK) {
		gb_fail(error, message, rc == SQLITE_CANTOPEN ? GB_CouldNotOpenFile : GB_CorruptData,
			"%s: %s", filename, db ? sqlite3_errmsg(db) : sqlite3_errstr(rc));
		sqlite3_close_v2(db);
		return NULL;
	}
	tx = calloc(1, sizeof *tx);
	r = tx ? gb_repos_create(filename) : NULL;
	if (!r) {
		free(tx);
		sqlite3_close_v2(db);
		gb_fail(error, message, GB_OutOfMemory, "out of memory");
		return NULL;
	}
	tx->db = db;
	r->ext = tx;
	r->free_ext = tx_free;
	return r;
}

/* The transactional database of a repository, or NULL (with a fault) when it has none. */
static gb_tx *tx_of(gb_repos *r, const char *fn, GBError *error, char **message)
{
	gb_ok(error, message);
	if (!r || r->free_ext != tx_free || !r->ext) {
		gb_fail(error, message, GB_NoSuchRepository, "%s: not a transactional repository", fn);
		return NULL;
	}
	return r->ext;
}

gb_repos *_interop_GBTxOpenOrCreate(const char *filename, GBError *error, char **message)
{
	return tx_open(filename, SQLITE_OPEN_READWRITE | SQLITE_OPEN_CREATE, error, message);
}

gb_repos *_interop_GBTxOpenReadOnly(const char *filename, GBError *error, char **message)
{
	return tx_open(filename, SQLITE_OPEN_READONLY, error, message);
}

sqlite3 *_interop_GBTxGetDBHandle(gb_repos *r, GBError *error, char **message)
{
	gb_tx *tx = tx_of(r, "GBTxGetDBHandle", error, message);
	return tx ? tx->db : NULL;
}

void _interop_TransactionalRepository_SetRectangleQuery(gb_repos *r, void *callback, GBError *error, char **message)
{
	gb_tx *tx = tx_of(r, "TransactionalRepository_SetRectangleQuery", error, message);
	if (tx)
		tx->rectangle_query = callback;
}

void _interop_TransactionalRepository_SetNearestQuery(gb_repos *r, void *callback, GBError *error, char **message)
{
	gb_tx *tx = tx_of(r, "TransactionalRepository_SetNearestQuery", error, message);
	if (tx)
		tx->nearest_query = callback;
}
