/*
 * STAND-IN, not the real engine: the core of libkvfilter.so, standing in for the commercial
 * multi-format document-filter engine so that the .NET library can run here. It fills the
 * revision-7 interface table, keeps one context per session, detects a few formats by their
 * signature, and filters text only, converting charsets with glibc iconv. It refuses every
 * licence, because it cannot validate one.
 */
#include <errno.h>
#include <fcntl.h>
#include <iconv.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>
#include <unistd.h>

#include "kvfilter.h"

#define KVFLTINTERFACE_REVISION 7
#define INTERFACE_SLOTS 55
#define CHUNK_INPUT 4096

/* KVFilterOption numbers */
enum
{
    KVFLT_SETOOPSRCFILE = 0, KVFLT_SETTEMPDIRECTORY = 2, KVFLT_SETXMLCONFIGINFO = 3, KVFLT_SETSRCPASSWORD = 4,
    KVFLT_LOGICALPDF = 5, KVFLT_CHARSETDETECTION = 25
};

typedef struct { char *pcText; int cbText; } KVFilterOutput;
typedef struct { int eClass; int eFormat; long lVersion; unsigned long ulAttributes; } DocFormatInfo;

/* A growing byte buffer. */
typedef struct { char *p; size_t n, cap; } Buf;

/* A stream being filtered: the caller's KVInputStream (copied), its own read offset, and the
 * conversion state that carries over from one chunk to the next. */
typedef struct
{
    KVInputStream in;
    Source src;
    long offset;
    int started;
    iconv_t cd;
    const char *from;
    unsigned char carry[16];
    size_t nCarry;
} StreamContext;

/* ---------------------------------------------------------------- shared helpers */

int kv_fail(FilterContext *ctx, int code)
{
    if (ctx != NULL)
        ctx->lastError = code;
    return code;
}

static void buf_reserve(Buf *b, size_t extra)
{
    if (b->n + extra > b->cap)
    {
        b->cap = (b->n + extra) * 2;
        b->p = realloc(b->p, b->cap);
    }
}

long kv_source_read(Source *src, long offset, unsigned char *buf, long size)
{
    long total = 0;
    if (src->in == NULL)
    {
        while (total < size)
        {
            ssize_t n = pread(src->fd, buf + total, size - total, offset + total);
            if (n < 0)
                return -1;
            if (n == 0)
                break;
            total += n;
        }
        return total;
    }

    /* The same .NET stream may have been read through another KVInputStream since. */
    if (src->in->fpTell(src->in) != offset && !src->in->fpSeek(src->in, offset, SEEK_SET))
        return -1;
    while (total < size)
    {
        unsigned int n = src->in->fpRead(src->in, buf + total, (unsigned int)(size - total));
        if (n == 0)
            break;
        total += n;
    }
    return total;
}

unsigned char *kv_read_all(Source *src, size_t *size)
{
    Buf b = { NULL, 0, 0 };
    for (;;)
    {
        buf_reserve(&b, 65536);
        long n = kv_source_read(src, (long)b.n, (unsigned char *)b.p + b.n, 65536);
        if (n < 0)
        {
            free(b.p);
            return NULL;
        }
        if (n == 0)
            break;
        b.n += n;
    }
    *size = b.n;
    return (unsigned char *)b.p;
}

unsigned char *kv_read_file(const char *path, size_t *size)
{
    Source src = { open(path, O_RDONLY), NULL };
    if (src.fd < 0)
        return NULL;
    unsigned char *data = kv_read_all(&src, size);
    close(src.fd);
    return data;
}

unsigned char *kv_read_stream(KVInputStream *in, size_t *size)
{
    Source src = { -1, in };
    if (!in->fpOpen(in))
        return NULL;
    unsigned char *data = kv_read_all(&src, size);
    in->fpClose(in);
    return data;
}

int64_t kv_unix_to_filetime(int64_t seconds)
{
    return (seconds + KV_SECONDS_1601_TO_1970) * 10000000LL;
}

/* ---------------------------------------------------------------- format detection */

static int starts_with_nocase(const unsigned char *b, long n, const char *prefix)
{
    size_t len = strlen(prefix);
    return n >= (long)len && strncasecmp((const char *)b, prefix, len) == 0;
}

