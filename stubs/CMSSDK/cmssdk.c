/* CMSSDK.dll stand-in: a plain stand-in for the device SDK behind VMS's [DllImport("CMSSDK.dll")],
   written from the C# callers (every called entry point, stdcall, undecorated). No video: render
   and decode calls store what they are given and draw nothing, and snapshot and preview calls
   return no picture; archives, exports and conversions write files that hold a text header in
   place of video; IP camera downloads report their end and write nothing; no mail leaves the
   machine (it goes to mail.txt beside the DLL) and no DDNS is sent.

   It keeps the state the calls set and answers from it: the site table, who is logged in, live
   streams, accounts, record settings and the channels recording (a log of recorded spans, kept in
   recs.txt in the record path, which local playback plays back), IP camera settings, playback
   position and speed. Callbacks run on the caller's thread when the call says it blocks (and
   SetRecordConfig's database check, StopPlayback's finish), else on a thread of their own.

   The devices it stands for are read from devices.txt beside the DLL, one device a line, fields
   split by '|' ('#' starts a comment line):
     address | port | account | password | type | channel titles | recorded spans
   type: DVR, VSS, NVR, NVR-H (new-series NVR), IPcam or ONVIF.
   channel titles: comma-separated; a title ending in '*' is a PTZ dome.
   recorded spans: ';'-separated "DAY HH:MM-HH:MM [M|A|L]", DAY being YYYY-MM-DD or a day count
   from today (0 today, -1 yesterday); every channel recorded the span; M, A or L marks it as
   recorded on a motion, alarm or video-loss event starting at the span's start. While the clock
   is inside an M or A span, the device's channels report motion or alarm live, and those on an
   "Event only" record schedule record here (checked again as the live state is read); the parts
   of the spans recorded here that fall in M, A or L spans are the local events.
   Times are local wall-clock seconds since 1970, as the C# reads them. */
#include <windows.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <stddef.h>
#include <stdint.h>

#define API(t) __declspec(dllexport) t __stdcall
#define CB __stdcall
typedef long long i64;
typedef unsigned long long u64;
#define MAXCH 128
#define SLOTS 192

typedef void (CB *LOGIN_CB)(void *, int, BOOL, int, int, int, const char *, const char *, const char *);
typedef void (CB *LOGOUT_CB)(void *, int, BOOL, int);
typedef void (CB *LIVE_CB)(int, int);
typedef void (CB *CMD_CB)(void *, int, int, BOOL, void *, int);
typedef void (CB *REC_CB)(int, int);
typedef void (CB *DB_CB)(int, const wchar_t *);
typedef void (CB *ARC_CB)(int, int, int);
typedef void (CB *LPB_CB)(void *, int, void *);
typedef int (CB *LEV_CB)(void *, BOOL);
typedef void (CB *DAYS_CB)(int *, int, int, int);
typedef void (CB *DAILY_CB)(void *);
typedef void (CB *MP4_CB)(void *, void *, int, int);
typedef void (CB *AVI_CB)(void *, void *, int, int, void *);
typedef void (CB *SNAP_CB)(const char *, void *, int);
typedef void (CB *NVR_CB)(void *, int, void *);
typedef void (CB *SEARCH_CB)(void *, void *);
typedef void (CB *MAIL_CB)(void *, int);
typedef void (CB *TOFF_CB)(i64);
typedef void (CB *DDNS_CB)(BOOL, const char *);

/* Interop records, laid out as the C# marshals them (bool = 4-byte BOOL, long = 8 bytes). */
typedef struct { const char *name, *addr; int port, sport; const char *user, *pwd;
                 int type, stype, proto, hseries, nlist; const int *list; } SiteIn;
typedef struct { char name[64], addr[128]; unsigned w, h; int fmt; unsigned sw, sh; int sfmt;
                 char model[64]; i64 time; unsigned mbps, sbps; double mloss, sloss;
                 BOOL motion, alarm, cross, vloss; unsigned mval; int mthr; } ChInfo;
typedef struct { char model[64], proj[64], name[64], ip[16]; int port; char dns[16], mac[24]; int nch; } DevInfo;
typedef struct { void *ev, *th; BOOL keep; int wait; SEARCH_CB cb; } SearchParam;
typedef struct { char acct[16]; int sub, main; char host[32], mac[32]; int port; char model[16], mname[32];
                 int idx; char pwd[32], proto[16]; int rtsp; char title[32]; int ich; } NvrCh;
typedef struct { char acct[32], pwd[32]; BOOL dev, ptz, pb, setup; int type; } User;
typedef struct { int serial; i64 t; int ch, play, type; } Ev;
typedef struct { int count; Ev ev[200]; i64 s, e; int ch, type; } EvList;
typedef struct { int page; BOOL filter; i64 s, e; int type, ch; } EvQuery;
typedef struct { int min[18432], day[31]; } Calendar;
typedef struct { i64 s, e; BOOL dst; i64 dlt; } PbTime;
typedef struct { int n; int *types; } Collect;
typedef struct { BOOL live; char *set; } VideoCh;
typedef struct { int ch, pos; char *name; } DomeStr;
typedef struct { i64 s, e; int dir; double speed; } PbStart;
typedef struct { BOOL fwd; int speed; } PbSpeed;
typedef struct { int n; char name[128], size[32], remain[32]; int nch; BOOL add; } ExpList; /* stRemoteExportList */
typedef struct { char s[32], e[32]; int ch; } ExpStart;
typedef struct { char name[32], s[32], e[32], size[16]; } IpcFile; /* stIPCamFileItem */
typedef struct { int n; IpcFile *items; } IpcList; /* stIPCamFileList */
typedef struct { const char *files, *path; } Download; /* stDownloadFiles */
typedef struct { int uid; wchar_t *name, *ip; int nn, nm, na, nv; i64 *norm, *mot, *alm, *vl; } SitePb; /* stRetSitePBTime */
typedef struct { int n; SitePb *p; } AllPb; /* stALLSitePBTime */
typedef struct { int circ, ctype, cbytes, cpct, pre, dur, life; } RecCfg;
typedef struct { BOOL tf, cf, yf; i64 s, e; int ch, type, dev, first, last; BOOL total; } EvFilter;
typedef struct { int count; void *list; } LocalEvList;
typedef struct { int cms, grp; i64 s, e, pos; int fwd; } LocalPb;
typedef struct { int uid, type, ch, cms, grp; i64 s, e; int port, fwd; wchar_t *site, *ip; } LocalEv;
typedef struct { int uid, nch, ch, type; char *title, *site; } EvStart;
typedef struct { BOOL force; int type; } PbFinish;
typedef struct { i64 s, e; const char *name; } DrvFile; /* stPlayDRVFile */
typedef struct { int n; const DrvFile *files; } DrvList; /* stPlayDRVFileList */
typedef struct { int nch, type; wchar_t **title; } FileStart; /* stFilePbStartInfo */
typedef struct { char *path; i64 now, s, e; int ch; } ArcParam;
typedef struct { char *path; int ch, idx; i64 t; } ArcEvParam;
typedef struct { wchar_t *subject, *msg, *port, *acct, *pwd, *server, *mail; BOOL ssl; } MailInfo;

_Static_assert(sizeof(SiteIn) == 48 && sizeof(ChInfo) == 336 && sizeof(DevInfo) == 256, "layout");
_Static_assert(sizeof(SearchParam) == 20 && sizeof(NvrCh) == 232 && sizeof(User) == 84, "layout");
_Static_assert(sizeof(EvList) == 6432 && offsetof(EvList, s) == 6408 && sizeof(EvQuery) == 32, "layout");
_Static_assert(sizeof(PbTime) == 32 && sizeof(PbStart) == 32 && sizeof(EvFilter) == 56, "layout");
_Static_assert(sizeof(LocalPb) == 40 && sizeof(LocalEv) == 56 && sizeof(ArcParam) == 40, "layout");
_Static_assert(sizeof(ArcEvParam) == 24 && sizeof(Calendar) == 73852 && sizeof(EvStart) == 24, "layout");
_Static_assert(sizeof(ExpList) == 204 && sizeof(ExpStart) == 68 && sizeof(SitePb) == 44, "layout");
_Static_assert(sizeof(DrvFile) == 24 && sizeof(DrvList) == 8 && sizeof(FileStart) == 12, "layout");
_Static_assert(sizeof(IpcFile) == 112 && sizeof(IpcList) == 8 && sizeof(Download) == 8, "layout");

/* Devices, sites and the rest of the state, guarded by one lock never held during a callback. */
typedef struct { i64 s, e; int ev; } Span; /* ev: 0, or calendar bit 2 motion, 4 alarm, 8 loss */
typedef struct { char addr[64], acct[32], pwd[32]; int port, type, hseries, nch, nspan;
                 char title[MAXCH][32]; BOOL dome[MAXCH]; Span *span; } Dev;
typedef struct { int uid, port, sport, type, proto, hseries, nsel, sel[MAXCH];
                 char name[64], addr[64], user[32], pwd[32];
                 Dev *dev; BOOL in, live, audio, arcing; char *vch, *dec;
                 BOOL pb, pbpause; int pbdir, evpage, incb; /* incb: in its login callback */ double pbrate, pbpos; i64 pbt0;
                 int mode[MAXCH], open[MAXCH], recv[MAXCH], view[MAXCH], rst[MAXCH], rvt[MAXCH], rsz[MAXCH][2];
                 BOOL inst[MAXCH], bps[MAXCH], play[MAXCH], lplay[MAXCH], onoff[MAXCH], dewarp;
                 void *rcb[MAXCH]; unsigned char *ipcfg[MAXCH]; ChInfo ci[MAXCH];
                 struct { char name[128]; int mb; } exp[32]; int nexp; } Site; /* exp: the recorder's exports */
typedef struct { int slot; i64 s, e; } Rec; /* a recorded span of a stream-server slot; e 0: open */

static CRITICAL_SECTION cs;
static char dir[MAX_PATH];
static Dev *devs; static int ndevs = -1;
static Site **sites; static int nsites;
static User *users; static int nusers; static User lastuser;
static Rec *recs; static int nrecs;
static RecCfg reccfg; static REC_CB reccb; static DB_CB dbcb; static wchar_t **paths; static int npaths;
static struct { BOOL on, pause, audio; int gen, type; double pos, speed; int dir; i64 s, e; LPB_CB cb; void *p; } lpb;
static int exported[SLOTS], nexported, converting, aviconv, mp4conv, mailer, rtspport = 554, rtspauth;
static i64 timeoff;
static DDNS_CB ddnscb;
static void *hooks[16]; /* remote-control and settings callbacks: kept, never fired (no remote side) */
static SearchParam *searching;
__declspec(dllimport) int __cdecl stream_server_get_uidch_map_ind(int ind, int *uid, int *ch);

static void lock(void) { EnterCriticalSection(&cs); }
static void unlock(void) { LeaveCriticalSection(&cs); }
static char *dupstr(const char *s) { return strdup(s ? s : ""); }
static void cpy(char *d, const char *s, size_t n) { size_t l = 0; for (; s && l < n - 1 && s[l]; l++) d[l] = s[l]; d[l] = 0; }

/* Wall-clock time as local seconds since 1970 (days from civil date, no time zone). */
static i64 days(int y, int m, int d)
{
    y -= m <= 2;
    int era = (y >= 0 ? y : y - 399) / 400, yoe = y - era * 400;
    int doy = (153 * (m + (m > 2 ? -3 : 9)) + 2) / 5 + d - 1;
    return (i64)era * 146097 + yoe * 365 + yoe / 4 - yoe / 100 + doy - 719468;
}
static void civil(i64 z, int *y, int *m)
{
    z += 719468;
    i64 era = (z >= 0 ? z : z - 146096) / 146097;
    int doe = (int)(z - era * 146097), yoe = (doe - doe / 1460 + doe / 36524 - doe / 146096) / 365;
    int doy = doe - (365 * yoe + yoe / 4 - yoe / 100), mp = (5 * doy + 2) / 153;
    *m = mp < 10 ? mp + 3 : mp - 9;
    *y = (int)(yoe + era * 400) + (*m <= 2);
}
static i64 now(void)
{
    SYSTEMTIME t;
    GetLocalTime(&t);
    return days(t.wYear, t.wMonth, t.wDay) * 86400 + t.wHour * 3600 + t.wMinute * 60 + t.wSecond;
}
static i64 dayof(i64 t) { return (t >= 0 ? t : t - 86399) / 86400 * 86400; }
static void ymdhms(i64 t, int *v) /* year, month, day, hour, minute, second */
{
    i64 day = dayof(t);
    civil(day / 86400, &v[0], &v[1]);
    v[2] = (int)(day / 86400 - days(v[0], v[1], 1)) + 1;
    v[3] = (int)(t - day) / 3600, v[4] = (int)(t - day) / 60 % 60, v[5] = (int)(t - day) % 60;
}

