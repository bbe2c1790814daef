/* Stand-in for the GeoBase native engine (libgeobase.so): .gbfs data containers and the
 * repositories opened on them.
 * Container layout: a 24-byte header whose int32 at offset 20 is the entry count; that many
 * 80-byte directory entries {int64 offset, int64 length, 64-byte NUL-terminated inner file name};
 * the entries' bytes; a 16-byte MD5 trailer (checked by SimpleRepository.Validate, not here). */
#define _GNU_SOURCE
#include <dirent.h>
#include <errno.h>
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include "geobase.h"

typedef struct { i64 offset, length; char name[64]; } Entry;

typedef struct Repo
{
    char *path;
    u32 id;
    i32 refs, count, multi, nsubs;
    Entry *entries;
    struct Repo **subs;
} Repo;

typedef struct { FILE *file; i64 base, length, pos; } GbfsFile;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static Repo **repos;
static int nrepos;
static Repo *default_repo;
static __thread Repo *current_repo;

/* Reads the directory of a container; -1 with the failure set if it cannot be read. */
static int read_directory(const char *path, i32 *count, Entry **entries, E)
{
    FILE *f = fopen(path, "rb");
    if (f == NULL)
    {
        gb_fail(err, msg, "Cannot open container '%s': %s", path, strerror(errno));
        return -1;
    }
    unsigned char header[24];
    struct stat st;
    fstat(fileno(f), &st);
    i32 n = -1;
    if (fread(header, 1, 24, f) == 24)
        memcpy(&n, header + 20, 4);
    if (n < 0 || 24 + 80 * (i64)n + 16 > st.st_size)
    {
        fclose(f);
        gb_fail(err, msg, "'%s' is not a GeoBase container", path);
        return -1;
    }
    Entry *e = calloc(n > 0 ? n : 1, sizeof(Entry));
    int ok = 1;
    for (i32 i = 0; i < n && ok; i++)
    {
        unsigned char raw[80];
        ok = fread(raw, 1, 80, f) == 80;
        memcpy(&e[i].offset, raw, 8);
        memcpy(&e[i].length, raw + 8, 8);
        memcpy(e[i].name, raw + 16, 63);
        ok = ok && e[i].offset >= 0 && e[i].length >= 0 && e[i].offset + e[i].length <= st.st_size - 16;
    }
    fclose(f);
    if (!ok)
    {
        free(e);
        gb_fail(err, msg, "'%s' is not a GeoBase container", path);
        return -1;
    }
    *count = n;
    *entries = e;
    return 0;
}

static Repo *add_repo(const char *path, i32 count, Entry *entries, i32 multi)
{
    Repo *r = calloc(1, sizeof(Repo));
    r->path = strdup(path);
    r->count = count;
    r->entries = entries;
    r->multi = multi;
    r->refs = 1;
    pthread_mutex_lock(&lock);
    repos = realloc(repos, (nrepos + 1) * sizeof(Repo *));
    repos[nrepos++] = r;
    r->id = nrepos;
    pthread_mutex_unlock(&lock);
    return r;
}

/* The repository behind a handle; NULL for handles that are not repositories. */
static Repo *find_repo(P handle)
{
    Repo *found = NULL;
    pthread_mutex_lock(&lock);
    for (int i = 0; i < nrepos && found == NULL; i++)
        if (repos[i] == handle)
            found = repos[i];
    pthread_mutex_unlock(&lock);
    return found;
}

/* The repository (itself or one it holds) that has the inner file, and the entry. */
static Repo *find_entry(Repo *r, const char *name, Entry **entry)
{
    if (r == NULL)
        return NULL;
    for (i32 i = 0; i < r->count; i++)
        if (strcmp(r->entries[i].name, name) == 0)
        {
            *entry = &r->entries[i];
            return r;
        }
    for (i32 i = 0; i < r->nsubs; i++)
        if (find_entry(r->subs[i], name, entry) != NULL)
            return r->subs[i];
    return NULL;
}

int gb_find_inner(const char *name, char *path, size_t pathSize, i64 *offset, i64 *length, E)
{
    OK;
    const char *bang = strchr(name, '!');
    Entry *entry = NULL;
    if (bang != NULL)
    {
        snprintf(path, pathSize, "%.*s", (int)(bang - name), name);
        i32 count;
        Entry *entries;
        if (read_directory(path, &count, &entries, err, msg) != 0)
            return -1;
        for (i32 i = 0; i < count && entry == NULL; i++)
            if (strcmp(entries[i].name, bang + 1) == 0)
                entry = &entries[i];
        if (entry != NULL)
        {
            *offset = entry->offset;
            *length = entry->length;
        }
        free(entries);
        return entry != NULL;
    }
    Repo *r = find_entry(current_repo, name, &entry);
    if (r == NULL)
        r = find_entry(default_repo, name, &entry);
    pthread_mutex_lock(&lock);
    for (int i = 0; i < nrepos && r == NULL; i++)
        r = find_entry(repos[i], name, &entry);
    pthread_mutex_unlock(&lock);
    if (r != NULL)
    {
        snprintf(path, pathSize, "%s", r->path);
        *offset = entry->offset;
        *length = entry->length;
        return 1;
    }
    struct stat st;
    if (stat(name, &st) != 0 || !S_ISREG(st.st_mode))
        return 0;
    snprintf(path, pathSize, "%s", name);
    *offset = 0;
    *length = st.st_size;
    return 1;
}

