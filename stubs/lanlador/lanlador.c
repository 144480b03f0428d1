/*
 * Stand-in for the native lanlador runtime (lanlador.dll), the middleware host that the
 * managed wrapper in 015_lanlador calls and that is not available here. Only the entry points
 * the SRB access program (009+018) reaches are exported. Mono loads it as liblanlador.so for
 * DllImport "lanlador.dll" and "lanlador".
 *
 * It keeps the strings, lists, record descriptors and records it is handed, the components,
 * and the callback tables of the acceptors (served ports) and connectors (client ports).
 * run() calls the startup callback and then serves local clients: when LANLADOR_PORT is set it
 * listens on 127.0.0.1:<port> and reads one request a line, "<port name> <verb> [argument]",
 * answering each with one line of JSON. The port name is the one given to provide()/attach().
 *   served ports (acceptors): attach | detach | abort | join <n> | leave | release |
 *     suppress [clear] | deliver <text> | activate | select <item> | cursor <item> | valuedef |
 *     query_value <item;item>|<field;field> | query_state <item;item>|<field;field>
 *   client ports (connectors): value <text> | open | close | connect | disconnect |
 *     notify <path>[;<name>] | respond <n> | reply <match>|<xml>
 *   alone or after any port name: events (callbacks pushed to this client since the last
 *     call), ports (the provided and attached ports), shutdown (calls the shutdown and exit
 *     callbacks).
 * The wire protocol and the name service of the real runtime are not reproduced.
 */
#include <arpa/inet.h>
#include <errno.h>
#include <netinet/in.h>
#include <poll.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <time.h>
#include <unistd.h>

#define EXPORT __attribute__((visibility("default")))

typedef void (*callb_f)(void *ctxt);
typedef void (*servc_f)(void *ctxt, void *args);
typedef struct { callb_f fn; void *ctxt; } Callb;
typedef struct { servc_f fn; void *ctxt; } Servc;

static pthread_mutex_t g_lock = PTHREAD_MUTEX_INITIALIZER;
static pthread_cond_t g_cond = PTHREAD_COND_INITIALIZER;

static char *dupn(const char *s, size_t n)
{
    char *r = malloc(n + 1);
    memcpy(r, s, n);
    r[n] = 0;
    return r;
}
static char *dup0(const char *s) { return dupn(s ? s : "", s ? strlen(s) : 0); }

/* ---------------------------------------------------------------- text buffer / JSON */
typedef struct { char *p; size_t n, cap; } Buf;
static void bput(Buf *b, const char *s, size_t n)
{
    if (b->n + n + 1 > b->cap) {
        b->cap = (b->n + n + 1) * 2;
        b->p = realloc(b->p, b->cap);
    }
    memcpy(b->p + b->n, s, n);
    b->n += n;
    b->p[b->n] = 0;
}
static void bstr(Buf *b, const char *s) { bput(b, s, strlen(s)); }
static void bfmt(Buf *b, const char *fmt, double d)
{
    char t[64];
    snprintf(t, sizeof t, fmt, d);
    bstr(b, t);
}
static void bjson(Buf *b, const char *s)
{
    bput(b, "\"", 1);
    for (; s && *s; s++) {
        unsigned char c = (unsigned char)*s;
        if (c == '"' || c == '\\') { bput(b, "\\", 1); bput(b, (char *)&c, 1); }
        else if (c == '\n') bstr(b, "\\n");
        else if (c == '\r') bstr(b, "\\r");
        else if (c == '\t') bstr(b, "\\t");
        else if (c < 0x20) { char t[8]; snprintf(t, sizeof t, "\\u%04x", c); bstr(b, t); }
        else bput(b, (char *)&c, 1);
    }
    bput(b, "\"", 1);
}

/* ---------------------------------------------------------------- Str, Mstr, Mstrpair */
typedef struct { char *s; } Str;
typedef struct { size_t n; char **v; } Mstr;
typedef struct { size_t n; char **k, **v; } Mstrpair;

static Str *str_make(const char *s) { Str *r = malloc(sizeof *r); r->s = dup0(s); return r; }
EXPORT Str *StrC_new(const char *utf8) { return str_make(utf8); }
EXPORT void StrC_delete(Str *self) { if (self) { free(self->s); free(self); } }
EXPORT void StrC_copy(Str *self, const Str *src)
{
    if (!self || !src || self == src) return;
    char *s = dup0(src->s);
    free(self->s);
    self->s = s;
}
EXPORT const char *StrC_cstr(Str *self) { return self->s; }
EXPORT uint32_t StrC_size(Str *self) { return (uint32_t)strlen(self->s); }

/* Splits "a;b;c" (an empty text gives no item). */
static void split(const char *s, void (*add)(void *, const char *, size_t), void *to)
{
    if (!s || !*s) return;
    for (;;) {
        const char *e = strchr(s, ';');
        size_t n = e ? (size_t)(e - s) : strlen(s);
        add(to, s, n);
        if (!e) break;
        s = e + 1;
    }
}
static void mstr_add(void *m_, const char *s, size_t n)
{
    Mstr *m = m_;
    m->v = realloc(m->v, (m->n + 1) * sizeof *m->v);
    m->v[m->n++] = dupn(s, n);
}
static void mstr_clear(Mstr *m)
{
    for (size_t i = 0; i < m->n; i++) free(m->v[i]);
    free(m->v);
    m->v = NULL;
    m->n = 0;
}
static void mstr_assign(Mstr *d, const Mstr *s)
{
    if (d == s) return;
    mstr_clear(d);
    for (size_t i = 0; i < s->n; i++) mstr_add(d, s->v[i], strlen(s->v[i]));
}
static void mstr_json(Buf *b, const Mstr *m)
{
    bstr(b, "[");
    for (size_t i = 0; m && i < m->n; i++) { if (i) bstr(b, ","); bjson(b, m->v[i]); }
    bstr(b, "]");
}
static Mstr *mstr_make(const char *text) { Mstr *m = calloc(1, sizeof *m); split(text, mstr_add, m); return m; }