/* devices.txt */
static char *trim(char *s)
{
    while (*s == ' ' || *s == '\t') s++;
    char *e = s + strlen(s);
    while (e > s && strchr(" \t\r\n", e[-1])) *--e = 0;
    return s;
}
static void load(void)
{
    char path[MAX_PATH + 16], line[8192];
    ndevs = 0;
    snprintf(path, sizeof path, "%sdevices.txt", dir);
    FILE *f = fopen(path, "r");
    if (!f)
        return;
    static const char *types[] = { "DVR", "VSS", "NVR", "IPcam", "ONVIF", "NVR-H" };
    while (fgets(line, sizeof line, f)) {
        char *fld[7] = { 0 }, *p = line, *q;
        int n = 0;
        if (*trim(line) == '#' || !*trim(line))
            continue;
        while (n < 7 && p) {
            q = strchr(p, '|');
            if (q) *q++ = 0;
            fld[n++] = trim(p);
            p = q;
        }
        if (n < 5)
            continue;
        devs = realloc(devs, (ndevs + 1) * sizeof *devs);
        Dev *d = memset(&devs[ndevs++], 0, sizeof *devs);
        cpy(d->addr, fld[0], sizeof d->addr), cpy(d->acct, fld[2], sizeof d->acct), cpy(d->pwd, fld[3], sizeof d->pwd);
        d->port = atoi(fld[1]);
        for (int i = 0; i < 6; i++)
            if (!_stricmp(fld[4], types[i]))
                d->type = i < 5 ? i + 1 : 3, d->hseries = i == 5;
        for (p = fld[5] ? strtok(fld[5], ",") : NULL; p && d->nch < MAXCH; p = strtok(NULL, ",")) {
            p = trim(p);
            size_t l = strlen(p);
            if ((d->dome[d->nch] = l && p[l - 1] == '*'))
                p[l - 1] = 0;
            cpy(d->title[d->nch++], trim(p), 32);
        }
        if (!d->nch)
            strcpy(d->title[d->nch++], "CH1");
        for (p = fld[6] ? strtok(fld[6], ";") : NULL; p; p = strtok(NULL, ";")) {
            int y, mo, dd, h1, m1, h2, m2, k = 0;
            i64 day;
            if (sscanf(p, "%d-%d-%d %d:%d-%d:%d%n", &y, &mo, &dd, &h1, &m1, &h2, &m2, &k) == 7)
                day = days(y, mo, dd) * 86400;
            else if (sscanf(p, "%d %d:%d-%d:%d%n", &dd, &h1, &m1, &h2, &m2, &k) == 5)
                day = dayof(now()) + dd * 86400LL;
            else
                continue;
            char *ev = trim(p + k);
            Span sp = { day + h1 * 3600 + m1 * 60, day + h2 * 3600 + m2 * 60,
                        *ev == 'M' ? 2 : *ev == 'A' ? 4 : *ev == 'L' ? 8 : 0 };
            if (sp.e <= sp.s)
                continue;
            d->span = realloc(d->span, (d->nspan + 1) * sizeof(Span));
            d->span[d->nspan++] = sp;
        }
    }
    fclose(f);
}
static Dev *dev_at(const char *addr, int port)
{
    if (ndevs < 0)
        load();
    for (int i = 0; i < ndevs; i++)
        if (!strcmp(devs[i].addr, addr ? addr : "") && devs[i].port == port)
            return &devs[i];
    return NULL;
}
static Dev *dev_login(const char *addr, int port, const char *acct, const char *pwd)
{
    Dev *d = dev_at(addr, port);
    return d && !strcmp(d->acct, acct ? acct : "") && !strcmp(d->pwd, pwd ? pwd : "") ? d : NULL;
}

/* Sites: a site's channel i is device channel sel[i] for recorders with a selection, else i. */
static Site *site(int uid)
{
    for (int i = 0; i < nsites; i++)
        if (sites[i]->uid == uid)
            return sites[i];
    return NULL;
}
static Site *on(int uid) { Site *s = site(uid); return s && s->in ? s : NULL; }
static Dev *dev_of(Site *s) { return s->dev ? s->dev : dev_at(s->addr, s->port); }
static int nch(Site *s)
{
    int n = s->type <= 3 && s->nsel ? s->nsel : s->dev ? s->dev->nch : 0;
    return n < MAXCH ? n : MAXCH;
}
static int devch(Site *s, int i) { return s->type <= 3 && i < s->nsel ? s->sel[i] : i; }
static int span_in(Dev *d, i64 s, i64 e, int ev)
{
    for (int i = 0; d && i < d->nspan; i++)
        if (d->span[i].s < e && d->span[i].e > s && (!ev || d->span[i].ev))
            return 1;
    return 0;
}
static void set_site(const SiteIn *in, int uid)
{
    Site *s = site(uid);
    if (!s) {
        sites = realloc(sites, (nsites + 1) * sizeof *sites);
        s = sites[nsites++] = calloc(1, sizeof(Site));
        s->uid = uid;
    }
    cpy(s->name, in->name, 64), cpy(s->addr, in->addr, 64), cpy(s->user, in->user, 32), cpy(s->pwd, in->pwd, 32);
    s->port = in->port, s->sport = in->sport, s->type = in->type, s->proto = in->proto, s->hseries = in->hseries;
    s->nsel = in->list && in->nlist > 0 ? (in->nlist < MAXCH ? in->nlist : MAXCH) : 0;
    if (s->nsel)
        memcpy(s->sel, in->list, s->nsel * sizeof(int));
}

/* Local recording: a channel records while its site is logged in, a record path is set and its
   schedule says normal recording (mode 2), or event only (mode 1) while the clock is inside one of
   its device's M or A spans, or an instant recording runs; spans go to recs. */
static int slot_of(int uid, int ch)
{
    int u, c;
    for (int i = 0; i < SLOTS; i++)
        if (stream_server_get_uidch_map_ind(i, &u, &c) && u == uid && c == ch)
            return i;
    return -1;
}
/* The closed spans are kept in recs.txt in the first record path ("slot start end" a line), read
   back when a record path is first set, so recordings outlast a restart. */
static void rec_file(wchar_t *name) { _snwprintf(name, MAX_PATH + 15, L"%ls\\recs.txt", paths[0]), name[MAX_PATH + 15] = 0; }
static void rec_save(void)
{
    wchar_t name[MAX_PATH + 16];
    FILE *f = npaths ? (rec_file(name), _wfopen(name, L"w")) : NULL;
    for (int i = 0; f && i < nrecs; i++)
        if (recs[i].e)
            fprintf(f, "%d %lld %lld\n", recs[i].slot, recs[i].s, recs[i].e);
    if (f)
        fclose(f);
}
static void rec_load(void)
{
    static BOOL loaded;
    wchar_t name[MAX_PATH + 16];
    Rec r;
    FILE *f = npaths && !loaded ? (rec_file(name), _wfopen(name, L"r")) : NULL;
    loaded |= npaths > 0;
    while (f && fscanf(f, "%d %lld %lld", &r.slot, &r.s, &r.e) == 3)
        if (r.slot >= 0 && r.slot < SLOTS && r.e > r.s) {
            recs = realloc(recs, (nrecs + 1) * sizeof *recs);
            recs[nrecs++] = r;
        }
    if (f)
        fclose(f);
}
static void rec_update(Site *s)
{
    i64 t = now();
    BOOL closed = FALSE, ev = FALSE;
    for (int k = 0; s->in && k < s->dev->nspan; k++)
        ev |= s->dev->span[k].s <= t && t < s->dev->span[k].e && (s->dev->span[k].ev == 2 || s->dev->span[k].ev == 4);
    for (int j = 0; j < MAXCH; j++) {
        BOOL want = s->in && npaths && j < nch(s) && (s->mode[j] == 2 || (s->mode[j] == 1 && ev) || s->inst[j]);
        if (want && !s->open[j]) {
            int slot = slot_of(s->uid, devch(s, j));
            s->open[j] = -1;
            if (slot >= 0) {
                recs = realloc(recs, (nrecs + 1) * sizeof *recs);
                recs[nrecs++] = (Rec){ slot, t, 0 };
                s->open[j] = nrecs;
            }
        } else if (!want && s->open[j]) {
            if (s->open[j] > 0)
                recs[s->open[j] - 1].e = t, closed = TRUE;
            s->open[j] = 0;
        }
    }
    if (closed)
        rec_save();
}
static void rec_all(void) { for (int i = 0; i < nsites; i++) rec_update(sites[i]); }
/* Slot bits of the spans recorded in [s, e) into state[0..2]; returns the slot count. */
static int rec_bits(i64 s, i64 e, u64 *state)
{
    int n = 0;
    memset(state, 0, 3 * sizeof(u64));
    for (int i = 0; i < nrecs; i++)
        if (recs[i].slot < SLOTS && recs[i].s < e && (recs[i].e ? recs[i].e : now() + 1) > s
            && !(state[recs[i].slot / 64] & 1ULL << recs[i].slot % 64))
            state[recs[i].slot / 64] |= 1ULL << recs[i].slot % 64, n++;
    return n;
}
static BOOL has_bit(const u64 *st, int i) { return i >= 0 && i < SLOTS && (st[i / 64] >> i % 64 & 1); }

/* Callbacks: a job runs on the caller's thread or on a thread of its own. */
enum { J_LOGIN, J_LOGOUT, J_LIVE, J_CMD, J_REC, J_SEARCH, J_SNAP, J_NVR, J_DAYS, J_DAILY, J_LEV, J_PROG, J_LPB, J_FIN, J_MAIL, J_TOFF, J_DDNS };
typedef struct { int kind; void *cb, *p; int uid, a, b, c, ntgt, nout; i64 t; void *data, **tgt; char *s[3]; volatile int *flag; struct Out *out; } Job;

/* Archive, export and conversion output: no video, so a file holds a text header naming what it
   stands for (site, device type, span, channel titles), which file playback reads back. A .drv
   gets a record in RecordDB beside it (736 bytes: UTF-16 path 520, site name 128, camera 64,
   8 unused, start, end), as the file panel reads it. Written when its target succeeds. */
