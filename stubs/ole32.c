/* Stand-in for Windows COM's CoCreateInstance and for the CAN monitor application's COM server,
   which this machine lacks; built into libole32.so, where Mono looks for "ole32.dll". The
   application object keeps a simulated bus with channels 1 and 2 and all its state in one struct;
   its IApplication vtable follows the interface's order of declaration. */
#include <stddef.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef int32_t HRESULT;
typedef struct { uint32_t a; uint16_t b, c; uint8_t d[8]; } GUID;
#define E_NOTIMPL 0x80004001
#define E_NOINTERFACE 0x80004002
#define E_FAIL 0x80004005
#define E_INVALIDARG 0x80070057
#define E_OUTOFMEMORY 0x8007000E
#define NOCONNECTION 0x80040200
#define NCH 2
#define NSINK 16
#define NTX 8
#define NFR 8
#define NSIM 4
#define NLOG 4
#define NSCH 4
#define NFLT 8
#define NDB 32
#define PATH 260
#define APP(p, f) ((App *)((char *)(p) - offsetof(App, f)))
#define VT(p, i, T) ((T)(*(void ***)(p))[i])
#define EQ(x, y) (!memcmp(x, y, sizeof(GUID)))
#define COMGUID(a, b, c) {a, b, c, {0xC0, 0, 0, 0, 0, 0, 0, 0x46}}
static const GUID IID_IUnknown = COMGUID(0, 0, 0), IID_IDispatch = COMGUID(0x20400, 0, 0),
  IID_IApplication = {0xA7E564D1, 0x30CB, 0x44E6, {0xA5, 0xBE, 0x0A, 0x0C, 0x94, 0x59, 0x90, 0x73}},
  IID_IAppEvents = {0x12324088, 0x748E, 0x4017, {0xBA, 0x5A, 0x3B, 0x7F, 0x61, 0xCE, 0x8F, 0xBF}},
  IID_ICPC = {0xB196B284, 0xBAB4, 0x101A, {0xB6, 0x9C, 0x00, 0xAA, 0x00, 0x34, 0x1D, 0x07}},
  IID_ICP = {0xB196B286, 0xBAB4, 0x101A, {0xB6, 0x9C, 0x00, 0xAA, 0x00, 0x34, 0x1D, 0x07}},
  CLSID_Application = {0x92D435C1, 0xA552, 0x4435, {0xAD, 0x1E, 0x46, 0x8B, 0x4C, 0x17, 0xBD, 0xC7}};

typedef struct { uint32_t id; uint8_t ext, rtr, len, data[8], ch; } Msg; /* CAN_MSGS */
typedef struct { uint32_t total, std, ext; } Stat;                        /* sBUSSTATISTICS_USR */
typedef struct { uint8_t time; uint32_t interval; uint8_t key, keyval; } TxBlk; /* tagTxBlock_Usr */
typedef struct { TxBlk b; uint16_t n; Msg m[NFR]; } Tx;
typedef struct { char path[PATH]; uint8_t overwrite; } LogBlk; /* tagLoggingBlockUsr */
typedef struct { uint32_t from, to; } Filter;                    /* SFILTER_USR */
typedef struct { char name[64]; int pass; uint16_t n; Filter f[NFLT]; } Scheme;
typedef struct { uint32_t id; uint8_t len; } MsgInfo;            /* sMESSAGESTRUCT */
typedef struct { char name[64]; MsgInfo info; } DbMsg;

/* What a configuration file holds, after its MAGIC. */
typedef struct {
  uint16_t ntx, nsim, nlog, nsch, ndb;
  int filtering[2]; /* by EFILTERMODULE */
  Tx tx[NTX];
  uint16_t sim[NSIM][PATH]; /* UTF-16, as the BSTRs came */
  LogBlk log[NLOG];
  Scheme sch[NSCH];
  DbMsg db[NDB];
} Config;
static const char MAGIC[8] = "CANCFG1";