EXPORT Mstr *MstrC_new(Str *s) { return mstr_make(s ? s->s : ""); }
EXPORT void MstrC_delete(Mstr *self) { if (self) { mstr_clear(self); free(self); } }
EXPORT void MstrC_copy(Mstr *self, const Mstr *src) { if (self && src) mstr_assign(self, src); }
EXPORT uint32_t MstrC_size(Mstr *self) { return (uint32_t)self->n; }
EXPORT uint32_t MstrC_equal(Mstr *self, Mstr *o)
{
    if (self->n != o->n) return 0;
    for (size_t i = 0; i < self->n; i++) if (strcmp(self->v[i], o->v[i])) return 0;
    return 1;
}
EXPORT int32_t MstrC_resize(Mstr *self, uint32_t size)
{
    while (self->n > size) free(self->v[--self->n]);
    while (self->n < size) mstr_add(self, "", 0);
    return 0;
}
EXPORT int32_t MstrC_get(Mstr *self, uint32_t ind, Str *buf)
{
    if (ind >= self->n) return -1;
    free(buf->s);
    buf->s = dup0(self->v[ind]);
    return 0;
}
EXPORT int32_t MstrC_set(Mstr *self, uint32_t ind, Str *val)
{
    if (ind >= self->n) return -1;
    free(self->v[ind]);
    self->v[ind] = dup0(val->s);
    return 0;
}
EXPORT void MstrC_append(Mstr *self, Str *s) { mstr_add(self, s->s, strlen(s->s)); }

/* A pair text is "key" or "key:value". */
static void mpair_add(void *m_, const char *s, size_t n)
{
    Mstrpair *m = m_;
    const char *c = memchr(s, ':', n);
    m->k = realloc(m->k, (m->n + 1) * sizeof *m->k);
    m->v = realloc(m->v, (m->n + 1) * sizeof *m->v);
    m->k[m->n] = dupn(s, c ? (size_t)(c - s) : n);
    m->v[m->n] = c ? dupn(c + 1, n - (size_t)(c - s) - 1) : dup0("");
    m->n++;
}
static void mpair_clear(Mstrpair *m)
{
    for (size_t i = 0; i < m->n; i++) { free(m->k[i]); free(m->v[i]); }
    free(m->k); free(m->v);
    memset(m, 0, sizeof *m);
}
EXPORT Mstrpair *MstrpairC_new(Str *s) { Mstrpair *m = calloc(1, sizeof *m); split(s ? s->s : "", mpair_add, m); return m; }
EXPORT void MstrpairC_delete(Mstrpair *self) { if (self) { mpair_clear(self); free(self); } }
EXPORT void MstrpairC_copy(Mstrpair *self, const Mstrpair *src)
{
    if (!self || !src || self == src) return;
    mpair_clear(self);
    for (size_t i = 0; i < src->n; i++) {
        Buf t = {0};
        bstr(&t, src->k[i]); bstr(&t, ":"); bstr(&t, src->v[i]);
        mpair_add(self, t.p, t.n);
        free(t.p);
    }
}
static void mpair_json(Buf *b, const Mstrpair *m)
{
    bstr(b, "{");
    for (size_t i = 0; i < m->n; i++) { if (i) bstr(b, ","); bjson(b, m->k[i]); bstr(b, ":"); bjson(b, m->v[i]); }
    bstr(b, "}");
}

/* ---------------------------------------------------------------- Rcrddscr, Mrcrd, values */
typedef struct { size_t n; char **name, **type; } Rcrddscr;
typedef struct { double f, s; } Dpair;
typedef struct { unsigned char r, g, b; } Rgb24;
typedef struct { unsigned char *p; size_t n; } Image;
struct Mrcrd;
enum { V_NONE, V_BOOL, V_INT, V_DOUBLE, V_STRING, V_DPAIR, V_RGB, V_MRCRD, V_IMAGE };
typedef struct {
    int tag;
    union { int i; double d; char *s; Dpair p; Rgb24 c; struct Mrcrd *m; Image img; } u;
} Value;
typedef struct Mrcrd { Rcrddscr d; size_t rows; Value *cells; /* rows x d.n */ } Mrcrd;

static void dscr_add(void *d_, const char *s, size_t n)
{
    Rcrddscr *d = d_;
    while (n && (*s == ' ')) { s++; n--; }
    while (n && s[n - 1] == ' ') n--;
    const char *c = memchr(s, ':', n);
    d->name = realloc(d->name, (d->n + 1) * sizeof *d->name);
    d->type = realloc(d->type, (d->n + 1) * sizeof *d->type);
    d->name[d->n] = dupn(s, c ? (size_t)(c - s) : n);
    d->type[d->n] = c ? dupn(c + 1, n - (size_t)(c - s) - 1) : dup0("");
    d->n++;
}
static void dscr_clear(Rcrddscr *d)
{
    for (size_t i = 0; i < d->n; i++) { free(d->name[i]); free(d->type[i]); }
    free(d->name); free(d->type);
    memset(d, 0, sizeof *d);
}
static void dscr_assign(Rcrddscr *d, const Rcrddscr *s)
{
    if (d == s) return;
    dscr_clear(d);
    for (size_t i = 0; i < s->n; i++) {
        Buf t = {0};
        bstr(&t, s->name[i]);
        if (*s->type[i]) { bstr(&t, ":"); bstr(&t, s->type[i]); }
        dscr_add(d, t.p, t.n);
        free(t.p);
    }
}
EXPORT Rcrddscr *RcrddscrC_new(Str *s) { Rcrddscr *d = calloc(1, sizeof *d); split(s ? s->s : "", dscr_add, d); return d; }
EXPORT void RcrddscrC_delete(Rcrddscr *self) { if (self) { dscr_clear(self); free(self); } }
EXPORT void RcrddscrC_copy(Rcrddscr *self, const Rcrddscr *src) { if (self && src) dscr_assign(self, src); }
EXPORT uint32_t RcrddscrC_size(Rcrddscr *self) { return (uint32_t)self->n; }
EXPORT uint32_t RcrddscrC_equal(Rcrddscr *self, Rcrddscr *o)
{
    if (self->n != o->n) return 0;
    for (size_t i = 0; i < self->n; i++)
        if (strcmp(self->name[i], o->name[i]) || strcmp(self->type[i], o->type[i])) return 0;
    return 1;
}
EXPORT Str *RcrddscrC_name(Rcrddscr *self, uint32_t ind) { return str_make(ind < self->n ? self->name[ind] : ""); }