typedef struct Out { wchar_t path[MAX_PATH]; char *text; unsigned char *rec; int tgt; } Out;
static void out_write(Out *o)
{
    FILE *f = _wfopen(o->path, L"wb");
    if (f)
        fputs(o->text, f), fclose(f);
    wchar_t db[MAX_PATH + 16], *p;
    wcscpy(db, o->path);
    wcscpy((p = wcsrchr(db, L'\\')) ? p + 1 : db, L"RecordDB");
    if (o->rec && (f = _wfopen(db, L"ab")))
        fwrite(o->rec, 736, 1, f), fclose(f);
}
static void out_drv(Out *o, const wchar_t *path, Site *s, int c, i64 a, i64 b, const char *cam)
{
    Dev *d = dev_of(s);
    char *t = o->text = malloc(256 + 40 * MAXCH);
    t += sprintf(t, "VMS SDK stand-in recording, no video\nsite=%s\ntype=%d\nstart=%lld\nend=%lld\n", s->name, d ? d->type : 0, a, b);
    for (int i = 0; d && i < (c < 0 ? nch(s) : 1); i++)
        t += sprintf(t, "ch=%s\n", d->title[c < 0 ? (devch(s, i) < d->nch ? devch(s, i) : 0) : c < d->nch ? c : 0]);
    wcsncpy(o->path, path, MAX_PATH - 1);
    unsigned char *r = o->rec = calloc(1, 736);
    wcsncpy((wchar_t *)r, path, 259);
    MultiByteToWideChar(CP_ACP, 0, s->name, -1, (wchar_t *)(r + 520), 63);
    MultiByteToWideChar(CP_ACP, 0, cam, -1, (wchar_t *)(r + 648), 31);
    memcpy(r + 720, &a, 8), memcpy(r + 728, &b, 8);
}
static void out_conv(Out *o, const char *src, const char *dir, const char *ext) /* src's text into dir\\<src name>ext, or into ext when no dir */
{
    char name[MAX_PATH * 2], *text = calloc(1, 8192);
    const char *b = src ? strrchr(src, '\\') : NULL, *x;
    FILE *f = src ? fopen(src, "rb") : NULL;
    if (!f || !fread(text, 1, 8191, f))
        snprintf(text, 8192, "VMS SDK stand-in conversion of %s, no video\n", src ? src : "");
    if (f)
        fclose(f);
    b = b ? b + 1 : src ? src : "";
    x = strrchr(b, '.');
    if (dir)
        snprintf(name, sizeof name, "%s\\%.*s%s", dir, x ? (int)(x - b) : (int)strlen(b), b, ext);
    else
        snprintf(name, sizeof name, "%s", ext);
    MultiByteToWideChar(CP_ACP, 0, name, -1, o->path, MAX_PATH - 1);
    o->text = text;
}

static Job *job(int kind, void *cb, void *p, int uid)
{
    Job *j = calloc(1, sizeof *j);
    j->kind = kind, j->cb = cb, j->p = p, j->uid = uid;
    return j;
}
static void progress(Job *j, void *target, int pct, int res)
{
    if (j->b == 0)
        ((ARC_CB)j->cb)(j->uid, pct, res);
    else if (j->b == 1)
        ((MP4_CB)j->cb)(j->p, target, pct, res);
    else
        ((AVI_CB)j->cb)(j->p, target, pct, res, j->s[0]);
}
static DWORD WINAPI run(void *v)
{
    Job *j = v;
    int i, k;
    if (j->cb) switch (j->kind) {
    case J_LOGIN: { /* the site's live start answers only after this returns (it sets the channels) */
        lock();
        Site *s = site(j->uid);
        if (s)
            s->incb++;
        unlock();
        ((LOGIN_CB)j->cb)(j->p, j->uid, j->a == 1455, j->a, j->b, j->c,
                          j->s[0] ? j->s[0] : "", j->s[1] ? j->s[1] : "", j->s[2] ? j->s[2] : "");
        lock();
        if (s)
            s->incb--;
        unlock();
        break; }
    case J_LOGOUT: ((LOGOUT_CB)j->cb)(j->p, j->uid, j->a == 1455, j->a); break;
    case J_LIVE:
        for (;;) {
            lock();
            Site *s = site(j->uid);
            BOOL wait = s && s->incb > 0;
            unlock();
            if (!wait)
                break;
            Sleep(10);
        }
        ((LIVE_CB)j->cb)(j->uid, j->a);
        break;
    case J_CMD: ((CMD_CB)j->cb)(j->p, j->uid, j->a, j->b, j->data, j->b ? 1455 : j->c); break;
    case J_REC: ((REC_CB)j->cb)(j->uid, j->a); break;
    case J_SEARCH: /* until EndDeviceSearch */
        for (i = 0; i < j->a; i++) {
            lock();
            BOOL go = searching == j->p;
            unlock();
            if (go)
                ((SEARCH_CB)j->cb)((DevInfo *)j->data + i, j->p);
        }
        break;
    case J_SNAP: ((SNAP_CB)j->cb)(j->s[0], NULL, 0); break;
    case J_NVR: ((NVR_CB)j->cb)(j->data, j->a, j->p); break;
    case J_DAYS: ((DAYS_CB)j->cb)(j->data, j->a, j->b, j->c); break;
    case J_DAILY: ((DAILY_CB)j->cb)(j->data); break;
    case J_LEV: /* a total request is answered with the total, then with the page */
        if (j->a) {
            LocalEvList total = { j->b, NULL };
            ((LEV_CB)j->cb)(&total, TRUE);
        }
        ((LEV_CB)j->cb)(j->data, FALSE);
        break;
    case J_PROG: /* b: 0 archive, 1 MP4 export or conversion, 2 AVI conversion; a: result, -1
                    running; each target (a site uid or a file name) runs in turn */
        for (k = 0, i = -1; k < j->ntgt && i; k++) {
            for (i = 0; j->a < 0 && i <= 100 && *j->flag != 2; i += 10) {
                progress(j, j->tgt[k], i, j->b ? 2 : i ? 10 : 7);
                Sleep(100);
            }
            int done = i > 0 ? i - 10 : 0; /* an archive broken off keeps what it had, which the C# converts */
            i = j->a >= 0 ? j->a : *j->flag == 2 ? (j->b ? 4 : 11) : (j->b ? 3 : 12);
            for (int o = 0; (i == 3 || i == 12 || i == 11) && o < j->nout; o++)
                if (j->out[o].tgt == k) {
                    i64 a, b;
                    if (i == 11 && j->out[o].rec) /* its span ends where it broke off */
                        memcpy(&a, j->out[o].rec + 720, 8), memcpy(&b, j->out[o].rec + 728, 8),
                        b = a + (b - a) * done / 100, memcpy(j->out[o].rec + 728, &b, 8);
                    out_write(&j->out[o]);
                }
            progress(j, j->tgt[k], i == 3 || i == 12 ? 100 : 0, i);
            i = i == 3 || i == 12;
        }
        if (j->a < 0) {
            lock();
            *j->flag = 0;
            unlock();
        }
        break;
    case J_LPB: /* a: -1 failed start; b: session; then a position sync a second until it ends */
        ((LPB_CB)j->cb)(j->p, j->a, j->data);
        for (; j->a == 0;) {
            Sleep(1000);
            lock();
            BOOL live = lpb.on && lpb.gen == j->b, pause = lpb.pause, end;
            if (live && !pause)
                lpb.pos += lpb.dir * lpb.speed;
            i64 pos = (i64)lpb.pos, sync = lpb.type ? pos : pos - lpb.s; /* a file syncs its offset */
            PbFinish fin = { FALSE, lpb.type == 2 };
            if ((end = live && (pos > lpb.e || pos < lpb.s)))
                lpb.on = FALSE, lpb.gen++;
            unlock();
            if (!live)
                break;
            if (end) {
                ((LPB_CB)j->cb)(j->p, 3, &fin);
                break;
            }
            if (!pause)
                ((LPB_CB)j->cb)(j->p, 2, &sync);
        }
        break;
    case J_FIN: ((LPB_CB)j->cb)(j->p, 3, j->data); break;
    case J_MAIL: ((MAIL_CB)j->cb)(j->p, j->a); break;
    case J_TOFF: ((TOFF_CB)j->cb)(j->t); break;
    case J_DDNS: ((DDNS_CB)j->cb)(FALSE, NULL); break;
    }
    for (i = 0; j->kind == J_PROG && j->c && i < j->ntgt; i++)
        free(j->tgt[i]);
    for (i = 0; i < j->nout; i++)
        free(j->out[i].text), free(j->out[i].rec);
    free(j->out);
    free(j->data), free(j->tgt), free(j->s[0]), free(j->s[1]), free(j->s[2]), free(j);
    return 0;
}
static void fire(Job *j, BOOL blocking)
{
    HANDLE h = blocking ? NULL : CreateThread(NULL, 0, run, j, 0, NULL);
    if (h)
        CloseHandle(h);
    else
        run(j);
}
static void *memdup(const void *p, size_t n) { void *d = malloc(n); memcpy(d, p, n); return d; }

/* Sites and logins */
API(void) InsertSite(const SiteIn *in, int uid) { lock(); set_site(in, uid); unlock(); }
API(void) ChangeSiteInfo(const SiteIn *in, int uid) { lock(); set_site(in, uid); unlock(); }

static char *csv(Site *s, int what) /* 0 titles, 1 dome protocols, 2 dome ids */
{
    int n = nch(s);
    char *r = calloc(1, n * 34 + 1), *p = r;
    for (int i = 0; i < n; i++) {
        int c = devch(s, i);
        BOOL dome = c < s->dev->nch && s->dev->dome[c];
        p += sprintf(p, i ? ",%s" : "%s", what == 0 ? (c < s->dev->nch ? s->dev->title[c] : "") :
                     what == 1 ? (dome ? "PTZ" : "") : (dome && s->dev->type == 1 ? "1" : "0"));
    }
    return r;
}
/* An IP camera's settings (stIPCamconfig: fixed ANSI strings in this order, then 10 motion
   windows), given at its first login: current values, then the option lists ("a,b" choices,
   "a~b" and "a-b" ranges, "main,dual..;" pairs). SetIPCamConfig keeps what the C# writes back. */
#define IPCFG 4448
static const struct { short n; const char *v; } ipcam[] = {
    { 64, NULL }, { 8, "4096" }, { 8, "1024" }, { 8, "0" }, { 32, "1080p" }, { 32, "d1" }, { 16, "high" }, { 16, "main" },
    { 16, "auto" }, { 8, "1/30" }, { 8, "36" }, { 8, "1/60" }, { 8, "0" }, { 16, "auto" }, { 8, "50" }, { 8, "50" },
    { 8, "off" }, { 8, "50" }, { 8, "50" }, { 8, "50" }, { 8, "50" }, { 8, "50" }, { 8, "off" }, { 32, "low" },
    { 32, "low" }, { 32, "low" }, { 32, "low" }, { 32, "ntsc" }, { 8, "cbr" }, { 8, "vbr" }, { 8, "30" }, { 8, "30" },
    { 8, "off" }, { 8, "ceiling" }, /* the option lists */ { 16, "64~8192" }, { 16, "64~4096" },
    { 64, "0,90,180,270" }, { 64, "1080p,720p,d1" }, { 64, "1080p,720p" }, { 1024, "1080p,d1,vga,cif;720p,720p,d1,vga,cif;" },
    { 32, "baseline,main,high" }, { 32, "baseline,main,high" }, { 1024, "auto,manual" }, { 128, "1/30,1/60,1/120" },
    { 8, "0-36" }, { 128, "1/30,1/60,1/120" }, { 8, "0-36" }, { 64, "auto,manual,fixed_indoor,fixed_outdoor" },
    { 8, "0-100" }, { 8, "0-100" }, { 8, "on,off" }, { 8, "0-100" }, { 8, "0-100" }, { 8, "0-100" }, { 8, "0-100" },
    { 8, "0-100" }, { 16, "off,1,2,3" }, { 128, "off,low,middle,high" }, { 128, "off,low,middle,high" },
    { 128, "off,low,middle,high" }, { 128, "off,low,middle,high" }, { 128, "ntsc,pal" }, { 16, "cbr,vbr" },
    { 16, "cbr,vbr" }, { 16, "1~30" }, { 16, "1~30" }, { 16, "on,off" }, { 16, "ceiling,wall" },
    /* motion: sampling interval, detection level, sensitivity, time interval */ { 8, "1" }, { 8, "50" }, { 8, "50" }, { 8, "10" } };
