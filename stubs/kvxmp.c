/*
 * STAND-IN, not the real engine: the XMP part of libkvfilter.so. It finds the XMP packet in the
 * input's bytes and returns it; exempi parses the packet and lists its leaf properties as
 * path/value pairs, all UTF-8.
 */
#define _GNU_SOURCE
#include <pthread.h>
#include <stdlib.h>
#include <string.h>

#include <exempi/xmp.h>

#include "kvfilter.h"

typedef struct { char *pcString; int cbSize; } KVString;
typedef struct { KVString usXPathToElement; KVString usValue; } KVXmpInfoElem;
typedef struct
{
    int bIsLittleEndian;
    int encoding;
    KVString usXpacketData;
    unsigned int nNoOfElements;
    KVXmpInfoElem *pXmpInfoElems;
} KVXmpInfo;

static pthread_once_t xmp_once = PTHREAD_ONCE_INIT;
static pthread_mutex_t xmp_lock = PTHREAD_MUTEX_INITIALIZER;

static void init_exempi(void)
{
    xmp_init();
}

static KVString copy_string(const char *s, size_t len)
{
    KVString k = { malloc(len + 1), (int)len };
    memcpy(k.pcString, s, len);
    k.pcString[len] = '\0';
    return k;
}

/* The packet: <?xpacket begin .. <?xpacket end ...?>, else <x:xmpmeta .. </x:xmpmeta>. */
static const char *find_packet(const char *data, size_t size, size_t *len)
{
    const char *begin = memmem(data, size, "<?xpacket begin", 15);
    const char *end = begin != NULL ? memmem(begin, size - (begin - data), "<?xpacket end", 13) : NULL;
    const char *close = end != NULL ? memmem(end, size - (end - data), "?>", 2) : NULL;
    if (close == NULL)
    {
        begin = memmem(data, size, "<x:xmpmeta", 10);
        end = begin != NULL ? memmem(begin, size - (begin - data), "</x:xmpmeta>", 12) : NULL;
        if (end == NULL)
            return NULL;
        close = end + 10;
    }
    *len = close + 2 - begin;
    return begin;
}

static void list_properties(const char *packet, size_t len, KVXmpInfo *out)
{
    pthread_once(&xmp_once, init_exempi);
    pthread_mutex_lock(&xmp_lock);
    XmpPtr xmp = xmp_new(packet, len);
    XmpIteratorPtr it = xmp != NULL ? xmp_iterator_new(xmp, NULL, NULL, XMP_ITER_JUSTLEAFNODES) : NULL;
    if (it != NULL)
    {
        XmpStringPtr schema = xmp_string_new(), path = xmp_string_new(), value = xmp_string_new();
        uint32_t options;
        unsigned int cap = 0;
        while (xmp_iterator_next(it, schema, path, value, &options))
        {
            const char *p = xmp_string_cstr(path), *v = xmp_string_cstr(value);
            if (*p == '\0' || !XMP_IS_PROP_SIMPLE(options))
                continue;
            if (out->nNoOfElements == cap)
            {
                cap = cap * 2 + 8;
                out->pXmpInfoElems = realloc(out->pXmpInfoElems, cap * sizeof *out->pXmpInfoElems);
            }
            KVXmpInfoElem *e = &out->pXmpInfoElems[out->nNoOfElements++];
            e->usXPathToElement = copy_string(p, strlen(p));
            e->usValue = copy_string(v, strlen(v));
        }
        xmp_string_free(schema);
        xmp_string_free(path);
        xmp_string_free(value);
        xmp_iterator_free(it);
    }
    if (xmp != NULL)
        xmp_free(xmp);
    pthread_mutex_unlock(&xmp_lock);
}

static int xmp_info(FilterContext *ctx, unsigned char *data, size_t size, KVXmpInfo *out)
{
    memset(out, 0, sizeof *out);
    out->bIsLittleEndian = 1;
    out->encoding = KVCS_UTF8;
    if (data == NULL)
        return kv_fail(ctx, KVERR_badInputStream);

    size_t len;
    const char *packet = find_packet((const char *)data, size, &len);
    if (packet != NULL)
    {
        out->usXpacketData = copy_string(packet, len);
        list_properties(packet, len, out);
    }
    free(data);
    return KVERR_Success;
}

int kv_xmp_file(FilterContext *ctx, const char *file, void *out)
{
    size_t size = 0;
    unsigned char *data = kv_read_file(file, &size);
    return xmp_info(ctx, data, size, out);
}

int kv_xmp_stream(FilterContext *ctx, KVInputStream *input, void *out)
{
    size_t size = 0;
    unsigned char *data = kv_read_stream(input, &size);
    return xmp_info(ctx, data, size, out);
}

int kv_xmp_free(FilterContext *ctx, void *p)
{
    (void)ctx;
    KVXmpInfo *info = p;
    for (unsigned int i = 0; info->pXmpInfoElems != NULL && i < info->nNoOfElements; i++)
    {
        free(info->pXmpInfoElems[i].usXPathToElement.pcString);
        free(info->pXmpInfoElems[i].usValue.pcString);
    }
    free(info->pXmpInfoElems);
    free(info->usXpacketData.pcString);
    return 1;
}