static void mrcrd_free_cells(Mrcrd *m);
static void value_clear(Value *v)
{
    if (v->tag == V_STRING) free(v->u.s);
    else if (v->tag == V_MRCRD) { mrcrd_free_cells(v->u.m); free(v->u.m); }
    else if (v->tag == V_IMAGE) free(v->u.img.p);
    v->tag = V_NONE;
}
static Mrcrd *mrcrd_clone(const Mrcrd *s);
static void value_copy(Value *d, const Value *s)
{
    *d = *s;
    if (s->tag == V_STRING) d->u.s = dup0(s->u.s);
    else if (s->tag == V_MRCRD) d->u.m = mrcrd_clone(s->u.m);
    else if (s->tag == V_IMAGE) { d->u.img.p = malloc(s->u.img.n ? s->u.img.n : 1); memcpy(d->u.img.p, s->u.img.p, s->u.img.n); }
}
static void mrcrd_free_cells(Mrcrd *m)
{
    for (size_t i = 0; i < m->rows * m->d.n; i++) value_clear(&m->cells[i]);
    free(m->cells);
    m->cells = NULL;
    m->rows = 0;
    dscr_clear(&m->d);
}
static Mrcrd *mrcrd_clone(const Mrcrd *s)
{
    Mrcrd *m = calloc(1, sizeof *m);
    dscr_assign(&m->d, &s->d);
    m->rows = s->rows;
    m->cells = calloc(m->rows * m->d.n + 1, sizeof *m->cells);
    for (size_t i = 0; i < m->rows * m->d.n; i++) value_copy(&m->cells[i], &s->cells[i]);
    return m;
}
static void mrcrd_assign(Mrcrd *d, const Mrcrd *s)
{
    if (d == s) return;
    Mrcrd *c = mrcrd_clone(s);
    mrcrd_free_cells(d);
    *d = *c;
    free(c);
}
/* The cell of row ind and field name; when add is set, a name the descriptor lacks is added to
 * the record (records built from a named descriptor get their fields as they are set). */
static Value *mrcrd_cell(Mrcrd *m, uint32_t ind, const char *name, int add)
{
    if (ind >= m->rows) return NULL;
    size_t f;
    for (f = 0; f < m->d.n; f++) if (!strcmp(m->d.name[f], name)) break;
    if (f == m->d.n) {
        if (!add) return NULL;
        size_t old = m->d.n;
        dscr_add(&m->d, name, strlen(name));
        Value *cells = calloc(m->rows * m->d.n + 1, sizeof *cells);
        for (size_t r = 0; r < m->rows; r++)
            memcpy(&cells[r * m->d.n], &m->cells[r * old], old * sizeof *cells);
        free(m->cells);
        m->cells = cells;
    }
    return &m->cells[ind * m->d.n + f];
}
static void value_json(Buf *b, const Value *v);
static void mrcrd_json(Buf *b, const Mrcrd *m)
{
    bstr(b, "[");
    for (size_t r = 0; m && r < m->rows; r++) {
        bstr(b, r ? ",{" : "{");
        int first = 1;
        for (size_t f = 0; f < m->d.n; f++) {
            const Value *v = &m->cells[r * m->d.n + f];
            if (v->tag == V_NONE) continue;
            if (!first) bstr(b, ",");
            first = 0;
            bjson(b, m->d.name[f]);
            bstr(b, ":");
            value_json(b, v);
        }
        bstr(b, "}");
    }
    bstr(b, "]");
}
static void value_json(Buf *b, const Value *v)
{
    char t[64];
    switch (v->tag) {
    case V_BOOL: bstr(b, v->u.i ? "true" : "false"); break;
    case V_INT: snprintf(t, sizeof t, "%d", v->u.i); bstr(b, t); break;
    case V_DOUBLE: bfmt(b, "%.17g", v->u.d); break;
    case V_STRING: bjson(b, v->u.s); break;
    case V_DPAIR: bfmt(b, "[%.17g", v->u.p.f); bfmt(b, ",%.17g]", v->u.p.s); break;
    case V_RGB: snprintf(t, sizeof t, "\"#%02x%02x%02x\"", v->u.c.r, v->u.c.g, v->u.c.b); bstr(b, t); break;
    case V_MRCRD: mrcrd_json(b, v->u.m); break;
    case V_IMAGE: snprintf(t, sizeof t, "{\"imageBytes\":%zu}", v->u.img.n); bstr(b, t); break;
    default: bstr(b, "null");
    }
}

EXPORT Mrcrd *MrcrdC_new(Rcrddscr *d) { Mrcrd *m = calloc(1, sizeof *m); if (d) dscr_assign(&m->d, d); return m; }
EXPORT void MrcrdC_delete(Mrcrd *self) { if (self) { mrcrd_free_cells(self); free(self); } }
EXPORT uint32_t MrcrdC_size(Mrcrd *self) { return (uint32_t)self->rows; }
EXPORT int32_t MrcrdC_resize(Mrcrd *self, uint32_t size)
{
    Value *cells = calloc(size * self->d.n + 1, sizeof *cells);
    size_t keep = size < self->rows ? size : self->rows;
    memcpy(cells, self->cells, keep * self->d.n * sizeof *cells);
    for (size_t i = keep * self->d.n; i < self->rows * self->d.n; i++) value_clear(&self->cells[i]);
    free(self->cells);
    self->cells = cells;
    self->rows = size;
    return 0;
}
EXPORT uint32_t MrcrdC_equal(Mrcrd *self, Mrcrd *o)
{
    Buf a = {0}, b = {0};
    mrcrd_json(&a, self);
    mrcrd_json(&b, o);
    uint32_t eq = RcrddscrC_equal(&self->d, &o->d) && !strcmp(a.p, b.p);
    free(a.p); free(b.p);
    return eq;
}
EXPORT int32_t MrcrdC_getString(Mrcrd *self, uint32_t ind, Str *name, Str *buf)
{
    Value *v = mrcrd_cell(self, ind, name->s, 0);
    if (!v || v->tag != V_STRING) return -1;
    free(buf->s);
    buf->s = dup0(v->u.s);
    return 0;
}
#define MRCRD_SET(fn, ctype, TAG, assign) \
    EXPORT int32_t fn(Mrcrd *self, uint32_t ind, Str *name, ctype val) \
    { \
        Value *v = mrcrd_cell(self, ind, name->s, 1); \
        if (!v) return -1; \
        value_clear(v); \
        v->tag = TAG; \
        assign; \
        return 0; \
    }