static void ipcam_config(Site *s)
{
    for (int i = 0; i < nch(s) && (s->dev->type >= 4 || s->dev->hseries); i++) {
        if (s->ipcfg[i] && s->ipcfg[i][0]) /* given before (ProductID set): kept as set */
            continue;
        char *p = (char *)(s->ipcfg[i] ? s->ipcfg[i] : (s->ipcfg[i] = calloc(1, IPCFG)));
        for (size_t k = 0; k < sizeof ipcam / sizeof *ipcam; p += ipcam[k++].n)
            cpy(p, ipcam[k].v ? ipcam[k].v : s->dev->type == 5 ? "ONVIF" : "IPcam", ipcam[k].n);
    }
}
API(void) Login(void *param, int uid, LOGIN_CB cb, BOOL blocking)
{
    Job *j = job(J_LOGIN, cb, param, uid);
    lock();
    Site *s = site(uid);
    Dev *d = s ? dev_at(s->addr, s->port) : NULL;
    j->a = !s ? 1450 : !d ? 1454 : !dev_login(s->addr, s->port, s->user, s->pwd) ? 1304 : s->in ? 1452 : 1455;
    if (j->a == 1455) {
        s->in = TRUE, s->dev = d;
        j->b = nch(s), j->c = d->type == 1 ? 0 : j->b;
        for (int i = 0; i < 3; i++)
            j->s[i] = csv(s, i);
        ipcam_config(s);
        rec_update(s);
    }
    unlock();
    fire(j, blocking);
}
static void logout(Site *s)
{
    s->in = s->live = s->pb = s->audio = FALSE;
    rec_update(s);
}
API(void) Logout(void *param, int uid, LOGOUT_CB cb, BOOL kick, BOOL blocking)
{
    Job *j = job(J_LOGOUT, cb, param, uid);
    lock();
    Site *s = site(uid);
    j->a = !s ? 1450 : !s->in ? 1454 : 1455;
    if (j->a == 1455)
        logout(s);
    unlock();
    fire(j, blocking);
}
API(void) LogoutAll(void) { lock(); for (int i = 0; i < nsites; i++) logout(sites[i]); unlock(); }
API(BOOL) GetConnectionState(int uid) { lock(); BOOL r = on(uid) != NULL; unlock(); return r; }
API(int) ReconnectSite(int uid, const int *cfg)
{
    lock();
    Site *s = site(uid);
    Dev *d = s ? dev_login(s->addr, s->port, s->user, s->pwd) : NULL;
    int r = -1;
    if (d) {
        s->dev = d, s->proto = cfg ? *cfg : s->proto, s->in = TRUE, r = 0;
        rec_update(s);
    }
    unlock();
    return r;
}
API(BOOL) StartLiveVideoStream(int uid, LIVE_CB cb)
{
    lock();
    Site *s = on(uid);
    if (s)
        s->live = TRUE;
    unlock();
    if (s) {
        Job *j = job(J_LIVE, cb, NULL, uid);
        j->a = 1;
        fire(j, FALSE);
    }
    return s != NULL;
}
API(int) SetRecvStreamCallback(int uid, int ch, int type)
{
    lock();
    Site *s = site(uid);
    if (s && ch >= 0 && ch < MAXCH)
        s->recv[ch] = type;
    unlock();
    return 0;
}
API(void) ClearVideoLossEvent(int uid, int ch)
{
    lock();
    Site *s = site(uid);
    if (s && ch >= 0 && ch < MAXCH)
        s->ci[ch].vloss = FALSE;
    unlock();
}
API(int) CheckIsNVRHSeries(const char *addr, const char *acct, const char *pwd, int port)
{
    lock();
    Dev *d = dev_login(addr, port, acct, pwd);
    int r = d && d->type == 3 ? d->hseries : -1;
    unlock();
    return r;
}
API(int) SetConnectSiteCallback(void *cb) { hooks[0] = cb; return 0; }
API(int) SetDisconnectSiteCallback(void *cb) { hooks[1] = cb; return 0; }
API(int) SetDisconnectAllSiteCallback(void *cb) { hooks[2] = cb; return 0; }
API(int) SetChangeConnectMethodCallback(void *cb) { hooks[3] = cb; return 0; }

/* SendCommand: replies are built from the command's argument struct and the site's state. */
static void calendar(Site *s, i64 t, Calendar *r)
{
    Dev *d = s->dev;
    int n = nch(s), y, m;
    i64 day = dayof(t);
    civil(day / 86400, &y, &m);
    i64 m0 = days(y, m, 1) * 86400, m1 = days(m == 12 ? y + 1 : y, m % 12 + 1, 1) * 86400;
    for (int i = 0; i < d->nspan; i++) {
        Span *sp = &d->span[i];
        for (int k = 0; k < 144; k++)
            if (sp->s < day + k * 600 + 600 && sp->e > day + k * 600)
                for (int c = 0; c < n; c++)
                    r->min[c * 144 + k] |= 1 | sp->ev;
        for (int k = 0; k < 31 && m0 + k * 86400 < m1; k++)
            if (sp->s < m0 + k * 86400 + 86400 && sp->e > m0 + k * 86400)
                r->day[k] = 1;
    }
}
#define EVPAGE 120 /* events a page, as the C# pager counts them */
/* The recorder keeps the page position: page 0 starts over, 1 goes back, 2 goes on; at either
   end it stays on the page it is at. Pass 0 counts the matches, pass 1 fills the page. */
static void events(Site *s, const EvQuery *q, EvList *r)
{
    int n = nch(s), total = 0, skip = 0;
    r->s = q->s, r->e = q->e, r->ch = q->ch, r->type = q->type;
    for (int pass = 0; pass < 2; pass++) {
        int serial = 0;
        if (pass) {
            s->evpage = q->page == 0 ? 0 : q->page == 2 ? (s->evpage + EVPAGE < total ? s->evpage + EVPAGE : s->evpage)
                                                      : s->evpage >= EVPAGE ? s->evpage - EVPAGE : 0;
            skip = s->evpage;
        }
        for (int i = 0; i < s->dev->nspan; i++)
            for (int c = 0; c < n && s->dev->span[i].ev; c++) {
                Ev e = { ++serial, s->dev->span[i].s, c + 1, serial, s->dev->span[i].ev == 2 ? 1 : s->dev->span[i].ev == 4 ? 0 : 2 };
                if (q->filter && ((q->s != -1 && (e.t < q->s || e.t >= q->e)) || (q->type != -1 && e.type != q->type)
                                  || (q->ch != -1 && c != q->ch)))
                    continue;
                if (!pass)
                    total++;
                else if (skip > 0)
                    skip--;
                else if (r->count < EVPAGE)
                    r->ev[r->count++] = e;
            }
    }
}
/* An IP camera's storage holds one file a recorded span, a megabyte a minute, its size in KB. */
static void ipc_file(const Span *sp, IpcFile *f)
{
    int v[2][6];
    for (int k = 0; k < 2; k++) {
        i64 t = k ? sp->e : sp->s, day = dayof(t);
        civil(day / 86400, &v[k][0], &v[k][1]);
        v[k][2] = (int)(day / 86400 - days(v[k][0], v[k][1], 1)) + 1;
        v[k][3] = (int)(t - day) / 3600, v[k][4] = (int)(t - day) / 60 % 60, v[k][5] = (int)(t - day) % 60;
    }
    snprintf(f->name, 32, "%04d%02d%02d_%02d%02d%02d.avi", v[0][0], v[0][1], v[0][2], v[0][3], v[0][4], v[0][5]);
    snprintf(f->s, 32, "%04d/%02d/%02d %02d:%02d:%02d", v[0][0], v[0][1], v[0][2], v[0][3], v[0][4], v[0][5]);
    snprintf(f->e, 32, "%04d/%02d/%02d %02d:%02d:%02d", v[1][0], v[1][1], v[1][2], v[1][3], v[1][4], v[1][5]);
    snprintf(f->size, 16, "%d", (int)((sp->e - sp->s + 59) / 60) * 1024);
}
static void pb_now(Site *s)
{
    i64 t = now();
    if (s->pb && !s->pbpause)
        s->pbpos += (t - s->pbt0) * s->pbdir * s->pbrate;
    s->pbt0 = t;
}
static void *echo_str(const void *args, int size) /* {int, int, char *} echoed with its own string */
{
    const DomeStr *a = args;
    if (size < (int)sizeof *a)
        return NULL;
    const char *v = a->name ? a->name : "";
    DomeStr *r = malloc(sizeof *r + strlen(v) + 1);
    *r = *a, r->name = strcpy((char *)(r + 1), v);
    return r;
}
static int command(Site *s, int cmd, void *args, int size, void **out)
{
    Dev *d = s->dev;
    int n = nch(s), i, *v;
    switch (cmd) {
    case 33: { /* CMD_COLLECT_IPCAM_CONFIG: CAMERA_TYPE per channel, 7 for a PTZ dome */
        Collect *r = calloc(1, sizeof *r + n * sizeof(int));
        r->n = n, r->types = (int *)(r + 1);
        for (i = 0; i < n; i++) {
            BOOL dome = devch(s, i) < d->nch && d->dome[devch(s, i)];
            r->types[i] = d->type == 1 ? (dome ? 4 : 2) : dome ? 7 : 3;
        }
        *out = r;
        return 1; }
    case 7: { /* CMD_SET_VIDEO_CH */
        const VideoCh *a = args;
        if (size < (int)sizeof *a)
            return 0;
        free(s->vch);
        s->vch = dupstr(a->set);
        VideoCh *r = malloc(sizeof *r + strlen(s->vch) + 1);
        r->live = a->live, r->set = strcpy((char *)(r + 1), s->vch);
        *out = r;
        return 1; }
    case 8: /* CMD_SET_AUDIO */
        s->audio = size >= 4 && *(int *)args != 0;
        *out = memdup(&s->audio, 4);
        return 1;
    case 1: { /* CMD_GET_PB_INFO */
        PbTime r = { 0 };
        for (i = 0; i < d->nspan; i++) {
            if (!i || d->span[i].s < r.s) r.s = d->span[i].s;
            if (!i || d->span[i].e > r.e) r.e = d->span[i].e;
        }
        *out = d->nspan ? memdup(&r, sizeof r) : NULL;
        return d->nspan > 0; }
    case 2: /* CMD_GET_CALENDAR_SEARCH: the day's 10-minute slots and the month's days */
        if (size < 8)
            return 0;
        calendar(s, *(i64 *)args, *out = calloc(1, sizeof(Calendar)));
        return 1;
    case 4: /* CMD_GET_EVENT_LIST */
        if (size < (int)sizeof(EvQuery))
            return 0;
        events(s, args, *out = calloc(1, sizeof(EvList)));
        return 1;
    case 31: { /* CMD_GET_IPCAM_STORAGE_LIST: an IP camera's files, one a recorded span */
        if (d->type < 4)
            return 0;
        IpcList *r = calloc(1, sizeof *r + d->nspan * sizeof(IpcFile));
        r->n = d->nspan, r->items = (IpcFile *)(r + 1);
        for (i = 0; i < d->nspan; i++)
            ipc_file(&d->span[i], &r->items[i]);
        *out = r;
        return 1; }
    case 32: { /* CMD_DOWNLOAD_IPCAM_STORAGE_ITEMS: done at once (DOWNLOAD_FINISH 101) when the
                  file is on the camera, else DOWNLOAD_FILE_NOT_EXIST (-4); no file is written */
        const Download *a = args;
        IpcFile f;
        if (size < (int)sizeof *a)
            return 0;
        v = malloc(4), *v = -4;
        for (i = 0; d->type >= 4 && i < d->nspan && *v < 0; i++)
            if (ipc_file(&d->span[i], &f), a->files && !strcmp(f.name, a->files))
                *v = 101;
        *out = v;
        return 1; }
    case 14: case 16: /* CMD_DOME_SET_PRESET, CMD_DOME_SET_TOUR */
        return (*out = echo_str(args, size)) != NULL;
    case 18: case 21: /* CMD_PB_START, CMD_PLAY_EVENT */
        if (size < (cmd == 18 ? (int)sizeof(PbStart) : (int)sizeof(Ev)) || !d->nspan)
            return 0;
        s->pb = TRUE, s->pbpause = FALSE, s->pbt0 = now(), s->pbdir = 1, s->pbrate = 1;
        if (cmd == 21)
            s->pbpos = ((Ev *)args)->t;
        else {
            const PbStart *a = args;
            s->pbpos = a->s, s->pbdir = a->dir < 0 ? -1 : 1, s->pbrate = a->speed > 0 ? a->speed : 1;
        }
        return 1;
    case 19: /* CMD_PB_CONTROL: the reply is the signed speed */
        if (size < 4 || !s->pb)
            return 0;
        pb_now(s);
        i = *(int *)args;
        if (i <= 1)
            s->pbpause = i == 0;
        else if (i <= 3) /* PB_FASTFORWARD, PB_FASTBACKFORWARD: the direction; the rate stays as CMD_PB_SET_SPEED set it */
            s->pbdir = i == 2 ? 1 : -1, s->pbpause = FALSE;
        else
            s->pbpos += i == 4 ? 1 : -1;
        v = malloc(4);
        *v = s->pbdir * (s->pbrate >= 1 ? (int)s->pbrate : 1);
        *out = v;
        return 1;
    case 34: { /* CMD_PB_SET_SPEED: slider -2..2 is 1/4 to 4 times; the reply echoes it, played or not */
        const PbSpeed *a = args;
        if (size < (int)sizeof *a)
            return 0;
        pb_now(s);
        s->pbdir = a->fwd ? 1 : -1, s->pbrate = a->speed >= 0 ? 1 << a->speed : 1.0 / (1 << -a->speed);
        *out = memdup(&a->speed, 4);
        return 1; }
    case 35: { /* CMD_REMOTE_EXPORT_START: the recorder exports the recorded part of a channel's range */
        const ExpStart *a = args;
        int y, mo, dd, h, mi, se, y2, mo2, dd2, h2, mi2, se2;
        if (size < (int)sizeof *a || a->ch < 0 || a->ch >= n || s->nexp == 32
            || sscanf(a->s, "%d/%d/%d %d:%d:%d", &y, &mo, &dd, &h, &mi, &se) != 6
            || sscanf(a->e, "%d/%d/%d %d:%d:%d", &y2, &mo2, &dd2, &h2, &mi2, &se2) != 6)
            return 0;
        i64 t0 = days(y, mo, dd) * 86400 + h * 3600 + mi * 60 + se, t1 = days(y2, mo2, dd2) * 86400 + h2 * 3600 + mi2 * 60 + se2, sec = 0;
        for (i = 0; i < d->nspan; i++) {
            i64 a0 = d->span[i].s > t0 ? d->span[i].s : t0, a1 = d->span[i].e < t1 ? d->span[i].e : t1;
            sec += a1 > a0 ? a1 - a0 : 0;
        }
        if (!sec)
            return 0;
        snprintf(s->exp[s->nexp].name, 128, "CH%02d_%04d%02d%02d%02d%02d%02d", a->ch + 1, y, mo, dd, h, mi, se);
        s->exp[s->nexp++].mb = (int)((sec + 59) / 60); /* a megabyte a minute */
        goto list; }
    case 36: /* CMD_REMOTE_EXPORT_REMOVE: an empty name removes nothing and only reads the list */
        if (size < 128)
            return 0;
        for (i = 0; i < s->nexp && strncmp(s->exp[i].name, args, 128); i++)
            ;
        if (i < s->nexp)
            memmove(&s->exp[i], &s->exp[i + 1], (--s->nexp - i) * sizeof s->exp[0]);
        else if (*(char *)args)
            return 0;
    list: { /* the reply: one entry an export, each with the count; the disk holds 4096 MB */
        ExpList *r = calloc(s->nexp > 0 ? s->nexp : 1, sizeof *r);
        int used = 0;
        for (i = 0; i < s->nexp; i++)
            used += s->exp[i].mb;
        for (i = 0; i < s->nexp; i++) {
            r[i].n = s->nexp, r[i].nch = 1;
            cpy(r[i].name, s->exp[i].name, 128);
            snprintf(r[i].size, 32, "%d MB", s->exp[i].mb);
            snprintf(r[i].remain, 32, "%d MB", 4096 - used);
        }
        *out = r;
        return 1; }
    case 20: /* CMD_RETURN_LIVE */
        s->pb = FALSE;
        return 1;
    default: /* dome moves and the rest: done, echoing the arguments */
        *out = args && size > 0 ? memdup(args, size) : NULL;
        return 1;
    }
}
API(int) SendCommand(void *param, int cmd, void *args, int size, int uid, CMD_CB cb, BOOL blocking)
{
    Job *j = job(J_CMD, cb, param, uid);
    j->a = cmd;
    lock();
    Site *s = site(uid);
    j->c = !s ? 1450 : !s->in ? 1454 : 1453;
    if (!args)
        size = 0;
    if (s && s->in)
        j->b = command(s, cmd, args, size, &j->data);
    unlock();
    fire(j, blocking);
    return 0;
}

