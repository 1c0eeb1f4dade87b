/*
 * STAND-IN, not the real engine. Shared declarations of libkvfilter.so, the stand-in for the
 * commercial multi-format document-filter engine that the .NET library wraps. It filters text
 * only and hands the real work it does to served packages: glibc iconv, libgsf and exempi.
 * The structs below are the native contract of ../shared/DESIGN.md, matched field for field by
 * the C# classes in src/.
 */
#ifndef KVFILTER_STANDIN_H
#define KVFILTER_STANDIN_H

#include <stddef.h>
#include <stdint.h>

/* ErrorCode */
enum
{
    KVERR_Success = 0, KVERR_badInputStream = 4, KVERR_General = 6, KVERR_FormatNotSupported = 7,
    KVERR_AutoDetFail = 10, KVERR_AutoDetNoFormat = 11, KVERR_CreateOutputFileFailed = 14
};

/* Charset */
enum { KVCS_UNKNOWN = 0, KVCS_UTF8 = 1, KVCS_UNICODE = 2, KVCS_UTF16 = 3, KVCS_8859_1 = 4 };

/* DocClass and DocFormat */
enum { AutoDetFail = -1, AutoDetNoFormat = 0, adWORDPROCESSOR = 1, adENCAPSULATION = 8, adDESKTOPPUBLSH = 10 };
enum
{
    Unknown_Fmt = 0, ASCII_Text_Fmt = 2, PKZIP_Fmt = 157, OLE_Fmt = 217, PDF_Fmt = 230, HTML_Fmt = 236,
    XML_Fmt = 291, Unicode_Fmt = 293, SO_Text_XML_Fmt = 352
};

/* Summary element types */
enum { KVOLETYPE_TEXT = 1, KVOLETYPE_NUMBER = 2, KVOLETYPE_DATETIME = 3, KVOLETYPE_BOOLEAN = 5 };

typedef struct KVInputStream
{
    void *pInputStreamPrivateData;
    long lcbFilesize;
    int (*fpOpen)(struct KVInputStream *);
    unsigned int (*fpRead)(struct KVInputStream *, unsigned char *, unsigned int);
    int (*fpSeek)(struct KVInputStream *, long, int);
    long (*fpTell)(struct KVInputStream *);
    int (*fpClose)(struct KVInputStream *);
} KVInputStream;

typedef struct { int isValid; int type; void *data; const char *pcType; } KVSumInfoElemEx;
typedef struct { int nElem; KVSumInfoElemEx *pElem; } KVSummaryInfoEx;

typedef struct
{
    int eKVFormat;
    char *szRoot, *szInMetaElement, *szExMetaElement, *szInContentElement, *szExContentElement, *szInAttribute;
} XMLConfigInfo;

/* One filter session. Everything is per context, so sessions may run in parallel. */
typedef struct FilterContext
{
    int trgCharset;
    int srcCharset;
    long timeout;
    unsigned int flags;
    int options[32];        /* boolean and numeric options, by KVFLT_ number */
    char *oopSrcFile;
    char *tempDirectory;
    char *password;
    XMLConfigInfo *xmlConfigs;
    int nXmlConfigs;
    int lastError;
} FilterContext;

/* An input: a file descriptor, or a caller's KVInputStream when in is set. */
typedef struct { int fd; KVInputStream *in; } Source;

int kv_fail(FilterContext *ctx, int code);
long kv_source_read(Source *src, long offset, unsigned char *buf, long size);
unsigned char *kv_read_all(Source *src, size_t *size);
unsigned char *kv_read_file(const char *path, size_t *size);
unsigned char *kv_read_stream(KVInputStream *in, size_t *size);
void kv_detect(const unsigned char *head, long n, int *docClass, int *docFormat);
const char *kv_iconv_name(int charset, int bigEndian);
char *kv_convert_text(const char *text, size_t len, const char *from, int charset, int bigEndian);
/* Seconds from 1601 (where a FILETIME counts from) to 1970 (Unix time). */
#define KV_SECONDS_1601_TO_1970 11644473600LL
int64_t kv_unix_to_filetime(int64_t seconds);

/* libgsf parts (kvsummary.c, kvextract.c) and the exempi part (kvxmp.c) */
void kv_gsf_init(void);
int kv_summary(FilterContext *ctx, unsigned char *data, size_t size, KVSummaryInfoEx *out);
void kv_summary_free(KVSummaryInfoEx *info);
int kv_xmp_file(FilterContext *ctx, const char *file, void *out);
int kv_xmp_stream(FilterContext *ctx, KVInputStream *input, void *out);
int kv_xmp_free(FilterContext *ctx, void *info);

#endif
