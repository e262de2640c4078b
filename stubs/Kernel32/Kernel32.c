/* Replacement for Windows' INI calls in Kernel32.dll (GetPrivateProfileString and
   WritePrivateProfileString), built into Kernel32.dll.so, which .NET loads for
   [DllImport("Kernel32.dll")]. Strings come in UTF-16, as CharSet.Unicode passes them; the file is
   plain UTF-8 INI: [SECTION] lines and KEY=value lines, names matched case-insensitively. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

typedef uint16_t wchar;

/* A new UTF-8 copy of a UTF-16 string. */
static char *to_utf8(const wchar *s)
{
    size_t n = 0;
    while (s[n]) n++;
    char *out = malloc(n * 3 + 1), *p = out;
    for (size_t i = 0; i < n; i++) {
        uint32_t c = s[i];
        if (c >= 0xD800 && c < 0xDC00 && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
        if (c < 0x80) {
            *p++ = c;
        } else if (c < 0x800) {
            *p++ = 0xC0 | c >> 6;
            *p++ = 0x80 | (c & 0x3F);
        } else if (c < 0x10000) {
            *p++ = 0xE0 | c >> 12;
            *p++ = 0x80 | (c >> 6 & 0x3F);
            *p++ = 0x80 | (c & 0x3F);
        } else {
            *p++ = 0xF0 | c >> 18;
            *p++ = 0x80 | (c >> 12 & 0x3F);
            *p++ = 0x80 | (c >> 6 & 0x3F);
            *p++ = 0x80 | (c & 0x3F);
        }
    }
    *p = 0;
    return out;
}

/* UTF-8 into a UTF-16 buffer of size units, truncated to size - 1 and ended with 0. */
static int to_utf16(const char *s, size_t len, wchar *buf, int size)
{
    const unsigned char *p = (const unsigned char *)s, *end = p + len;
    int n = 0;
    if (size <= 0) return 0;
    while (p < end) {
        uint32_t c = *p++;
        int extra = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
        if (extra) c &= 0x3F >> extra;
        while (extra-- > 0 && p < end) c = c << 6 | (*p++ & 0x3F);
        if (c >= 0x10000) {
            if (n + 2 > size - 1) break;
            c -= 0x10000;
            buf[n++] = 0xD800 + (c >> 10);
            buf[n++] = 0xDC00 + (c & 0x3FF);
        } else {
            if (n + 1 > size - 1) break;
            buf[n++] = c;
        }
    }
    buf[n] = 0;
    return n;
}

static char *read_all(const char *path, size_t *len)
{
    FILE *f = fopen(path, "rb");
    *len = 0;
    if (!f) return NULL;
    fseek(f, 0, SEEK_END);
    long n = ftell(f);
    fseek(f, 0, SEEK_SET);
    char *text = malloc(n + 1);
    *len = fread(text, 1, n, f);
    text[*len] = 0;
    fclose(f);
    return text;
}

static int is_space(char c)
{
    return c == ' ' || c == '\t' || c == '\r';
}

/* Is [b, e) the name, ignoring case and surrounding blanks? */
static int same_name(const char *b, const char *e, const char *name)
{
    while (b < e && is_space(*b)) b++;
    while (e > b && is_space(e[-1])) e--;
    return (size_t)(e - b) == strlen(name) && strncasecmp(b, name, e - b) == 0;
}

/* Looks up key in section. *sec_end: where the section's lines end (NULL if there is no such
   section); *line, *line_end: the key's line; the value's bounds in *val, *val_end. */
typedef struct {
    const char *sec_end, *line, *line_end, *val, *val_end;
} found_t;

static found_t find(const char *text, size_t len, const char *sec, const char *key)
{
    found_t r = {0};
    int in_sec = 0;
    for (const char *b = text, *end = text + len; b < end;) {
        const char *e = memchr(b, '\n', end - b);
        const char *next = e ? e + 1 : end;
        if (!e) e = end;
        const char *s = b;
        while (s < e && is_space(*s)) s++;
        if (s < e && *s == '[') {
            const char *close = memchr(s, ']', e - s);
            in_sec = close && same_name(s + 1, close, sec);
            if (in_sec && r.sec_end) in_sec = 0; /* only the first such section */
        } else if (in_sec && !r.line) {
            const char *eq = memchr(s, '=', e - s);
            if (eq && same_name(s, eq, key)) {
                r.line = b;
                r.line_end = next;
                r.val = eq + 1;
                r.val_end = e;
                while (r.val < r.val_end && is_space(*r.val)) r.val++;
                while (r.val_end > r.val && is_space(r.val_end[-1])) r.val_end--;
            }
        }
        if (in_sec) r.sec_end = next;
        b = next;
    }
    return r;
}

int GetPrivateProfileString(const wchar *app, const wchar *key, const wchar *def, wchar *buf, int size, const wchar *file)
{
    char *sec = to_utf8(app), *name = to_utf8(key), *path = to_utf8(file);
    static const wchar empty[1] = {0};
    char *dflt = to_utf8(def ? def : empty);
    size_t len;
    char *text = read_all(path, &len);
    found_t r = text ? find(text, len, sec, name) : (found_t){0};
    int n = r.line ? to_utf16(r.val, r.val_end - r.val, buf, size) : to_utf16(dflt, strlen(dflt), buf, size);
    free(text);
    free(sec);
    free(name);
    free(path);
    free(dflt);
    return n;
}

int WritePrivateProfileString(const wchar *app, const wchar *key, const wchar *value, const wchar *file)
{
    char *sec = to_utf8(app), *name = to_utf8(key), *val = to_utf8(value), *path = to_utf8(file);
    size_t len;
    char *text = read_all(path, &len);
    if (!text) text = calloc(1, 1);
    found_t r = find(text, len, sec, name);
    /* What goes before the new line, what comes after it, and the section header if it's new. */
    const char *cut = r.line ? r.line : r.sec_end ? r.sec_end : text + len;
    const char *rest = r.line ? r.line_end : cut;
    int need_nl = cut > text && cut[-1] != '\n';
    long long ok = 0;
    FILE *f = fopen(path, "wb");
    if (f) {
        fwrite(text, 1, cut - text, f);
        if (need_nl) fputs("\n", f);
        if (!r.sec_end) fprintf(f, "[%s]\n", sec);
        fprintf(f, "%s=%s\n", name, val);
        fwrite(rest, 1, text + len - rest, f);
        ok = fclose(f) == 0;
    }
    free(text);
    free(sec);
    free(name);
    free(val);
    free(path);
    return ok;
}