/* Live view, decoding and rendering: no video, so nothing is ever drawn. The channel records
   tick with the clock; motion and alarm are on while it is inside a device span marked M or A,
   and event-only recording follows them. */
static void ci_tick(Site *s)
{
    i64 t = now();
    for (int i = 0; i < nch(s); i++) {
        s->ci[i].time = t, s->ci[i].motion = s->ci[i].alarm = FALSE;
        for (int k = 0; k < s->dev->nspan; k++)
            if (s->dev->span[k].s <= t && t < s->dev->span[k].e)
                s->ci[i].motion |= s->dev->span[k].ev == 2, s->ci[i].alarm |= s->dev->span[k].ev == 4;
    }
    rec_update(s);
}
API(void *) GetChannelInfoPointer(int uid, int ch)
{
    lock();
    Site *s = on(uid);
    ChInfo *c = s && ch >= 0 && ch < nch(s) ? &s->ci[ch] : NULL;
    if (c) {
        static const char *proto[] = { "", "TCP", "UDP", "HTTP" };
        cpy(c->name, s->dev->title[devch(s, ch) < s->dev->nch ? devch(s, ch) : 0], 64);
        snprintf(c->addr, 128, "%s:%d:%s", s->addr, s->sport, proto[s->proto >= 1 && s->proto <= 3 ? s->proto : 0]);
        snprintf(c->model, 64, "%s", (const char *[]){ "", "DVR", "VSS", "NVR", "IPcam", "ONVIF" }[s->dev->type]);
        ci_tick(s);
    }
    unlock();
    return c;
}
API(BOOL) GetChannelInfoLiveStreamServer(int uid, int ch, double *out)
{
    lock();
    Site *s = on(uid);
    if (s && out) {
        memset(out, 0, 16 * sizeof(double));
        ci_tick(s);
    }
    unlock();
    return s && out;
}
API(BOOL) SetCountingBPS(int uid, int ch, BOOL on_)
{
    lock();
    Site *s = site(uid);
    if (s && ch >= 0 && ch < MAXCH)
        s->bps[ch] = on_;
    unlock();
    return s != NULL;
}
static void set_render(int uid, int ch, int stream, const int *size, int view, void *cb)
{
    lock();
    Site *s = site(uid);
    if (s && ch >= 0 && ch < MAXCH) {
        s->rcb[ch] = cb, s->rst[ch] = stream, s->rvt[ch] = view;
        s->rsz[ch][0] = size ? size[0] : 0, s->rsz[ch][1] = size ? size[1] : 0;
    }
    unlock();
}
API(void) SetDecoderRenderCallback(int uid, int ch, int stream, const int *size, int view, void *cb) { set_render(uid, ch, stream, size, view, cb); }
API(void) SetLocalDewarpRenderCallback(int uid, int ch, int stream, const int *size, int view, void *cb) { set_render(uid, ch, stream, size, view, cb); }
API(BOOL) IsWorkingRenderTarget(void *target) { return FALSE; }
API(void *) LockDecodedImage(int uid, int ch, int *size, int type) { if (size) size[0] = size[1] = 0; return NULL; }
API(void *) LockHDDecodedImage(int uid, int ch, int *size, int type) { if (size) size[0] = size[1] = 0; return NULL; }
API(void) UnlockDecodedImage(int uid, int ch, int type) {}
API(void) UnlockHDDecodedImage(int uid, int ch, int type) {}
API(int) Render(int uid, int ch, BOOL live) { return 0; }
API(int) LocalRender(int uid, int ch) { return 0; }
API(int) LocalDewarpRender(int uid, BOOL main) { return 0; }
API(void) SetDecoderStreamType(int uid, const char *set, BOOL live)
{
    lock();
    Site *s = site(uid);
    if (s)
        free(s->dec), s->dec = dupstr(set);
    unlock();
}
API(void) SetDecoderOnOffByChannel(int uid, int ch, int state, BOOL live)
{
    lock();
    Site *s = site(uid);
    if (s && ch >= 0 && ch < MAXCH)
        s->onoff[ch] = state;
    unlock();
}
API(BOOL) IsChannelSupportDual(int uid, int ch) /* IP channels have a main and a sub stream */
{
    lock();
    Site *s = on(uid);
    BOOL r = s && ch >= 0 && ch < nch(s) && s->dev->type != 1;
    unlock();
    return r;
}
API(BOOL) IsRecording(int uid, int ch)
{
    lock();
    Site *s = site(uid);
    BOOL r = s && ch >= 0 && ch < MAXCH && s->open[ch];
    unlock();
    return r;
}
API(BOOL) IsFisheyeLocal(int uid, int ch, BOOL main) { return FALSE; }
API(int) GetDewarpMode(int uid, int ch, int view) { return 0; }
API(int) GetDewarpModeLocal(int uid, int view, BOOL main) { return 0; }
static int dewarp(int uid, BOOL on_) { lock(); Site *s = site(uid); if (s) s->dewarp = on_; unlock(); return s ? 0 : -1; }
API(int) StartDewarpLocal(int uid, BOOL main) { return dewarp(uid, TRUE); }
API(int) StopDewarpLocal(int uid) { return dewarp(uid, FALSE); }
API(int) GetAvailableViewMode(int uid, int ch, int view) { return 0; }
API(int) GetViewMode(int uid, int ch, int view)
{
    lock();
    Site *s = site(uid);
    int r = s && ch >= 0 && ch < MAXCH ? s->view[ch] : 0;
    unlock();
    return r;
}
API(void) SetViewMode(int uid, int ch, int stream, int view, int mode)
{
    lock();
    Site *s = site(uid);
    if (s && ch >= 0 && ch < MAXCH)
        s->view[ch] = mode;
    unlock();
}
API(void) SetDewarpPosition(int uid, int ch, int stream, int view, int quad, double w, double h, double x, double y, BOOL moving) {}
API(void) SetDewarpZoom(int uid, int ch, int stream, int view, int quad, double zoom) {}

/* Audio */
static void audio(int uid, int ch, BOOL local, BOOL v)
{
    lock();
    Site *s = site(uid);
    for (int i = 0; s && i < MAXCH; i++)
        if (i == ch || ch < 0)
            (local ? s->lplay : s->play)[i] = v;
    unlock();
}
API(BOOL) isAudioOn(int uid) { lock(); Site *s = site(uid); BOOL r = s && s->audio; unlock(); return r; }
API(void) playCHAudio(int uid, int ch) { audio(uid, ch, FALSE, TRUE); }
API(void) muteCHAudio(int uid, int ch) { audio(uid, ch, FALSE, FALSE); }
API(void) playCHAudio_Local(int uid, int ch) { audio(uid, ch, TRUE, TRUE); }
API(void) muteCHAudio_Local(int uid, int ch) { audio(uid, ch, TRUE, FALSE); }
API(void) muteAllCHAudio(int uid) { audio(uid, -1, FALSE, FALSE); }
API(BOOL) SetAudio(int uid, BOOL enable) { lock(); lpb.audio = enable; BOOL r = lpb.on; unlock(); return r; }