MRCRD_SET(MrcrdC_setBool, uint32_t, V_BOOL, v->u.i = val != 0)
MRCRD_SET(MrcrdC_setInt32, int32_t, V_INT, v->u.i = val)
MRCRD_SET(MrcrdC_setDouble, double, V_DOUBLE, v->u.d = val)
MRCRD_SET(MrcrdC_setString, Str *, V_STRING, v->u.s = dup0(val->s))
MRCRD_SET(MrcrdC_setDpair, Dpair *, V_DPAIR, v->u.p = *val)
MRCRD_SET(MrcrdC_setRgb24, Rgb24 *, V_RGB, v->u.c = *val)
MRCRD_SET(MrcrdC_setMrcrd, Mrcrd *, V_MRCRD, v->u.m = mrcrd_clone(val))
MRCRD_SET(MrcrdC_setImage, Image *, V_IMAGE, (v->u.img.n = val->n, v->u.img.p = malloc(val->n ? val->n : 1), memcpy(v->u.img.p, val->p, val->n)))

EXPORT Dpair *DpairC_new(double f, double s) { Dpair *p = malloc(sizeof *p); p->f = f; p->s = s; return p; }
EXPORT void DpairC_delete(Dpair *self) { free(self); }
EXPORT Rgb24 *Rgb24C_new(unsigned char r, unsigned char g, unsigned char b) { Rgb24 *c = malloc(sizeof *c); c->r = r; c->g = g; c->b = b; return c; }
EXPORT void Rgb24C_delete(Rgb24 *self) { free(self); }
/* An image is kept as the bitmap bytes it was made from. */
EXPORT Image *ImageC_fromBmp(const unsigned char *bytes, uint32_t size)
{
    Image *i = malloc(sizeof *i);
    i->n = size;
    i->p = malloc(size ? size : 1);
    memcpy(i->p, bytes, size);
    return i;
}
EXPORT uint32_t ImageC_equal(Image *self, Image *o) { return self->n == o->n && !memcmp(self->p, o->p, self->n); }
EXPORT void ImageC_delete(Image *self) { if (self) { free(self->p); free(self); } }

/* ---------------------------------------------------------------- application, components */
typedef struct { Callb startup, shutdown, exit; char *name, *progname; } App;
static volatile int g_stop;

EXPORT App *lanladorAppC_new(Callb *startup, Callb *shutdown, Callb *exitcb)
{
    App *a = calloc(1, sizeof *a);
    a->startup = *startup;
    a->shutdown = *shutdown;
    a->exit = *exitcb;
    a->name = dup0("");
    a->progname = dup0("");
    return a;
}
EXPORT void lanladorAppC_delete(App *self) { if (self) { free(self->name); free(self->progname); free(self); } }
EXPORT int lanladorAppC_init(App *self, const char *name, const char *cfg, const char *mdir,
                             const char *nspc, const char *srb, const char *dlv)
{
    (void)cfg; (void)mdir; (void)nspc; (void)srb; (void)dlv;
    free(self->name);
    self->name = dup0(name);
    return 0;
}
EXPORT int lanladorAppC_setprogname(App *self, const char *name)
{
    free(self->progname);
    self->progname = dup0(name);
    return 0;
}

typedef struct { char *name; int queue; } Comp;
EXPORT Comp *CompBaseC_new(Str *name) { Comp *c = calloc(1, sizeof *c); c->name = dup0(name ? name->s : ""); return c; }
EXPORT void CompBaseC_delete(Comp *self) { if (self) { free(self->name); free(self); } }
EXPORT void *CompBaseC_getQueue(Comp *self) { return &self->queue; }

/* ---------------------------------------------------------------- ports */
enum { K_LIST, K_POINTER, K_DISPLAY, K_ACTIVATOR, K_STRIN, K_RESOURCE };
static const char *kind_name[] = { "listbrowser", "pointer", "display", "activator", "strin", "resource" };
/* service slots shared by every acceptor table; join and leave follow (after getValuedef for a
 * list browser) */
enum { S_ATTACHREQ, S_ATTACHACKN, S_DETACH, S_ABORT };
#define S_JOIN(p) ((p)->kind == K_LIST ? 5 : 4)
/* connector callback slots shared by every connector table */
enum { C_CONNECT, C_DISCONN, C_ABORT, C_OPEN, C_CLOSE, C_RESPOND, C_EXTRA };

typedef struct { Mstr modified, removed; } Notify;
typedef struct Client Client;
typedef struct Port {
    int kind, acceptor, provided, open, attached;
    char *name;
    Servc servc[16];
    int nservc;
    Callb callb[8];
    /* request state of the client being served (one request at a time) */
    void *cur;
    int responded;
    short retval;
    Buf res; /* results set by the *_setres calls of the current request */
    /* connector state */
    char *value;
    Notify notify;
    Mrcrd *reply;
    short cretval;
    struct Port *next;
} Port;
static Port *g_ports;

static Port *port_new(int kind, int acceptor)
{
    Port *p = calloc(1, sizeof *p);
    p->kind = kind;
    p->acceptor = acceptor;
    p->name = dup0("");
    p->value = dup0("");
    pthread_mutex_lock(&g_lock);
    p->next = g_ports;
    g_ports = p;
    pthread_mutex_unlock(&g_lock);
    return p;
}
static void port_delete(Port *p)
{
    if (!p) return;
    pthread_mutex_lock(&g_lock);
    for (Port **q = &g_ports; *q; q = &(*q)->next)
        if (*q == p) { *q = p->next; break; }
    pthread_mutex_unlock(&g_lock);
    free(p->name); free(p->value); free(p->res.p);
    mstr_clear(&p->notify.modified); mstr_clear(&p->notify.removed);
    if (p->reply) MrcrdC_delete(p->reply);
    free(p);
}
static Port *acpt_new(int kind, const Servc *sv, int n)
{
    Port *p = port_new(kind, 1);
    memcpy(p->servc, sv, n * sizeof *sv);
    p->nservc = n;
    return p;
}
static Port *cnct_new(int kind, const Callb *cb, int n)
{
    Port *p = port_new(kind, 0);
    memcpy(p->callb, cb, n * sizeof *cb);
    return p;
}

