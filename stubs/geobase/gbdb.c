/* Stand-in for the GeoBase native engine (libgeobase.so): the gbdb database calls, handed on to
 * SQLite. A file name "container.gbfs!inner.gbd" opens the inner file of a container: its bytes
 * are copied to a temporary file, which is opened and unlinked at once. Transactional repository
 * files (GBTx) are SQLite databases too; their handle is the database handle. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>
#include <sqlite3.h>
#include "geobase.h"

/* Copies length bytes at offset of path into a new temporary file; returns its name or NULL. */
static char *extract(const char *path, i64 offset, i64 length)
{
    char *tmp = strdup("/tmp/gbdb-XXXXXX");
    int fd = mkstemp(tmp);
    FILE *in = fopen(path, "rb");
    int ok = fd >= 0 && in != NULL && fseeko(in, offset, SEEK_SET) == 0;
    char buffer[65536];
    while (ok && length > 0)
    {
        size_t n = fread(buffer, 1, length < (i64)sizeof buffer ? (size_t)length : sizeof buffer, in);
        ok = n > 0 && write(fd, buffer, n) == (ssize_t)n;
        length -= n;
    }
    if (in != NULL)
        fclose(in);
    if (fd >= 0)
        close(fd);
    if (!ok)
    {
        unlink(tmp);
        free(tmp);
        return NULL;
    }
    return tmp;
}

EXPORT i32 _interop_gbdb_open_v2(P filename, P handle, i32 flags, P Zero, E)
{
    OK;
    const char *name = filename;
    if (strchr(name, '!') == NULL)
        return sqlite3_open_v2(name, (sqlite3 **)handle, flags, NULL);
    char path[4096];
    i64 offset, length;
    int found = gb_find_inner(name, path, sizeof path, &offset, &length, err, msg);
    if (found == 0)
        gb_fail(err, msg, "No file '%s' in container '%s'", strchr(name, '!') + 1, path);
    if (found != 1)
        return SQLITE_CANTOPEN;
    char *tmp = extract(path, offset, length);
    if (tmp == NULL)
    {
        gb_fail(err, msg, "Cannot extract '%s'", name);
        return SQLITE_CANTOPEN;
    }
    i32 result = sqlite3_open_v2(tmp, (sqlite3 **)handle, flags, NULL);
    unlink(tmp);
    free(tmp);
    return result;
}

EXPORT i32 _interop_gbdb_close(P db, E) { OK; return sqlite3_close(db); }
EXPORT P _interop_gbdb_errmsg(P db, E) { OK; return (P)sqlite3_errmsg(db); }
EXPORT i32 _interop_gbdb_total_changes(P db, E) { OK; return sqlite3_total_changes(db); }
EXPORT void _interop_gbdb_last_insert_rowid(P db, P rowid, E) { OK; *(i64 *)rowid = sqlite3_last_insert_rowid(db); }

EXPORT i32 _interop_gbdb_exec(P handle, P sql, i32 res, P unused, P err_, E)
{
    OK;
    return sqlite3_exec(handle, sql, NULL, NULL, (char **)err_);
}

EXPORT i32 _interop_gbdb_prepare(P db, P sql, i32 nByte, P stmt, P NotNeeded, E)
{
    OK;
    return sqlite3_prepare_v2(db, sql, nByte, (sqlite3_stmt **)stmt, (const char **)NotNeeded);
}

EXPORT i32 _interop_gbdb_step(P stmt, E) { OK; return sqlite3_step(stmt); }
EXPORT i32 _interop_gbdb_reset(P stmt, E) { OK; return sqlite3_reset(stmt); }
EXPORT i32 _interop_gbdb_finalize(P stmt, E) { OK; return sqlite3_finalize(stmt); }

EXPORT i32 _interop_gbdb_bind_int(P stmt, i32 col, i32 val, E) { OK; return sqlite3_bind_int(stmt, col, val); }
EXPORT i32 _interop_gbdb_bind_int64(P stmt, i32 col, i64 val, E) { OK; return sqlite3_bind_int64(stmt, col, val); }
EXPORT i32 _interop_gbdb_bind_double(P stmt, i32 col, f64 val, E) { OK; return sqlite3_bind_double(stmt, col, val); }
EXPORT i32 _interop_gbdb_bind_null(P stmt, i32 col, E) { OK; return sqlite3_bind_null(stmt, col); }

/* The managed buffers are gone after the call, so values are always copied (SQLITE_TRANSIENT). */
EXPORT i32 _interop_gbdb_bind_blob(P stmt, i32 col, P data, i32 len, P minus_1, E)
{
    OK;
    return sqlite3_bind_blob(stmt, col, data, len, SQLITE_TRANSIENT);
}