/* Remote playback and archive, from the device's recorded spans */
API(i64) GetCurRTSPTime(int uid, int ch)
{
    lock();
    Site *s = on(uid);
    i64 r = 0;
    if (s && s->pb)
        pb_now(s), r = (i64)s->pbpos;
    unlock();
    return r;
}
API(BOOL) GetRemoteNVRPlaybackChannelState(int uid, i64 start, i64 end, int n, u64 *state)
{
    lock();
    Site *s = site(uid);
    for (int i = 0; s && s->dev && state && i < n; i++) {
        i64 a = start + (end - start) * i / n, b = start + (end - start) * (i + 1) / n;
        memset(state + 3 * i, 0, 3 * sizeof(u64));
        for (int c = 0; c < nch(s) && c < SLOTS && span_in(s->dev, a, b + (b == a), 0); c++)
            state[3 * i + c / 64] |= 1ULL << c % 64;
    }
    unlock();
    return s && s->dev;
}
/* The archive is path\\Arc_SiteNN_<yyyyMMddHmmss of t>.drv, as the C# names it, over the
   recorded part of [s0, e0), with all the site's channels. */
static void archive(int uid, i64 s0, i64 e0, ARC_CB cb, const char *path, i64 t)
{
    Job *j = job(J_PROG, cb, NULL, uid);
    j->tgt = calloc(j->ntgt = 1, sizeof(void *));
    lock();
    Site *s = on(uid);
    j->a = !s || !span_in(s->dev, s0, e0, 0) ? 9 : s->arcing ? 8 : -1;
    if (j->a < 0) {
        i64 a = e0, b = s0;
        int v[6], n = nch(s);
        for (int i = 0; i < s->dev->nspan; i++)
            if (s->dev->span[i].s < e0 && s->dev->span[i].e > s0)
                a = s->dev->span[i].s < a ? s->dev->span[i].s : a, b = s->dev->span[i].e > b ? s->dev->span[i].e : b;
        a = a > s0 ? a : s0, b = b < e0 ? b : e0;
        char name[MAX_PATH + 64], cam[32];
        wchar_t w[MAX_PATH];
        ymdhms(t, v);
        snprintf(name, sizeof name, "%sArc_Site%02d_%04d%02d%02d%d%02d%02d.drv", path ? path : "", uid, v[0], v[1], v[2], v[3], v[4], v[5]);
        snprintf(cam, sizeof cam, n > 1 ? "CH1~CH%d" : "CH%d", n);
        MultiByteToWideChar(CP_ACP, 0, name, -1, w, MAX_PATH - 1);
        out_drv(j->out = calloc(j->nout = 1, sizeof(Out)), w, s, -1, a, b, cam);
        s->arcing = 1, j->flag = &s->arcing;
    }
    unlock();
    fire(j, FALSE);
}
API(void) StartArchive(int uid, const ArcParam *a, ARC_CB cb) { archive(uid, a ? a->s : 0, a ? a->e : 0, cb, a ? a->path : NULL, a ? a->now : now()); }
API(void) StartEventArchive(int uid, const ArcEvParam *a, ARC_CB cb) /* the event's device span */
{
    lock();
    Site *s = on(uid);
    i64 t = a ? a->t : 0, e = t + 1;
    for (int i = 0; s && i < s->dev->nspan; i++)
        if (s->dev->span[i].s <= t && t < s->dev->span[i].e && s->dev->span[i].ev)
            e = s->dev->span[i].e;
    unlock();
    archive(uid, t, e, cb, a ? a->path : NULL, now());
}
API(void) cancelDownlodIPCFiles(int uid) { } /* downloads end at once: nothing left to cancel */
API(void) CancelArchive(int uid) { lock(); Site *s = site(uid); if (s && s->arcing) s->arcing = 2; unlock(); }

/* Local playback, from the spans recorded here (recs); positions move by the speed each second */
/* A file this stand-in wrote (out_drv): its channel titles and device type, as file playback's
   start info; NULL when it is not one. */
static FileStart *drv_read(const char *path)
{
    char line[256];
    FILE *f = path ? fopen(path, "r") : NULL;
    FileStart *r = calloc(1, sizeof *r + MAXCH * (sizeof(wchar_t *) + 64));
    wchar_t *w = (wchar_t *)((char *)(r + 1) + MAXCH * sizeof(wchar_t *));
    r->title = (wchar_t **)(r + 1);
    if (f && fgets(line, sizeof line, f) && !strncmp(line, "VMS SDK stand-in recording", 26)) {
        while (fgets(line, sizeof line, f))
            if (!strncmp(line, "type=", 5))
                r->type = atoi(line + 5) >= 4; /* LocalPbDeviceType DVR, IPCAM */
            else if (!strncmp(line, "ch=", 3) && r->nch < MAXCH)
                MultiByteToWideChar(CP_ACP, 0, trim(line + 3), -1, r->title[r->nch] = w + r->nch * 32, 31), r->nch++;
    }
    if (f)
        fclose(f);
    if (!r->nch)
        free(r), r = NULL;
    return r;
}
API(void) StartPlayback(void *param, int type, const void *args, int size, LPB_CB cb)
{
    Job *j = job(J_LPB, cb, param, 0);
    u64 st[3];
    const DrvList *fl = type == 0 && size >= (int)sizeof(DrvList) ? args : NULL;
    if (fl && fl->n > 0 && fl->files)
        j->data = drv_read(fl->files[0].name);
    lock();
    lpb.on = FALSE, lpb.gen++;
    j->a = -1;
    if (type == 1 && size >= (int)sizeof(LocalPb)) {
        const LocalPb *a = args;
        lpb.s = a->s, lpb.e = a->e, lpb.pos = a->pos, lpb.dir = a->fwd ? 1 : -1;
    } else if (type == 2 && size >= (int)sizeof(LocalEv)) {
        const LocalEv *a = args; /* a local event: uid is its slot, channel its CH (slot + 1) */
        int u, c = -1;
        Site *s = stream_server_get_uidch_map_ind(a->uid, &u, &c) ? site(u) : NULL;
        Dev *d = s ? dev_of(s) : NULL;
        const char *t = d && c >= 0 && c < d->nch ? d->title[c] : "";
        EvStart *r = j->data = calloc(1, sizeof *r + strlen(t) + 66);
        *r = (EvStart){ a->uid, 1, a->ch, d && d->type >= 4, strcpy((char *)(r + 1), t), NULL }; /* LocalPbDeviceType DVR, IPCAM */
        r->site = strcpy(r->title + strlen(t) + 1, s ? s->name : "");
        lpb.s = a->s, lpb.e = a->e, lpb.pos = a->s, lpb.dir = a->fwd ? 1 : -1;
    } else if (j->data) /* type 0: a recorded file, played over its span */
        lpb.s = fl->files[0].s, lpb.e = fl->files[0].e, lpb.pos = lpb.s, lpb.dir = 1;
    i64 first = nrecs ? recs[0].s : 0; /* day playback starts no earlier than the first recording */
    for (int i = 1; i < nrecs; i++)
        first = recs[i].s < first ? recs[i].s : first;
    if (type == 1 && first > lpb.s)
        lpb.s = first;
    if (type ? rec_bits(lpb.s, lpb.e, st) > 0 : j->data != NULL) {
        lpb.on = TRUE, lpb.pause = FALSE, lpb.type = type, lpb.speed = 1, lpb.cb = cb, lpb.p = param;
        if (lpb.e > now()) lpb.e = now();
        j->a = 0, j->b = lpb.gen;
    }
    unlock();
    if (!j->data && j->a) /* the file panel drops a failure without info */
        j->data = calloc(1, sizeof(PbFinish));
    fire(j, FALSE);
}
API(void) StopPlayback(BOOL closing)
{
    lock();
    BOOL was = lpb.on;
    lpb.on = FALSE, lpb.gen++;
    Job *j = job(J_FIN, lpb.cb, lpb.p, 0);
    j->data = memdup(&(PbFinish){ TRUE, lpb.type == 2 }, sizeof(PbFinish));
    unlock();
    if (!was || closing) /* the finish comes before StopPlayback returns, so it can't reach a session started next */
        j->cb = NULL;
    run(j);
}
static BOOL pbset(int pause, int dir, double step)
{
    lock();
    BOOL r = lpb.on;
    if (pause >= 0) lpb.pause = pause;
    if (dir) lpb.dir = dir;
    if (lpb.pause) lpb.pos += step;
    unlock();
    return r;
}
API(BOOL) playbackPause(void) { return pbset(1, 0, 0); }
API(BOOL) playbackResume(void) { return pbset(0, 0, 0); }
API(BOOL) playbackStepForward(void) { return pbset(-1, 1, 1); }
API(BOOL) playbackStepBackward(void) { return pbset(-1, -1, -1); }
API(int) playbackSetSpeed(float speed) { lock(); if (speed > 0) lpb.speed = speed; BOOL r = lpb.on; unlock(); return r; }
API(void) setPlaybackTargetTime(i64 t) { lock(); lpb.pos = t; unlock(); }
API(int) GetPlaybackChannelState(i64 t, u64 *state, BOOL start) { lock(); int n = rec_bits(t, t + 1, state); unlock(); return n; }
API(BOOL) GetPBChannelState(i64 start, i64 end, int n, u64 *state)
{
    lock();
    for (int i = 0; i < n; i++) {
        i64 a = start + (end - start) * i / n, b = start + (end - start) * (i + 1) / n;
        rec_bits(a, b + (b == a), state + 3 * i);
    }
    unlock();
    return TRUE;
}
API(int) GetLocalStreamingIndxMap(unsigned short *map)
{
    u64 st[3];
    lock();
    int n = rec_bits((i64)lpb.pos, (i64)lpb.pos + 1, st);
    for (int i = 0; i < SLOTS; i++)
        map[i] = has_bit(st, i) ? i : 65535;
    unlock();
    return n;
}
API(int) GetRealChannelLocalPB(int ind) /* a slot is CH ind+1 */
{
    u64 st[3];
    lock();
    rec_bits(lpb.on ? (i64)lpb.pos : 0, lpb.on ? (i64)lpb.pos + 1 : now() + 1, st);
    unlock();
    return has_bit(st, ind) ? ind : 65535;
}
API(void) ConfigureLocalPbDecoders(void) {}
API(void) ChangeStreamType_Local(int uid, int ch, int type)
{
    lock();
    Site *s = site(uid);
    if (s && ch >= 0 && ch < MAXCH)
        s->rst[ch] = type;
    unlock();
}
API(void *) GetPreviewImage(int uid, int ch, int *size, int type, i64 t) { if (size) size[0] = size[1] = 0; return NULL; }
API(void) PreviewRelease(void) {}
API(int) GetExportedChannelNum(i64 start, i64 end)
{
    u64 st[3];
    lock();
    rec_bits(start, end, st);
    nexported = 0;
    for (int i = 0; i < SLOTS; i++)
        if (has_bit(st, i))
            exported[nexported++] = i;
    unlock();
    return nexported;
}
API(void) GetExportedChannelList(int *list) { lock(); memcpy(list, exported, nexported * sizeof(int)); unlock(); }
/* Local events: the parts of the spans recorded here that fall in a device span marked M, A or L,
   each listed by its stream-server slot as uid and by its local channel (CH slot+1) as channel. */