static P open_file(const char *path, i64 offset, i64 length)
{
    FILE *f = fopen(path, "rb");
    if (f == NULL)
        return NULL;
    GbfsFile *file = calloc(1, sizeof(GbfsFile));
    file->file = f;
    file->base = offset;
    file->length = length;
    return file;
}

EXPORT P _interop_GBFS_Open(P filename, E)
{
    char path[4096];
    i64 offset, length;
    if (gb_find_inner(filename, path, sizeof path, &offset, &length, err, msg) != 1)
        return NULL;
    return open_file(path, offset, length);
}

EXPORT u32 _interop_GBFS_FileExists(P filename, E)
{
    char path[4096];
    i64 offset, length;
    int found = gb_find_inner(filename, path, sizeof path, &offset, &length, err, msg);
    if (found < 0)
    {
        free(*msg);
        OK;
    }
    return found == 1;
}

EXPORT u32 _interop_GBFS_Read(P file, P data, u32 bytes, E)
{
    OK;
    GbfsFile *f = file;
    i64 n = f->length - f->pos < bytes ? f->length - f->pos : bytes;
    if (n <= 0 || fseeko(f->file, f->base + f->pos, SEEK_SET) != 0)
        return 0;
    n = fread(data, 1, n, f->file);
    f->pos += n;
    return (u32)n;
}

/* from is 0, 1 or 2 (start, current, end); amount is read as a signed 32-bit offset. */
EXPORT void _interop_GBFS_Seek(P file, u32 amount, i32 from, E)
{
    OK;
    GbfsFile *f = file;
    i64 pos = (from == 1 ? f->pos : from == 2 ? f->length : 0) + (i32)amount;
    f->pos = pos < 0 ? 0 : pos > f->length ? f->length : pos;
}

EXPORT u32 _interop_GBFS_Tell(P file, E)
{
    OK;
    return (u32)((GbfsFile *)file)->pos;
}

EXPORT void _interop_GBFS_Close(P file, E)
{
    OK;
    if (file != NULL)
    {
        fclose(((GbfsFile *)file)->file);
        free(file);
    }
}

/* Opens the first container of the list that can be read (the retry arguments are not used). */
EXPORT P _interop_ReposGetRepositoryDesktop(P filenames, i32 nbFilenames, u32 nbRetry, u32 retryInterval, E)
{
    OK;
    for (i32 i = 0; i < nbFilenames; i++)
    {
        const char *path = ((const char **)filenames)[i];
        i32 count;
        Entry *entries;
        free(*msg);
        OK;
        if (read_directory(path, &count, &entries, err, msg) == 0)
            return add_repo(path, count, entries, 0);
    }
    if (*err == 0)
        gb_fail(err, msg, "No repository file given");
    return NULL;
}

EXPORT P _interop_UserRepository_Create(E)
{
    OK;
    return add_repo("", 0, NULL, 0);
}

EXPORT P _interop_MReposConstruct(E)
{
    OK;
    return add_repo("", 0, NULL, 1);
}

EXPORT void _interop_MReposAddRepository(P repos_, P sub, E)
{
    OK;
    Repo *r = find_repo(repos_), *s = find_repo(sub);
    if (r == NULL || s == NULL)
        return;
    pthread_mutex_lock(&lock);
    r->subs = realloc(r->subs, (r->nsubs + 1) * sizeof(Repo *));
    r->subs[r->nsubs++] = s;
    pthread_mutex_unlock(&lock);
}

EXPORT void _interop_MReposRemoveRepository(P repos_, P sub, E)
{
    OK;
    Repo *r = find_repo(repos_);
    if (r == NULL)
        return;
    pthread_mutex_lock(&lock);
    for (i32 i = 0; i < r->nsubs; i++)
        if (r->subs[i] == sub)
        {
            memmove(r->subs + i, r->subs + i + 1, (r->nsubs - i - 1) * sizeof(Repo *));
            r->nsubs--;
            break;
        }
    pthread_mutex_unlock(&lock);
}

static int by_name(const void *a, const void *b)
{
    return strcmp(*(char *const *)a, *(char *const *)b);
}

