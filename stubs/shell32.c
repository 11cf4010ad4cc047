/*
 * A stand-in for the Windows shell (shell32, shlwapi, user32), used when MEX runs under Mono
 * on Linux. It does the shell's work over the POSIX file system and is built as
 * libshell32.so, libshlwapi.so and libuser32.so. It covers what MEX imports:
 * SHGetSpecialFolderLocation, SHGetDesktopFolder, SHGetFileInfo, SHGetPathFromIDList,
 * StrRetToStr, PathIsSystemFolder, SendMessage, and the IShellFolder and IEnumIDList objects.
 *
 * The namespace root (the desktop) is "/". ID lists are real SHITEMID lists: each item is a
 * 2-byte size counting itself, then the UTF-8 name and its NUL; a 2-byte 0 ends the list.
 * Strings are UTF-8 (Mono's CharSet.Auto), except the LPWStr names, which come in UTF-16.
 * Every list and string handed out comes from malloc (Mono's CoTaskMem is malloc/free).
 */
#define _GNU_SOURCE
#include <dirent.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>
#include <unistd.h>

enum { S_OK = 0, S_FALSE = 1, E_NOTIMPL = (int)0x80004001, E_NOINTERFACE = (int)0x80004002,
       E_POINTER = (int)0x80004003, E_FAIL = (int)0x80004005, E_INVALIDARG = (int)0x80070057,
       E_ALREADY_EXISTS = (int)0x800700B7 /* HRESULT_FROM_WIN32(ERROR_ALREADY_EXISTS) */ };

enum { SHGFI_PIDL = 0x8, SHGFI_DISPLAYNAME = 0x200, SHGFI_TYPENAME = 0x400,
       SHGFI_SYSICONINDEX = 0x4000 };
enum { SHCONTF_FOLDERS = 0x20, SHCONTF_NONFOLDERS = 0x40, SHCONTF_INCLUDEHIDDEN = 0x80 };
enum { SHGDN_INFOLDER = 0x1, SHGDN_FORPARSING = 0x8000 };
enum { STRRET_WSTR = 0, STRRET_CSTR = 2 };
/* The SFGAO attributes are unsigned: their high bit is in use. */
#define SFGAO_CANRENAME 0x10u
#define SFGAO_LINK 0x10000u
#define SFGAO_FILESYSANCESTOR 0x10000000u
#define SFGAO_FOLDER 0x20000000u
#define SFGAO_FILESYSTEM 0x40000000u
#define SFGAO_HASSUBFOLDER 0x80000000u

typedef struct { uint32_t d1; uint16_t d2, d3; uint8_t d4[8]; } GUID;

static const GUID IID_IUnknown = { 0, 0, 0, { 0xC0, 0, 0, 0, 0, 0, 0, 0x46 } };
static const GUID IID_IShellFolder = { 0x000214E6, 0, 0, { 0xC0, 0, 0, 0, 0, 0, 0, 0x46 } };
static const GUID IID_IEnumIDList = { 0x000214F2, 0, 0, { 0xC0, 0, 0, 0, 0, 0, 0, 0x46 } };

typedef struct {
    void *hIcon;
    int iIcon;
    unsigned dwAttributes;
    char szDisplayName[260];
    char szTypeName[80];
} SHFILEINFO;

typedef struct {
    unsigned uType;
    union { char *pOleStr; unsigned uOffset; char cStr[260]; };
} STRRET;

_Static_assert(sizeof(STRRET) == 272, "STRRET must match the C# Size=272");

/* COM objects: a vtable pointer, then the object's own interface and a reference count. */
typedef void (*fn)(void);
typedef struct { const fn *vt; const GUID *iid; unsigned refs; } Unk;
typedef struct { Unk u; char *path; } Folder;                     /* IShellFolder */
typedef struct { Unk u; struct dirent **list; int n, pos; } Enum; /* IEnumIDList */

static int image_list; /* its address stands for the system image list */

/* ---- Helpers ---- */

static void *xmalloc(size_t n)
{
    void *p = malloc(n);
    if (!p) abort();
    return p;
}

static char *xstrdup(const char *s) { return strcpy(xmalloc(strlen(s) + 1), s); }

/* The size of the ID list item at p (0 ends the list); its name follows the size. */
static unsigned item_size(const void *p)
{
    const unsigned char *b = p;
    return b[0] | b[1] << 8;
}

#define ITEM_NAME(p) ((const char *)(p) + 2)
#define FOR_ITEMS(p, list) for (p = (const char *)(list); item_size(p); p += item_size(p))