typedef struct App {
  void **vt, **cpc, **cp; /* IApplication, IConnectionPointContainer, IConnectionPoint */
  uint32_t refs, cookies, cookie[NSINK];
  void *sinks[NSINK];
  int connected, started;
  Config c;
  char file[PATH]; /* the current configuration file */
  FILE *logs[NLOG];
  Stat stat[NCH];
  uint8_t txerr[NCH];
} App;

static HRESULT StopLogging(App *a);
static uint32_t AddRef(App *a) { return ++a->refs; }
static uint32_t Release(App *a) {
  if (--a->refs) return a->refs;
  StopLogging(a);
  for (int i = 0; i < NSINK; i++)
    if (a->sinks[i]) VT(a->sinks[i], 2, uint32_t (*)(void *))(a->sinks[i]);
  free(a);
  return 0;
}
static HRESULT QI(App *a, const GUID *iid, void **out) {
  if (EQ(iid, &IID_IUnknown) || EQ(iid, &IID_IDispatch) || EQ(iid, &IID_IApplication)) *out = &a->vt;
  else if (EQ(iid, &IID_ICPC)) *out = &a->cpc;
  else return *out = 0, E_NOINTERFACE;
  AddRef(a);
  return 0;
}
static HRESULT NotImpl(void) { return E_NOTIMPL; }

static HRESULT CpcQI(void *p, const GUID *iid, void **out) { return QI(APP(p, cpc), iid, out); }
static uint32_t CpcAddRef(void *p) { return AddRef(APP(p, cpc)); }
static uint32_t CpcRelease(void *p) { return Release(APP(p, cpc)); }
static HRESULT FindConnectionPoint(void *p, const GUID *iid, void **out) {
  if (!EQ(iid, &IID_IAppEvents)) return *out = 0, NOCONNECTION;
  *out = &APP(p, cpc)->cp;
  AddRef(APP(p, cpc));
  return 0;
}
static void *cpc_vt[] = {CpcQI, CpcAddRef, CpcRelease, NotImpl, FindConnectionPoint};

/* The connection point is an object of its own for QueryInterface; its references are the app's. */
static HRESULT CpQI(void *p, const GUID *iid, void **out) {
  if (!EQ(iid, &IID_IUnknown) && !EQ(iid, &IID_ICP)) return *out = 0, E_NOINTERFACE;
  *out = p;
  AddRef(APP(p, cp));
  return 0;
}
static uint32_t CpAddRef(void *p) { return AddRef(APP(p, cp)); }
static uint32_t CpRelease(void *p) { return Release(APP(p, cp)); }
static HRESULT Advise(void *p, void *unk, uint32_t *cookie) {
  App *a = APP(p, cp);
  int i = 0;
  while (i < NSINK && a->sinks[i]) i++;
  if (i == NSINK) return 0x80040201; /* CONNECT_E_ADVISELIMIT */
  if (VT(unk, 0, HRESULT (*)(void *, const GUID *, void **))(unk, &IID_IAppEvents, &a->sinks[i]))
    return a->sinks[i] = 0, 0x80040202; /* CONNECT_E_CANNOTCONNECT */
  *cookie = a->cookie[i] = ++a->cookies;
  return 0;
}
static HRESULT Unadvise(void *p, uint32_t cookie) {
  App *a = APP(p, cp);
  for (int i = 0; i < NSINK; i++)
    if (a->sinks[i] && a->cookie[i] == cookie) {
      void *s = a->sinks[i];
      a->sinks[i] = 0;
      VT(s, 2, uint32_t (*)(void *))(s);
      return 0;
    }
  return NOCONNECTION;
}
static void *cp_vt[] = {CpQI, CpAddRef, CpRelease, NotImpl, NotImpl, Advise, Unadvise, NotImpl};

/* A frame on the bus: counted, logged, then handed to every sink. Mono's sink wrapper reads a by-value
   struct at the managed size of CAN_MSGS (24 bytes), so the 16 native bytes travel padded. */
