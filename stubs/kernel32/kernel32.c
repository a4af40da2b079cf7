/*
 * Stand-in for the Dalvara file-system driver, which these machines lack, reached as ValroRel
 * reaches it: kernel32's CreateFile and DeviceIoControl. ValroRel.dll.config maps kernel32.dll to
 * this library under Mono. A path inside a Dalvara share (a folder holding .dalvara/share.json,
 * the share of the `hs` stand-in) answers the check request with the share's build info; any
 * other path fails the request as a foreign file system does.
 */
#include <errno.h>
#include <stdint.h>
#include <stdio.h>
#include <string.h>
#include <sys/stat.h>

#define ERROR_FILE_NOT_FOUND 2
#define ERROR_INVALID_FUNCTION 1
#define IOCTL_DALVARA_CHECK ((9u << 16) | 0x2000u | (209u << 2))
#define DALVARA_RESPONSE 0x48534D44u

/* An open handle: Mono closes it as one of its own, and gives up on it because the
 * leading words, which it reads as its reference count, stay zero. */
struct handle {
    uint32_t reserved[16];
    char path[4096];
};

static struct handle handles[16];
static unsigned next_handle;

void *CreateFile(const char *path, uint32_t access, uint32_t share, void *security,
                 uint32_t disposition, uint32_t flags, void *template_file)
{
    struct stat st;
    if (path == NULL || stat(path, &st) != 0 || strlen(path) >= sizeof handles[0].path) {
        errno = ERROR_FILE_NOT_FOUND;
        return (void *)-1;
    }
    struct handle *h = &handles[next_handle++ % 16];
    strcpy(h->path, path);
    return h;
}

/* Reads the build info of the share that holds path into out; 0 when path is on none. */
static int share_build(const char *path, char *out, size_t size)
{
    char dir[4200], file[4300], json[65536];
    snprintf(dir, sizeof dir, "%s", path);
    for (;;) {
        snprintf(file, sizeof file, "%s/.dalvara/share.json", dir);
        FILE *f = fopen(file, "r");
        if (f != NULL) {
            size_t n = fread(json, 1, sizeof json - 1, f);
            fclose(f);
            json[n] = '\0';
            char *value = strstr(json, "\"build\"");
            value = value ? strchr(value + 7, '"') : NULL;
            char *end = value ? strchr(value + 1, '"') : NULL;
            if (end == NULL) return 0;
            snprintf(out, size, "%.*s", (int)(end - value - 1), value + 1);
            return 1;
        }
        char *slash = strrchr(dir, '/');
        if (slash == NULL || slash == dir) return 0;
        *slash = '\0';
    }
}

int DeviceIoControl(void *device, uint32_t code, void *in, uint32_t in_size, void *out,
                    uint32_t out_size, uint32_t *returned, void *overlapped)
{
    struct handle *h = device;
    char build[2048 - 8];
    if (h == NULL || h == (void *)-1 || code != IOCTL_DALVARA_CHECK || in_size < 4 || *(uint32_t *)in != 0
        || out_size < 2048 || !share_build(h->path, build, sizeof build)) {
        errno = ERROR_INVALID_FUNCTION;
        return 0;
    }
    uint32_t *response = out;
    response[0] = DALVARA_RESPONSE;
    response[1] = 1;
    strcpy((char *)(response + 2), build);
    *returned = 2048;
    return 1;
}