static int local_events(LocalEv *out)
{
    int n = 0, u, c;
    for (int m = 0; m < nrecs; m++) {
        Site *s = stream_server_get_uidch_map_ind(recs[m].slot, &u, &c) ? site(u) : NULL;
        Dev *d = s ? dev_of(s) : NULL;
        for (int k = 0; d && k < d->nspan; k++) {
            i64 a = recs[m].s > d->span[k].s ? recs[m].s : d->span[k].s;
            i64 b = recs[m].e ? recs[m].e : now();
            b = b < d->span[k].e ? b : d->span[k].e;
            if (d->span[k].ev && a < b) {
                if (out)
                    out[n] = (LocalEv){ recs[m].slot, d->span[k].ev == 2 ? 1 : d->span[k].ev == 8 ? 2 : 3, recs[m].slot + 1, 0, 0, a, b, s->port, 1, NULL, NULL };
                n++;
            }
        }
    }
    return n;
}
static int by_start(const void *a, const void *b) { i64 d = *(const i64 *)a - *(const i64 *)b; return d < 0 ? -1 : d > 0; }
static int ev_by_start(const void *a, const void *b) { return by_start(&((const LocalEv *)a)->s, &((const LocalEv *)b)->s); }
API(BOOL) GetLocalEventList(unsigned cms, EvFilter f, LEV_CB cb)
{
    Job *j = job(J_LEV, cb, NULL, 0);
    int u, c, n = 0;
    lock();
    LocalEv *all = calloc(local_events(NULL) + 1, sizeof *all);
    int na = local_events(all);
    qsort(all, na, sizeof *all, ev_by_start);
    for (int i = 0; i < na; i++) /* filters: time (overlap), local channel (1-based), EventType */
        if ((!f.tf || (all[i].s < f.e && all[i].e > f.s)) && (!f.cf || all[i].ch == f.ch) && (!f.yf || all[i].type == f.type))
            all[n++] = all[i];
    int first = f.first > 0 ? (f.first < n ? f.first : n) : 0, last = f.last < n ? (f.last > first ? f.last : first) : n;
    LocalEvList *r = j->data = calloc(1, sizeof *r + (last - first) * (sizeof(LocalEv) + 256));
    LocalEv *ev = r->list = r + 1;
    wchar_t *w = (wchar_t *)(ev + (last - first));
    for (int i = first; i < last; i++, r->count++) {
        Site *s = stream_server_get_uidch_map_ind(all[i].uid, &u, &c) ? site(u) : NULL;
        ev[r->count] = all[i];
        MultiByteToWideChar(CP_ACP, 0, s ? s->name : "", -1, ev[r->count].site = w, 64), w += 64;
        MultiByteToWideChar(CP_ACP, 0, s ? s->addr : "", -1, ev[r->count].ip = w, 64), w += 64;
    }
    unlock();
    free(all);
    j->a = f.total, j->b = n;
    fire(j, FALSE);
    return TRUE;
}
API(void) GetDataInInterval(unsigned cms, i64 start, i64 end, int year, int month, DAYS_CB cb)
{
    Job *j = job(J_DAYS, cb, NULL, 0);
    u64 st[3];
    int n = end > start ? (int)((end - start + 86399) / 86400) : 0, *d = j->data = calloc(n + 1, sizeof(int));
    lock();
    for (int i = 0; i < n; i++)
        d[i] = rec_bits(start + i * 86400LL, start + i * 86400LL + 86400, st) > 0;
    unlock();
    j->a = n, j->b = year, j->c = month;
    fire(j, FALSE);
}
/* A site's spans recorded in [d0, d1] (ev 0), or their parts in device spans marked ev, merged
   over its channels, into it as start/end pairs; returns the pair count. */
static int site_spans(Site *s, int ev, i64 d0, i64 d1, i64 *it)
{
    Dev *d = dev_of(s);
    int k = 0, w = 0, u, c;
    for (int m = 0; m < nrecs; m++)
        for (int x = 0; x < (ev ? (d ? d->nspan : 0) : 1); x++) {
            i64 a = recs[m].s, b = recs[m].e ? recs[m].e : now();
            if (ev && d->span[x].ev != ev)
                continue;
            if (ev)
                a = a > d->span[x].s ? a : d->span[x].s, b = b < d->span[x].e ? b : d->span[x].e;
            if (stream_server_get_uidch_map_ind(recs[m].slot, &u, &c) && u == s->uid && a <= d1 && b >= d0 && a < b)
                it[2 * k] = a > d0 ? a : d0, it[2 * k + 1] = b < d1 ? b : d1, k++;
        }
    if (!k)
        return 0;
    qsort(it, k, 16, by_start);
    for (int m = 1; m < k; m++)
        if (it[2 * m] <= it[2 * w + 1])
            it[2 * w + 1] = it[2 * m + 1] > it[2 * w + 1] ? it[2 * m + 1] : it[2 * w + 1];
        else
            ++w, it[2 * w] = it[2 * m], it[2 * w + 1] = it[2 * m + 1];
    return w + 1;
}
/* A day's recorded spans of each site that has any, merged over its channels and clipped to the
   day (end 23:59:59 at most), in one block: the header, the site records, then each site's spans,
   its motion, alarm and video-loss parts (as GetLocalEventList lists them), name and address. */
API(void) GetDetailDailyPBTime(unsigned cms, int year, int month, int day, DAILY_CB cb)
{
    Job *j = job(J_DAILY, cb, NULL, 0);
    i64 d0 = days(year, month, day) * 86400, d1 = d0 + 86399;
    size_t size = sizeof(AllPb);
    lock();
    for (int i = 0; i < nsites; i++)
        size += sizeof(SitePb) + 256 + nrecs * 16 * (1 + 3 * (dev_of(sites[i]) ? dev_of(sites[i])->nspan : 0));
    AllPb *r = j->data = calloc(1, size);
    char *q = (char *)(r->p = (SitePb *)(r + 1)) + nsites * sizeof(SitePb);
    for (int i = 0; i < nsites; i++) {
        SitePb *sp = &r->p[r->n];
        if (!(sp->nn = site_spans(sites[i], 0, d0, d1, sp->norm = (i64 *)q)))
            continue;
        q += sp->nn * 16;
        q += 16 * (sp->nm = site_spans(sites[i], 2, d0, d1, sp->mot = (i64 *)q));
        q += 16 * (sp->na = site_spans(sites[i], 4, d0, d1, sp->alm = (i64 *)q));
        q += 16 * (sp->nv = site_spans(sites[i], 8, d0, d1, sp->vl = (i64 *)q));
        sp->uid = sites[i]->uid;
        MultiByteToWideChar(CP_ACP, 0, sites[i]->name, -1, sp->name = (wchar_t *)q, 64), q += 128;
        MultiByteToWideChar(CP_ACP, 0, sites[i]->addr, -1, sp->ip = (wchar_t *)q, 64), q += 128;
        r->n++;
    }
    unlock();
    fire(j, FALSE);
}

/* Recording */
API(void) SetCheckDataBaseCallback(DB_CB cb) { dbcb = cb; }
API(void) SetRecordConfig(const RecCfg *cfg, REC_CB cb, int n, wchar_t **p)
{
    lock();
    reccfg = cfg ? *cfg : reccfg, reccb = cb;
    while (npaths)
        free(paths[--npaths]);
    paths = realloc(paths, (n > 0 ? n : 1) * sizeof *paths);
    for (int i = 0; i < n; i++)
        paths[npaths++] = _wcsdup(p[i]);
    rec_load();
    rec_all();
    DB_CB db = dbcb;
    unlock();
    for (int i = 0; db && i < n; i++) {
        CreateDirectoryW(p[i], NULL); /* a recorder makes its folder; only one it can't make fails */
        DWORD a = GetFileAttributesW(p[i]);
        db(a != INVALID_FILE_ATTRIBUTES && a & FILE_ATTRIBUTE_DIRECTORY ? 0 : 3, p[i]);
    }
}
static void record(int uid, int ch, int mode, int inst)
{
    Job *j = job(J_REC, NULL, NULL, uid);
    lock();
    Site *s = site(uid);
    if (s && ch >= 0 && ch < MAXCH) {
        if (mode >= 0) s->mode[ch] = mode;
        if (inst >= 0) s->inst[ch] = inst;
        rec_update(s);
    }
    j->cb = reccb;
    j->a = !npaths ? 1 : !s ? 2 : !s->in ? 6 : 0;
    unlock();
    if (j->a && (mode > 0 || inst > 0))
        fire(j, FALSE);
    else
        j->cb = NULL, run(j);
}
API(void) StartScheduleRecord(int uid, BOOL iframe, int mode, int stream, int ch) { record(uid, ch, mode, -1); }
API(void) StartInstantRecord(int uid, int ch) { record(uid, ch, -1, 1); }
API(void) StopInstantRecord(void)
{
    lock();
    for (int i = 0; i < nsites; i++)
        memset(sites[i]->inst, 0, sizeof sites[i]->inst);
    rec_all();
    unlock();
}
API(int) get_dyna_nvr_type(void) { return -1; } /* DYNA_NVR_TYPE_UNKNOWN: no recorder model, a VMS */
API(BOOL) AllowedCircularOff(void) /* every record path keeps the circular threshold free */
{
    lock();
    BOOL r = npaths > 0;
    for (int i = 0; i < npaths; i++) {
        ULARGE_INTEGER fr, tot;
        if (!GetDiskFreeSpaceExW(paths[i], &fr, &tot, NULL))
            r = FALSE;
        else if (reccfg.ctype == 0 ? fr.QuadPart * 100 < tot.QuadPart * (u64)reccfg.cpct
                                   : fr.QuadPart < ((u64)reccfg.cbytes << 20)) /* size limit in MB */
            r = FALSE;
    }
    unlock();
    return r;
}
API(void) SetRecordConfigModifyCallback(void *cb) { hooks[4] = cb; }
API(void) SetRecordTemplateModifyCallback(void *cb) { hooks[5] = cb; }
API(void) SetRecordTemplateEditChCallback(void *cb) { hooks[6] = cb; }

/* Export and conversion: progress, then the output files (Out) */
/* Targets: the site uid parsed from "SiteNN" in an archive's file name (not its folders), or each file's name. */
static void *uid_of(const char *name)
{
    const char *b = name ? strrchr(name, '\\') : NULL, *p = name ? strstr(b ? b + 1 : name, "Site") : NULL;
    return (void *)(intptr_t)(p ? atoi(p + 4) : 0);
}
static void convert(int kind, BOOL ok, void *param, void *cb, const char *name, int n, void **tgt, BOOL owned, Out *out, int nout)
{
    Job *j = job(J_PROG, cb, param, 0);
    j->out = out, j->nout = nout;
    j->b = kind, j->s[0] = name ? dupstr(name) : NULL, j->ntgt = n > 0 ? n : 1, j->c = owned;
    j->tgt = memcpy(calloc(j->ntgt, sizeof(void *)), tgt, n > 0 ? n * sizeof(void *) : sizeof(void *));
    lock();
    j->a = converting ? 1 : ok ? -1 : 0; /* 1 already converting, 0 failed */
    if (j->a < 0)
        converting = 1, j->flag = &converting;
    unlock();
    fire(j, FALSE);
}
API(void) CreateAVIConvert(void) { aviconv = 1; }
API(void) DestroyAVIConvert(void) { aviconv = 0; }
API(void) CreateMP4Convert(void) { mp4conv = 1; }
API(void) DestroyMP4Convert(void) { mp4conv = 0; }
API(void) ConvertDRVToAVI(const char *drv, const char *avi, void *param, AVI_CB cb)
{
    void *t = uid_of(drv);
    char name[MAX_PATH + 8];
    Out *o = calloc(1, sizeof *o);
    snprintf(name, sizeof name, "%s.avi", avi ? avi : "");
    out_conv(o, drv, NULL, name);
    convert(2, aviconv && drv && *drv, param, cb, avi, 1, &t, FALSE, o, 1);
}
API(void) ConvertDRVToMP4(char **drv, int n, const char *mp4, void *param, MP4_CB cb)
{
    void *t = uid_of(n > 0 ? drv[0] : NULL);
    Out *o = calloc(n > 0 ? n : 1, sizeof *o);
    for (int i = 0; i < n; i++)
        out_conv(&o[i], drv[i], mp4 ? mp4 : "", ".mp4");
    convert(1, mp4conv && n > 0, param, cb, NULL, 1, &t, FALSE, o, n > 0 ? n : 0);
}
API(void) ConvertMultiDRVToMP4s(void **drv, int n, const char *mp4, void *param, MP4_CB cb)
{
    typedef struct { int uid; char *name; i64 s, e; } FileInfo; /* stFileInfo */
    void **t = calloc(n > 0 ? n : 1, sizeof(void *));
    Out *o = calloc(n > 0 ? n : 1, sizeof *o);
    for (int i = 0; i < n; i++) {
        t[i] = dupstr(drv[i] ? ((FileInfo *)drv[i])->name : NULL);
        out_conv(&o[i], t[i], mp4 ? mp4 : "", ".mp4"), o[i].tgt = i;
    }
    convert(1, mp4conv && n > 0, param, cb, NULL, n, t, TRUE, o, n > 0 ? n : 0);
    free(t);
}
API(void) ExportVideo(int uid, i64 start, i64 end, const wchar_t *path, void *param, MP4_CB cb, const int *idx, int n, int format)
{
    /* one file a chosen slot recorded in the range, over its recorded part, named for its site
       and channel; a RAW (.drv) export has its RecordDB record */
    static const wchar_t *ext[] = { L"drv", L"avi", L"mkv", L"mov", L"mp4" };
    u64 st[3];
    int no = 0, u, c, v[6];
    lock();
    BOOL ok = rec_bits(start, end, st) > 0;
    if (ok && n > 0 && idx)
        for (int i = ok = 0; i < n; i++)
            ok |= has_bit(st, idx[i]);
    Out *o = calloc(SLOTS, sizeof *o);
    for (int sl = 0; ok && sl < SLOTS; sl++) {
        BOOL chosen = n <= 0 || !idx;
        for (int i = 0; !chosen && i < n; i++)
            chosen = idx[i] == sl;
        Site *s = chosen && has_bit(st, sl) && stream_server_get_uidch_map_ind(sl, &u, &c) ? site(u) : NULL;
        i64 a = end, b = start;
        for (int m = 0; s && m < nrecs; m++)
            if (recs[m].slot == sl && recs[m].s < end && (recs[m].e ? recs[m].e : now()) > start)
                a = recs[m].s < a ? recs[m].s : a, b = (recs[m].e ? recs[m].e : now()) > b ? (recs[m].e ? recs[m].e : now()) : b;
        if (!s)
            continue;
        a = a > start ? a : start, b = b < end ? b : end;
        wchar_t name[MAX_PATH] = { 0 };
        char cam[16];
        ymdhms(a, v);
        _snwprintf(name, MAX_PATH - 1, L"%lsSite%02d_CH%02d_%04d%02d%02d%02d%02d%02d.%ls", path ? path : L"", u, sl + 1,
                 v[0], v[1], v[2], v[3], v[4], v[5], ext[format >= 0 && format <= 4 ? format : 0]);
        snprintf(cam, sizeof cam, "CH%d", sl + 1);
        out_drv(&o[no], name, s, c, a, b, cam);
        if (format != 0)
            free(o[no].rec), o[no].rec = NULL;
        no++;
    }
    unlock();
    void *t = (void *)(intptr_t)uid;
    convert(1, ok, param, cb, NULL, 1, &t, FALSE, o, no);
}
API(void) StopExportVideo(void) { lock(); if (converting) converting = 2; unlock(); }

