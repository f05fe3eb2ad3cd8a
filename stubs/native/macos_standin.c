/* Stand-in for the macOS system libraries the app calls through DllImport (libSystem, IOKit,
 * LaunchServices, CoreFoundation), built for Linux. ObjCRuntime.NativeStandIn loads it in place of
 * those library paths. Extended attributes become Linux "user." attributes, chflags flags are kept in
 * the "user.chflags" attribute, the platform serial number and UUID come from /etc/machine-id, and
 * the shared file lists are empty. */
#define _GNU_SOURCE
#include <ctype.h>
#include <errno.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <sys/syscall.h>
#include <sys/types.h>
#include <unistd.h>

#define EXPORT __attribute__((visibility("default")))

/* Object header shared with ObjCRuntime/NativeStandIn.cs: magic, length, then the payload. */
#define MAGIC_STRING 0x43465374u /* 'CFSt': UTF-8 bytes follow */
#define MAGIC_ARRAY 0x43464172u  /* 'CFAr': pointers follow */
#define MAGIC_OTHER 0x4346436fu  /* 'CFCo': list, item or matching dictionary */

typedef struct { uint32_t magic; uint32_t length; char data[]; } cfobj;

static cfobj *cf_new(uint32_t magic, const void *data, uint32_t length)
{
    cfobj *o = malloc(sizeof(cfobj) + length + 1);
    if (!o) return NULL;
    o->magic = magic;
    o->length = length;
    if (data) memcpy(o->data, data, length);
    o->data[length] = 0;
    return o;
}

/* --- libSystem: extended attributes, file flags, errno --- */

#define MAC_XATTR_NOFOLLOW 0x0001
#define MAC_XATTR_CREATE 0x0002
#define MAC_XATTR_REPLACE 0x0004
#define FLAGS_ATTR "user.chflags"

static int user_name(const char *name, char *out, size_t size)
{
    if (!name || snprintf(out, size, "user.%s", name) >= (int)size) {
        errno = name ? ENAMETOOLONG : EINVAL;
        return -1;
    }
    return 0;
}

EXPORT ssize_t getxattr(const char *path, const char *name, void *value, size_t size, uint32_t position, int options)
{
    char n[300];
    if (user_name(name, n, sizeof n)) return -1;
    if (position) { errno = EINVAL; return -1; }
    return syscall((options & MAC_XATTR_NOFOLLOW) ? SYS_lgetxattr : SYS_getxattr, path, n, value, size);
}

EXPORT int setxattr(const char *path, const char *name, const void *value, size_t size, uint32_t position, int options)
{
    char n[300];
    if (user_name(name, n, sizeof n)) return -1;
    if (position) { errno = EINVAL; return -1; }
    int flags = ((options & MAC_XATTR_CREATE) ? 1 : 0) | ((options & MAC_XATTR_REPLACE) ? 2 : 0);
    return (int)syscall((options & MAC_XATTR_NOFOLLOW) ? SYS_lsetxattr : SYS_setxattr, path, n, value, size, flags);
}

EXPORT int removexattr(const char *path, const char *name, int options)
{
    char n[300];
    if (user_name(name, n, sizeof n)) return -1;
    return (int)syscall((options & MAC_XATTR_NOFOLLOW) ? SYS_lremovexattr : SYS_removexattr, path, n);
}

EXPORT int *__error(void)
{
    return &errno;
}

EXPORT int chflags(const char *path, uint32_t flags)
{
    return (int)syscall(SYS_setxattr, path, FLAGS_ATTR, &flags, sizeof flags, 0);
}

/* Helpers for the managed stand-in (NSFileManager, NSUrl). */
EXPORT uint32_t macstandin_getflags(const char *path)
{
    uint32_t flags = 0;
    return syscall(SYS_lgetxattr, path, FLAGS_ATTR, &flags, sizeof flags) == (long)sizeof flags ? flags : 0;
}

/* out: device, inode, size, mode, creation (birth or change) time, modification time (seconds). */
EXPORT int macstandin_lstat(const char *path, int64_t out[6])
{
    struct stat st;
    if (lstat(path, &st) != 0) return -errno;
    out[0] = (int64_t)st.st_dev;
    out[1] = (int64_t)st.st_ino;
    out[2] = (int64_t)st.st_size;
    out[3] = (int64_t)st.st_mode;
    out[4] = (int64_t)st.st_ctime;
    out[5] = (int64_t)st.st_mtime;
    return 0;
}