/* A result of the current request, added to its reply as  "key":<json> . */
static void port_res(Port *p, void *cctxt, const char *key, Buf *json)
{
    pthread_mutex_lock(&g_lock);
    if (p->cur == cctxt) {
        if (p->res.n) bstr(&p->res, ",");
        bjson(&p->res, key);
        bstr(&p->res, ":");
        bstr(&p->res, json->p ? json->p : "null");
    }
    pthread_mutex_unlock(&g_lock);
    free(json->p);
    memset(json, 0, sizeof *json);
}

EXPORT void CommAcptC_open(Port *self) { self->open = 1; }
EXPORT void CommAcptC_close(Port *self) { self->open = 0; }
EXPORT void CommAcptC_finish(Port *self) { self->open = 0; self->provided = 0; }
EXPORT uint32_t CommAcptC_isopen(Port *self) { return (uint32_t)self->open; }
EXPORT Str *CommAcptC_getName(Port *self) { return str_make(self->name); }
EXPORT int CommAcptC_provide(Port *self, Str *name)
{
    free(self->name);
    self->name = dup0(name->s);
    self->provided = 1;
    return 0;
}
EXPORT void CommAcptC_respond(Port *self, void *cctxt, short retval)
{
    pthread_mutex_lock(&g_lock);
    if (self->cur == cctxt) {
        self->retval = retval;
        self->responded = 1;
        pthread_cond_broadcast(&g_cond);
    }
    pthread_mutex_unlock(&g_lock);
}

EXPORT int CommCnctC_attach(Port *self, Str *name)
{
    free(self->name);
    self->name = dup0(name->s);
    self->attached = 1;
    return 0;
}
EXPORT void CommCnctC_detach(Port *self) { self->attached = 0; self->open = 0; }
EXPORT short CommCnctC_retval(Port *self) { return self->cretval; }

/* acceptors: new / delete / results */
EXPORT Port *IListbrowserAcptC_new(const Servc *sv, void *que) { (void)que; return acpt_new(K_LIST, sv, 14); }
EXPORT Port *IPointerAcptC_new(const Servc *sv, void *que) { (void)que; return acpt_new(K_POINTER, sv, 7); }
EXPORT Port *IDisplayAcptC_new(const Servc *sv, void *que) { (void)que; return acpt_new(K_DISPLAY, sv, 8); }
EXPORT Port *IActivatorAcptC_new(const Servc *sv, void *que) { (void)que; return acpt_new(K_ACTIVATOR, sv, 7); }
EXPORT void IListbrowserAcptC_delete(Port *self) { port_delete(self); }
EXPORT void IPointerAcptC_delete(Port *self) { port_delete(self); }
EXPORT void IDisplayAcptC_delete(Port *self) { port_delete(self); }
EXPORT void IActivatorAcptC_delete(Port *self) { port_delete(self); }

static void join_res(Port *p, void *cctxt, uint32_t locked)
{
    Buf j = {0};
    bstr(&j, locked ? "true" : "false");
    port_res(p, cctxt, "locked", &j);
}
EXPORT void IListbrowserAcptC_join_setres(Port *self, void *cctxt, uint32_t res) { join_res(self, cctxt, res); }
EXPORT void IPointerAcptC_join_setres(Port *self, void *cctxt, uint32_t res) { join_res(self, cctxt, res); }
EXPORT void IDisplayAcptC_join_setres(Port *self, void *cctxt, uint32_t res) { join_res(self, cctxt, res); }
EXPORT void IActivatorAcptC_join_setres(Port *self, void *cctxt, uint32_t res) { join_res(self, cctxt, res); }

EXPORT void IListbrowserAcptC_release_setres(Port *self, void *cctxt, Mstr *itemlist, Str *cursor)
{
    Buf j = {0};
    mstr_json(&j, itemlist);
    port_res(self, cctxt, "itemlist", &j);
    bjson(&j, cursor->s);
    port_res(self, cctxt, "cursor", &j);
}
EXPORT void IListbrowserAcptC_query_value_setres(Port *self, void *cctxt, Mrcrd *res)
{
    Buf j = {0};
    mrcrd_json(&j, res);
    port_res(self, cctxt, "value", &j);
}
EXPORT void IDisplayAcptC_release_setres(Port *self, void *cctxt, Str *info, Mrcrd *value)
{
    Buf j = {0};
    bjson(&j, info->s);
    port_res(self, cctxt, "info", &j);
    mrcrd_json(&j, value);
    port_res(self, cctxt, "value", &j);
}

/* data handed to a client's callback (set*), then pushed to it (cb*) */
typedef struct { Mstr m; } ListData;   /* IListbrowserList and IListbrowserValue */
typedef struct { Mrcrd *m; } DisplayValue;
EXPORT ListData *IListbrowserListC_new(void) { return calloc(1, sizeof(ListData)); }
EXPORT void IListbrowserListC_delete(ListData *self) { if (self) { mstr_clear(&self->m); free(self); } }
EXPORT void IListbrowserListC_setItemlist(ListData *self, Mstr *val) { mstr_assign(&self->m, val); }
EXPORT ListData *IListbrowserValueC_new(void) { return calloc(1, sizeof(ListData)); }
EXPORT void IListbrowserValueC_delete(ListData *self) { if (self) { mstr_clear(&self->m); free(self); } }
EXPORT void IListbrowserValueC_setItems(ListData *self, Mstr *val) { mstr_assign(&self->m, val); }
EXPORT DisplayValue *IDisplayValueC_new(void) { DisplayValue *v = calloc(1, sizeof *v); v->m = MrcrdC_new(NULL); return v; }
EXPORT void IDisplayValueC_delete(DisplayValue *self) { if (self) { MrcrdC_delete(self->m); free(self); } }
EXPORT void IDisplayValueC_setData(DisplayValue *self, Mrcrd *val) { mrcrd_assign(self->m, val); }

/* ---------------------------------------------------------------- clients */
struct Client {
    int fd;
    char in[65536];
    size_t inlen;
    Buf pending; /* callback data set for this client, waiting for its cb* call */
    Buf events;  /* events pushed to this client */
    Port *att[64]; /* served ports this client attached to */
    int natt;
    Client *next;
};
static Client *g_clients;