typedef struct { Msg m; uint8_t pad[8]; } MsgArg;
static void Bus(App *a, const Msg *m) {
  Stat *s = &a->stat[m->ch - 1];
  MsgArg arg = {*m};
  s->total++;
  if (m->ext) s->ext++;
  else s->std++;
  for (int i = 0; i < NLOG; i++)
    if (a->logs[i]) {
      fprintf(a->logs[i], "%u 0x%X %u", m->ch, m->id, m->len);
      for (int k = 0; k < m->len; k++) fprintf(a->logs[i], " %02X", m->data[k]);
      fputc('\n', a->logs[i]);
    }
  for (int i = 0; i < NSINK; i++)
    if (a->sinks[i]) VT(a->sinks[i], 7, HRESULT (*)(void *, MsgArg))(a->sinks[i], arg);
}
#define BADCH(c) ((c) < 1 || (c) > NCH)

static HRESULT Connect(App *a, int on) { return a->connected = on != 0, 0; }
static HRESULT ResetHW(App *a) { return memset(a->txerr, 0, sizeof a->txerr), 0; }
static HRESULT ResetSW(App *a) { return memset(a->stat, 0, sizeof a->stat), 0; }
static HRESULT DisplayWindow(App *a, int w) {
  static const char *names[] = {"message", "trace", "graph", "signal watch"};
  if (w < 0 || w > 3) return E_INVALIDARG;
  printf("stand-in: the %s window is shown\n", names[w]);
  return 0;
}
static HRESULT GetErrorCounter(App *a, uint8_t *tx, uint8_t *rx, int ch) {
  if (BADCH(ch)) return E_INVALIDARG;
  *tx = a->txerr[ch - 1];
  *rx = 0;
  return 0;
}
static HRESULT SendCANMSg(App *a, Msg *m) {
  if (m->len > 8 || BADCH(m->ch)) return E_INVALIDARG;
  if (!a->connected) return a->txerr[m->ch - 1]++, E_FAIL;
  Bus(a, m);
  return 0;
}
static HRESULT GetNetworkStatistics(App *a, int ch, Stat *s) {
  if (BADCH(ch)) return E_INVALIDARG;
  *s = a->stat[ch - 1];
  return 0;
}

/* Lists of n elements: Add appends a copy of v, which may be the first part of an element. */
static HRESULT Add(void *list, uint16_t *n, int max, size_t size, const void *v, size_t vsize) {
  if (*n >= max) return E_OUTOFMEMORY;
  memcpy(memset((char *)list + (*n)++ * size, 0, size), v, vsize);
  return 0;
}
static HRESULT Get(void *list, int n, int i, size_t size, void *out, size_t osize) {
  return i < n ? memcpy(out, (char *)list + i * size, osize), 0 : E_INVALIDARG;
}
static HRESULT Del(void *list, uint16_t *n, int i, size_t size) {
  if (i >= *n) return E_INVALIDARG;
  memmove((char *)list + i * size, (char *)list + (i + 1) * size, (--*n - i) * size);
  return 0;
}
#define ADD(list, n, max, v) Add(list, &(n), max, sizeof *(list), v, sizeof *(v))
#define GET(list, n, i, out) Get(list, n, i, sizeof *(list), out, sizeof *(out))
#define DEL(list, n, i) Del(list, &(n), i, sizeof *(list))
#define ITX(i) if ((i) >= a->c.ntx) return E_INVALIDARG; Tx *t = &a->c.tx[i]

