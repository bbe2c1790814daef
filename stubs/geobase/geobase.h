/* Stand-in for the GeoBase native engine (libgeobase.so): shared declarations.
 * ABI of every _interop_* entry point: cdecl; the last two arguments are GBError *err and
 * char **msg; success writes *err = 0, *msg = NULL; a failure writes a non-zero code and a
 * malloc'd UTF-8 message that the managed side hands back to _interop_FreeErrorMessage. */
#ifndef GEOBASE_STANDIN_H
#define GEOBASE_STANDIN_H

#include <stdint.h>
#include <stddef.h>

typedef void *P;
typedef int8_t i8; typedef int16_t i16; typedef int32_t i32; typedef int64_t i64;
typedef uint8_t u8; typedef uint16_t u16; typedef uint32_t u32; typedef uint64_t u64;
typedef float f32; typedef double f64;

#define EXPORT __attribute__((visibility("default")))
#define E i32 *err, char **msg
#define OK (*err = 0, *msg = NULL)

/* Structs the managed side passes by value; same fields as the C# structs. */
typedef struct { i32 x, y; } LatLon;
typedef struct { i32 a, b, c, d; } Rect;
typedef struct { u32 file, offset; } FeatureInfo;
typedef struct { u32 file, offset; } gb_string;
typedef struct { u32 time, meters; } LinkCost;
typedef struct { i32 type; f32 height, width, length, weight; } VehicleSpec;
typedef struct { i32 width, height; P pixels, palette; i32 paletteSize; } CompressorHandle;
typedef struct { i32 country, functionalClass; } LinkClassifierParams;
typedef struct { f64 radiusKm; i32 quick, removeDuplicates; } NetworkLoadingParams;
typedef struct { i32 enabled, maxTiles; f64 tileSizeKm; } LazyNetworkLoadingParams;

/* Non-null handle handed out by create/open calls of engine parts the stand-in does not have. */
extern char gb_dummy_handle[64];
#define DUMMY ((P)gb_dummy_handle)

/* Entry points that do nothing but succeed: V returns nothing, R a constant, H a dummy handle. */
#define V(name, args) EXPORT void name args { OK; }
#define R(type, name, args, value) EXPORT type name args { OK; return (type)(value); }
#define H(name, args) EXPORT P name args { OK; return DUMMY; }

/* Sets a failure: *err = 1 and a malloc'd message made from fmt. */
void gb_fail(E, const char *fmt, ...);

/* Resolves "container.gbfs!inner" (or a bare inner name in an open repository) to the bytes of
 * the inner file: returns 1 and fills path/offset/length, 0 if the inner file is absent, -1 with
 * the failure set when the container cannot be read. */
int gb_find_inner(const char *name, char *path, size_t pathSize, i64 *offset, i64 *length, E);

#endif
