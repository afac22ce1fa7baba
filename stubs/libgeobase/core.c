/*
 * libgeobase stand-in: errors, version, start-up and the callbacks the managed start-up
 * registers (GbInit.Initialize).
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <limits.h>
#include <pthread.h>
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include "geobase.h"

/* The version of the managed assembly this library goes with, packed as GbInit.GetManagedVersion
 * packs it. libgeobase.targets passes it from the build. */
#ifndef GB_VERSION_MAJOR
#error "GB_VERSION_MAJOR/MINOR/BUILD/REVISION must be defined by the build (libgeobase.targets)"
#endif

typedef void (*gb_stack_extractor)(char *buffer, int size);
typedef int (*gb_postcode_splitter)(int file_no, int country, const char *postcode,
	char *prefix, char *suffix, int bufsize);

static pthread_mutex_t core_lock = PTHREAD_MUTEX_INITIALIZER;
static gb_stack_extractor stack_extractor;
static gb_postcode_splitter postcode_splitter;
static char *net_path;
static char *library_folder;
static GBError startup_error;
static char startup_message[512];

void gb_ok(GBError *error, char **message)
{
	*error = GB_None;
	*message = NULL;
}

int gb_fail(GBError *error, char **message, GBError code, const char *fmt, ...)
{
	va_list ap;
	char *text = NULL;

	va_start(ap, fmt);
	if (vasprintf(&text, fmt, ap) < 0)
		text = NULL;
	va_end(ap);
	*error = code;
	*message = text ? text : strdup("");
	return 0;
}

GBError gb_errno_error(int err)
{
	switch (err) {
	case ENOENT: return GB_FileNotFound;
	case ENOTDIR: return GB_PathNotFound;
	case EACCES: case EPERM: return GB_InsufficientFilePermissions;
	case ENAMETOOLONG: case EINVAL: return GB_InvalidFileName;
	case EMFILE: case ENFILE: return GB_MaxOpenGBFSFilesExceeded;
	case ENOMEM: return GB_OutOfMemory;
	case EINTR: case EAGAIN: return GB_TemporaryInputOutputOperation;
	default: return GB_CouldNotOpenFile;
	}
}

void _interop_FreeErrorMessage(char *message)
{
	free(message);
}

/* The folder this library was loaded from: the default net path. A failure is kept and
 * reported by RethrowStartupError, the first call the managed start-up makes. */
__attribute__((constructor)) static void gb_startup(void)
{
	Dl_info info;
	char *slash;

	if (!dladdr((void *)gb_startup, &info) || !info.dli_fname) {
		startup_error = GB_Unknown;
		snprintf(startup_message, sizeof startup_message,
			"libgeobase: cannot find the folder the library was loaded from");
		return;
	}
	library_folder = realpath(info.dli_fname, NULL);
	if (!library_folder)
		library_folder = strdup(info.dli_fname);
	slash = strrchr(library_folder, '/');
	if (slash)
		*slash = '\0';
	else
		strcpy(library_folder, ".");
}

void _interop_RethrowStartupError(GBError *error, char **message)
{
	gb_ok(error, message);
	if (startup_error != GB_None)
		gb_fail(error, message, startup_error, "%s", startup_message);
}

uint32_t _interop_GeoBaseGetVersion(GBError *error, char **message)
{
	gb_ok(error, message);
	return ((uint32_t)GB_VERSION_MAJOR << 24) + ((uint32_t)GB_VERSION_MINOR << 16)
		+ ((uint32_t)GB_VERSION_BUILD << 8) + (uint32_t)GB_VERSION_REVISION;
}

void _interop_RegisterStackExtractor(gb_stack_extractor f, GBError *error, char **message)
{
	gb_ok(error, message);
	pthread_mutex_lock(&core_lock);
	stack_extractor = f;
	pthread_mutex_unlock(&core_lock);
}

void gb_managed_stack(char *buf, int size)
{
	gb_stack_extractor f;

	if (size <= 0)
		return;
	buf[0] = '\0';
	pthread_mutex_lock(&core_lock);
	f = stack_extractor;
	pthread_mutex_unlock(&core_lock);
	if (f) {
		f(buf, size);
		buf[size - 1] = '\0';
	}
}

void _interop_SetGetPostcodeSplitterFunction(gb_postcode_splitter f, GBError *error, char **message)
{
	gb_ok(error, message);
	pthread_mutex_lock(&core_lock);
	postcode_splitter = f;
	pthread_mutex_unlock(&core_lock);
}

int gb_split_postcode(int file_no, int country, const char *postcode,
	char *prefix, char *suffix, int bufsize)
{
	gb_postcode_splitter f;

	pthread_mutex_lock(&core_lock);
	f = postcode_splitter;
	pthread_mutex_unlock(&core_lock);
	if (!f || bufsize <= 0)
		return 0;
	prefix[0] = suffix[0] = '\0';
	return f(file_no, country, postcode, prefix, suffix, bufsize);
}

void _interop_SetGeoBaseNetPath(const char *path, GBError *error, char **message)
{
	char *copy;

	gb_ok(error, message);
	if (!path || !*path) {
		gb_fail(error, message, GB_InvalidArgument, "SetGeoBaseNetPath: empty path");
		return;
	}
	copy = strdup(path);
	if (!copy) {
		gb_fail(error, message, GB_OutOfMemory, "SetGeoBaseNetPath: out of memory");
		return;
	}
	/* The old path is not freed: gb_net_path() callers may still hold it. */
	pthread_mutex_lock(&core_lock);
	net_path = copy;
	pthread_mutex_unlock(&core_lock);
}

const char *gb_net_path(void)
{
	const char *p;

	pthread_mutex_lock(&core_lock);
	p = net_path ? net_path : library_folder ? library_folder : ".";
	pthread_mutex_unlock(&core_lock);
	return p;
}