static HRESULT AddTxBlock(App *a, TxBlk *b) { return ADD(a->c.tx, a->c.ntx, NTX, b); }
static HRESULT GetTxBlockCount(App *a, uint16_t *n) { return *n = a->c.ntx, 0; }
static HRESULT GetTxBlock(App *a, uint16_t i, TxBlk *b) { return GET(a->c.tx, a->c.ntx, i, b); }
static HRESULT DeleteTxBlock(App *a, uint16_t i) { return DEL(a->c.tx, a->c.ntx, i); }
static HRESULT ClearTxBlockList(App *a) { return a->c.ntx = 0; }
static HRESULT AddMsgToTxBlock(App *a, uint16_t i, Msg *m) {
  ITX(i);
  return m->len > 8 ? E_INVALIDARG : ADD(t->m, t->n, NFR, m);
}
static HRESULT GetMsgCount(App *a, uint16_t i, uint16_t *n) { ITX(i); return *n = t->n, 0; }
static HRESULT GetMsgFromTxBlock(App *a, uint16_t i, uint16_t j, Msg *m) {
  ITX(i);
  return GET(t->m, t->n, j, m);
}
static HRESULT DeleteMsgFromTxBlock(App *a, uint16_t i, uint16_t j) { ITX(i); return DEL(t->m, t->n, j); }
static HRESULT ClearMsgList(App *a, uint16_t i) { ITX(i); return t->n = 0; }
/* Transmission sends a block's frames once, each as SendCANMSg does. */
static void SendBlocks(App *a, int key, uint8_t keyval) {
  for (Tx *t = a->c.tx; t < a->c.tx + a->c.ntx; t++)
    if (key ? t->b.key && t->b.keyval == keyval : t->b.time)
      for (int j = 0; j < t->n; j++) SendCANMSg(a, &t->m[j]);
}
static HRESULT StartTxMsgBlock(App *a) {
  if (!a->connected) return E_FAIL;
  a->started = 1;
  SendBlocks(a, 0, 0);
  return 0;
}
static HRESULT StopTxMsgBlock(App *a) { return a->started = 0; }
static HRESULT SendKeyValue(App *a, uint8_t keyval) {
  if (a->started) SendBlocks(a, 1, keyval);
  return 0;
}

/* A BSTR's characters (of the Basic Multilingual Plane) as UTF-8, in n bytes at most. */
static char *Utf8(const uint16_t *w, char *s, int n) {
  char *p = s;
  for (; w && *w && p < s + n - 3; w++)
    if (*w < 0x80) *p++ = *w;
    else if (*w < 0x800) *p++ = 0xC0 | *w >> 6, *p++ = 0x80 | (*w & 63);
    else *p++ = 0xE0 | *w >> 12, *p++ = 0x80 | (*w >> 6 & 63), *p++ = 0x80 | (*w & 63);
  *p = 0;
  return s;
}
static HRESULT AddSimulatedSystem(App *a, const uint16_t *path) {
  uint32_t bytes = path ? ((uint32_t *)path)[-1] : 0; /* a BSTR's length comes before it */
  if (bytes > 2 * PATH - 2) bytes = 2 * PATH - 2;
  return Add(a->c.sim, &a->c.nsim, NSIM, sizeof *a->c.sim, path, bytes);
}
static HRESULT GetSimulatedSystemCount(App *a, uint16_t *n) { return *n = a->c.nsim, 0; }
static HRESULT GetSimulatedSystemName(App *a, uint16_t i, uint16_t **out) {
  uint32_t k = 0, *b;
  if (i >= a->c.nsim) return E_INVALIDARG;
  while (a->c.sim[i][k]) k++;
  b = malloc(4 + 2 * k + 2); /* a BSTR: its length in bytes, then its characters */
  *b = 2 * k;
  memcpy(*out = (uint16_t *)(b + 1), a->c.sim[i], 2 * k + 2);
  return 0;
}
static HRESULT DeleteSimulatedSystem(App *a, uint16_t i) { return DEL(a->c.sim, a->c.nsim, i); }
/* The stand-in cannot run a simulated system's code: it only says what it would do. */
static HRESULT Dlls(App *a, const char *verb) {
  char s[PATH];
  for (int i = 0; i < a->c.nsim; i++) printf("stand-in: %s simulated system %s\n", verb, Utf8(a->c.sim[i], s, PATH));
  return 0;
}
static HRESULT LoadAllDll(App *a) { return Dlls(a, "loads"); }
static HRESULT UnLoadAllDll(App *a) { return Dlls(a, "unloads"); }
static HRESULT EnableDisableHandlers(App *a, int on, int type) {
  static const char *names[] = {"message", "timer", "key", "error"};
  if (type < 0 || type > 3) return E_INVALIDARG;
  printf("stand-in: %s handlers %s\n", names[type], on ? "enabled" : "disabled");
  return 0;
}

