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

/* What a configuration file holds. */
typedef struct {
  uint16_t ntx, nsim;
  Tx tx[NTX];
  uint16_t sim[NSIM][PATH]; /* UTF-16, as the BSTRs came */
} Config;

typedef struct App {
  void **vt, **cpc, **cp; /* IApplication, IConnectionPointContainer, IConnectionPoint */
  uint32_t refs, cookies, cookie[NSINK];
  void *sinks[NSINK];
  int connected, started;
  Config c;
  Stat stat[NCH];
  uint8_t txerr[NCH];
} App;

static uint32_t AddRef(App *a) { return ++a->refs; }
static uint32_t Release(App *a) {
  if (--a->refs) return a->refs;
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
static HRESULT GetConnectionInterface(void *p, GUID *iid) { return *iid = IID_IAppEvents, 0; }
static HRESULT GetConnectionPointContainer(void *p, void **out) {
  *out = &APP(p, cp)->cpc;
  AddRef(APP(p, cp));
  return 0;
}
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
static void *cp_vt[] = {CpQI, CpAddRef, CpRelease, GetConnectionInterface,
                        GetConnectionPointContainer, Advise, Unadvise, NotImpl};

/* A frame on the bus: counted, then handed to every sink. Mono's sink wrapper reads a by-value
   struct at the managed size of CAN_MSGS (24 bytes), so the 16 native bytes travel padded. */
typedef struct { Msg m; uint8_t pad[8]; } MsgArg;
static void Bus(App *a, const Msg *m) {
  Stat *s = &a->stat[m->ch - 1];
  MsgArg arg = {*m};
  s->total++;
  if (m->ext) s->ext++;
  else s->std++;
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

/* Lists: Add gives the next free element of a list of n, or 0 when it is full. */
static void *Add(void *list, uint16_t *n, int max, size_t size) {
  return *n < max ? memset((char *)list + (*n)++ * size, 0, size) : 0;
}
static HRESULT Del(void *list, uint16_t *n, int i, size_t size) {
  if (i >= *n) return E_INVALIDARG;
  memmove((char *)list + i * size, (char *)list + (i + 1) * size, (--*n - i) * size);
  return 0;
}
#define ADD(list, n, max) Add(list, &(n), max, sizeof *(list))
#define DEL(list, n, i) Del(list, &(n), i, sizeof *(list))
#define ITX(i) if ((i) >= a->c.ntx) return E_INVALIDARG; Tx *t = &a->c.tx[i]

static HRESULT AddTxBlock(App *a, TxBlk *b) {
  Tx *t = ADD(a->c.tx, a->c.ntx, NTX);
  return t ? t->b = *b, 0 : E_OUTOFMEMORY;
}
static HRESULT GetTxBlockCount(App *a, uint16_t *n) { return *n = a->c.ntx, 0; }
static HRESULT GetTxBlock(App *a, uint16_t i, TxBlk *b) { ITX(i); return *b = t->b, 0; }
static HRESULT DeleteTxBlock(App *a, uint16_t i) { return DEL(a->c.tx, a->c.ntx, i); }
static HRESULT ClearTxBlockList(App *a) { return a->c.ntx = 0; }
static HRESULT AddMsgToTxBlock(App *a, uint16_t i, Msg *m) {
  ITX(i);
  if (m->len > 8) return E_INVALIDARG;
  Msg *slot = ADD(t->m, t->n, NFR);
  return slot ? *slot = *m, 0 : E_OUTOFMEMORY;
}
static HRESULT GetMsgCount(App *a, uint16_t i, uint16_t *n) { ITX(i); return *n = t->n, 0; }
static HRESULT GetMsgFromTxBlock(App *a, uint16_t i, uint16_t j, Msg *m) {
  ITX(i);
  return j < t->n ? *m = t->m[j], 0 : E_INVALIDARG;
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

/* A BSTR's characters (of the Basic Multilingual Plane) as UTF-8, at most PATH bytes. */
static char *Utf8(const uint16_t *w, char *s) {
  char *p = s;
  for (; w && *w && p < s + PATH - 3; w++)
    if (*w < 0x80) *p++ = *w;
    else if (*w < 0x800) *p++ = 0xC0 | *w >> 6, *p++ = 0x80 | (*w & 63);
    else *p++ = 0xE0 | *w >> 12, *p++ = 0x80 | (*w >> 6 & 63), *p++ = 0x80 | (*w & 63);
  *p = 0;
  return s;
}
static HRESULT AddSimulatedSystem(App *a, const uint16_t *path) {
  uint16_t *sim = ADD(a->c.sim, a->c.nsim, NSIM);
  if (!sim) return E_OUTOFMEMORY;
  for (int k = 0; path && path[k] && k < PATH - 1; k++) sim[k] = path[k];
  return 0;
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
  for (int i = 0; i < a->c.nsim; i++) printf("stand-in: %s simulated system %s\n", verb, Utf8(a->c.sim[i], s));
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

static void *app_vt[] = {
  QI, AddRef, Release, NotImpl, NotImpl, NotImpl, NotImpl, /* IUnknown, IDispatch */
  Connect, LoadAllDll, UnLoadAllDll, StartTxMsgBlock,
  StopTxMsgBlock, ResetHW, ResetSW, NotImpl /* StartLogging */,
  NotImpl /* StopLogging */, NotImpl /* WriteToLogFile */, DisplayWindow,
  SendKeyValue, NotImpl /* LoadConfiguration */, NotImpl /* ImportDatabase */,
  EnableDisableHandlers, GetErrorCounter, SendCANMSg, GetNetworkStatistics,
  NotImpl /* GetMsgInfo */, NotImpl /* SaveConfiguration */, NotImpl /* AddLoggingBlock */,
  NotImpl /* SaveConfigurationAs */, AddTxBlock, GetTxBlockCount,
  GetTxBlock, DeleteTxBlock, ClearTxBlockList,
  AddMsgToTxBlock, GetMsgCount, GetMsgFromTxBlock,
  DeleteMsgFromTxBlock, ClearMsgList, NotImpl /* AddFilterScheme */,
  NotImpl /* GetFilterScheme */, NotImpl /* GetFilterSchCount */, NotImpl /* UpdateFilterSch */,
  NotImpl /* GetFilterCountInSch */, NotImpl /* GetFilterInFilterSch */,
  NotImpl /* DeleteFilterInSch */, NotImpl /* EnableFilterSch */, AddSimulatedSystem,
  GetSimulatedSystemCount, GetSimulatedSystemName,
  DeleteSimulatedSystem, NotImpl /* RemoveLoggingBlock */,
  NotImpl /* GetLoggingBlockCount */, NotImpl /* ClearLoggingBlockList */, NotImpl /* GetLoggingBlock */};

HRESULT CoCreateInstance(const GUID *clsid, void *outer, uint32_t ctx, const GUID *iid, void **out) {
  App *a;
  HRESULT hr;
  if (!EQ(clsid, &CLSID_Application)) return *out = 0, 0x80040154; /* REGDB_E_CLASSNOTREG */
  setvbuf(stdout, 0, _IONBF, 0);
  a = calloc(1, sizeof *a);
  a->vt = app_vt, a->cpc = cpc_vt, a->cp = cp_vt, a->refs = 1;
  hr = QI(a, iid, out);
  Release(a);
  return hr;
}