/* Device setup */
API(BOOL) DoDeviceSearch(SearchParam *param)
{
    if (!param || !param->cb)
        return FALSE;
    Job *j = job(J_SEARCH, param->cb, param, 0);
    static const char *proj[] = { "", "DVR", "VSS", "NVR", "IPCAM", "ONVIF" }, *name[] = { "", "DVR", "VSS", "NVR", "IP camera", "ONVIF camera" };
    lock();
    if (ndevs < 0)
        load();
    DevInfo *r = j->data = calloc(ndevs + 1, sizeof(DevInfo));
    for (int i = 0; i < ndevs; i++) {
        Dev *d = &devs[i];
        unsigned a[4] = { 0 };
        sscanf(d->addr, "%u.%u.%u.%u", &a[0], &a[1], &a[2], &a[3]);
        cpy(r[j->a].model, d->hseries ? "NVR-H" : proj[d->type], 64), cpy(r[j->a].proj, proj[d->type], 64);
        snprintf(r[j->a].name, 64, "%s %s", name[d->type], d->addr);
        cpy(r[j->a].ip, d->addr, 16);
        snprintf(r[j->a].mac, 24, "00:%02X:%02X:%02X:%02X:%02X", a[0] & 255, a[1] & 255, a[2] & 255, a[3] & 255, d->port & 255);
        r[j->a].port = d->port, r[j->a++].nch = d->nch;
    }
    searching = param;
    unlock();
    fire(j, FALSE);
    return TRUE;
}
API(void) EndDeviceSearch(void *param) { lock(); searching = NULL; unlock(); }
API(BOOL) GetDeviceSnapshot(const char *ip, int port, const char *name, const char *pwd, SNAP_CB cb)
{
    lock();
    BOOL r = dev_login(ip, port, name, pwd) != NULL;
    unlock();
    Job *j = job(J_SNAP, cb, NULL, 0);
    j->s[0] = dupstr(ip); /* no video: no picture */
    fire(j, FALSE);
    return r;
}
API(void) StopAllDeviceSnapshot(void) {}
static void nvr_channels(const char *ip, const char *name, const char *pwd, int port, NVR_CB cb, void *var)
{
    Job *j = job(J_NVR, cb, var, 0);
    lock();
    Dev *d = dev_login(ip, port, name, pwd);
    NvrCh *r = j->data = d ? calloc(d->nch, sizeof(NvrCh)) : NULL;
    for (int i = 0; d && i < d->nch; i++) {
        cpy(r[i].acct, d->acct, 16), cpy(r[i].pwd, d->pwd, 32), cpy(r[i].host, d->addr, 32), cpy(r[i].title, d->title[i], 32);
        cpy(r[i].model, d->type == 1 ? "Analog" : "IPcam", 16), cpy(r[i].mname, d->dome[i] ? "PTZ" : "Camera", 32);
        cpy(r[i].proto, "TCP", 16), snprintf(r[i].mac, 32, "00:00:00:00:%02X:%02X", port & 255, i & 255);
        r[i].sub = r[i].main = 1, r[i].port = port, r[i].rtsp = 554, r[i].idx = i, r[i].ich = i + 1;
    }
    j->a = d ? d->nch : 0;
    unlock();
    fire(j, FALSE);
}
API(void) GetNVRConnectionData(const char *ip, const char *name, const char *pwd, int port, int type, NVR_CB cb, void *var) { nvr_channels(ip, name, pwd, port, cb, var); }
API(void) GetOldModelDeviceData(const char *ip, const char *name, const char *pwd, int port, NVR_CB cb, void *var) { nvr_channels(ip, name, pwd, port, cb, var); }
API(void *) GetIPCamConfig(int uid, int ch)
{
    lock();
    Site *s = site(uid);
    void *r = s && ch >= 0 && ch < MAXCH ? s->ipcfg[ch] ? s->ipcfg[ch] : (s->ipcfg[ch] = calloc(1, IPCFG)) : NULL;
    unlock();
    return r;
}
API(int) SetIPCamConfig(int uid, int ch, const void *cfg)
{
    void *p = GetIPCamConfig(uid, ch);
    lock();
    BOOL ok = p && cfg && on(uid);
    if (ok)
        memcpy(p, cfg, IPCFG);
    unlock();
    return ok ? 0 : -1;
}

/* System settings */
API(void) SetUserTimeOffSet(i64 off) { timeoff = off; }
API(void) CheckUserTimeOffSet(i64 t, TOFF_CB cb)
{
    Job *j = job(J_TOFF, cb, NULL, 0);
    j->t = t - (now() + timeoff);
    if (!j->t)
        j->cb = NULL;
    fire(j, !j->cb);
}
API(void) SetLoadDefaultCallback(void *cb) { hooks[7] = cb; }
API(void) SetNetWorkRetrieveInfoCallback(void *cb) { hooks[8] = cb; }
API(void) SetEmailSetupCallback(void *cb) { hooks[9] = cb; }
API(void) SetEventSetupCallback(void *cb) { hooks[10] = cb; }
API(void) SetAccountCheckCallback(void *cb) { hooks[11] = cb; }
API(void) SetAccountSetupFinishedCallback(void *cb) { hooks[12] = cb; }
API(void) SetDDNSUpdateCallback(DDNS_CB cb) { ddnscb = cb; }
API(void) RestartRTSPServer(unsigned short port, int auth) { rtspport = port, rtspauth = auth; }
static void ddns(const char *domain) /* the start-up replay passes "NOCALLBACK" and gets no answer */
{
    if (!domain || strcmp(domain, "NOCALLBACK"))
        fire(job(J_DDNS, ddnscb, NULL, 0), FALSE);
}
API(void) DDNSChangeIP(char *host, char *user, char *pwd, char *domain, int port) { ddns(domain); }
API(void) DDNSNoIP(char *host, char *user, char *pwd, char *domain, int port) { ddns(domain); }
API(void) CreateMailSender(void) { mailer = 1; }
/* No mail leaves the machine: with a server named, each message (server, to, subject, body; the
   password is not kept) is added to mail.txt beside the DLL and reported sent (1); without a
   server, or if the file can't be written, it fails (3 no server, 2 failed). */
API(void) SendMail(const MailInfo *m, void *param, MAIL_CB cb)
{
    Job *j = job(J_MAIL, cb, param, 0);
    wchar_t name[MAX_PATH + 16];
    FILE *f = NULL;
    j->a = mailer && m && m->server && *m->server ? 2 : 3;
    MultiByteToWideChar(CP_ACP, 0, dir, -1, name, MAX_PATH), wcscat(name, L"mail.txt");
    lock();
    if (j->a == 2 && (f = _wfopen(name, L"ab"))) { /* UTF-8 */
        const wchar_t *v[] = { m->server, m->port, m->mail, m->subject, m->msg };
        static const char *tag[] = { "Server: ", ":", "\r\nTo: ", "\r\nSubject: ", "\r\n\r\n" };
        for (int i = 0; i < 5; i++) {
            int n = v[i] ? WideCharToMultiByte(CP_UTF8, 0, v[i], -1, NULL, 0, NULL, NULL) : 1;
            char *u = calloc(1, n);
            if (v[i])
                WideCharToMultiByte(CP_UTF8, 0, v[i], -1, u, n, NULL, NULL);
            fputs(tag[i], f), fputs(u, f), free(u);
        }
        fputs("\r\n--\r\n", f);
        j->a = fclose(f) ? 2 : 1;
    }
    unlock();
    fire(j, FALSE);
}

/* Accounts */
static int user_at(const char *acct)
{
    for (int i = 0; i < nusers; i++)
        if (!strncmp(users[i].acct, acct ? acct : "", 32))
            return i;
    return -1;
}
API(BOOL) AddUserAccount(const User *u)
{
    lock();
    BOOL r = u && user_at(u->acct) < 0;
    if (r) {
        users = realloc(users, (nusers + 1) * sizeof *users);
        users[nusers] = *u, users[nusers].acct[31] = users[nusers].pwd[31] = 0, nusers++;
    }
    unlock();
    return r;
}
API(void) EditUserAccount(const User *u)
{
    lock();
    int i = u ? user_at(u->acct) : -1;
    if (i >= 0)
        users[i] = *u, users[i].acct[31] = users[i].pwd[31] = 0;
    unlock();
}
API(void) DeleteUserAccount(const char *acct)
{
    lock();
    int i = user_at(acct);
    if (i >= 0)
        memmove(&users[i], &users[i + 1], (--nusers - i) * sizeof *users);
    unlock();
}
API(int) GetAccountCount(void) { return nusers; }
API(User *) GetAccount(int i)
{
    lock();
    User *r = i >= 0 && i < nusers ? (lastuser = users[i], &lastuser) : NULL;
    unlock();
    return r;
}
static BOOL perm(const char *acct, int k)
{
    lock();
    int i = user_at(acct);
    BOOL r = i >= 0 && (&users[i].dev)[k];
    unlock();
    return r;
}
API(BOOL) GetAccountDevicePermission(const char *acct) { return perm(acct, 0); }
API(BOOL) GetAccountPTZPermission(const char *acct) { return perm(acct, 1); }
API(BOOL) GetAccountPlaybackPermission(const char *acct) { return perm(acct, 2); }
API(BOOL) GetAccountSetupPermission(const char *acct) { return perm(acct, 3); }

BOOL WINAPI DllMain(HINSTANCE h, DWORD why, void *r)
{
    if (why == DLL_PROCESS_ATTACH) {
        InitializeCriticalSection(&cs);
        GetModuleFileNameA(h, dir, MAX_PATH);
        char *p = strrchr(dir, '\\');
        p ? (void)(p[1] = 0) : (void)(dir[0] = 0);
    }
    return TRUE;
}
