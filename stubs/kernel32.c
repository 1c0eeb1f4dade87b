/*
 * STAND-IN for the Windows kernel32 INI reader: GetPrivateProfileString, with UTF-16 strings as
 * .NET passes them (CharSet.Unicode). It reads [section] and key=value lines of a UTF-8 INI file,
 * matching names without case, trimming blanks and skipping ; comments. Charsets are converted
 * with glibc iconv.
 */
#include <ctype.h>
#include <iconv.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

static char *convert(const char *from, const char *to, const char *in, size_t len, size_t *outLen)
{
    size_t cap = len * 4 + 4;
    char *out = calloc(1, cap);
    char *ip = (char *)in, *op = out;
    size_t il = len, ol = cap - 4;
    iconv_t cd = iconv_open(to, from);
    if (cd != (iconv_t)-1)
    {
        iconv(cd, &ip, &il, &op, &ol);
        iconv_close(cd);
    }
    *outLen = op - out;
    return out;
}

static char *to_utf8(const uint16_t *s)
{
    size_t n = 0, len;
    if (s == NULL)
        return NULL;
    while (s[n] != 0)
        n++;
    return convert("UTF-16LE", "UTF-8", (const char *)s, n * 2, &len);
}

static char *trim(char *s)
{
    while (isspace((unsigned char)*s))
        s++;
    char *end = s + strlen(s);
    while (end > s && isspace((unsigned char)end[-1]))
        *--end = '\0';
    return s;
}

/* The value of key in section, or NULL when the file, section or key is missing. */
static char *find_value(const char *file, const char *section, const char *key)
{
    FILE *f = file != NULL ? fopen(file, "r") : NULL;
    char line[4096], *value = NULL;
    int inSection = 0;
    if (f == NULL)
        return NULL;
    while (value == NULL && fgets(line, sizeof line, f) != NULL)
    {
        char *s = trim(line);
        char *eq = strchr(s, '=');
        if (*s == ';' || *s == '\0')
            continue;
        if (*s == '[')
        {
            char *close = strchr(s, ']');
            if (close != NULL)
                *close = '\0';
            inSection = strcasecmp(trim(s + 1), section) == 0;
        }
        else if (inSection && eq != NULL)
        {
            *eq = '\0';
            if (strcasecmp(trim(s), key) == 0)
                value = strdup(trim(eq + 1));
        }
    }
    fclose(f);
    return value;
}

uint32_t GetPrivateProfileString(const uint16_t *appName, const uint16_t *keyName, const uint16_t *defaultValue,
    uint16_t *returned, uint32_t size, const uint16_t *fileName)
{
    char *section = to_utf8(appName), *key = to_utf8(keyName), *file = to_utf8(fileName);
    char *value = (section != NULL && key != NULL) ? find_value(file, section, key) : NULL;
    char *text = value != NULL ? value : to_utf8(defaultValue);
    size_t bytes = 0;
    uint16_t *wide = text != NULL ? (uint16_t *)convert("UTF-8", "UTF-16LE", text, strlen(text), &bytes) : NULL;

    /* At most size - 1 characters and a terminator; the count copied is returned. */
    uint32_t count = 0;
    if (size > 0)
    {
        count = (uint32_t)(bytes / 2);
        if (count > size - 1)
            count = size - 1;
        if (count > 0)
            memcpy(returned, wide, count * 2);
        returned[count] = 0;
    }
    free(wide);
    free(text);
    free(section);
    free(key);
    free(file);
    return count;
}