void kv_detect(const unsigned char *b, long n, int *docClass, int *docFormat)
{
    static const unsigned char ole[8] = { 0xD0, 0xCF, 0x11, 0xE0, 0xA1, 0xB1, 0x1A, 0xE1 };
    static const char odt[] = "application/vnd.oasis.opendocument.text";

    *docClass = adWORDPROCESSOR;
    if (n <= 0)
    {
        *docClass = AutoDetFail;
        *docFormat = Unknown_Fmt;
    }
    else if (n >= 5 && memcmp(b, "%PDF-", 5) == 0)
    {
        *docClass = adDESKTOPPUBLSH;
        *docFormat = PDF_Fmt;
    }
    else if (n >= 30 && memcmp(b, "PK\3\4", 4) == 0)
    {
        /* An OpenDocument text names its type in a first, stored member called mimetype. */
        long nameLen = b[26] | (b[27] << 8), extraLen = b[28] | (b[29] << 8);
        long data = 30 + nameLen + extraLen;
        if (nameLen == 8 && n >= 38 && memcmp(b + 30, "mimetype", 8) == 0
            && n >= data + (long)sizeof odt - 1 && memcmp(b + data, odt, sizeof odt - 1) == 0)
        {
            *docFormat = SO_Text_XML_Fmt;
        }
        else
        {
            *docClass = adENCAPSULATION;
            *docFormat = PKZIP_Fmt;
        }
    }
    else if (n >= 8 && memcmp(b, ole, 8) == 0)
    {
        *docClass = adENCAPSULATION;
        *docFormat = OLE_Fmt;
    }
    else if (n >= 2 && ((b[0] == 0xFF && b[1] == 0xFE) || (b[0] == 0xFE && b[1] == 0xFF)))
        *docFormat = Unicode_Fmt;
    else if (starts_with_nocase(b, n, "<?xml"))
        *docFormat = XML_Fmt;
    else if (starts_with_nocase(b, n, "<html") || starts_with_nocase(b, n, "<!doctype html"))
        *docFormat = HTML_Fmt;
    else if (memchr(b, 0, n) == NULL)
        *docFormat = ASCII_Text_Fmt;
    else
    {
        *docClass = AutoDetNoFormat;
        *docFormat = Unknown_Fmt;
    }
}

static void detect_source(Source *src, int *docClass, int *docFormat)
{
    unsigned char head[CHUNK_INPUT];
    kv_detect(head, kv_source_read(src, 0, head, sizeof head), docClass, docFormat);
}

static int is_text_format(int docFormat)
{
    return docFormat == ASCII_Text_Fmt || docFormat == Unicode_Fmt || docFormat == HTML_Fmt || docFormat == XML_Fmt;
}

/* ---------------------------------------------------------------- charset conversion */

const char *kv_iconv_name(int charset, int bigEndian)
{
    switch (charset)
    {
    case KVCS_UNICODE:
    case KVCS_UTF16:
        return bigEndian ? "UTF-16BE" : "UTF-16LE";
    case KVCS_8859_1:
        return "ISO-8859-1";
    default:
        return "UTF-8";
    }
}

static iconv_t open_to(int charset, int bigEndian, const char *from)
{
    char to[40];
    snprintf(to, sizeof to, "%s%s", kv_iconv_name(charset, bigEndian), charset == KVCS_8859_1 ? "//TRANSLIT" : "");
    return iconv_open(to, from);
}

/* Converts what it can; returns how many bytes at the end form an incomplete sequence. An
 * invalid code unit of the source charset is skipped. */
static size_t convert(iconv_t cd, const char *from, const unsigned char *in, size_t len, Buf *out)
{
    size_t unit = strncmp(from, "UTF-16", 6) == 0 ? 2 : 1;
    char *ip = (char *)in;
    size_t il = len;
    while (il > 0)
    {
        buf_reserve(out, il * 4 + 16);
        char *op = out->p + out->n;
        size_t ol = out->cap - out->n;
        size_t r = iconv(cd, &ip, &il, &op, &ol);
        out->n = op - out->p;
        if (r != (size_t)-1 || errno == EINVAL)
            break;
        if (errno == EILSEQ)
        {
            ip += unit;
            il -= unit;
        }
    }
    return il;
}

char *kv_convert_text(const char *text, size_t len, const char *from, int charset, int bigEndian)
{
    Buf out = { NULL, 0, 0 };
    iconv_t cd = open_to(charset, bigEndian, from);
    if (cd != (iconv_t)-1)
    {
        convert(cd, from, (const unsigned char *)text, len, &out);
        iconv_close(cd);
    }
    buf_reserve(&out, 4);
    memset(out.p + out.n, 0, 4);    /* ends a UTF-16 string as well as an 8-bit one */
    return out.p;
}

/* ---------------------------------------------------------------- filtering */

