/* Stand-in for the two KERNEL32.DLL profile-string calls that IniFile imports, built off Windows
   into KERNEL32.DLL.so beside the program. Strings arrive as UTF-16; the file is UTF-8 text of
   [Section] and Key=Value lines, sections and keys matched case-insensitively (ASCII). */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

typedef uint16_t utf16;

static char *to_utf8(const utf16 *s)
{
    static const unsigned char lead[] = {0, 0xC0, 0xE0, 0xF0};
    size_t n = 0;
    while (s[n])
        n++;
    unsigned char *out = malloc(n * 3 + 1), *o = out;
    for (size_t i = 0; i < n; i++)
    {
        uint32_t c = s[i];
        if (c >= 0xD800 && c < 0xDC00 && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
        int extra = c < 0x80 ? 0 : c < 0x800 ? 1 : c < 0x10000 ? 2 : 3;
        *o++ = lead[extra] | c >> 6 * extra;
        while (extra--)
            *o++ = 0x80 | (c >> 6 * extra & 0x3F);
    }
    *o = 0;
    return (char *)out;
}

/* Copies UTF-8 text into out as UTF-16, at most size - 1 units and a terminating 0; returns the
   units copied. */
static int copy_utf16(const char *text, size_t len, utf16 *out, int size)
{
    const unsigned char *s = (const unsigned char *)text;
    int n = 0;
    if (size <= 0)
        return 0;
    for (size_t i = 0; i < len;)
    {
        uint32_t c = s[i++];
        int extra = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
        if (extra)
            c &= 0x3F >> extra;
        while (extra-- && i < len)
            c = c << 6 | (s[i++] & 0x3F);
        if (n + 1 + (c >= 0x10000) > size - 1)
            break;
        if (c >= 0x10000)
        {
            out[n++] = 0xD800 + ((c - 0x10000) >> 10);
            c = 0xDC00 + (c & 0x3FF);
        }
        out[n++] = c;
    }
    out[n] = 0;
    return n;
}

static char *read_file(const char *path, size_t *len)
{
    FILE *f = fopen(path, "rb");
    *len = 0;
    if (!f)
        return calloc(1, 1);
    fseek(f, 0, SEEK_END);
    long size = ftell(f);
    rewind(f);
    char *text = malloc(size > 0 ? size : 1);
    *len = fread(text, 1, size > 0 ? size : 0, f);
    fclose(f);
    return text;
}

static int is_blank(char c)
{
    return c == ' ' || c == '\t' || c == '\r' || c == '\n';
}

static void trim(const char *t, size_t *from, size_t *to)
{
    while (*from < *to && is_blank(t[*from]))
        (*from)++;
    while (*to > *from && is_blank(t[*to - 1]))
        (*to)--;
}

static int same(const char *t, size_t from, size_t to, const char *name)
{
    return to - from == strlen(name) && strncasecmp(t + from, name, to - from) == 0;
}

/* Returns 2 when the key is in the section: [*from, *to) is its line and [*value, *value_end)
   its trimmed value. Returns 1 when only the section is there, *from = *to just past its last
   non-blank line; 0 when it is not, *from = *to = len. */
static int find(const char *t, size_t len, const char *section, const char *key,
                size_t *from, size_t *to, size_t *value, size_t *value_end)
{
    int in_section = 0, found = 0;
    *from = *to = len;
    for (size_t start = 0, next; start < len; start = next)
    {
        const char *newline = memchr(t + start, '\n', len - start);
        next = newline ? (size_t)(newline - t) + 1 : len;
        size_t a = start, b = next;
        trim(t, &a, &b);
        if (a == b)
            continue;
        const char *close = t[a] == '[' ? memchr(t + a, ']', b - a) : NULL;
        if (close)
        {
            size_t name = a + 1, name_end = close - t;
            trim(t, &name, &name_end);
            in_section = same(t, name, name_end, section);
            found |= in_section;
        }
        if (!in_section)
            continue;
        *from = *to = next;
        const char *equals = close ? NULL : memchr(t + a, '=', b - a);
        if (!equals)
            continue;
        size_t key_end = equals - t;
        trim(t, &a, &key_end);
        if (!same(t, a, key_end, key))
            continue;
        *from = start;
        *value = equals - t + 1;
        *value_end = b;
        trim(t, value, value_end);
        return 2;
    }
    return found;
}

int GetPrivateProfileStringW(const utf16 *section, const utf16 *key, const utf16 *def,
                             utf16 *ret, int size, const utf16 *path)
{
    char *s = to_utf8(section), *k = to_utf8(key), *d = to_utf8(def), *p = to_utf8(path);
    size_t len, from, to, value, value_end;
    char *t = read_file(p, &len);
    int n;
    if (find(t, len, s, k, &from, &to, &value, &value_end) == 2)
    {
        if (value_end - value >= 2 && t[value] == '"' && t[value_end - 1] == '"')
            value++, value_end--;
        n = copy_utf16(t + value, value_end - value, ret, size);
    }
    else
        n = copy_utf16(d, strlen(d), ret, size);
    free(s), free(k), free(d), free(p), free(t);
    return n;
}

int WritePrivateProfileStringW(const utf16 *section, const utf16 *key, const utf16 *val,
                               const utf16 *path)
{
    char *s = to_utf8(section), *k = to_utf8(key), *v = to_utf8(val), *p = to_utf8(path);
    size_t len, from, to, value, value_end;
    char *t = read_file(p, &len);
    int place = find(t, len, s, k, &from, &to, &value, &value_end), ok = 0;
    FILE *f = fopen(p, "wb");
    if (f)
    {
        fwrite(t, 1, from, f);
        if (from > 0 && t[from - 1] != '\n')
            fputc('\n', f);
        if (place == 0)
            fprintf(f, "[%s]\n", s);
        fprintf(f, "%s=%s\n", k, v);
        fwrite(t + to, 1, len - to, f);
        ok = !ferror(f);
        ok = fclose(f) == 0 && ok;
    }
    free(s), free(k), free(v), free(p), free(t);
    return ok;
}
