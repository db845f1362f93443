/* Stand-in for wcocr.dll with WeChat's OCR component behind it: wechat_ocr hands the image on to
   Tesseract and reports its text lines, top to bottom, as the JSON that Form1's OcrResponse reads.
   The engine started by the first call stays up until stop_ocr. The two WeChat paths are not used. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <leptonica/allheaders.h>
#include <tesseract/capi.h>

typedef void (*set_res_fn)(const char *result);

static TessBaseAPI *engine;

/* Appends text to the growing buffer, JSON-escaped when escape is set. */
static void append(char **buf, size_t *len, size_t *cap, const char *text, int escape)
{
    for (; *text; text++)
    {
        char piece[8] = { *text, 0 };
        unsigned char c = (unsigned char)*text;
        if (escape && (c == '"' || c == '\\'))
            snprintf(piece, sizeof piece, "\\%c", c);
        else if (escape && c < 0x20)
            snprintf(piece, sizeof piece, "\\u%04x", c);
        size_t n = strlen(piece);
        if (*len + n + 1 > *cap)
        {
            *cap = (*cap + n + 1) * 2;
            *buf = realloc(*buf, *cap);
        }
        memcpy(*buf + *len, piece, n + 1);
        *len += n;
    }
}

int wechat_ocr(const void *ocr_exe, const void *wechat_dir, const char *imgfn, set_res_fn set_res)
{
    (void)ocr_exe;
    (void)wechat_dir;
    if (!engine)
    {
        engine = TessBaseAPICreate();
        if (TessBaseAPIInit3(engine, NULL, "eng") != 0)
        {
            TessBaseAPIDelete(engine);
            engine = NULL;
            return 0;
        }
    }
    PIX *pix = pixRead(imgfn);
    if (!pix)
        return 0;
    TessBaseAPISetImage2(engine, pix);
    if (TessBaseAPIRecognize(engine, NULL) != 0)
    {
        pixDestroy(&pix);
        return 0;
    }

    char *buf = NULL, num[160];
    size_t len = 0, cap = 0;
    append(&buf, &len, &cap, "{\"errcode\":0,\"imgpath\":\"", 0);
    append(&buf, &len, &cap, imgfn, 1);
    snprintf(num, sizeof num, "\",\"width\":%d,\"height\":%d,\"ocr_response\":[", pixGetWidth(pix), pixGetHeight(pix));
    append(&buf, &len, &cap, num, 0);

    TessResultIterator *it = TessBaseAPIGetIterator(engine);
    int first = 1;
    if (it)
    {
        do
        {
            char *text = TessResultIteratorGetUTF8Text(it, RIL_TEXTLINE);
            int left, top, right, bottom;
            if (text && TessPageIteratorBoundingBox(TessResultIteratorGetPageIterator(it), RIL_TEXTLINE, &left, &top, &right, &bottom))
            {
                /* 去掉行尾的换行和空白 */
                size_t n = strlen(text);
                while (n > 0 && (text[n - 1] == '\n' || text[n - 1] == ' '))
                    text[--n] = 0;
                snprintf(num, sizeof num, "%s{\"left\":%d,\"top\":%d,\"right\":%d,\"bottom\":%d,\"rate\":%.3f,\"text\":\"",
                    first ? "" : ",", left, top, right, bottom, TessResultIteratorConfidence(it, RIL_TEXTLINE) / 100.0);
                append(&buf, &len, &cap, num, 0);
                append(&buf, &len, &cap, text, 1);
                append(&buf, &len, &cap, "\"}", 0);
                first = 0;
            }
            TessDeleteText(text);
        } while (TessResultIteratorNext(it, RIL_TEXTLINE));
        TessResultIteratorDelete(it);
    }
    append(&buf, &len, &cap, "]}", 0);
    set_res(buf);
    free(buf);
    pixDestroy(&pix);
    return 1;
}

void stop_ocr(void)
{
    if (engine)
    {
        TessBaseAPIEnd(engine);
        TessBaseAPIDelete(engine);
        engine = NULL;
    }
}