static HRESULT AddLoggingBlock(App *a, LogBlk *b) { return ADD(a->c.log, a->c.nlog, NLOG, b); }
static HRESULT GetLoggingBlockCount(App *a, uint16_t *n) { return *n = a->c.nlog, 0; }
static HRESULT GetLoggingBlock(App *a, uint16_t i, LogBlk *b) { return GET(a->c.log, a->c.nlog, i, b); }
static HRESULT RemoveLoggingBlock(App *a, uint16_t i) { return DEL(a->c.log, a->c.nlog, i); }
static HRESULT ClearLoggingBlockList(App *a) { return a->c.nlog = 0; }
static HRESULT StopLogging(App *a) {
  for (int i = 0; i < NLOG; i++)
    if (a->logs[i]) fclose(a->logs[i]), a->logs[i] = 0;
  return 0;
}
static HRESULT StartLogging(App *a) {
  StopLogging(a);
  for (int i = 0; i < a->c.nlog; i++)
    if (!(a->logs[i] = fopen(a->c.log[i].path, a->c.log[i].overwrite ? "w" : "a")))
      return StopLogging(a), E_FAIL;
  return 0;
}
static HRESULT WriteToLogFile(App *a, uint16_t i, const uint16_t *text) {
  char s[4096];
  if (i >= a->c.nlog) return E_INVALIDARG;
  if (!a->logs[i]) return E_FAIL;
  fprintf(a->logs[i], "%s\n", Utf8(text, s, sizeof s));
  return 0;
}

#define ISCH(i) if ((i) >= a->c.nsch) return E_INVALIDARG; Scheme *h = &a->c.sch[i]
static HRESULT AddFilterScheme(App *a, const uint16_t *name, int16_t pass) {
  Scheme h = {.pass = pass != 0};
  Utf8(name, h.name, sizeof h.name);
  return ADD(a->c.sch, a->c.nsch, NSCH, &h);
}
static HRESULT GetFilterScheme(App *a, uint16_t i, const uint16_t *name, int16_t *pass) {
  ISCH(i);
  return *pass = h->pass ? -1 : 0, 0;
}
static HRESULT GetFilterSchCount(App *a, uint16_t *n) { return *n = a->c.nsch, 0; }
static HRESULT UpdateFilterSch(App *a, uint16_t i, Filter *f) {
  ISCH(i);
  return ADD(h->f, h->n, NFLT, f);
}
static HRESULT GetFilterCountInSch(App *a, uint16_t i, uint16_t *n) { ISCH(i); return *n = h->n, 0; }
static HRESULT GetFilterInFilterSch(App *a, uint16_t i, uint16_t j, Filter *f) {
  ISCH(i);
  return GET(h->f, h->n, j, f);
}
static HRESULT DeleteFilterInSch(App *a, uint16_t i, uint16_t j) { ISCH(i); return DEL(h->f, h->n, j); }
static HRESULT EnableFilterSch(App *a, int module, int on) {
  if (module < 0 || module > 1) return E_INVALIDARG;
  return a->c.filtering[module] = on != 0, 0;
}

