/*
 * STAND-IN for Windows kernel32.dll: GetPrivateProfileString only, for the three
 * DllImport("kernel32") declarations in PrivacySDK/Helper/FirefoxHelper.cs.
 * It is not Windows code. Mono loads it as libkernel32.so.
 *
 * The declarations set no CharSet, so Mono passes strings as UTF-8 char* and the
 * StringBuilder / byte[] results as char buffers: this is the ANSI form of the call.
 * It reads the INI file for real, with the Win32 rules the callers rely on:
 *  - section NULL: all section names; key NULL: all key names of the section; each
 *    list is null-separated and ends in a double null;
 *  - the number of chars copied is returned (not counting the final null);
 *  - a buffer too small returns size-2 for a list and size-1 for a value;
 *  - missing file, section or key: the default is copied (trailing blanks dropped);
 *  - names match case-insensitively, blanks around names and values are dropped,
 *    a value in matching quotes loses them, lines starting with ';' are comments;
 *  - the file name is taken as Windows takes it: '\' separates folders and case is
 *    ignored when the name as given is not found.
 * Two declarations pass an int 0 in place of the section or key pointer; on 64-bit
 * only the low 32 bits of that argument are defined, so a pointer whose low 32 bits
 * are all zero is taken as that NULL.
 */
#include <dirent.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>

static int is_null(const char *p) { return (uint32_t)(uintptr_t)p == 0; }

static char *trim(char *s)
{
    char *e;
    while (*s == ' ' || *s == '\t') s++;
    e = s + strlen(s);
    while (e > s && (e[-1] == ' ' || e[-1] == '\t' || e[-1] == '\r')) *--e = 0;
    return s;
}

/* Copies one string; a cut value returns size-1. */
static int copy_value(const char *v, char *buf, int size)
{
    int len = (int)strlen(v);
    if (size <= 0) return 0;
    if (len > size - 1) len = size - 1;
    memcpy(buf, v, len);
    buf[len] = 0;
    return len;
}

/* Appends one name to a double-null list; returns -1 once the buffer is full. */
static int list_add(const char *name, char *buf, int size, int *pos)
{
    int len = (int)strlen(name);
    if (*pos + len + 2 > size) {
        int n = size - 2 - *pos;
        if (n > 0) { memcpy(buf + *pos, name, n); *pos += n; }
        buf[size - 2] = 0;
        buf[size - 1] = 0;
        return -1;
    }
    memcpy(buf + *pos, name, len);
    *pos += len;
    buf[(*pos)++] = 0;
    buf[*pos] = 0;
    return 0;
}

/* Opens path, matching each folder and file name without regard to case if need be. */
static FILE *open_file(const char *path)
{
    FILE *f = fopen(path, "rb");
    char *copy, *out, *comp, *save = NULL;
    struct stat st;
    if (f) return f;
    copy = strdup(path);
    out = malloc(strlen(path) + 3);
    strcpy(out, path[0] == '/' ? "" : ".");
    for (comp = strtok_r(copy, "/", &save); comp; comp = strtok_r(NULL, "/", &save)) {
        size_t n = strlen(out);
        sprintf(out + n, "/%s", comp);
        if (stat(out, &st) != 0) {
            DIR *d;
            struct dirent *e = NULL;
            out[n] = 0;
            if ((d = opendir(n ? out : "/")) != NULL) {
                while ((e = readdir(d)) != NULL && strcasecmp(e->d_name, comp) != 0) ;
                if (e) sprintf(out + n, "/%s", e->d_name);
                closedir(d);
            }
            if (!e) break;
        }
    }
    if (!comp) f = fopen(out, "rb");
    free(copy);
    free(out);
    return f;
}

static char *read_file(const char *name)
{
    char *path = strdup(name), *p, *data = NULL;
    FILE *f;
    long n;
    for (p = path; *p; p++) if (*p == '\\') *p = '/';
    f = open_file(path);
    free(path);
    if (!f) return NULL;
    if (fseek(f, 0, SEEK_END) == 0 && (n = ftell(f)) >= 0 && fseek(f, 0, SEEK_SET) == 0
        && (data = malloc(n + 1)) != NULL) {
        n = (long)fread(data, 1, n, f);
        data[n] = 0;
    }
    fclose(f);
    return data;
}

int GetPrivateProfileString(const char *section, const char *key, const char *def,
                            char *buf, int size, const char *file)
{
    char *data, *line, *next, *cur = NULL, *eq, *v, *dflt;
    int pos = 0, listing, found_section = 0, ret;
    size_t vl;

    if (is_null(buf) || size <= 0) return 0;
    buf[0] = 0;
    if (size == 1) return 0;
    buf[1] = 0;

    data = is_null(file) ? NULL : read_file(file);
    listing = is_null(section) || is_null(key);
    if (data) {
        line = data;
        if ((unsigned char)line[0] == 0xEF && (unsigned char)line[1] == 0xBB && (unsigned char)line[2] == 0xBF) line += 3;
        for (; line; line = next) {
            next = strchr(line, '\n');
            if (next) *next++ = 0;
            line = trim(line);
            if (!*line || *line == ';') continue;
            if (*line == '[') {
                char *end = strchr(++line, ']');
                if (end) *end = 0;
                cur = trim(line);
                if (is_null(section)) {
                    if (list_add(cur, buf, size, &pos) < 0) { free(data); return size - 2; }
                } else if (strcasecmp(cur, section) == 0) {
                    found_section = 1;
                }
                continue;
            }
            if (is_null(section) || !cur || strcasecmp(cur, section) != 0) continue;
            eq = strchr(line, '=');
            if (eq) *eq = 0;
            v = eq ? trim(eq + 1) : "";
            line = trim(line);
            if (is_null(key)) {
                if (list_add(line, buf, size, &pos) < 0) { free(data); return size - 2; }
            } else if (strcasecmp(line, key) == 0) {
                vl = strlen(v);
                if (vl >= 2 && (v[0] == '"' || v[0] == '\'') && v[vl - 1] == v[0]) { v[vl - 1] = 0; v++; }
                ret = copy_value(v, buf, size);
                free(data);
                return ret;
            }
        }
        free(data);
        if (is_null(section) || (is_null(key) && found_section && pos > 0)) return pos;
    }
    if (listing && is_null(section)) return 0;
    /* Not found: the default, without its trailing blanks. */
    dflt = strdup(is_null(def) ? "" : def);
    vl = strlen(dflt);
    while (vl > 0 && dflt[vl - 1] == ' ') dflt[--vl] = 0;
    ret = copy_value(dflt, buf, size);
    if (listing && ret < size - 1) buf[ret + 1] = 0;
    free(dflt);
    return ret;
}
