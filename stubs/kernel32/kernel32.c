/*
 * Stand-in for the three kernel32 calls of SyriRel.Storage (FindFirstFileW, FindNextFile and
 * FindClose), which mono cannot load here. It lists a folder of the local file system:
 * backslashes are read as separators, a pattern ending in "\*" means every entry of the folder,
 * and symbolic links are reported as what they are, not followed. SyriRel.dll.config maps
 * kernel32.dll to this library.
 */
#include <dirent.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

#define FILE_ATTRIBUTE_DIRECTORY 0x10
#define FILE_ATTRIBUTE_NORMAL 0x80
#define INVALID_HANDLE_VALUE ((void *)-1)

typedef struct
{
    uint32_t dwFileAttributes;
    uint32_t ftCreationTime[2];
    uint32_t ftLastAccessTime[2];
    uint32_t ftLastWriteTime[2];
    int32_t nFileSizeHigh;
    int32_t nFileSizeLow;
    int32_t dwReserved0;
    int32_t dwReserved1;
    uint16_t cFileName[260];
    uint16_t cAlternateFileName[14];
} WIN32_FIND_DATAW;

typedef struct
{
    DIR *directory;
    char path[4096];
} FindHandle;

/* UTF-16 to UTF-8, backslashes turned into slashes */
static void toPath(const uint16_t *from, char *to, size_t size)
{
    size_t n = 0;
    for (; *from && n + 4 < size; from++)
    {
        uint32_t c = *from;
        if (c >= 0xD800 && c < 0xDC00 && from[1] >= 0xDC00 && from[1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (*++from - 0xDC00);
        if (c == '\\')
            c = '/';
        if (c < 0x80)
            to[n++] = c;
        else if (c < 0x800)
        {
            to[n++] = 0xC0 | (c >> 6);
            to[n++] = 0x80 | (c & 0x3F);
        }
        else if (c < 0x10000)
        {
            to[n++] = 0xE0 | (c >> 12);
            to[n++] = 0x80 | ((c >> 6) & 0x3F);
            to[n++] = 0x80 | (c & 0x3F);
        }
        else
        {
            to[n++] = 0xF0 | (c >> 18);
            to[n++] = 0x80 | ((c >> 12) & 0x3F);
            to[n++] = 0x80 | ((c >> 6) & 0x3F);
            to[n++] = 0x80 | (c & 0x3F);
        }
    }
    to[n] = 0;
}

/* UTF-8 to UTF-16 */
static void toName(const unsigned char *from, uint16_t *to, size_t size)
{
    size_t n = 0;
    while (*from && n + 2 < size)
    {
        uint32_t c = *from++;
        int more = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
        c &= more == 3 ? 0x07 : more == 2 ? 0x0F : more == 1 ? 0x1F : 0x7F;
        while (more-- > 0 && (*from & 0xC0) == 0x80)
            c = (c << 6) | (*from++ & 0x3F);
        if (c >= 0x10000)
        {
            c -= 0x10000;
            to[n++] = 0xD800 + (c >> 10);
            to[n++] = 0xDC00 + (c & 0x3FF);
        }
        else
            to[n++] = c;
    }
    to[n] = 0;
}

static int readEntry(FindHandle *handle, WIN32_FIND_DATAW *data)
{
    struct dirent *entry = readdir(handle->directory);
    if (entry == NULL)
        return 0;

    char full[8192];
    struct stat status;
    strcpy(full, handle->path);
    strcat(full, entry->d_name);
    memset(data, 0, sizeof(*data));
    if (lstat(full, &status) == 0)
    {
        data->dwFileAttributes = S_ISDIR(status.st_mode) ? FILE_ATTRIBUTE_DIRECTORY : FILE_ATTRIBUTE_NORMAL;
        data->nFileSizeHigh = (int32_t)((uint64_t)status.st_size >> 32);
        data->nFileSizeLow = (int32_t)(status.st_size & 0xFFFFFFFF);
    }
    else
        data->dwFileAttributes = FILE_ATTRIBUTE_NORMAL;
    toName((const unsigned char *)entry->d_name, data->cFileName, 260);
    return 1;
}

void *FindFirstFileW(const uint16_t *fileName, WIN32_FIND_DATAW *data)
{
    FindHandle *handle = calloc(1, sizeof(FindHandle));
    toPath(fileName, handle->path, sizeof(handle->path));

    /* a pattern "folder/" followed by a star: every entry of the folder */
    size_t length = strlen(handle->path);
    if (length == 0 || handle->path[length - 1] != '*' || (length > 1 && handle->path[length - 2] != '/'))
    {
        free(handle);
        return INVALID_HANDLE_VALUE;
    }
    handle->path[length - 1] = 0;

    handle->directory = opendir(length > 1 ? handle->path : ".");
    if (handle->directory == NULL || !readEntry(handle, data))
    {
        if (handle->directory != NULL)
            closedir(handle->directory);
        free(handle);
        return INVALID_HANDLE_VALUE;
    }
    return handle;
}

int FindNextFile(void *handle, WIN32_FIND_DATAW *data)
{
    return readEntry((FindHandle *)handle, data);
}

int FindClose(void *handle)
{
    closedir(((FindHandle *)handle)->directory);
    free(handle);
    return 1;
}