static int stream_start(FilterContext *ctx, StreamContext *sc)
{
    unsigned char head[CHUNK_INPUT];
    int docClass, docFormat;
    long n = kv_source_read(&sc->src, 0, head, sizeof head);
    kv_detect(head, n, &docClass, &docFormat);
    if (docClass == AutoDetFail)
        return kv_fail(ctx, KVERR_badInputStream);
    if (!is_text_format(docFormat))
        return kv_fail(ctx, KVERR_FormatNotSupported);

    /* An unknown source charset is UTF-16 by its byte order mark, else UTF-8. */
    int bom = n >= 2 && ((head[0] == 0xFF && head[1] == 0xFE) || (head[0] == 0xFE && head[1] == 0xFF));
    const char *from = "UTF-8";
    if (ctx->srcCharset == KVCS_8859_1)
        from = "ISO-8859-1";
    else if (bom && ctx->srcCharset != KVCS_UTF8)
        from = "UTF-16";
    else if (ctx->srcCharset == KVCS_UNICODE || ctx->srcCharset == KVCS_UTF16)
        from = "UTF-16LE";

    sc->from = from;
    sc->cd = open_to(ctx->trgCharset, 0, from);
    if (sc->cd == (iconv_t)-1)
        return kv_fail(ctx, KVERR_General);
    sc->started = 1;
    return KVERR_Success;
}

/* The next chunk of text from at most 4 KB of input at a time; no text at the end. */
static int stream_next(FilterContext *ctx, StreamContext *sc, Buf *out)
{
    if (!sc->started)
    {
        int rc = stream_start(ctx, sc);
        if (rc != KVERR_Success)
            return rc;
    }

    while (out->n == 0)
    {
        unsigned char in[sizeof sc->carry + CHUNK_INPUT];
        memcpy(in, sc->carry, sc->nCarry);
        long n = kv_source_read(&sc->src, sc->offset, in + sc->nCarry, CHUNK_INPUT);
        if (n < 0)
            return kv_fail(ctx, KVERR_badInputStream);
        if (n == 0)
            break;
        sc->offset += n;
        size_t left = convert(sc->cd, sc->from, in, sc->nCarry + n, out);
        if (left > sizeof sc->carry)
            left = 0;
        memmove(sc->carry, in + sc->nCarry + n - left, left);
        sc->nCarry = left;
    }
    return KVERR_Success;
}

static void stream_end(StreamContext *sc)
{
    if (sc->started)
        iconv_close(sc->cd);
    sc->started = 0;
}

/* ---------------------------------------------------------------- the interface */

static FilterContext *fpInit(void *pMemAllocator, void *pDynLink, const char *keyViewDir, int outputCharSet,
    unsigned int flags)
{
    (void)pMemAllocator;
    (void)pDynLink;
    (void)keyViewDir;
    if (outputCharSet < KVCS_UNKNOWN || outputCharSet > KVCS_8859_1)
        return NULL;
    FilterContext *ctx = calloc(1, sizeof *ctx);
    ctx->trgCharset = outputCharSet == KVCS_UNKNOWN ? KVCS_UTF8 : outputCharSet;
    ctx->flags = flags;
    return ctx;
}

/* The stand-in cannot validate a licence, so it refuses every one. */
static FilterContext *fpInitWithLicenseData(void *pMemAllocator, void *pDynLink, const char *keyViewDir,
    const char *organization, const char *key, int outputCharSet, unsigned int flags)
{
    (void)pMemAllocator;
    (void)pDynLink;
    (void)keyViewDir;
    (void)organization;
    (void)key;
    (void)outputCharSet;
    (void)flags;
    return NULL;
}

static void fpShutdown(FilterContext *ctx)
{
    if (ctx == NULL)
        return;
    for (int i = 0; i < ctx->nXmlConfigs; i++)
    {
        XMLConfigInfo *c = &ctx->xmlConfigs[i];
        free(c->szRoot);
        free(c->szInMetaElement);
        free(c->szExMetaElement);
        free(c->szInContentElement);
        free(c->szExContentElement);
        free(c->szInAttribute);
    }
    free(ctx->xmlConfigs);
    free(ctx->oopSrcFile);
    free(ctx->tempDirectory);
    free(ctx->password);
    free(ctx);
}

static StreamContext *fpOpenStream(FilterContext *ctx, KVInputStream *input)
{
    if (ctx == NULL || input == NULL)
        return NULL;
    StreamContext *sc = calloc(1, sizeof *sc);
    sc->in = *input;
    sc->src.fd = -1;
    sc->src.in = &sc->in;
    if (!sc->in.fpOpen(&sc->in))
    {
        free(sc);
        kv_fail(ctx, KVERR_badInputStream);
        return NULL;
    }
    return sc;
}

