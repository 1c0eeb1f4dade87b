/*
 * STAND-IN, not the real engine: the summary part of libkvfilter.so. libgsf reads the OLE2
 * SummaryInformation stream of an Office 97-2003 document, or meta.xml of an OpenDocument file
 * (libxml2 adds the document statistics that libgsf's reader passes over). The values come back
 * as the 19 summary elements in property-id order, text in the session's target charset.
 */
#include <ctype.h>
#include <pthread.h>
#include <stdlib.h>
#include <string.h>

#include <gsf/gsf.h>
#include <libxml/parser.h>

#include "kvfilter.h"

#define SUMMARY_ELEMENTS 19
#define EDIT_TIME 9

static const char *const kNames[SUMMARY_ELEMENTS] = {
    "Codepage", "Title", "Subject", "Author", "Keywords", "Comments", "Template", "LastAuthor", "RevNumber",
    "EditTime", "LastPrinted", "Create_DTM", "LastSave_DTM", "PageCount", "WordCount", "CharCount", "Thumbnail",
    "AppName", "Security"
};

/* The libgsf property behind each element; the stand-in does not hand out thumbnails. */
static const char *const kKeys[SUMMARY_ELEMENTS] = {
    GSF_META_NAME_CODEPAGE, GSF_META_NAME_TITLE, GSF_META_NAME_SUBJECT, GSF_META_NAME_INITIAL_CREATOR,
    GSF_META_NAME_KEYWORDS, GSF_META_NAME_DESCRIPTION, GSF_META_NAME_TEMPLATE, GSF_META_NAME_CREATOR,
    GSF_META_NAME_REVISION_COUNT, GSF_META_NAME_EDITING_DURATION, GSF_META_NAME_LAST_PRINTED,
    GSF_META_NAME_DATE_CREATED, GSF_META_NAME_DATE_MODIFIED, GSF_META_NAME_PAGE_COUNT, GSF_META_NAME_WORD_COUNT,
    GSF_META_NAME_CHARACTER_COUNT, NULL, GSF_META_NAME_GENERATOR, GSF_META_NAME_SECURITY
};

static pthread_once_t gsf_once = PTHREAD_ONCE_INIT;

void kv_gsf_init(void)
{
    pthread_once(&gsf_once, gsf_init);
}

/* An ISO 8601 duration such as PT1H30M0S, in 100 ns units. */
static int64_t parse_duration(const char *s)
{
    double total = 0;
    int inTime = 0;
    if (*s++ != 'P')
        return -1;
    while (*s != '\0')
    {
        if (*s == 'T')
        {
            inTime = 1;
            s++;
            continue;
        }
        char *end;
        double n = strtod(s, &end);
        if (end == s)
            return -1;
        switch (toupper((unsigned char)*end))
        {
        case 'Y': total += n * 365 * 86400; break;
        case 'W': total += n * 7 * 86400; break;
        case 'D': total += n * 86400; break;
        case 'H': total += n * 3600; break;
        case 'M': total += n * (inTime ? 60 : 30 * 86400); break;
        case 'S': total += n; break;
        default: return -1;
        }
        s = end + 1;
    }
    return (int64_t)(total * 10000000.0);
}

static void set_text(KVSumInfoElemEx *e, const char *utf8, int charset)
{
    e->isValid = 1;
    e->type = KVOLETYPE_TEXT;
    e->data = kv_convert_text(utf8, strlen(utf8), "UTF-8", charset, 0);
}

static void set_filetime(KVSumInfoElemEx *e, int64_t value)
{
    int64_t *p = malloc(sizeof *p);
    *p = value;
    e->isValid = 1;
    e->type = KVOLETYPE_DATETIME;
    e->data = p;
}

static void set_element(KVSumInfoElemEx *e, int index, const GValue *v, int charset)
{
    GType t = G_VALUE_TYPE(v);
    if (t == G_TYPE_STRING)
    {
        const char *s = g_value_get_string(v);
        int64_t duration = (index == EDIT_TIME && s != NULL) ? parse_duration(s) : -1;
        if (duration >= 0)
            set_filetime(e, duration);
        else if (s != NULL && index != EDIT_TIME)
            set_text(e, s, charset);
    }
    else if (t == GSF_TIMESTAMP_TYPE)
    {
        /* libgsf keeps an OLE2 FILETIME as a 32-bit Unix time; an edit time is the count itself,
         * so the 1601-to-1970 offset is put back, modulo 2^32. */
        const GsfTimestamp *ts = g_value_get_boxed(v);
        if (ts != NULL)
            set_filetime(e, index == EDIT_TIME ? (int64_t)(guint32)(ts->timet + KV_SECONDS_1601_TO_1970) * 10000000LL : kv_unix_to_filetime(ts->timet));
    }
    else if (t == GSF_DOCPROP_VECTOR_TYPE)
    {
        GValueArray *items = gsf_value_get_docprop_varray(v);
        GString *joined = g_string_new(NULL);
        for (guint i = 0; items != NULL && i < items->n_values; i++)
        {
            GValue *item = g_value_array_get_nth(items, i);
            if (G_VALUE_HOLDS_STRING(item) && g_value_get_string(item) != NULL)
                g_string_append_printf(joined, "%s%s", joined->len > 0 ? " " : "", g_value_get_string(item));
        }
        set_text(e, joined->str, charset);
        g_string_free(joined, TRUE);
    }
    else if (t == G_TYPE_BOOLEAN)
    {
        e->isValid = 1;
        e->type = KVOLETYPE_BOOLEAN;
        e->data = (void *)(intptr_t)g_value_get_boolean(v);
    }
    else if (g_value_type_transformable(t, G_TYPE_INT64))
    {
        GValue n = G_VALUE_INIT;
        g_value_init(&n, G_TYPE_INT64);
        g_value_transform(v, &n);
        e->isValid = 1;
        e->type = KVOLETYPE_NUMBER;
        e->data = (void *)(intptr_t)g_value_get_int64(&n);
    }
}

