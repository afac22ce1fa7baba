/*
 * libgeobase stand-in: GBFS file streams (GBFS_*), read-only, over plain files. A GBFS path is a
 * file path; repository files are <repository folder>/<name> (ReposGetFileReader). A .gbfs file
 * (downloaded map data) is a tar archive of a repository's files: <name>.gbfs/<file>.
 */
#define _GNU_SOURCE
#include <errno.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include "geobase.h"

struct gb_file {
	FILE *fp;
};

int gb_is_gbfs(const char *path)
{
	struct stat st;
	size_t n = strlen(path);

	return n > 5 && !strcmp(path + n - 5, ".gbfs") && !stat(path, &st) && S_ISREG(st.st_mode);
}

/* Tar headers are 512-byte blocks: the name at 0 ("./" before it with tar -C DIR .), the size in
 * octal at 124, the type at 156 ('0' or NUL: a file); the content follows, padded to 512. */
FILE *gb_gbfs_fopen(const char *path)
{
	char *archive = strdup(path), *name = archive ? strrchr(archive, '/') : NULL;
	char h[512], size[13] = "", buf[4096];
	FILE *tar = NULL, *out = NULL;
	size_t k;
	long n;

	if (!name || (*name = '\0', !gb_is_gbfs(archive))) {
		free(archive);
		return fopen(path, "rb");
	}
	tar = fopen(archive, "rb");
	while (!out && tar && fread(h, 1, 512, tar) == 512 && h[0]) {
		memcpy(size, h + 124, 12);
		n = strtol(size, NULL, 8);
		if (n < 0)
			break;
		h[99] = '\0';
		if ((h[156] == '0' || !h[156]) && !strcmp(strncmp(h, "./", 2) ? h : h + 2, name + 1)
			&& (out = tmpfile())) {
			for (; n > 0 && (k = fread(buf, 1, n < 4096 ? (size_t)n : 4096, tar)) > 0; n -= (long)k)
				fwrite(buf, 1, k, out);
			rewind(out);
		} else if (fseek(tar, (n + 511) / 512 * 512, SEEK_CUR)) {
			break;
		}
	}
	if (tar)
		fclose(tar);
	free(archive);
	if (!out)
		errno = ENOENT;
	return out;
}

gb_file *gb_file_open(const char *path, GBError *error, char **message)
{
	struct stat st;
	gb_file *f;

	gb_ok(error, message);
	if (!path || !*path) {
		gb_fail(error, message, GB_InvalidFileName, "GBFS: no file name");
		return NULL;
	}
	if (!stat(path, &st) && S_ISDIR(st.st_mode)) {
		gb_fail(error, message, GB_CouldNotOpenFile, "GBFS: %s is a folder", path);
		return NULL;
	}
	f = calloc(1, sizeof *f);
	if (!f) {
		gb_fail(error, message, GB_OutOfMemory, "GBFS: out of memory");
		return NULL;
	}
	f->fp = gb_gbfs_fopen(path);
	if (!f->fp) {
		gb_fail(error, message, gb_errno_error(errno), "GBFS: cannot open %s: %s", path, strerror(errno));
		free(f);
		return NULL;
	}
	return f;
}

void gb_file_close(gb_file *f)
{
	if (!f)
		return;
	fclose(f->fp);
	free(f);
}

gb_file *_interop_GBFS_Open(const char *filename, GBError *error, char **message)
{
	return gb_file_open(filename, error, message);
}

void _interop_GBFS_Close(gb_file *file, GBError *error, char **message)
{
	gb_ok(error, message);
	gb_file_close(file);
}

uint32_t _interop_GBFS_Read(gb_file *file, void *data, uint32_t bytes, GBError *error, char **message)
{
	size_t n;

	gb_ok(error, message);
	if (!file)
		return (uint32_t)gb_fail(error, message, GB_InvalidArgument, "GBFS_Read: no file");
	n = fread(data, 1, bytes, file->fp);
	if (n < bytes && ferror(file->fp)) {
		clearerr(file->fp);
		return (uint32_t)gb_fail(error, message, GB_ReadFailed, "GBFS_Read: %s", strerror(errno));
	}
	return (uint32_t)n;
}

/* from: 0 start, 1 current, 2 end (SeekOrigin). From the current position or the end the
 * amount is a signed 32-bit offset carried in an unsigned one. */
void _interop_GBFS_Seek(gb_file *file, uint32_t amount, int from, GBError *error, char **message)
{
	long offset = from == 0 ? (long)amount : (long)(int32_t)amount;

	gb_ok(error, message);
	if (!file) {
		gb_fail(error, message, GB_InvalidArgument, "GBFS_Seek: no file");
		return;
	}
	if (from < 0 || from > 2) {
		gb_fail(error, message, GB_InvalidArgument, "GBFS_Seek: bad origin %d", from);
		return;
	}
	if (fseek(file->fp, offset, from == 0 ? SEEK_SET : from == 1 ? SEEK_CUR : SEEK_END))
		gb_fail(error, message, GB_SeekFailed, "GBFS_Seek: %s", strerror(errno));
}

uint32_t _interop_GBFS_Tell(gb_file *file, GBError *error, char **message)
{
	long pos;

	gb_ok(error, message);
	if (!file)
		return (uint32_t)gb_fail(error, message, GB_InvalidArgument, "GBFS_Tell: no file");
	pos = ftell(file->fp);
	if (pos < 0)
		return (uint32_t)gb_fail(error, message, GB_SeekFailed, "GBFS_Tell: %s", strerror(errno));
	return (uint32_t)pos;
}

uint32_t _interop_GBFS_FileExists(const char *filename, GBError *error, char **message)
{
	struct stat st;
	FILE *fp = filename ? gb_gbfs_fopen(filename) : NULL;
	int yes = fp && (stat(filename, &st) || S_ISREG(st.st_mode));

	gb_ok(error, message);
	if (fp)
		fclose(fp);
	return yes;
}