static int fpCloseStream(FilterContext *ctx, StreamContext *sc)
{
    (void)ctx;
    if (sc == NULL)
        return 0;
    int ok = sc->in.fpClose(&sc->in);
    stream_end(sc);
    free(sc);
    return ok;
}

static int can_filter(FilterContext *ctx, Source *src)
{
    int docClass, docFormat;
    detect_source(src, &docClass, &docFormat);
    if (docClass == AutoDetFail)
        return kv_fail(ctx, KVERR_badInputStream);
    return is_text_format(docFormat) ? KVERR_Success : kv_fail(ctx, KVERR_FormatNotSupported);
}

static int fpCanFilterFile(FilterContext *ctx, const char *file)
{
    Source src = { open(file, O_RDONLY), NULL };
    int rc = can_filter(ctx, &src);
    if (src.fd >= 0)
        close(src.fd);
    return rc;
}

static int fpCanFilterStream(FilterContext *ctx, StreamContext *sc)
{
    return can_filter(ctx, &sc->src);
}

static int fpFilterStream(FilterContext *ctx, StreamContext *sc, KVFilterOutput *output, void *pSummaryInfo)
{
    (void)pSummaryInfo;
    Buf out = { NULL, 0, 0 };
    output->pcText = NULL;
    output->cbText = 0;
    int rc = stream_next(ctx, sc, &out);
    if (rc != KVERR_Success || out.n == 0)
    {
        free(out.p);
        return rc;
    }
    output->pcText = out.p;
    output->cbText = (int)out.n;
    return KVERR_Success;
}

static int fpFilterFile(FilterContext *ctx, const char *inputFile, const char *outputFile, void *pSummaryInfo)
{
    (void)pSummaryInfo;
    StreamContext sc;
    memset(&sc, 0, sizeof sc);
    sc.src.fd = open(inputFile, O_RDONLY);
    if (sc.src.fd < 0)
        return kv_fail(ctx, KVERR_badInputStream);

    int rc = stream_start(ctx, &sc);
    FILE *out = NULL;
    if (rc == KVERR_Success && (out = fopen(outputFile, "wb")) == NULL)
        rc = kv_fail(ctx, KVERR_CreateOutputFileFailed);
    while (rc == KVERR_Success)
    {
        Buf chunk = { NULL, 0, 0 };
        rc = stream_next(ctx, &sc, &chunk);
        size_t n = chunk.n;
        if (n > 0 && fwrite(chunk.p, 1, n, out) != n)
            rc = kv_fail(ctx, KVERR_CreateOutputFileFailed);
        free(chunk.p);
        if (n == 0)
            break;
    }
    if (out != NULL)
        fclose(out);
    stream_end(&sc);
    close(sc.src.fd);
    return rc;
}

static int get_doc_info(Source *src, DocFormatInfo *info)
{
    int docClass, docFormat;
    detect_source(src, &docClass, &docFormat);
    info->eClass = docClass;
    info->eFormat = docFormat;
    info->lVersion = 0;
    info->ulAttributes = 0;
    return docClass > 0;
}

static int fpGetDocInfoFile(FilterContext *ctx, const char *file, DocFormatInfo *info)
{
    (void)ctx;
    Source src = { open(file, O_RDONLY), NULL };
    int ok = get_doc_info(&src, info);
    if (src.fd >= 0)
        close(src.fd);
    return ok;
}

static int fpGetDocInfoStream(FilterContext *ctx, KVInputStream *input, DocFormatInfo *info)
{
    (void)ctx;
    Source src = { -1, input };
    if (!input->fpOpen(input))
    {
        unsigned char none = 0;
        kv_detect(&none, -1, &info->eClass, &info->eFormat);
        return 0;
    }
    int ok = get_doc_info(&src, info);
    input->fpClose(input);
    return ok;
}

static int summary_of(FilterContext *ctx, unsigned char *data, size_t size, KVSummaryInfoEx *out)
{
    out->nElem = 0;
    out->pElem = NULL;
    if (data == NULL)
        return kv_fail(ctx, KVERR_badInputStream);
    int rc = kv_summary(ctx, data, size, out);
    free(data);
    return rc;
}

static int fpGetOLESummaryInfoFile(FilterContext *ctx, const char *file, KVSummaryInfoEx *out)
{
    size_t size = 0;
    unsigned char *data = kv_read_file(file, &size);
    return summary_of(ctx, data, size, out);
}

static int fpGetOLESummaryInfo(FilterContext *ctx, KVInputStream *input, KVSummaryInfoEx *out)
{
    size_t size = 0;
    unsigned char *data = kv_read_stream(input, &size);
    return summary_of(ctx, data, size, out);
}

