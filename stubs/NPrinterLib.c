/* Stand-in for the printer maker's native NPrinterLib.dll and the printers behind it, for running
   NPrinterCLib here. It is not the maker's library: the printers are listed in printers.txt in the
   current directory (name,port,id[,status] a line) and each job they receive is written there as
   <printer name>_<job id>.prn. Built with gcc as NPrinterLib.dll.so (stubs/NPrinterLib.targets). */
#include <fcntl.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <unistd.h>

typedef uint16_t wchar; /* LPWStr and StringBuilder: UTF-16 */
typedef void (*NCALLBACK)(const char *prt, int type, int value1, int value2);

#define MAXPRINTERS 64
#define MAXJOBS 1024

typedef struct {
    char name[256], port[256], id[256];
    int64_t status, doc, docbytes; /* doc: the open document's job id, 0 when none */
    int open, block, njobs;
    NCALLBACK callback;
    int64_t jobs[MAXJOBS]; /* the queue, oldest first */
} Printer;

static Printer printers[MAXPRINTERS];
static int nprinters = -1; /* -1 until printers.txt is read */
static int autoopen;
static int64_t nextjob = 1;
static NCALLBACK callback;
static unsigned writesize, interval;

/* UTF-16 to UTF-8 into o (n bytes with the NUL); a null string is empty */
static char *utf8(const wchar *s, char *o, size_t n)
{
    size_t k = 0;
    for (; s && *s && k + 5 < n; s++) {
        uint32_t c = *s;
        if (c >= 0xD800 && c < 0xDC00 && s[1] >= 0xDC00 && s[1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (*++s - 0xDC00);
        if (c < 0x80) {
            o[k++] = c;
        } else if (c < 0x800) {
            o[k++] = 0xC0 | c >> 6;
        } else if (c < 0x10000) {
            o[k++] = 0xE0 | c >> 12;
            o[k++] = 0x80 | (c >> 6 & 63);
        } else {
            o[k++] = 0xF0 | c >> 18;
            o[k++] = 0x80 | (c >> 12 & 63);
            o[k++] = 0x80 | (c >> 6 & 63);
        }
        if (c >= 0x80)
            o[k++] = 0x80 | (c & 63);
    }
    o[k] = 0;
    return o;
}

/* UTF-8 to UTF-16 into o with a closing NUL; returns the characters written */
static int64_t utf16(const char *s, wchar *o)
{
    const unsigned char *p = (const unsigned char *)s;
    int64_t k = 0;
    while (*p) {
        uint32_t c = *p++;
        int more = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
        if (more)
            c &= 0x3F >> more;
        for (; more > 0 && *p; more--)
            c = c << 6 | (*p++ & 63);
        if (c >= 0x10000) {
            c -= 0x10000;
            o[k++] = 0xD800 | c >> 10;
            c = 0xDC00 | (c & 0x3FF);
        }
        o[k++] = c;
    }
    o[k] = 0;
    return k;
}

/* reads printers.txt: all printers closed, queues empty; the number of printers, -3 if unreadable */
static int scan(void)
{
    char line[1024];
    FILE *f = fopen("printers.txt", "r");
    memset(printers, 0, sizeof printers);
    nprinters = 0;
    if (!f)
        return -3;
    while (nprinters < MAXPRINTERS && fgets(line, sizeof line, f)) {
        Printer *p = &printers[nprinters];
        char status[32] = "0";
        line[strcspn(line, "\r\n")] = 0;
        if (sscanf(line, "%255[^,],%255[^,],%255[^,],%31s", p->name, p->port, p->id, status) >= 3) {
            p->status = atoll(status);
            nprinters++;
        }
    }
    fclose(f);
    return nprinters;
}

static void load(void)
{
    if (nprinters < 0)
        scan();
}

static Printer *find(const wchar *prt)
{
    char name[256];
    load();
    utf8(prt, name, sizeof name);
    for (int i = 0; i < nprinters; i++)
        if (!strcmp(printers[i].name, name))
            return &printers[i];
    return NULL;
}

/* the printer in *p when it is open (or NAutoOpen(1) opens it): 0, else -1 unknown, -2 not open */
static int get(const wchar *prt, Printer **p)
{
    *p = find(prt);
    if (!*p)
        return -1;
    if (autoopen)
        (*p)->open = 1;
    return (*p)->open ? 0 : -2;
}

/* to the callback the printer was opened with, else to the one from NSetCallback */
static void notify(Printer *p, int type, int value1, int value2)
{
    NCALLBACK cb = p->callback ? p->callback : callback;
    if (cb)
        cb(p->name, type, value1, value2);
}

static void jobpath(Printer *p, int64_t id, char *path)
{
    sprintf(path, "%s_%lld.prn", p->name, (long long)id);
}

/* writes n bytes to the job's file, in pieces of the write size when the printer sends in blocks */
static int64_t put(Printer *p, int64_t id, const char *mode, const void *dat, int64_t n)
{
    char path[300];
    int64_t done = 0, piece = p->block && writesize ? writesize : n;
    FILE *f;
    jobpath(p, id, path);
    if (!(f = fopen(path, mode)))
        return -3;
    while (done < n) {
        int64_t k = n - done < piece ? n - done : piece;
        fwrite((const char *)dat + done, 1, k, f);
        fflush(f);
        if ((done += k) < n)
            usleep(interval * 1000);
    }
    fclose(f);
    return n;
}

/* a new job in the queue holding head and then n bytes of dat, reported as finished */
static int64_t job(Printer *p, const char *head, const void *dat, int64_t n, int64_t *jobid)
{
    int64_t id = nextjob++, h = strlen(head), size = h + n, rc;
    char *all = malloc(size + 1);
    memcpy(all, head, h);
    memcpy(all + h, dat, n);
    rc = put(p, id, "wb", all, size);
    free(all);
    if (rc < 0)
        return rc;
    if (p->njobs < MAXJOBS)
        p->jobs[p->njobs++] = id;
    if (jobid)
        *jobid = id;
    notify(p, 2, id, size);
    return size;
}

/* removes the job and its file from the queue; -1 if it isn't there */
static int drop(Printer *p, int64_t id)
{
    char path[300];
    for (int i = 0; i < p->njobs; i++)
        if (p->jobs[i] == id) {
            memmove(&p->jobs[i], &p->jobs[i + 1], (p->njobs - i - 1) * sizeof *p->jobs);
            p->njobs--;
            jobpath(p, id, path);
            remove(path);
            return 0;
        }
    return -1;
}

/* a new job holding head and then the file's bytes (their sum into chksum); -3 if unreadable */
static int64_t filejob(const wchar *prt, const char *head, const char *file, int64_t *jobid, int16_t *chksum)
{
    unsigned char *dat = NULL;
    uint16_t sum = 0;
    int64_t n = 0, k, rc;
    Printer *p;
    FILE *f;
    if ((rc = get(prt, &p)))
        return rc;
    if (!(f = fopen(file, "rb")))
        return -3;
    do {
        dat = realloc(dat, n + 65536);
        n += k = fread(dat + n, 1, 65536, f);
    } while (k > 0);
    rc = ferror(f) ? -3 : 0;
    fclose(f);
    for (k = 0; k < n; k++)
        sum += dat[k];
    if (chksum)
        *chksum = sum;
    if (!rc)
        rc = job(p, head, dat, n, jobid);
    free(dat);
    return rc;
}

static int image(const wchar *prt, const char *kind, const void *bmp, int w, int h, int rowbytes, unsigned char type, int64_t *jobid)
{
    char head[64];
    Printer *p;
    int rc = get(prt, &p);
    if (rc)
        return rc;
    sprintf(head, "%s %d %d %d\n", kind, w, h, type);
    return job(p, head, bmp, (int64_t)rowbytes * h, jobid);
}

int NInitializeNetwork(int flg)
{
    return 0;
}

int NScanPrinters(unsigned waitmsec)
{
    return scan();
}

int NEnumPrinters(wchar *printerlist, int64_t *size)
{
    char all[MAXPRINTERS * 257] = "";
    load();
    for (int i = 0; i < nprinters; i++)
        strcat(strcat(all, i ? "," : ""), printers[i].name);
    *size = utf16(all, printerlist);
    return nprinters;
}

int NGetPrinterFromID(const wchar *id, wchar *printer)
{
    char s[256];
    load();
    utf8(id, s, sizeof s);
    for (int i = 0; i < nprinters; i++)
        if (!strcmp(printers[i].id, s)) {
            utf16(printers[i].name, printer);
            return 0;
        }
    return -1;
}

int NGetPrinterInf(const wchar *prt, wchar *ports, int64_t *size)
{
    Printer *p = find(prt);
    if (!p)
        return -1;
    *size = utf16(p->port, ports);
    return 0;
}

int NRenamePrinter(const wchar *before, const wchar *after)
{
    char name[256];
    Printer *p = find(before);
    if (!p || !*utf8(after, name, sizeof name) || find(after))
        return -1;
    strcpy(p->name, name);
    return 0;
}

int NDeletePrinter(const wchar *prt)
{
    Printer *p = find(prt);
    if (!p)
        return -1;
    memmove(p, p + 1, (printers + nprinters - p - 1) * sizeof *p);
    nprinters--;
    return 0;
}

int NAutoOpen(int flg)
{
    autoopen = flg == 1;
    return 1;
}

int NOpenPrinter(const wchar *prt, unsigned char statusflg, NCALLBACK cb)
{
    Printer *p = find(prt);
    if (!p)
        return -1;
    p->open = 1;
    p->callback = cb;
    if (statusflg == 1 && cb)
        notify(p, 1, p->status, 0);
    return 0;
}

int NClosePrinter(const wchar *prt)
{
    Printer *p = find(prt);
    if (!p)
        return -1;
    p->open = 0;
    return 0;
}

int NClosePrinters(void)
{
    int n = 0;
    load();
    for (int i = 0; i < nprinters; i++) {
        n += printers[i].open;
        printers[i].open = 0;
    }
    return n;
}

int NDPrint(const wchar *prt, const unsigned char *dat, unsigned size, int64_t *jobid)
{
    Printer *p;
    int rc = get(prt, &p);
    return rc ? rc : job(p, "", dat, size, jobid);
}

int NPrint(const wchar *prt, const unsigned char *dat, unsigned size, int64_t *jobid)
{
    Printer *p;
    int rc = get(prt, &p);
    if (rc || !p->doc)
        return rc ? rc : job(p, "", dat, size, jobid);
    *jobid = p->doc;
    p->docbytes += size;
    return put(p, p->doc, "ab", dat, size);
}

int NImagePrint(const wchar *prt, void *bmp, int w, int h, unsigned char type, int64_t *jobid)
{
    return image(prt, "IMAGE", bmp, w, h, w * 4, type, jobid);
}

int NBitImagePrint(const wchar *prt, void *bmp, int w, int h, unsigned char type, int64_t *jobid)
{
    return image(prt, "BITIMAGE", bmp, w, h, (w + 7) / 8, type, jobid);
}

int NImagePrintF(const wchar *prt, const char *bmp, unsigned char type, int64_t *jobid)
{
    char head[32];
    sprintf(head, "IMAGE %d\n", type);
    return filejob(prt, head, bmp, jobid, NULL);
}

int NBitImagePrintF(const wchar *prt, const char *bmp, unsigned char type, int64_t *jobid)
{
    char head[32];
    sprintf(head, "BITIMAGE %d\n", type);
    return filejob(prt, head, bmp, jobid, NULL);
}

int NBarcode(const wchar *prt, const wchar *font, void *bmp, int x, int y, int w, int h, const unsigned char *dat, int size)
{
    char head[400], name[256];
    Printer *p;
    int rc = get(prt, &p);
    if (rc)
        return rc;
    sprintf(head, "BARCODE %s %d %d %d %d\n", utf8(font, name, sizeof name), x, y, w, h);
    rc = job(p, head, dat, size, NULL);
    return rc < 0 ? rc : 0;
}

int NStartDoc(const wchar *prt, int64_t *jobid)
{
    Printer *p;
    int rc = get(prt, &p);
    if (rc || p->doc)
        return rc ? rc : -4;
    if (put(p, nextjob, "wb", "", 0) < 0)
        return -3;
    if (p->njobs < MAXJOBS)
        p->jobs[p->njobs++] = nextjob;
    p->docbytes = 0;
    *jobid = p->doc = nextjob++;
    return 0;
}

int NEndDoc(const wchar *prt)
{
    Printer *p;
    int64_t id;
    int rc = get(prt, &p);
    if (rc || !p->doc)
        return rc ? rc : -4;
    id = p->doc;
    p->doc = 0;
    notify(p, 2, id, p->docbytes);
    return 0;
}

/* drops the open document, if any, and its file */
int NBufferClear(const wchar *prt)
{
    Printer *p;
    int rc = get(prt, &p);
    if (rc)
        return rc;
    if (p->doc)
        drop(p, p->doc);
    p->doc = 0;
    return 0;
}

int NCancelDoc(const wchar *prt)
{
    Printer *p;
    int rc = get(prt, &p);
    if (rc || !p->doc)
        return rc ? rc : -4;
    return NBufferClear(prt);
}

int NEnumDoc(const wchar *prt, wchar *docnolist)
{
    char list[MAXJOBS * 21] = "", *end = list;
    Printer *p;
    int rc = get(prt, &p);
    if (rc)
        return rc;
    for (int i = 0; i < p->njobs; i++)
        end += sprintf(end, i ? ",%lld" : "%lld", (long long)p->jobs[i]);
    utf16(list, docnolist);
    return p->njobs;
}

int NDeleteDoc(const wchar *prt, const wchar *docno)
{
    char s[32];
    Printer *p;
    int rc = get(prt, &p);
    return rc ? rc : drop(p, atoll(utf8(docno, s, sizeof s)));
}

int NGetStatus(const wchar *prt, int64_t *status)
{
    Printer *p;
    int rc = get(prt, &p);
    if (!rc)
        *status = p->status;
    return rc;
}

int NResetPrinter(const wchar *prt)
{
    Printer *p;
    int rc = get(prt, &p);
    if (rc || !p->status)
        return rc;
    p->status = 0;
    notify(p, 1, 0, 0);
    return 0;
}

/* item 1: the printer's id, item 2: its port, as UTF-8 */
int NGetInformation(const wchar *prt, unsigned char id, char *dat, int64_t *t)
{
    Printer *p;
    int rc = get(prt, &p);
    if (rc || (id != 1 && id != 2))
        return rc ? rc : -1;
    strcpy(dat, id == 1 ? p->id : p->port);
    *t = time(NULL);
    return strlen(dat);
}

int NFirmwareDL(const wchar *prt, const wchar *file, unsigned char errflg, int16_t *chksum, int64_t *jobid)
{
    char path[1024];
    return filejob(prt, "", utf8(file, path, sizeof path), jobid, chksum);
}

int NSetCallback(NCALLBACK cb)
{
    callback = cb;
    return 0;
}

int NSetWriteSize(unsigned char type, unsigned size, unsigned msec)
{
    writesize = size;
    interval = msec;
    return 0;
}

int NBlockSendSetting(const wchar *prt, unsigned char type)
{
    Printer *p;
    int rc = get(prt, &p);
    if (!rc)
        p->block = type == 1;
    return rc;
}

/* type 1 creates <printer name>.lock, -5 if it is there already; type 0 removes it */
int NTCPPortLock(const wchar *prt, unsigned char type)
{
    char path[300];
    Printer *p;
    int fd, rc = get(prt, &p);
    if (rc)
        return rc;
    sprintf(path, "%s.lock", p->name);
    if (type != 1)
        return remove(path), 0;
    if ((fd = open(path, O_CREAT | O_EXCL | O_WRONLY, 0644)) < 0)
        return -5;
    close(fd);
    return 0;
}