static void insert_count(GsfDocMetaData *md, xmlNode *stats, const char *attribute, const char *name)
{
    xmlChar *value = xmlGetNsProp(stats, (const xmlChar *)attribute,
        (const xmlChar *)"urn:oasis:names:tc:opendocument:xmlns:meta:1.0");
    if (value == NULL)
        return;
    GValue *v = g_new0(GValue, 1);
    g_value_init(v, G_TYPE_INT);
    g_value_set_int(v, atoi((const char *)value));
    gsf_doc_meta_data_insert(md, g_strdup(name), v);
    xmlFree(value);
}

static xmlNode *find_element(xmlNode *node, const char *name)
{
    for (; node != NULL; node = node->next)
    {
        if (node->type == XML_ELEMENT_NODE && strcmp((const char *)node->name, name) == 0)
            return node;
        xmlNode *found = find_element(node->children, name);
        if (found != NULL)
            return found;
    }
    return NULL;
}

/* meta.xml of an OpenDocument file: libgsf reads the properties, libxml2 the statistics. */
static int read_odf(GsfInfile *zip, GsfDocMetaData *md)
{
    GsfInput *meta = gsf_infile_child_by_name(zip, "meta.xml");
    if (meta == NULL)
        return 0;
    gsf_off_t size = gsf_input_size(meta);
    const guint8 *bytes = gsf_input_read(meta, size, NULL);
    if (bytes != NULL)
    {
        GsfInput *copy = gsf_input_memory_new(bytes, size, FALSE);
        GError *err = gsf_doc_meta_data_read_from_odf(md, copy);
        if (err != NULL)
            g_error_free(err);
        g_object_unref(copy);

        xmlDoc *doc = xmlReadMemory((const char *)bytes, (int)size, "meta.xml", NULL, XML_PARSE_NONET);
        xmlNode *stats = doc != NULL ? find_element(xmlDocGetRootElement(doc), "document-statistic") : NULL;
        if (stats != NULL)
        {
            insert_count(md, stats, "page-count", GSF_META_NAME_PAGE_COUNT);
            insert_count(md, stats, "word-count", GSF_META_NAME_WORD_COUNT);
            insert_count(md, stats, "character-count", GSF_META_NAME_CHARACTER_COUNT);
        }
        if (doc != NULL)
            xmlFreeDoc(doc);
    }
    g_object_unref(meta);
    return bytes != NULL;
}

static int read_msole(GsfInfile *ole, GsfDocMetaData *md)
{
    GsfInput *stream = gsf_infile_child_by_name(ole, "\005SummaryInformation");
    if (stream == NULL)
        return 0;
    GError *err = gsf_doc_meta_data_read_from_msole(md, stream);
    g_object_unref(stream);
    if (err == NULL)
        return 1;
    g_error_free(err);
    return 0;
}

int kv_summary(FilterContext *ctx, unsigned char *data, size_t size, KVSummaryInfoEx *out)
{
    int docClass, docFormat;
    kv_detect(data, (long)size, &docClass, &docFormat);
    if (docClass == AutoDetFail)
        return kv_fail(ctx, KVERR_badInputStream);
    if (docFormat != OLE_Fmt && docFormat != SO_Text_XML_Fmt)
        return KVERR_Success;

    kv_gsf_init();
    GsfInput *input = gsf_input_memory_new(data, size, FALSE);
    GsfInfile *infile = docFormat == OLE_Fmt ? gsf_infile_msole_new(input, NULL) : gsf_infile_zip_new(input, NULL);
    GsfDocMetaData *md = gsf_doc_meta_data_new();
    int found = infile != NULL && (docFormat == OLE_Fmt ? read_msole(infile, md) : read_odf(infile, md));
    if (found)
    {
        out->nElem = SUMMARY_ELEMENTS;
        out->pElem = calloc(SUMMARY_ELEMENTS, sizeof *out->pElem);
        for (int i = 0; i < SUMMARY_ELEMENTS; i++)
        {
            GsfDocProp *prop = kKeys[i] != NULL ? gsf_doc_meta_data_lookup(md, kKeys[i]) : NULL;
            out->pElem[i].pcType = kNames[i];
            if (prop != NULL && gsf_doc_prop_get_val(prop) != NULL)
                set_element(&out->pElem[i], i, gsf_doc_prop_get_val(prop), ctx->trgCharset);
        }
    }
    g_object_unref(md);
    if (infile != NULL)
        g_object_unref(infile);
    g_object_unref(input);
    return KVERR_Success;
}

void kv_summary_free(KVSummaryInfoEx *info)
{
    for (int i = 0; info->pElem != NULL && i < info->nElem; i++)
    {
        KVSumInfoElemEx *e = &info->pElem[i];
        if (e->isValid && (e->type == KVOLETYPE_TEXT || e->type == KVOLETYPE_DATETIME))
            free(e->data);
    }
    free(info->pElem);
    info->pElem = NULL;
    info->nElem = 0;
}
