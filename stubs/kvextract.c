/*
 * STAND-IN, not the real engine: the extract table of libkvfilter.so, behind
 * KV_GetExtractInterface. It opens ZIP and OLE2 containers with libgsf (the input is read whole),
 * flattens their members depth first, folders included, and lists, extracts and describes them.
 * A document does not use its session after it is opened, except to record the last error.
 */
#include <errno.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>
#include <unistd.h>

#include <gsf/gsf.h>

#include "kvfilter.h"

#define METADATA_ELEMENTS 3

typedef struct { char *name; GsfInput *input; int isFolder; } SubFile;

typedef struct
{
    FilterContext *ctx;
    unsigned char *data;
    GsfInput *memory;
    GsfInfile *root;
    int format;
    SubFile *subFiles;
    int nSubFiles;
} ExtractDoc;

typedef struct
{
    void *fpOpenDocumentFromFile;
    void *fpOpenDocumentFromStream;
    void *fpCloseDocument;
    void *fpGetMainFileInfo;
    void *fpGetSubFileInfo;
    void *fpExtractSubFile;
    void *fpGetSubFileMetadata;
    void *fpFreeSubFileMetadata;
} KVExtractInterface;

static const char *const kMetadataNames[METADATA_ELEMENTS] = { "Name", "Size", "LastModified" };

static void flatten(ExtractDoc *doc, GsfInfile *dir, const char *prefix)
{
    int n = gsf_infile_num_children(dir);
    for (int i = 0; i < n; i++)
    {
        GsfInput *child = gsf_infile_child_by_index(dir, i);
        if (child == NULL)
            continue;
        doc->subFiles = realloc(doc->subFiles, (doc->nSubFiles + 1) * sizeof *doc->subFiles);
        SubFile *sub = &doc->subFiles[doc->nSubFiles++];
        sub->name = prefix != NULL ? g_strdup_printf("%s/%s", prefix, gsf_input_name(child))
                                   : g_strdup(gsf_input_name(child));
        sub->input = child;
        sub->isFolder = GSF_IS_INFILE(child) && gsf_infile_num_children(GSF_INFILE(child)) >= 0;
        if (sub->isFolder)
            flatten(doc, GSF_INFILE(child), sub->name);
    }
}

static int open_document(FilterContext *ctx, unsigned char *data, size_t size, ExtractDoc **ppDoc)
{
    *ppDoc = NULL;
    if (data == NULL)
        return kv_fail(ctx, KVERR_badInputStream);

    int docClass, docFormat;
    kv_detect(data, (long)size, &docClass, &docFormat);
    kv_gsf_init();
    GsfInput *memory = gsf_input_memory_new(data, size, FALSE);
    GsfInfile *root = NULL;
    if (docFormat == PKZIP_Fmt || docFormat == SO_Text_XML_Fmt)
        root = gsf_infile_zip_new(memory, NULL);
    else if (docFormat == OLE_Fmt)
        root = gsf_infile_msole_new(memory, NULL);
    if (root == NULL)
    {
        g_object_unref(memory);
        free(data);
        return kv_fail(ctx, KVERR_FormatNotSupported);
    }

    ExtractDoc *doc = calloc(1, sizeof *doc);
    doc->ctx = ctx;
    doc->data = data;
    doc->memory = memory;
    doc->root = root;
    doc->format = docFormat;
    flatten(doc, root, NULL);
    *ppDoc = doc;
    return KVERR_Success;
}

static int fpOpenDocumentFromFile(FilterContext *ctx, const char *file, ExtractDoc **ppDoc)
{
    size_t size = 0;
    unsigned char *data = file != NULL ? kv_read_file(file, &size) : NULL;
    return open_document(ctx, data, size, ppDoc);
}

static int fpOpenDocumentFromStream(FilterContext *ctx, KVInputStream *input, ExtractDoc **ppDoc)
{
    size_t size = 0;
    unsigned char *data = kv_read_stream(input, &size);
    return open_document(ctx, data, size, ppDoc);
}

static int fpCloseDocument(ExtractDoc *doc)
{
    for (int i = 0; i < doc->nSubFiles; i++)
    {
        g_free(doc->subFiles[i].name);
        g_object_unref(doc->subFiles[i].input);
    }
    free(doc->subFiles);
    g_object_unref(doc->root);
    g_object_unref(doc->memory);
    free(doc->data);
    free(doc);
    return KVERR_Success;
}

static int fpGetMainFileInfo(ExtractDoc *doc, int *nSubFiles, int *eFormat)
{
    *nSubFiles = doc->nSubFiles;
    *eFormat = doc->format;
    return KVERR_Success;
}

static SubFile *sub_file(ExtractDoc *doc, int index)
{
    return index >= 0 && index < doc->nSubFiles ? &doc->subFiles[index] : NULL;
}

static int fpGetSubFileInfo(ExtractDoc *doc, int index, const char **name, long *size, int *isFolder)
{
    SubFile *sub = sub_file(doc, index);
    *name = NULL;
    *size = 0;
    *isFolder = 0;
    if (sub == NULL)
        return kv_fail(doc->ctx, KVERR_General);
    *name = sub->name;
    *size = sub->isFolder ? 0 : (long)gsf_input_size(sub->input);
    *isFolder = sub->isFolder;
    return KVERR_Success;
}