static int fpFreeOLESummaryInfo(FilterContext *ctx, KVSummaryInfoEx *info)
{
    (void)ctx;
    kv_summary_free(info);
    return 1;
}

static int fpGetTrgCharSet(FilterContext *ctx)
{
    return ctx->trgCharset;
}

static int fpSetTimeout(FilterContext *ctx, long timeout)
{
    ctx->timeout = timeout;
    return 1;
}

static int fpSetSrcCharSet(FilterContext *ctx, int charset)
{
    if (charset < KVCS_UNKNOWN || charset > KVCS_8859_1)
        return 0;
    ctx->srcCharset = charset;
    return 1;
}

static int fpGetKvErrorCodeEx(FilterContext *ctx)
{
    return ctx->lastError;
}

static char *copy_string(const char *s)
{
    return strdup(s != NULL ? s : "");
}

static int fpFilterConfig(FilterContext *ctx, int type, int value, void *p)
{
    struct stat st;
    switch (type)
    {
    case KVFLT_SETOOPSRCFILE:
        free(ctx->oopSrcFile);
        ctx->oopSrcFile = copy_string(p);
        return 1;
    case KVFLT_SETTEMPDIRECTORY:
        if (p == NULL || stat(p, &st) != 0 || !S_ISDIR(st.st_mode))
            return 0;
        free(ctx->tempDirectory);
        ctx->tempDirectory = copy_string(p);
        return 1;
    case KVFLT_SETXMLCONFIGINFO:
    {
        const XMLConfigInfo *in = p;
        if (in == NULL)
            return 0;
        ctx->xmlConfigs = realloc(ctx->xmlConfigs, (ctx->nXmlConfigs + 1) * sizeof *ctx->xmlConfigs);
        XMLConfigInfo *c = &ctx->xmlConfigs[ctx->nXmlConfigs++];
        c->eKVFormat = in->eKVFormat;
        c->szRoot = copy_string(in->szRoot);
        c->szInMetaElement = copy_string(in->szInMetaElement);
        c->szExMetaElement = copy_string(in->szExMetaElement);
        c->szInContentElement = copy_string(in->szInContentElement);
        c->szExContentElement = copy_string(in->szExContentElement);
        c->szInAttribute = copy_string(in->szInAttribute);
        return 1;
    }
    case KVFLT_SETSRCPASSWORD:
        free(ctx->password);
        ctx->password = p != NULL && value > 0 ? strndup(p, value - 1) : NULL;
        return 1;
    case KVFLT_LOGICALPDF:
        if (value < 0 || value > 3)
            return 0;
        ctx->options[type] = value;
        return 1;
    case 6: case 7: case 8: case 9: case 10: case 11: case 12: case 13: case 15: case 16: case 17:
    case KVFLT_CHARSETDETECTION:
        ctx->options[type] = value != 0;
        return 1;
    default:
        return 0;
    }
}

/* The stand-in runs in process, so there is no server to refresh. */
static int fpRefreshFilterKVOOP(FilterContext *ctx)
{
    (void)ctx;
    return KVERR_Success;
}

int KV_GetFilterInterfaceEx(void **table, int revision)
{
    if (table == NULL || revision != KVFLTINTERFACE_REVISION)
        return KVERR_General;

    /* Slots in KVFltInterfaceEx's order; the ones the .NET library never calls stay NULL. */
    memset(table, 0, INTERFACE_SLOTS * sizeof *table);
    table[0] = (void *)fpInit;
    table[1] = (void *)fpShutdown;
    table[2] = (void *)fpOpenStream;
    table[4] = (void *)fpCloseStream;
    table[6] = (void *)fpCanFilterFile;
    table[7] = (void *)fpCanFilterStream;
    table[8] = (void *)fpFilterStream;
    table[9] = (void *)fpFilterFile;
    table[12] = (void *)fpGetOLESummaryInfo;
    table[13] = (void *)fpGetOLESummaryInfoFile;
    table[14] = (void *)fpFreeOLESummaryInfo;
    table[15] = (void *)fpGetTrgCharSet;
    table[16] = (void *)fpSetTimeout;
    table[17] = (void *)fpSetSrcCharSet;
    table[19] = (void *)fpGetDocInfoStream;
    table[20] = (void *)fpGetDocInfoFile;
    table[39] = (void *)fpGetKvErrorCodeEx;
    table[40] = (void *)fpFilterConfig;
    table[43] = (void *)fpRefreshFilterKVOOP;
    table[44] = (void *)kv_xmp_stream;
    table[45] = (void *)kv_xmp_file;
    table[46] = (void *)kv_xmp_free;
    table[54] = (void *)fpInitWithLicenseData;
    return KVERR_Success;
}