/* --- CoreFoundation --- */

EXPORT void CFRelease(void *cf)
{
    cfobj *o = cf;
    if (o && (o->magic == MAGIC_ARRAY || o->magic == MAGIC_OTHER)) {
        o->magic = 0;
        free(o);
    }
}

EXPORT long CFArrayGetCount(const void *array)
{
    const cfobj *o = array;
    return o && o->magic == MAGIC_ARRAY ? (long)o->length : 0;
}

EXPORT const void *CFArrayGetValueAtIndex(const void *array, long index)
{
    const cfobj *o = array;
    if (!o || o->magic != MAGIC_ARRAY || index < 0 || index >= (long)o->length) return NULL;
    return ((void *const *)o->data)[index];
}

/* --- IOKit: the platform expert device, with serial number and UUID from /etc/machine-id --- */

#define PLATFORM_EXPERT 1u

EXPORT void *IOServiceMatching(const char *name)
{
    return name ? cf_new(MAGIC_OTHER, name, (uint32_t)strlen(name)) : NULL;
}

EXPORT uint32_t IOServiceGetMatchingService(uint32_t masterPort, void *matching)
{
    cfobj *o = matching;
    uint32_t found = o && o->magic == MAGIC_OTHER && strcmp(o->data, "IOPlatformExpertDevice") == 0 ? PLATFORM_EXPERT : 0;
    CFRelease(matching); /* the call consumes the matching dictionary */
    return found;
}

static int machine_id(char out[33])
{
    FILE *f = fopen("/etc/machine-id", "r");
    if (!f) return -1;
    int n = fscanf(f, "%32s", out);
    fclose(f);
    return n == 1 && strlen(out) == 32 ? 0 : -1;
}

EXPORT void *IORegistryEntryCreateCFProperty(uint32_t entry, const void *key, const void *allocator, uint32_t options)
{
    const cfobj *k = key;
    char id[33], value[40];
    if (entry != PLATFORM_EXPERT || !k || k->magic != MAGIC_STRING || machine_id(id)) return NULL;
    for (char *c = id; *c; c++) *c = (char)toupper((unsigned char)*c);
    if (strcmp(k->data, "IOPlatformSerialNumber") == 0) {
        snprintf(value, sizeof value, "%s", id);
    } else if (strcmp(k->data, "IOPlatformUUID") == 0) {
        snprintf(value, sizeof value, "%.8s-%.4s-%.4s-%.4s-%.12s", id, id + 8, id + 12, id + 16, id + 20);
    } else {
        return NULL;
    }
    return cf_new(MAGIC_STRING, value, (uint32_t)strlen(value));
}

EXPORT int IOObjectRelease(uint32_t object)
{
    return 0;
}

/* --- LaunchServices shared file lists: always empty; inserts and removals succeed --- */

#define CONST_STRING(sym, text) \
    static struct { uint32_t magic, length; char data[sizeof text]; } sym##_value = { MAGIC_STRING, sizeof text - 1, text }; \
    EXPORT const void *sym = &sym##_value;

CONST_STRING(kLSSharedFileListSessionLoginItems, "com.apple.LSSharedFileList.SessionLoginItems")
CONST_STRING(kLSSharedFileListFavoriteItems, "com.apple.LSSharedFileList.FavoriteItems")
CONST_STRING(kLSSharedFileListItemLast, "com.apple.LSSharedFileList.ItemLast")
CONST_STRING(kLSSharedFileListItemBeforeFirst, "com.apple.LSSharedFileList.ItemBeforeFirst")

EXPORT void *LSSharedFileListCreate(const void *allocator, const void *listType, const void *options)
{
    return cf_new(MAGIC_OTHER, "list", 4);
}

EXPORT void *LSSharedFileListCopySnapshot(const void *list, uint32_t *seed)
{
    if (seed) *seed = 0;
    return cf_new(MAGIC_ARRAY, NULL, 0);
}

EXPORT void *LSSharedFileListItemCopyResolvedURL(const void *item, uint32_t flags, void **error)
{
    return NULL;
}

EXPORT void *LSSharedFileListInsertItemURL(const void *list, const void *after, const void *name, const void *icon,
                                           const void *url, const void *set, const void *clear)
{
    return cf_new(MAGIC_OTHER, "item", 4);
}

EXPORT int LSSharedFileListItemRemove(const void *list, const void *item)
{
    return 0;
}
