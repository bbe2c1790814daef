/* Stand-in for the GeoBase native engine (libgeobase.so): error messages, allocators and the
 * R-tree file handle. */
#include <pthread.h>
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include "geobase.h"

void gb_fail(E, const char *fmt, ...)
{
    va_list ap;
    va_start(ap, fmt);
    int n = vsnprintf(NULL, 0, fmt, ap);
    va_end(ap);
    *msg = malloc(n + 1);
    va_start(ap, fmt);
    vsnprintf(*msg, n + 1, fmt, ap);
    va_end(ap);
    *err = 1;
}

EXPORT void _interop_FreeErrorMessage(P errorMessagePointer)
{
    free(errorMessagePointer);
}

/* An allocator owns its blocks; they are zeroed and freed all together when it is deleted. */
typedef struct Block { struct Block *next; } Block;
typedef struct { Block *blocks; } Allocator;
static pthread_mutex_t alloc_lock = PTHREAD_MUTEX_INITIALIZER;

EXPORT P _interop_CreateGeocoderAllocator(E)
{
    OK;
    return calloc(1, sizeof(Allocator));
}

EXPORT P _interop_Allocator_Alloc(P allocator, i32 count, E)
{
    OK;
    Block *block = calloc(1, sizeof(Block) + (count > 0 ? (size_t)count : 1));
    if (allocator == NULL || allocator == DUMMY)
        return block + 1;
    pthread_mutex_lock(&alloc_lock);
    block->next = ((Allocator *)allocator)->blocks;
    ((Allocator *)allocator)->blocks = block;
    pthread_mutex_unlock(&alloc_lock);
    return block + 1;
}

EXPORT void _interop_DeleteGeocoderAllocator(P allocator, E)
{
    OK;
    if (allocator == NULL || allocator == DUMMY)
        return;
    for (Block *b = ((Allocator *)allocator)->blocks, *next; b != NULL; b = next)
    {
        next = b->next;
        free(b);
    }
    free(allocator);
}

EXPORT i32 _interop_OpenRST(P rStarTree, P name, i32 read_only, E)
{
    OK;
    *(P *)rStarTree = DUMMY;
    return 1;
}