EXPORT i32 _interop_gbdb_bind_text(P stmt, i32 col, P utf8val, i32 n, E)
{
    OK;
    return sqlite3_bind_text(stmt, col, utf8val, n, SQLITE_TRANSIENT);
}

/* Index of a named parameter, written with or without its ':', '@' or '$' prefix. */
static int named(P stmt, const char *name)
{
    int index = sqlite3_bind_parameter_index(stmt, name);
    char prefixed[256];
    for (const char *p = ":@$"; index == 0 && *p != 0; p++)
    {
        snprintf(prefixed, sizeof prefixed, "%c%s", *p, name);
        index = sqlite3_bind_parameter_index(stmt, prefixed);
    }
    return index;
}

EXPORT i32 _interop_gbdb_binds_int(P stmt, P colname, i32 val, E)
{
    return _interop_gbdb_bind_int(stmt, named(stmt, colname), val, err, msg);
}

EXPORT i32 _interop_gbdb_binds_int64(P stmt, P colname, i64 val, E)
{
    return _interop_gbdb_bind_int64(stmt, named(stmt, colname), val, err, msg);
}

EXPORT i32 _interop_gbdb_binds_double(P stmt, P colname, f64 val, E)
{
    return _interop_gbdb_bind_double(stmt, named(stmt, colname), val, err, msg);
}

EXPORT i32 _interop_gbdb_binds_null(P stmt, P colname, E)
{
    return _interop_gbdb_bind_null(stmt, named(stmt, colname), err, msg);
}

EXPORT i32 _interop_gbdb_binds_blob(P stmt, P colname, P data, i32 len, P minus_1, E)
{
    return _interop_gbdb_bind_blob(stmt, named(stmt, colname), data, len, minus_1, err, msg);
}

EXPORT i32 _interop_gbdb_binds_text(P stmt, P colname, P utf8val, i32 n, E)
{
    return _interop_gbdb_bind_text(stmt, named(stmt, colname), utf8val, n, err, msg);
}

EXPORT i32 _interop_gbdb_column_count(P stmt, E) { OK; return sqlite3_column_count(stmt); }
EXPORT i32 _interop_gbdb_column_type(P stmt, i32 iCol, E) { OK; return sqlite3_column_type(stmt, iCol); }
EXPORT P _interop_gbdb_column_name(P stmt, i32 col, E) { OK; return (P)sqlite3_column_name(stmt, col); }
EXPORT i32 _interop_gbdb_column_int(P stmt, i32 col, E) { OK; return sqlite3_column_int(stmt, col); }
EXPORT P _interop_gbdb_column_text(P stmt, i32 col, E) { OK; return (P)sqlite3_column_text(stmt, col); }
EXPORT P _interop_gbdb_column_blob(P stmt, i32 col, E) { OK; return (P)sqlite3_column_blob(stmt, col); }
EXPORT i32 _interop_gbdb_column_bytes(P stmt, i32 col, E) { OK; return sqlite3_column_bytes(stmt, col); }

EXPORT void _interop_gbdb_column_int64(P stmt, i32 col, P val, E)
{
    OK;
    *(i64 *)val = sqlite3_column_int64(stmt, col);
}

EXPORT void _interop_gbdb_column_double(P stmt, i32 col, P value, E)
{
    OK;
    *(f64 *)value = sqlite3_column_double(stmt, col);
}

/* Traffic speed profiles are not in the stand-in's data. */
EXPORT i32 _interop_gbdb_column_traffic(P stmt, i32 col, u8 time, u8 timeTwo, E) { OK; return 0; }

static P open_gbtx(const char *filename, int flags, E)
{
    OK;
    sqlite3 *db = NULL;
    if (sqlite3_open_v2(filename, &db, flags, NULL) != SQLITE_OK)
    {
        gb_fail(err, msg, "Cannot open transactional repository '%s': %s", filename, sqlite3_errmsg(db));
        sqlite3_close(db);
        return NULL;
    }
    return db;
}

EXPORT P _interop_GBTxOpenOrCreate(P filename, E)
{
    return open_gbtx(filename, SQLITE_OPEN_READWRITE | SQLITE_OPEN_CREATE, err, msg);
}

EXPORT P _interop_GBTxOpenReadOnly(P filename, E)
{
    return open_gbtx(filename, SQLITE_OPEN_READONLY, err, msg);
}

EXPORT P _interop_GBTxGetDBHandle(P gbtx, E) { OK; return gbtx; }