static Client *client_of(void *cctxt)
{
    for (Client *c = g_clients; c; c = c->next) if ((void *)c == cctxt) return c;
    return NULL;
}
static void client_set(void *cctxt, Buf *json)
{
    pthread_mutex_lock(&g_lock);
    Client *c = client_of(cctxt);
    if (c) { c->pending.n = 0; bstr(&c->pending, json->p ? json->p : "null"); }
    pthread_mutex_unlock(&g_lock);
    free(json->p);
    memset(json, 0, sizeof *json);
}
static uint32_t client_push(Port *p, void *cctxt, const char *what, const char *key)
{
    pthread_mutex_lock(&g_lock);
    Client *c = client_of(cctxt);
    if (c) {
        if (c->events.n) bstr(&c->events, ",");
        bstr(&c->events, "{\"port\":");
        bjson(&c->events, p->name);
        bstr(&c->events, ",\"event\":");
        bjson(&c->events, what);
        bstr(&c->events, ",");
        bjson(&c->events, key);
        bstr(&c->events, ":");
        bstr(&c->events, c->pending.n ? c->pending.p : "null");
        bstr(&c->events, "}");
        c->pending.n = 0;
    }
    pthread_mutex_unlock(&g_lock);
    return c ? 0 : 1;
}
EXPORT void IListbrowserAcptC_setList(Port *self, ListData *res, void *cctxt) { Buf j = {0}; (void)self; mstr_json(&j, &res->m); client_set(cctxt, &j); }
EXPORT uint32_t IListbrowserAcptC_cbList(Port *self, void *cctxt) { return client_push(self, cctxt, "list", "itemlist"); }
EXPORT void IListbrowserAcptC_setValue(Port *self, ListData *res, void *cctxt) { Buf j = {0}; (void)self; mstr_json(&j, &res->m); client_set(cctxt, &j); }
EXPORT uint32_t IListbrowserAcptC_cbValue(Port *self, void *cctxt) { return client_push(self, cctxt, "value", "items"); }
EXPORT void IDisplayAcptC_setValue(Port *self, DisplayValue *res, void *cctxt) { Buf j = {0}; (void)self; mrcrd_json(&j, res->m); client_set(cctxt, &j); }
EXPORT uint32_t IDisplayAcptC_cbValue(Port *self, void *cctxt) { return client_push(self, cctxt, "value", "value"); }

/* ---------------------------------------------------------------- connectors */
EXPORT Port *IStrinCnctC_new(const Callb *cb) { return cnct_new(K_STRIN, cb, 7); }
EXPORT void IStrinCnctC_delete(Port *self) { port_delete(self); }
EXPORT Str *IStrinCnctC_getValue(Port *self)
{
    pthread_mutex_lock(&g_lock);
    Str *s = str_make(self->value);
    pthread_mutex_unlock(&g_lock);
    return s;
}

EXPORT Notify *IResourceNotifyC_new(void) { return calloc(1, sizeof(Notify)); }
EXPORT void IResourceNotifyC_delete(Notify *self) { if (self) { mstr_clear(&self->modified); mstr_clear(&self->removed); free(self); } }
EXPORT void IResourceNotifyC_getModified(Notify *self, Mstr *buf) { mstr_assign(buf, &self->modified); }
EXPORT void IResourceNotifyC_setModified(Notify *self, Mstr *val) { mstr_assign(&self->modified, val); }
EXPORT void IResourceNotifyC_getRemoved(Notify *self, Mstr *buf) { mstr_assign(buf, &self->removed); }
EXPORT void IResourceNotifyC_setRemoved(Notify *self, Mstr *val) { mstr_assign(&self->removed, val); }

EXPORT Port *IResourceCnctC_new(const Callb *cb) { return cnct_new(K_RESOURCE, cb, 7); }
EXPORT void IResourceCnctC_delete(Port *self) { port_delete(self); }
EXPORT Notify *IResourceCnctC_getNotify(Port *self) { return &self->notify; }
/* A query or watch is sent to the peer; it is accepted (1) while the connection is open. */
EXPORT int IResourceCnctC_query(Port *self, Str *rsc, Mrcrd *qpara) { (void)rsc; (void)qpara; return self->open ? 1 : 0; }
EXPORT int IResourceCnctC_watch(Port *self, Mstr *rlst, Mstr *alst) { (void)rlst; (void)alst; return self->open ? 1 : 0; }
EXPORT void IResourceCnctC_query_readres(Port *self, Mrcrd *qres)
{
    pthread_mutex_lock(&g_lock);
    if (self->reply) mrcrd_assign(qres, self->reply);
    else MrcrdC_resize(qres, 0);
    pthread_mutex_unlock(&g_lock);
}

/* ---------------------------------------------------------------- request dispatch */
static int timeout_ms(void)
{
    const char *t = getenv("LANLADOR_TIMEOUT_MS");
    return t && atoi(t) > 0 ? atoi(t) : 15000;
}
static Port *find_port(const char *name)
{
    Port *p;
    pthread_mutex_lock(&g_lock);
    for (p = g_ports; p; p = p->next)
        if ((p->acceptor ? p->provided : p->attached) && !strcmp(p->name, name)) break;
    pthread_mutex_unlock(&g_lock);
    return p;
}

/* Calls a service of an acceptor for client c and waits for its respond (when one is due). */
static void call_service(Port *p, Client *c, int slot, void *args, int wait_respond, Buf *out)
{
    if (slot >= p->nservc || !p->servc[slot].fn) { bstr(out, "{\"error\":\"no such service\"}"); return; }
    pthread_mutex_lock(&g_lock);
    p->cur = c;
    p->responded = 0;
    p->res.n = 0;
    pthread_mutex_unlock(&g_lock);

    p->servc[slot].fn(p->servc[slot].ctxt, args);

    pthread_mutex_lock(&g_lock);
    int ok = 1;
    if (wait_respond) {
        struct timespec until;
        clock_gettime(CLOCK_REALTIME, &until);
        long ms = timeout_ms();
        until.tv_sec += ms / 1000;
        until.tv_nsec += (ms % 1000) * 1000000L;
        if (until.tv_nsec >= 1000000000L) { until.tv_sec++; until.tv_nsec -= 1000000000L; }
        while (!p->responded && ok)
            ok = pthread_cond_timedwait(&g_cond, &g_lock, &until) != ETIMEDOUT;
        ok = p->responded;
    }
    bstr(out, "{");
    if (wait_respond) {
        if (ok) { char t[32]; snprintf(t, sizeof t, "\"retval\":%d", p->retval); bstr(out, t); }
        else bstr(out, "\"retval\":null,\"timeout\":true");
    }
    if (p->res.n) { if (wait_respond) bstr(out, ","); bstr(out, p->res.p); }
    bstr(out, "}");
    p->cur = NULL;
    pthread_mutex_unlock(&g_lock);
}

