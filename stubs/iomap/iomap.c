/*
 * Stand-in for Mono's MONO_IOMAP path mapping, which Debian's Mono 6.8 applies only to opening
 * files, not to stat, mkdir or directory listing. Preloaded into mono (LD_PRELOAD), it turns each
 * backslash of a path handed to the C library into a slash, so the backslash paths of the code
 * work as they do on Windows; mkdir also makes the missing parents, as CreateDirectory does there.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <dirent.h>
#include <fcntl.h>
#include <limits.h>
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>

/* The path with slashes for backslashes, in buf, or the path itself when it holds none. */
static const char *map(const char *path, char *buf)
{
    size_t i;
    if (path == NULL || strchr(path, '\\') == NULL || strlen(path) >= PATH_MAX)
        return path;
    for (i = 0; path[i]; i++)
        buf[i] = path[i] == '\\' ? '/' : path[i];
    buf[i] = 0;
    return buf;
}

#define REAL(name) static __typeof__(name) *real; if (!real) real = dlsym(RTLD_NEXT, #name)
#define MAP1(ret, name, T2)                                   \
    ret name(const char *p, T2 a)                             \
    {                                                         \
        char b[PATH_MAX];                                     \
        REAL(name);                                           \
        return real(map(p, b), a);                            \
    }

MAP1(int, access, int)
MAP1(int, chmod, mode_t)
MAP1(int, stat, struct stat *)
MAP1(int, lstat, struct stat *)
MAP1(char *, realpath, char *)
MAP1(FILE *, fopen, const char *)

int rename(const char *p, const char *q)
{
    char b[PATH_MAX], c[PATH_MAX];
    REAL(rename);
    return real(map(p, b), map(q, c));
}

int chdir(const char *p) { char b[PATH_MAX]; REAL(chdir); return real(map(p, b)); }
int rmdir(const char *p) { char b[PATH_MAX]; REAL(rmdir); return real(map(p, b)); }
int unlink(const char *p) { char b[PATH_MAX]; REAL(unlink); return real(map(p, b)); }
int remove(const char *p) { char b[PATH_MAX]; REAL(remove); return real(map(p, b)); }
DIR *opendir(const char *p) { char b[PATH_MAX]; REAL(opendir); return real(map(p, b)); }

int open(const char *p, int flags, ...)
{
    char b[PATH_MAX];
    va_list args;
    mode_t mode;
    REAL(open);
    va_start(args, flags);
    mode = va_arg(args, mode_t);
    va_end(args);
    return real(map(p, b), flags, mode);
}

int mkdir(const char *p, mode_t mode)
{
    char b[PATH_MAX];
    const char *path = map(p, b);
    char *slash;
    REAL(mkdir);
    if (path == b) {
        for (slash = strchr(b + 1, '/'); slash != NULL; slash = strchr(slash + 1, '/')) {
            *slash = 0;
            real(b, mode);
            *slash = '/';
        }
    }
    return real(path, mode);
}