/* "dir/name", without doubling the slash of "/". */
static char *cat(const char *dir, const char *name)
{
    if (!strcmp(dir, "/")) dir = "";
    char *s = xmalloc(strlen(dir) + strlen(name) + 2);
    sprintf(s, "%s/%s", dir, name);
    return s;
}

/* The path of an ID list below dir. */
static char *join(const char *dir, const void *pidl)
{
    const char *p;
    size_t n = strlen(dir) + 1;
    FOR_ITEMS(p, pidl) n += strlen(ITEM_NAME(p)) + 1;
    char *s = xmalloc(n), *o = stpcpy(s, strcmp(dir, "/") ? dir : "");
    FOR_ITEMS(p, pidl) {
        *o++ = '/';
        o = stpcpy(o, ITEM_NAME(p));
    }
    if (!*s) strcpy(s, "/");
    return s;
}

/* The ID list of the parts of a slash-separated path. */
static void *make_pidl(const char *path)
{
    const char *s;
    size_t n;
    unsigned char *list = xmalloc(2 * strlen(path) + 4), *o = list; /* a part of n takes n + 3 */
    for (s = path + strspn(path, "/"); *s; s += n + strspn(s + n, "/")) {
        n = strcspn(s, "/");
        o[0] = (n + 3) & 0xFF;
        o[1] = (n + 3) >> 8;
        memcpy(o + 2, s, n);
        o[n + 2] = 0;
        o += n + 3;
    }
    o[0] = o[1] = 0;
    return list;
}

/* An absolute path with repeated and trailing slashes, "." and ".." resolved. */
static char *normalise(const char *path)
{
    char *out = xmalloc(strlen(path) + 2), *o = out;
    while (*path) {
        path += strspn(path, "/");
        size_t n = strcspn(path, "/");
        if (n == 2 && !strncmp(path, "..", 2)) {
            while (o > out && o[-1] != '/') o--;
            if (o > out) o--;
        } else if (n && !(n == 1 && *path == '.')) {
            *o++ = '/';
            o = mempcpy(o, path, n);
        }
        path += n;
    }
    if (o == out) *o++ = '/';
    *o = 0;
    return out;
}

/* The ID list of a normalised path relative to dir; NULL when it is not dir or below it. */
static void *below(const char *dir, const char *path)
{
    size_t n = strcmp(dir, "/") ? strlen(dir) : 0;
    if (strncmp(path, dir, n) || (path[n] && path[n] != '/')) return NULL;
    return make_pidl(path + n);
}

/* The display name of a path: its last part, "Desktop" for "/". */
static const char *name_of(const char *path)
{
    return strcmp(path, "/") ? strrchr(path, '/') + 1 : "Desktop";
}

static int is_dir(const char *path)
{
    struct stat st;
    return !stat(path, &st) && S_ISDIR(st.st_mode);
}

/* "File folder", "TXT File" for a.txt, else "File" (".profile" has no extension). */
static void type_name(char *dst, size_t size, const char *name, int dir)
{
    const char *dot = strrchr(name, '.');
    if (dir || !dot || dot == name || !dot[1]) {
        snprintf(dst, size, "%s", dir ? "File folder" : "File");
        return;
    }
    snprintf(dst, size, "%s File", dot + 1);
    for (; *++dot && *dst; dst++)
        if (*dst >= 'a' && *dst <= 'z') *dst -= 'a' - 'A';
}