static void call_cb(Port *p, int slot)
{
    if (p->callb[slot].fn) p->callb[slot].fn(p->callb[slot].ctxt);
}

static void ports_json(Buf *out)
{
    bstr(out, "[");
    int first = 1;
    for (Port *p = g_ports; p; p = p->next) {
        if (!(p->acceptor ? p->provided : p->attached)) continue;
        if (!first) bstr(out, ",");
        first = 0;
        bstr(out, "{\"name\":");
        bjson(out, p->name);
        bstr(out, ",\"kind\":");
        bjson(out, kind_name[p->kind]);
        bstr(out, p->open ? ",\"open\":true}" : ",\"open\":false}");
    }
    bstr(out, "]");
}

static void handle_line(Client *c, char *line, Buf *out)
{
    char *verb = strchr(line, ' ');
    char *arg = "";
    if (verb) { *verb++ = 0; char *sp = strchr(verb, ' '); if (sp) { *sp = 0; arg = sp + 1; } }
    else verb = line;

    if (!strcmp(verb, "events")) {
        pthread_mutex_lock(&g_lock);
        bstr(out, "[");
        if (c->events.n) bstr(out, c->events.p);
        bstr(out, "]");
        c->events.n = 0;
        pthread_mutex_unlock(&g_lock);
        return;
    }
    if (!strcmp(verb, "ports")) { ports_json(out); return; }
    if (!strcmp(verb, "shutdown")) { g_stop = 1; bstr(out, "{\"retval\":0}"); return; }

    Port *p = find_port(line);
    if (!p) { bstr(out, "{\"error\":\"unknown port\"}"); return; }

    if (p->acceptor) {
        if (!p->open && strcmp(verb, "detach")) { bstr(out, "{\"error\":\"port not open\"}"); return; }
        struct { void *cctxt; void *value; } a2 = { c, NULL };
        if (!strcmp(verb, "attach")) {
            uint32_t ret = 0;
            struct { void *cctxt; uint32_t *ret; } a = { c, &ret };
            call_service(p, c, S_ATTACHREQ, &a, 0, out);
            out->n = 0;
            bstr(out, ret ? "{\"attached\":true}" : "{\"attached\":false}");
            if (ret) {
                void *a1[1] = { c };
                Buf ign = {0};
                call_service(p, c, S_ATTACHACKN, a1, 0, &ign);
                free(ign.p);
                if (c->natt < 64) c->att[c->natt++] = p;
            }
        } else if (!strcmp(verb, "detach") || !strcmp(verb, "abort")) {
            void *a1[1] = { c };
            call_service(p, c, !strcmp(verb, "detach") ? S_DETACH : S_ABORT, a1, 0, out);
            for (int i = 0; !strcmp(verb, "detach") && i < c->natt; i++)
                if (c->att[i] == p) c->att[i] = c->att[--c->natt];
        } else if (!strcmp(verb, "join")) {
            struct { void *cctxt; uint64_t value; } a = { c, strtoull(arg, NULL, 10) };
            call_service(p, c, S_JOIN(p), &a, 1, out);
        } else if (!strcmp(verb, "leave")) {
            void *a1[1] = { c };
            call_service(p, c, S_JOIN(p) + 1, a1, 1, out);
        } else if (p->kind == K_POINTER && !strcmp(verb, "deliver")) {
            Str *s = str_make(arg);
            a2.value = s;
            call_service(p, c, 6, &a2, 1, out);
            StrC_delete(s);
        } else if (p->kind == K_ACTIVATOR && !strcmp(verb, "activate")) {
            void *a1[1] = { c };
            call_service(p, c, 6, a1, 1, out);
        } else if ((p->kind == K_LIST || p->kind == K_DISPLAY) && !strcmp(verb, "release")) {
            void *a1[1] = { c };
            call_service(p, c, p->kind == K_LIST ? 7 : 6, a1, 1, out);
        } else if ((p->kind == K_LIST || p->kind == K_DISPLAY) && !strcmp(verb, "suppress")) {
            if (p->kind == K_LIST) {
                struct { void *cctxt; uint32_t value; } a = { c, !strcmp(arg, "clear") };
                call_service(p, c, 8, &a, 1, out);
            } else {
                void *a1[1] = { c };
                call_service(p, c, 7, a1, 1, out);
            }
        } else if (p->kind == K_LIST && !strcmp(verb, "valuedef")) {
            Mstrpair *ret = MstrpairC_new(NULL);
            struct { void *cctxt; void *ret; } a = { c, ret };
            call_service(p, c, 4, &a, 0, out);
            out->n = 0;
            bstr(out, "{\"valuedef\":");
            mpair_json(out, ret);
            bstr(out, "}");
            MstrpairC_delete(ret);
        } else if (p->kind == K_LIST && (!strcmp(verb, "select") || !strcmp(verb, "cursor"))) {
            Str *s = str_make(arg);
            a2.value = s;
            call_service(p, c, !strcmp(verb, "select") ? 9 : 11, &a2, 1, out);
            StrC_delete(s);
        } else if (p->kind == K_LIST && (!strcmp(verb, "query_value") || !strcmp(verb, "query_state"))) {
            char *bar = strchr(arg, '|');
            if (bar) *bar++ = 0;
            Mstr *items = mstr_make(arg);
            Rcrddscr *fields = calloc(1, sizeof *fields);
            split(bar ? bar : "", dscr_add, fields);
            struct { void *cctxt; void *items; void *fields; } a = { c, items, fields };
            call_service(p, c, !strcmp(verb, "query_value") ? 13 : 12, &a, 1, out);
            MstrC_delete(items);
            RcrddscrC_delete(fields);
        } else bstr(out, "{\"error\":\"unknown verb\"}");
        return;
    }

    /* connectors: this client plays the peer */
    if (!strcmp(verb, "value") && p->kind == K_STRIN) {
        pthread_mutex_lock(&g_lock);
        free(p->value);
        p->value = dup0(arg);
        pthread_mutex_unlock(&g_lock);
        call_cb(p, C_EXTRA);
    } else if (!strcmp(verb, "open")) { p->open = 1; call_cb(p, C_OPEN); }
    else if (!strcmp(verb, "close")) { call_cb(p, C_CLOSE); p->open = 0; }
    else if (!strcmp(verb, "connect")) call_cb(p, C_CONNECT);
    else if (!strcmp(verb, "disconnect")) call_cb(p, C_DISCONN);
    else if (!strcmp(verb, "respond")) { p->cretval = (short)atoi(arg); call_cb(p, C_RESPOND); }
    else if (!strcmp(verb, "notify") && p->kind == K_RESOURCE) {
        pthread_mutex_lock(&g_lock);
        mstr_clear(&p->notify.modified);
        split(arg, mstr_add, &p->notify.modified);
        pthread_mutex_unlock(&g_lock);
        call_cb(p, C_EXTRA);
    } else if (!strcmp(verb, "reply") && p->kind == K_RESOURCE) {
        /* the answer to the last query: one field "" with the match in row 0, the payload in row 1 */
        char *bar = strchr(arg, '|');
        if (bar) *bar++ = 0;
        Rcrddscr *d = calloc(1, sizeof *d);
        dscr_add(d, "", 0);
        Mrcrd *m = MrcrdC_new(d);
        RcrddscrC_delete(d);
        MrcrdC_resize(m, 2);
        Str *k = str_make(""), *v0 = str_make(arg), *v1 = str_make(bar ? bar : "");
        MrcrdC_setString(m, 0, k, v0);
        MrcrdC_setString(m, 1, k, v1);
        StrC_delete(k); StrC_delete(v0); StrC_delete(v1);
        pthread_mutex_lock(&g_lock);
        if (p->reply) MrcrdC_delete(p->reply);
        p->reply = m;
        pthread_mutex_unlock(&g_lock);
        p->cretval = 0;
        call_cb(p, C_RESPOND);
    } else { bstr(out, "{\"error\":\"unknown verb\"}"); return; }
    bstr(out, "{\"retval\":0}");
}