/* Makes the folders above path. */
static void make_parents(char *path)
{
    for (char *slash = strchr(path + 1, '/'); slash != NULL; slash = strchr(slash + 1, '/'))
    {
        *slash = '\0';
        mkdir(path, 0777);
        *slash = '/';
    }
}

static int fpExtractSubFile(ExtractDoc *doc, int index, const char *directory, const char *filePath, int overwrite,
    char *pathOut, int cbPathOut)
{
    SubFile *sub = sub_file(doc, index);
    if (cbPathOut > 0)
        pathOut[0] = '\0';
    if (sub == NULL || sub->isFolder)
        return kv_fail(doc->ctx, KVERR_General);

    char *path = g_strdup_printf("%s/%s", directory != NULL ? directory : ".", filePath != NULL ? filePath : sub->name);
    int rc = KVERR_Success;
    FILE *out = NULL;
    make_parents(path);
    if ((!overwrite && access(path, F_OK) == 0) || (out = fopen(path, "wb")) == NULL)
        rc = kv_fail(doc->ctx, KVERR_CreateOutputFileFailed);
    else
    {
        gsf_input_seek(sub->input, 0, G_SEEK_SET);
        gsf_off_t left = gsf_input_size(sub->input);
        while (rc == KVERR_Success && left > 0)
        {
            size_t n = left > 65536 ? 65536 : (size_t)left;
            const guint8 *bytes = gsf_input_read(sub->input, n, NULL);
            if (bytes == NULL || fwrite(bytes, 1, n, out) != n)
                rc = kv_fail(doc->ctx, KVERR_General);
            left -= n;
        }
        if (fclose(out) != 0 && rc == KVERR_Success)
            rc = kv_fail(doc->ctx, KVERR_CreateOutputFileFailed);
        if (cbPathOut > 0)
            snprintf(pathOut, cbPathOut, "%s", path);
    }
    g_free(path);
    return rc;
}

static int selected(int id, const int *ids, int nIds, const char **names, int nNames)
{
    if (nIds == 0 && nNames == 0)
        return 1;
    for (int i = 0; i < nIds; i++)
        if (ids[i] == id)
            return 1;
    for (int i = 0; i < nNames; i++)
        if (names[i] != NULL && strcasecmp(names[i], kMetadataNames[id - 1]) == 0)
            return 1;
    return 0;
}

/* Name (text), Size (number) and LastModified (FILETIME), ids 1 to 3; unselected or unknown
 * ones are invalid. Names are read in the source charset and written in the target charset. */
static int fpGetSubFileMetadata(ExtractDoc *doc, int index, const int *ids, int nIds, const char **names, int nNames,
    int srcCharset, int trgCharset, int littleEndian, KVSummaryInfoEx *out)
{
    SubFile *sub = sub_file(doc, index);
    out->nElem = 0;
    out->pElem = NULL;
    if (sub == NULL)
        return kv_fail(doc->ctx, KVERR_General);

    KVSumInfoElemEx *e = calloc(METADATA_ELEMENTS, sizeof *e);
    for (int i = 0; i < METADATA_ELEMENTS; i++)
        e[i].pcType = kMetadataNames[i];

    if (selected(1, ids, nIds, names, nNames))
    {
        e[0].isValid = 1;
        e[0].type = KVOLETYPE_TEXT;
        e[0].data = kv_convert_text(sub->name, strlen(sub->name), kv_iconv_name(srcCharset, !littleEndian),
            trgCharset, !littleEndian);
    }
    if (selected(2, ids, nIds, names, nNames))
    {
        e[1].isValid = 1;
        e[1].type = KVOLETYPE_NUMBER;
        e[1].data = (void *)(intptr_t)(sub->isFolder ? 0 : gsf_input_size(sub->input));
    }
    GDateTime *modified = gsf_input_get_modtime(sub->input);
    if (modified != NULL && selected(3, ids, nIds, names, nNames))
    {
        int64_t *filetime = malloc(sizeof *filetime);
        *filetime = kv_unix_to_filetime(g_date_time_to_unix(modified));
        e[2].isValid = 1;
        e[2].type = KVOLETYPE_DATETIME;
        e[2].data = filetime;
    }

    out->nElem = METADATA_ELEMENTS;
    out->pElem = e;
    return KVERR_Success;
}

static int fpFreeSubFileMetadata(ExtractDoc *doc, KVSummaryInfoEx *metadata)
{
    (void)doc;
    kv_summary_free(metadata);
    return KVERR_Success;
}

int KV_GetExtractInterface(FilterContext *ctx, KVExtractInterface *table)
{
    if (ctx == NULL || table == NULL)
        return KVERR_General;
    table->fpOpenDocumentFromFile = (void *)fpOpenDocumentFromFile;
    table->fpOpenDocumentFromStream = (void *)fpOpenDocumentFromStream;
    table->fpCloseDocument = (void *)fpCloseDocument;
    table->fpGetMainFileInfo = (void *)fpGetMainFileInfo;
    table->fpGetSubFileInfo = (void *)fpGetSubFileInfo;
    table->fpExtractSubFile = (void *)fpExtractSubFile;
    table->fpGetSubFileMetadata = (void *)fpGetSubFileMetadata;
    table->fpFreeSubFileMetadata = (void *)fpFreeSubFileMetadata;
    return KVERR_Success;
}