/* A multi-repository of every readable .gbfs container in the folder. */
EXPORT P _interop_MReposLoadFolder(P path, E)
{
    OK;
    DIR *dir = opendir(path);
    if (dir == NULL)
    {
        gb_fail(err, msg, "Cannot open folder '%s': %s", (char *)path, strerror(errno));
        return NULL;
    }
    char **names = NULL;
    int n = 0;
    for (struct dirent *d; (d = readdir(dir)) != NULL;)
    {
        size_t len = strlen(d->d_name);
        if (len > 5 && strcmp(d->d_name + len - 5, ".gbfs") == 0)
        {
            names = realloc(names, (n + 1) * sizeof(char *));
            asprintf(&names[n++], "%s/%s", (char *)path, d->d_name);
        }
    }
    closedir(dir);
    qsort(names, n, sizeof(char *), by_name);
    Repo *multi = add_repo(path, 0, NULL, 1);
    for (int i = 0; i < n; i++)
    {
        i32 count;
        Entry *entries;
        if (read_directory(names[i], &count, &entries, err, msg) == 0)
            _interop_MReposAddRepository(multi, add_repo(names[i], count, entries, 0), err, msg);
        else
            free(*msg);
        free(names[i]);
    }
    free(names);
    OK;
    return multi;
}

EXPORT i32 _interop_MReposGetRepositoryCount(P repos_, E)
{
    OK;
    Repo *r = find_repo(repos_);
    return r != NULL ? r->nsubs : 0;
}

EXPORT P _interop_MReposGetRepository(P repos_, i32 num, E)
{
    OK;
    Repo *r = find_repo(repos_);
    return r != NULL && num >= 0 && num < r->nsubs ? r->subs[num] : NULL;
}

EXPORT i32 _interop_IReposIsMulti(P repos_, E)
{
    OK;
    Repo *r = find_repo(repos_);
    return r != NULL && r->multi;
}

EXPORT u32 _interop_ReposGetId(P repos_, E)
{
    OK;
    Repo *r = find_repo(repos_);
    return r != NULL ? r->id : 0;
}

EXPORT P _interop_ReposGetFilename(P repos_, E)
{
    OK;
    Repo *r = find_repo(repos_);
    return r != NULL ? r->path : NULL;
}

EXPORT P _interop_ReposFindRepository(i32 id, E)
{
    OK;
    pthread_mutex_lock(&lock);
    Repo *r = id > 0 && id <= nrepos ? repos[id - 1] : NULL;
    pthread_mutex_unlock(&lock);
    return r;
}

/* Whether the repository with the id holds the string B-tree: its outer tree (treeId 0) is the
 * inner file of that name; the stand-in knows no trees inside it. */
EXPORT i32 _interop_StringBTreeHasTree(i32 reposNo, P filename, i32 treeId, E)
{
    Entry *entry;
    return treeId == 0 && find_entry(_interop_ReposFindRepository(reposNo, err, msg), filename, &entry) != NULL;
}

EXPORT i32 _interop_ReposHasFile(P repos_, P filename, E)
{
    OK;
    Entry *entry;
    return find_entry(find_repo(repos_), filename, &entry) != NULL;
}

EXPORT i32 _interop_ReposFileExists(P repos_, P filename, E)
{
    return _interop_ReposHasFile(repos_, filename, err, msg);
}

EXPORT P _interop_ReposGetFileReader(P repos_, P filename, E)
{
    OK;
    Entry *entry;
    Repo *r = find_entry(find_repo(repos_), filename, &entry);
    return r != NULL ? open_file(r->path, entry->offset, entry->length) : NULL;
}

EXPORT void _interop_ReposFreeFileReader(P repos_, P file, E)
{
    _interop_GBFS_Close(file, err, msg);
}

EXPORT void _interop_IReposSetThreadCurrent(P repos_, E)
{
    OK;
    current_repo = find_repo(repos_);
}

EXPORT P _interop_IReposGetThreadCurrent(E)
{
    OK;
    return current_repo != NULL ? current_repo : default_repo;
}

EXPORT P _interop_IReposGetThreadCurrentOrNull(E)
{
    OK;
    return current_repo;
}

EXPORT void _interop_IReposSetDefault(P native, E)
{
    OK;
    default_repo = find_repo(native);
}

EXPORT P _interop_IReposGetDefault(E)
{
    OK;
    return default_repo;
}

/* Repositories stay registered (their ids stay valid); the count is only reported. */
EXPORT void _interop_IReposAddRef(P repos_, E)
{
    OK;
    Repo *r = find_repo(repos_);
    if (r != NULL)
        __atomic_add_fetch(&r->refs, 1, __ATOMIC_SEQ_CST);
}

EXPORT void _interop_IReposRelease(P repos_, E)
{
    OK;
    Repo *r = find_repo(repos_);
    if (r != NULL && r->refs > 0)
        __atomic_sub_fetch(&r->refs, 1, __ATOMIC_SEQ_CST);
}

EXPORT i32 _interop_IReposGetRef(P repos_, E)
{
    OK;
    Repo *r = find_repo(repos_);
    return r != NULL ? r->refs : 0;
}