static void client_close(Client *c)
{
    /* a client that goes away detaches from every served port it used */
    for (int i = 0; i < c->natt; i++) {
        Port *p = c->att[i];
        int known = 0;
        for (Port *q = g_ports; q; q = q->next) known |= q == p;
        if (known && p->servc[S_DETACH].fn) {
            void *a1[1] = { c };
            p->servc[S_DETACH].fn(p->servc[S_DETACH].ctxt, a1);
        }
    }
    pthread_mutex_lock(&g_lock);
    for (Client **q = &g_clients; *q; q = &(*q)->next)
        if (*q == c) { *q = c->next; break; }
    pthread_mutex_unlock(&g_lock);
    close(c->fd);
    free(c->pending.p);
    free(c->events.p);
    free(c);
}

static void serve(int port)
{
    int ls = socket(AF_INET, SOCK_STREAM, 0);
    int one = 1;
    setsockopt(ls, SOL_SOCKET, SO_REUSEADDR, &one, sizeof one);
    struct sockaddr_in addr = { 0 };
    addr.sin_family = AF_INET;
    addr.sin_port = htons((uint16_t)port);
    addr.sin_addr.s_addr = htonl(INADDR_LOOPBACK);
    if (ls < 0 || bind(ls, (struct sockaddr *)&addr, sizeof addr) < 0 || listen(ls, 8) < 0) {
        fprintf(stderr, "lanlador stand-in: cannot listen on 127.0.0.1:%d\n", port);
        if (ls >= 0) close(ls);
        while (!g_stop) usleep(200000);
        return;
    }
    fprintf(stderr, "lanlador stand-in: listening on 127.0.0.1:%d\n", port);
    while (!g_stop) {
        struct pollfd fds[64];
        Client *cl[64];
        int n = 0;
        fds[n].fd = ls; fds[n].events = POLLIN; cl[n++] = NULL;
        for (Client *c = g_clients; c && n < 64; c = c->next) { fds[n].fd = c->fd; fds[n].events = POLLIN; cl[n++] = c; }
        if (poll(fds, n, 200) <= 0) continue;
        if (fds[0].revents & POLLIN) {
            int fd = accept(ls, NULL, NULL);
            if (fd >= 0) {
                Client *c = calloc(1, sizeof *c);
                c->fd = fd;
                pthread_mutex_lock(&g_lock);
                c->next = g_clients;
                g_clients = c;
                pthread_mutex_unlock(&g_lock);
            }
        }
        for (int i = 1; i < n && !g_stop; i++) {
            if (!(fds[i].revents & (POLLIN | POLLHUP | POLLERR))) continue;
            Client *c = cl[i];
            ssize_t r = read(c->fd, c->in + c->inlen, sizeof c->in - 1 - c->inlen);
            if (r <= 0) { client_close(c); continue; }
            c->inlen += (size_t)r;
            char *nl;
            while ((nl = memchr(c->in, '\n', c->inlen))) {
                size_t len = (size_t)(nl - c->in);
                char *line = dupn(c->in, len && c->in[len - 1] == '\r' ? len - 1 : len);
                memmove(c->in, nl + 1, c->inlen - len - 1);
                c->inlen -= len + 1;
                Buf out = {0};
                handle_line(c, line, &out);
                bstr(&out, "\n");
                for (size_t w = 0; w < out.n;) {
                    ssize_t k = write(c->fd, out.p + w, out.n - w);
                    if (k <= 0) break;
                    w += (size_t)k;
                }
                free(out.p);
                free(line);
            }
            if (c->inlen == sizeof c->in - 1) c->inlen = 0; /* an over-long line is dropped */
        }
    }
    while (g_clients) client_close(g_clients);
    close(ls);
}

/* Calls the startup callback, serves local clients until a client asks to shut down, then calls
 * the shutdown and exit callbacks. */
EXPORT void lanladorAppC_run(App *self)
{
    if (self->startup.fn) self->startup.fn(self->startup.ctxt);
    const char *port = getenv("LANLADOR_PORT");
    if (port && atoi(port) > 0) serve(atoi(port));
    else while (!g_stop) usleep(200000);
    if (self->shutdown.fn) self->shutdown.fn(self->shutdown.ctxt);
    if (self->exit.fn) self->exit.fn(self->exit.ctxt);
}