/* A UTF-16 string as UTF-8; *units gets its length in UTF-16 units. */
static char *utf8_of(const uint16_t *w, unsigned *units)
{
    static const unsigned char lead[] = { 0, 0xC0, 0xE0, 0xF0 };
    size_t i, n = 0;
    while (w[n]) n++;
    char *s = xmalloc(3 * n + 1), *o = s;
    for (i = 0; i < n; i++) {
        uint32_t c = w[i];
        if (c >= 0xD800 && c < 0xDC00 && w[i + 1] >= 0xDC00 && w[i + 1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (w[++i] - 0xDC00);
        else if (c >= 0xD800 && c < 0xE000)
            c = 0xFFFD; /* a lone surrogate */
        int more = c < 0x80 ? 0 : c < 0x800 ? 1 : c < 0x10000 ? 2 : 3;
        *o++ = lead[more] | c >> 6 * more;
        while (more--) *o++ = 0x80 | (c >> 6 * more & 0x3F);
    }
    *o = 0;
    if (units) *units = n;
    return s;
}

/* Whether a directory holds a directory (following links). */
static int has_subdir(const char *path)
{
    DIR *d = opendir(path);
    struct dirent *e;
    struct stat st;
    int found = 0;
    if (!d) return 0;
    while (!found && (e = readdir(d)))
        if (strcmp(e->d_name, ".") && strcmp(e->d_name, ".."))
            found = e->d_type == DT_DIR ||
                    ((e->d_type == DT_LNK || e->d_type == DT_UNKNOWN) &&
                     !fstatat(dirfd(d), e->d_name, &st, 0) && S_ISDIR(st.st_mode));
    closedir(d);
    return found;
}

/* Those of the asked SFGAO attributes that hold for a path. */
static unsigned attributes(const char *path, unsigned ask)
{
    struct stat st;
    unsigned a = SFGAO_FILESYSTEM;
    if (lstat(path, &st)) return 0;
    if (S_ISLNK(st.st_mode)) a |= SFGAO_LINK;
    if (is_dir(path)) {
        a |= SFGAO_FOLDER | SFGAO_FILESYSANCESTOR;
        if ((ask & SFGAO_HASSUBFOLDER) && has_subdir(path)) a |= SFGAO_HASSUBFOLDER;
    }
    if ((ask & SFGAO_CANRENAME) && strcmp(path, "/")) {
        char *parent = xstrdup(path), *slash = strrchr(parent, '/');
        slash[slash == parent] = 0; /* "/a/b" -> "/a", "/a" -> "/" */
        if (!access(parent, W_OK)) a |= SFGAO_CANRENAME;
        free(parent);
    }
    return a & ask;
}

/* ---- IUnknown ---- */

static int not_impl(void **ppv)
{
    if (ppv) *ppv = NULL;
    return E_NOTIMPL;
}

static unsigned add_ref(Unk *o) { return __atomic_add_fetch(&o->refs, 1, __ATOMIC_SEQ_CST); }

static unsigned drop_ref(Unk *o) { return __atomic_sub_fetch(&o->refs, 1, __ATOMIC_SEQ_CST); }

static int query(Unk *o, const GUID *riid, void **ppv)
{
    if (!ppv) return E_POINTER;
    *ppv = NULL;
    if (!riid || (memcmp(riid, &IID_IUnknown, sizeof *riid) && memcmp(riid, o->iid, sizeof *riid)))
        return E_NOINTERFACE;
    add_ref(o);
    *ppv = o;
    return S_OK;
}

/* ---- IEnumIDList: the children of a folder, as listed when it was made ---- */

static unsigned e_release(Enum *e)
{
    unsigned refs = drop_ref(&e->u);
    if (refs) return refs;
    while (e->n) free(e->list[--e->n]);
    free(e->list);
    free(e);
    return 0;
}

/* Hands out the next children, each a one-item list; S_FALSE when fewer than asked remain. */
static int e_next(Enum *e, unsigned celt, void **rgelt, unsigned *fetched)
{
    unsigned got = 0;
    if (!rgelt) return E_INVALIDARG;
    while (got < celt && e->pos < e->n) rgelt[got++] = make_pidl(e->list[e->pos++]->d_name);
    if (got < celt) rgelt[got] = NULL;
    if (fetched) *fetched = got;
    return got == celt ? S_OK : S_FALSE;
}

static int e_skip(Enum *e, unsigned celt) { return E_NOTIMPL; }
static int e_reset(Enum *e) { return E_NOTIMPL; }
static int e_clone(Enum *e, void **ppv) { return not_impl(ppv); }

static const fn enum_vt[] = {
    (fn)query, (fn)add_ref, (fn)e_release, (fn)e_next, (fn)e_skip, (fn)e_reset, (fn)e_clone,
};

/* ---- IShellFolder: a directory; the ID lists it takes are relative to it ---- */

static Folder *new_folder(const char *path);

static unsigned f_release(Folder *f)
{
    unsigned refs = drop_ref(&f->u);
    if (refs) return refs;
    free(f->path);
    free(f);
    return 0;
}

/* An existing path, absolute or relative to this folder, that is at or below it. */
static int f_parse(Folder *f, void *hwnd, void *pbc, const uint16_t *name, unsigned *eaten,
                   void **ppidl, unsigned *attrs)
{
    struct stat st;
    unsigned units;
    if (!ppidl) return E_INVALIDARG;
    *ppidl = NULL;
    if (!name) return E_INVALIDARG;
    char *s = utf8_of(name, &units);
    char *full = s[0] == '/' ? xstrdup(s) : cat(f->path, s);
    char *path = normalise(full);
    if (!lstat(path, &st)) *ppidl = below(f->path, path);
    if (*ppidl && eaten) *eaten = units;
    if (*ppidl && attrs) *attrs = attributes(path, *attrs);
    free(s); free(full); free(path);
    return *ppidl ? S_OK : E_INVALIDARG;
}

static int f_enum(Folder *f, void *hwnd, unsigned flags, Enum **ppenum)
{
    struct dirent **list;
    int i, n, kept = 0;
    if (!ppenum) return E_INVALIDARG;
    *ppenum = NULL;
    if ((n = scandir(f->path, &list, NULL, alphasort)) < 0) return E_FAIL;
    for (i = 0; i < n; i++) {
        const char *name = list[i]->d_name;
        int keep = strcmp(name, ".") && strcmp(name, "..") &&
                   (name[0] != '.' || (flags & SHCONTF_INCLUDEHIDDEN));
        if (keep) {
            char *path = cat(f->path, name);
            keep = flags & (is_dir(path) ? SHCONTF_FOLDERS : SHCONTF_NONFOLDERS);
            free(path);
        }
        if (keep) list[kept++] = list[i];
        else free(list[i]);
    }
    Enum *e = xmalloc(sizeof *e);
    *e = (Enum){ { enum_vt, &IID_IEnumIDList, 1 }, list, kept, 0 };
    *ppenum = e;
    return S_OK;
}

static int f_bind(Folder *f, const void *pidl, void *pbc, const GUID *riid, void **ppv)
{
    int hr = E_FAIL;
    if (!ppv) return E_POINTER;
    *ppv = NULL;
    if (!pidl || !item_size(pidl)) return E_FAIL;
    char *path = join(f->path, pidl);
    if (is_dir(path)) {
        Folder *child = new_folder(path);
        hr = query(&child->u, riid, ppv);
        f_release(child);
    }
    free(path);
    return hr;
}

/* Folders first, then names without case; the sign goes in the HRESULT's low 16 bits. */
static int f_compare(Folder *f, int lparam, const void *pidl1, const void *pidl2)
{
    if (!pidl1 || !pidl2) return E_INVALIDARG;
    char *a = join(f->path, pidl1), *b = join(f->path, pidl2);
    int r = is_dir(b) - is_dir(a);
    if (!r) r = strcasecmp(name_of(a), name_of(b));
    if (!r) r = strcmp(name_of(a), name_of(b)); /* names differing only in case stay apart */
    free(a); free(b);
    return (unsigned short)(r < 0 ? -1 : r > 0);
}

static int f_getattrs(Folder *f, unsigned cidl, const void **apidl, unsigned *inout)
{
    unsigned i, ask;
    if (!inout || (cidl && !apidl)) return E_INVALIDARG;
    for (ask = *inout, i = 0; i < cidl; i++) {
        char *path = join(f->path, apidl[i]);
        *inout &= attributes(path, ask);
        free(path);
    }
    return S_OK;
}

/* FORPARSING without INFOLDER gives the full path, anything else the name. */
static int f_getname(Folder *f, const void *pidl, unsigned flags, STRRET *name)
{
    if (!pidl || !name) return E_INVALIDARG;
    char *path = join(f->path, pidl);
    int full = (flags & SHGDN_FORPARSING) && !(flags & SHGDN_INFOLDER);
    name->uType = STRRET_WSTR;
    name->pOleStr = xstrdup(full ? path : name_of(path));
    free(path);
    return S_OK;
}

/* Renames an item inside its folder; *ppidl gets its new list. */
static int f_setname(Folder *f, void *hwnd, const void *pidl, const uint16_t *wname,
                     unsigned flags, void **ppidl)
{
    struct stat st;
    int hr = S_OK;
    if (ppidl) *ppidl = NULL;
    if (!pidl || !wname || !item_size(pidl)) return E_INVALIDARG;
    char *name = utf8_of(wname, NULL), *from = join(f->path, pidl);
    int dir_len = strrchr(from, '/') - from;
    char *to = xmalloc(dir_len + strlen(name) + 2);
    sprintf(to, "%.*s/%s", dir_len, from, name);
    if (!*name || strchr(name, '/') || !strcmp(name, ".") || !strcmp(name, ".."))
        hr = E_INVALIDARG;
    else if (strcmp(from, to) && !lstat(to, &st))
        hr = E_ALREADY_EXISTS;
    else if (rename(from, to))
        hr = E_FAIL;
    else if (ppidl)
        *ppidl = below(f->path, to);
    free(name); free(from); free(to);
    return hr;
}

static int f_bindstorage(Folder *f, const void *pidl, void *pbc, const GUID *riid, void **ppv)
{
    return not_impl(ppv);
}

static int f_createview(Folder *f, void *hwnd, const GUID *riid, void **ppv)
{
    return not_impl(ppv);
}

static int f_getuiobject(Folder *f, void *hwnd, unsigned cidl, const void **apidl,
                         const GUID *riid, unsigned *reserved, void **ppv)
{
    return not_impl(ppv);
}

static const fn folder_vt[] = {
    (fn)query, (fn)add_ref, (fn)f_release, (fn)f_parse, (fn)f_enum, (fn)f_bind,
    (fn)f_bindstorage, (fn)f_compare, (fn)f_createview, (fn)f_getattrs, (fn)f_getuiobject,
    (fn)f_getname, (fn)f_setname,
};

static Folder *new_folder(const char *path)
{
    Folder *f = xmalloc(sizeof *f);
    *f = (Folder){ { folder_vt, &IID_IShellFolder, 1 }, xstrdup(path) };
    return f;
}

/* ---- Exports ---- */

/* 0 (the desktop) gives the empty list, 5 (My Documents) the home folder. */
int SHGetSpecialFolderLocation(void *hwnd, unsigned csidl, void **ppidl)
{
    if (!ppidl) return E_INVALIDARG;
    *ppidl = NULL;
    if (csidl == 0) *ppidl = make_pidl("");
    if (csidl == 5) {
        const char *home = getenv("HOME");
        if (home && home[0] == '/' && is_dir(home)) {
            char *path = normalise(home);
            *ppidl = make_pidl(path);
            free(path);
        }
    }
    return *ppidl ? S_OK : E_FAIL;
}

int SHGetDesktopFolder(void **ppshf)
{
    if (!ppshf) return E_INVALIDARG;
    *ppshf = new_folder("/");
    return S_OK;
}

/* Only the SHGFI_PIDL form: pszPath is then an absolute ID list. */
uintptr_t SHGetFileInfo(const void *pszPath, unsigned attrs, SHFILEINFO *psfi, unsigned cb,
                        unsigned flags)
{
    struct stat st;
    uintptr_t ret = 1;
    if (psfi) memset(psfi, 0, sizeof *psfi);
    if (!(flags & SHGFI_PIDL) || !pszPath || !psfi) return 0;
    char *path = join("/", pszPath);
    if (lstat(path, &st)) {
        free(path);
        return 0;
    }
    int dir = is_dir(path);
    if (flags & SHGFI_DISPLAYNAME)
        snprintf(psfi->szDisplayName, sizeof psfi->szDisplayName, "%s", name_of(path));
    if (flags & SHGFI_TYPENAME)
        type_name(psfi->szTypeName, sizeof psfi->szTypeName, name_of(path), dir);
    if (flags & SHGFI_SYSICONINDEX) {
        psfi->iIcon = dir ? 3 : 0;
        ret = (uintptr_t)&image_list;
    }
    free(path);
    return ret;
}

/* The full path into a buffer of 260; FALSE when it does not fit. */
int SHGetPathFromIDList(const void *pidl, char *pszPath)
{
    if (!pidl || !pszPath) return 0;
    char *path = join("/", pidl);
    int fits = strlen(path) < 260;
    strcpy(pszPath, fits ? path : "");
    free(path);
    return fits;
}

/* The STRRET's string, malloc'd; a STRRET_WSTR string is handed over as it is. */
int StrRetToStr(STRRET *pstr, const void *pidl, char **ppsz)
{
    if (!ppsz) return E_INVALIDARG;
    *ppsz = NULL;
    if (pstr && pstr->uType == STRRET_WSTR && pstr->pOleStr) {
        *ppsz = pstr->pOleStr;
        pstr->pOleStr = NULL;
    } else if (pstr && pstr->uType == STRRET_CSTR) {
        *ppsz = strndup(pstr->cStr, sizeof pstr->cStr - 1);
    }
    return *ppsz ? S_OK : E_INVALIDARG;
}

/* An existing directory that cannot be written. */
int PathIsSystemFolder(const char *path, unsigned attrs)
{
    return path && is_dir(path) && access(path, W_OK) != 0;
}

/* Mono draws the ListView itself: there is no native list to take the message. */
intptr_t SendMessage(void *hwnd, unsigned msg, uintptr_t wParam, intptr_t lParam)
{
    return 0;
}
