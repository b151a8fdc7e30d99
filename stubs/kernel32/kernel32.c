/* Stand-in for the Windows kernel32 functions the programs call through P/Invoke (built as libkernel32.so beside each exe).
   GetPrivateProfileString reads a key of a section from an INI file; LoadLibrary/GetProcAddress load a native module with dlopen/dlsym. */
#include <dlfcn.h>
#include <stdio.h>
#include <string.h>
#include <strings.h>

static char *trim(char *s)
{
    char *e;
    while (*s == ' ' || *s == '\t') s++;
    e = s + strlen(s);
    while (e > s && (e[-1] == ' ' || e[-1] == '\t' || e[-1] == '\r' || e[-1] == '\n')) *--e = 0;
    return s;
}

int GetPrivateProfileString(const char *section, const char *key, const char *def, char *ret, int size, const char *path)
{
    char line[4096], *s, *eq;
    int in_section = 0;
    const char *value = def ? def : "";
    char found[4096];
    FILE *f;

    if (size <= 0) return 0;
    f = fopen(path, "r");
    if (f) {
        while (fgets(line, sizeof line, f)) {
            s = trim(line);
            if (!strncmp(s, "\xEF\xBB\xBF", 3)) s += 3;
            if (*s == '[') {
                char *end = strchr(s, ']');
                if (end) *end = 0;
                in_section = !strcasecmp(trim(s + 1), section);
            } else if (in_section && (eq = strchr(s, '='))) {
                *eq = 0;
                if (!strcasecmp(trim(s), key)) {
                    snprintf(found, sizeof found, "%s", trim(eq + 1));
                    value = found;
                    break;
                }
            }
        }
        fclose(f);
    }
    snprintf(ret, size, "%s", value);
    return (int)strlen(ret);
}
int GetPrivateProfileStringA(const char *, const char *, const char *, char *, int, const char *) __attribute__((alias("GetPrivateProfileString")));

/* The file name arrives as UTF-16 (CharSet.Unicode). */
void *LoadLibrary(const unsigned short *name)
{
    char path[4096];
    size_t n = 0;
    for (; *name && n + 4 < sizeof path; name++) {
        unsigned c = *name;
        if (c >= 0xD800 && c < 0xDC00 && name[1]) { c = 0x10000 + ((c - 0xD800) << 10) + (name[1] - 0xDC00); name++; }
        if (c < 0x80) path[n++] = c;
        else if (c < 0x800) { path[n++] = 0xC0 | c >> 6; path[n++] = 0x80 | (c & 0x3F); }
        else if (c < 0x10000) { path[n++] = 0xE0 | c >> 12; path[n++] = 0x80 | (c >> 6 & 0x3F); path[n++] = 0x80 | (c & 0x3F); }
        else { path[n++] = 0xF0 | c >> 18; path[n++] = 0x80 | (c >> 12 & 0x3F); path[n++] = 0x80 | (c >> 6 & 0x3F); path[n++] = 0x80 | (c & 0x3F); }
    }
    path[n] = 0;
    return dlopen(path, RTLD_NOW);
}
void *LoadLibraryW(const unsigned short *) __attribute__((alias("LoadLibrary")));

void *GetProcAddress(void *module, const char *name)
{
    return module ? dlsym(module, name) : NULL;
}