static HRESULT Save(App *a, const char *path) {
  FILE *f = fopen(path, "wb");
  int ok = f && fwrite(MAGIC, 8, 1, f) && fwrite(&a->c, sizeof a->c, 1, f);
  if (!f || fclose(f) || !ok) return E_FAIL;
  if (path != a->file) strcpy(a->file, path);
  return 0;
}
static HRESULT SaveConfiguration(App *a) { return a->file[0] ? Save(a, a->file) : E_FAIL; }
static HRESULT SaveConfigurationAs(App *a, const uint16_t *path) {
  char s[PATH];
  return Save(a, Utf8(path, s, PATH));
}
static HRESULT LoadConfiguration(App *a, const uint16_t *path) {
  Config c;
  char s[PATH], magic[8];
  FILE *f = fopen(Utf8(path, s, PATH), "rb");
  int ok = f && fread(magic, 8, 1, f) && !memcmp(magic, MAGIC, 8) && fread(&c, sizeof c, 1, f) &&
           fgetc(f) == EOF;
  if (f) fclose(f);
  if (!ok) return E_FAIL;
  a->c = c;
  strcpy(a->file, s);
  return 0;
}

/* The database: one message a line, its name, ID in hex and data length. */
static HRESULT ImportDatabase(App *a, const uint16_t *path) {
  char s[PATH];
  DbMsg m;
  HRESULT hr = 0;
  FILE *f = fopen(Utf8(path, s, PATH), "r");
  if (!f) return E_FAIL;
  a->c.ndb = 0;
  while (!hr && fscanf(f, "%63s %x %hhu", m.name, &m.info.id, &m.info.len) == 3)
    hr = ADD(a->c.db, a->c.ndb, NDB, &m);
  fclose(f);
  return hr;
}
static HRESULT GetMsgInfo(App *a, const uint16_t *name, MsgInfo *info) {
  char s[64];
  Utf8(name, s, sizeof s);
  for (int i = 0; i < a->c.ndb; i++)
    if (!strcmp(a->c.db[i].name, s)) return *info = a->c.db[i].info, 0;
  return E_INVALIDARG;
}

static void *app_vt[] = {
  QI, AddRef, Release, NotImpl, NotImpl, NotImpl, NotImpl, /* IUnknown, IDispatch */
  Connect, LoadAllDll, UnLoadAllDll, StartTxMsgBlock, StopTxMsgBlock, ResetHW, ResetSW,
  StartLogging, StopLogging, WriteToLogFile, DisplayWindow, SendKeyValue, LoadConfiguration,
  ImportDatabase, EnableDisableHandlers, GetErrorCounter, SendCANMSg, GetNetworkStatistics,
  GetMsgInfo, SaveConfiguration, AddLoggingBlock, SaveConfigurationAs, AddTxBlock, GetTxBlockCount,
  GetTxBlock, DeleteTxBlock, ClearTxBlockList, AddMsgToTxBlock, GetMsgCount, GetMsgFromTxBlock,
  DeleteMsgFromTxBlock, ClearMsgList, AddFilterScheme, GetFilterScheme, GetFilterSchCount,
  UpdateFilterSch, GetFilterCountInSch, GetFilterInFilterSch, DeleteFilterInSch, EnableFilterSch,
  AddSimulatedSystem, GetSimulatedSystemCount, GetSimulatedSystemName, DeleteSimulatedSystem,
  RemoveLoggingBlock, GetLoggingBlockCount, ClearLoggingBlockList, GetLoggingBlock};

__attribute__((constructor)) static void Unbuffered(void) { setvbuf(stdout, 0, _IONBF, 0); }
HRESULT CoCreateInstance(const GUID *clsid, void *outer, uint32_t ctx, const GUID *iid, void **out) {
  App *a;
  HRESULT hr;
  if (!EQ(clsid, &CLSID_Application)) return *out = 0, 0x80040154; /* REGDB_E_CLASSNOTREG */
  a = calloc(1, sizeof *a);
  a->vt = app_vt, a->cpc = cpc_vt, a->cp = cp_vt, a->refs = 1;
  hr = QI(a, iid, out);
  Release(a);
  return hr;
}
