// Stand-in for Electron's main process, used to run the launcher here (the electron-host stand-in).
// Electron cannot be installed on this machine, so this Node.js program takes its place. It speaks the
// socket.io protocol of ElectronNET.API 13.5.1 (shared/reference/electron-host.md), starts the launcher,
// loads each window's URL with a real HTTP GET and fires the load events a renderer would fire, and offers
// a control surface (stdin lines, and the same text over POST /cmd) to act as a user or a page.
//
//   node stubs/electron-host/main.js [--host-control-port=N] [--host-allow-relaunch] [app switches ...]
//        -- dotnet src/Launcher/bin/Debug/net10.0/Launcher.dll
'use strict';
const fs = require('fs');
const http = require('http');
const net = require('net');
const os = require('os');
const readline = require('readline');
const { spawn } = require('child_process');
const { Server } = require('socket.io');

// ---------------------------------------------------------------- command line
const HOST_OPTIONS = { 'control-port': 'controlPort', 'socket-port': 'socketPort', 'web-port': 'webPort',
  'renderer-start': 'rendererStart', 'load-delay': 'loadDelay', 'late-reg-ms': 'lateRegMs', 'allow-relaunch': 'allowRelaunch' };
const opt = { controlPort: 0, socketPort: 0, webPort: 0, rendererStart: 300, loadDelay: 200, lateRegMs: 2000, allowRelaunch: false };

function usage(msg) {
  process.stderr.write(`${msg}\nusage: node main.js [--host-control-port=N] [--host-socket-port=N] [--host-web-port=N]` +
    ` [--host-renderer-start=ms] [--host-load-delay=ms] [--host-late-reg-ms=ms] [--host-allow-relaunch] [app switches ...] -- <.NET command ...>\n`);
  process.exit(2);
}

const argv = process.argv.slice(2);
const dashdash = argv.indexOf('--');
if (dashdash < 0 || dashdash === argv.length - 1) usage('missing "-- <command that starts .NET>"');
const dotnetCmd = argv.slice(dashdash + 1);
const appArgs = [];
for (const a of argv.slice(0, dashdash)) {
  const m = /^--host-([a-z-]+)(?:=(.*))?$/.exec(a);
  if (!m) { appArgs.push(a); continue; }
  const key = HOST_OPTIONS[m[1]];
  if (!key) usage(`unknown option ${a}`);
  opt[key] = key === 'allowRelaunch' ? true : Number(m[2]);
  if (Number.isNaN(opt[key])) usage(`bad number in ${a}`);
}

/** Chromium's (Windows) switch rules: prefix --, - or /; name case-insensitive; value after the first '='. */
function parseSwitches(args, into = new Map()) {
  for (const a of args) {
    if (a === '--') break;
    const m = /^(?:--|-|\/)([^=]+)(?:=([\s\S]*))?$/.exec(a);
    if (m) into.set(m[1].toLowerCase(), { name: m[1], value: m[2] ?? '' });
  }
  return into;
}

// ---------------------------------------------------------------- state
const DISPLAY = { x: 0, y: 0, width: 1920, height: 1080 };
const WORK_AREA = { x: 0, y: 0, width: 1920, height: 1040 };
const S = {
  switches: parseSwitches(appArgs),
  windows: new Map(), nextWinId: 1, focusedId: null,
  channels: new Map(),              // IPC channel -> registration count
  tray: null,                       // { image, tooltip, menu: [{label, id}], clickId }
  quitOnAllClosed: true, beforeQuitId: null, relaunch: null, quitting: false,
  cookies: new Map(), dialogQueue: [], dialogs: [], externals: [], hooks: [],
  sent: [], seq: 0, mark: 0,        // mark: message seq at the last user/page action (for wait-sent)
  unhandled: [], dotnet: { pid: null, running: false, exitCode: null, starts: 0 },
  ports: { socket: 0, web: 0, control: 0 },
};

const out = (s) => process.stdout.write(s + '\n');
const log = (s) => out(`[host] ${s}`);
const short = (v) => { const s = JSON.stringify(v) ?? 'undefined'; return s.length > 400 ? s.slice(0, 400) + '…' : s; };
const sleep = (ms) => new Promise((r) => setTimeout(r, ms));
const win = (id) => S.windows.get(Number(id));
const switchObject = () => Object.fromEntries([...S.switches.values()].map((s) => [s.name, s.value]));

// Waiters re-check their condition whenever state changes (notify) and time out on their own.
const waiters = new Set();
function waitFor(check, ms, what) {
  return new Promise((resolve, reject) => {
    const v = check();
    if (v) return resolve(v);
    const w = { check, resolve, timer: setTimeout(() => { waiters.delete(w); reject(new Error(`timeout after ${ms} ms waiting for ${what}`)); }, ms) };
    waiters.add(w);
  });
}
function notify() {
  for (const w of [...waiters]) {
    const v = w.check();
    if (v) { clearTimeout(w.timer); waiters.delete(w); w.resolve(v); }
  }
}

// ---------------------------------------------------------------- socket.io (the .NET side connects here)
let sock = null;
function emit(name, ...args) {
  log(`>> ${name} ${args.length ? short(args) : ''}`);
  if (sock) sock.emit(name, ...args); else log('   (not sent: .NET is not connected)');
}

// ---------------------------------------------------------------- windows
function fire(w, ev) { if (w.events.has(ev)) emit(`browserWindow-${ev}${w.id}`); }

function createWindow(o, url) {
  const width = Math.round(o.width || 800), height = Math.round(o.height || 600);
  const x = o.x == null || o.x === -1 ? WORK_AREA.x + Math.round((WORK_AREA.width - width) / 2) : Math.round(o.x);
  const y = o.y == null || o.y === -1 ? WORK_AREA.y + Math.round((WORK_AREA.height - height) / 2) : Math.round(o.y);
  const w = {
    id: S.nextWinId++, url, finalUrl: null, httpStatus: null, loadState: 'loading', loads: 0, loadGen: 0,
    title: o.title ?? '', parent: null, visible: o.show !== false, minimized: false, maximized: false,
    closable: o.closable !== false, bounds: { x, y, width, height }, normalBounds: null,
    minSize: [o.minWidth || 0, o.minHeight || 0], maxSize: [o.maxWidth || 0, o.maxHeight || 0],
    fullscreenable: o.fullscreenable !== false, maximizable: o.maximizable !== false, flashFrame: false,
    devtoolsBlocked: false, newWindowHook: false, events: new Set(), readyFired: false, readyPending: false, dflPendingAt: 0,
  };
  S.windows.set(w.id, w);
  if (w.visible) S.focusedId = w.id;
  return w;
}

function winInfo(w) {
  let label = '';
  try { label = new URL(w.finalUrl || w.url).pathname.split('/').filter(Boolean)[0] || '/'; } catch { label = w.url; }
  return { id: w.id, label, url: w.url, finalUrl: w.finalUrl, httpStatus: w.httpStatus, text: w.text, frames: w.frames, buttons: w.buttons, load: w.loadState, parent: w.parent,
    visible: w.visible, focused: S.focusedId === w.id, minimized: w.minimized, maximized: w.maximized, closable: w.closable,
    bounds: w.bounds, title: w.title, devtoolsBlocked: w.devtoolsBlocked, newWindowHook: w.newWindowHook, events: [...w.events] };
}

const clampDim = (v, min, max) => Math.round(Math.max(min || 0, max ? Math.min(v, max) : v));
function setBounds(w, b) {
  const old = w.bounds;
  const nb = { ...old, ...Object.fromEntries(Object.entries(b).filter(([, v]) => typeof v === 'number').map(([k, v]) => [k, Math.round(v)])) };
  nb.width = clampDim(nb.width, w.minSize[0], w.maxSize[0]);
  nb.height = clampDim(nb.height, w.minSize[1], w.maxSize[1]);
  w.bounds = nb;
  if (nb.x !== old.x || nb.y !== old.y) fire(w, 'move');
  if (nb.width !== old.width || nb.height !== old.height) fire(w, 'resize');
}
function restoreIfMinimized(w) { if (w.minimized) { w.minimized = false; fire(w, 'restore'); } }
function focusWindow(w) {
  restoreIfMinimized(w);
  if (S.focusedId !== w.id) { S.focusedId = w.id; fire(w, 'focus'); }
}
function maximize(w) {
  if (w.maximized) return;
  w.normalBounds = w.bounds; w.maximized = true;
  const old = w.bounds; w.bounds = { ...WORK_AREA };
  fire(w, 'maximize');
  if (old.width !== w.bounds.width || old.height !== w.bounds.height) fire(w, 'resize');
}
function unmaximize(w) {
  if (!w.maximized) return;
  w.maximized = false; w.bounds = w.normalBounds || w.bounds;
  fire(w, 'unmaximize'); fire(w, 'resize');
}

/** Closes the children first (depth-first), then the window: close, BrowserWindowClosed, closed. */
function closeWindow(w, force) {
  if (!S.windows.has(w.id)) return;
  if (!force && !w.closable) { log(`window ${w.id} is not closable: close ignored`); return; }
  for (const c of [...S.windows.values()]) if (c.parent === w.id) closeWindow(c, true);
  fire(w, 'close');
  S.windows.delete(w.id);
  if (S.focusedId === w.id) S.focusedId = null;
  emit('BrowserWindowClosed', [...S.windows.keys()]);
  fire(w, 'closed');
  if (S.windows.size === 0 && !S.quitting) {
    if (S.quitOnAllClosed) appQuit(); else log('all windows closed (quit-on-all-closed is off)');
  }
}

// ---------------------------------------------------------------- page loads (the "renderer")
const isLoopbackHttp = (url) => {
  try { const u = new URL(url); return u.protocol === 'http:' && /^(localhost|\[::1\]|127\.\d+\.\d+\.\d+)$/.test(u.hostname); } catch { return false; }
};
function canConnect(host, port) {
  return new Promise((resolve) => {
    const c = net.connect({ host, port }, () => { c.destroy(); resolve(true); });
    c.on('error', () => resolve(false));
  });
}
function storeCookies(list) {
  for (const c of list || []) {
    const [pair, ...attrs] = c.split(';');
    const i = pair.indexOf('=');
    const name = pair.slice(0, i).trim(), value = pair.slice(i + 1).trim();
    const gone = attrs.some((a) => /^\s*max-age\s*=\s*(0|-)/i.test(a) || (/^\s*expires\s*=/i.test(a) && Date.parse(a.split('=')[1]) < Date.now()));
    if (gone) S.cookies.delete(name); else S.cookies.set(name, value);
  }
}
function decodeHtml(s) {
  return s.replace(/&#x([0-9a-f]+);/gi, (m, h) => String.fromCodePoint(parseInt(h, 16))).replace(/&#(\d+);/g, (m, d) => String.fromCodePoint(Number(d)))
    .replace(/&lt;/g, '<').replace(/&gt;/g, '>').replace(/&quot;/g, '"').replace(/&#39;/g, "'").replace(/&amp;/g, '&');
}
function httpGet(url, hops = 0) {
  return new Promise((resolve, reject) => {
    const headers = { 'Accept-Language': 'ja-JP,ja', 'User-Agent': 'electron-host-standin' };
    if (S.cookies.size) headers.Cookie = [...S.cookies].map(([k, v]) => `${k}=${v}`).join('; ');
    const req = http.get(url, { headers, timeout: 60000 }, (res) => {
      storeCookies(res.headers['set-cookie']);
      let html = '';
      res.setEncoding('utf8');
      res.on('data', (d) => { html += d; });
      res.on('error', reject);
      res.on('end', () => {
        const loc = res.headers.location;
        if (res.statusCode >= 300 && res.statusCode < 400 && loc && hops < 10) {
          const next = new URL(loc, url).href;
          if (isLoopbackHttp(next)) return httpGet(next, hops + 1).then(resolve, reject);
          log(`redirect to ${next} not followed (not a loopback http URL)`);
          return resolve({ status: res.statusCode, finalUrl: next });
        }
        // What a person would see: the page's text, its frames (e.g. the sign-in page) and the buttons
        // that send on a channel (data-ipc, with data-value as what they send).
        const frames = [...html.matchAll(/<iframe[^>]*\ssrc="([^"]+)"/gi)].map((m) => m[1].replace(/&amp;/g, '&'));
        const buttons = [...html.matchAll(/<[^>]*\sdata-ipc="([^"]*)"[^>]*>/gi)]
          .map((m) => ({ ipc: decodeHtml(m[1]), value: decodeHtml((m[0].match(/\sdata-value="([^"]*)"/i) || [])[1] ?? '') }));
        const text = decodeHtml(html.replace(/<(script|style)[\s\S]*?<\/\1>/gi, ' ').replace(/<[^>]+>/g, ' '))
          .replace(/\s+/g, ' ').trim().slice(0, 1000);
        resolve({ status: res.statusCode, finalUrl: url, frames, buttons, text });
      });
    });
    req.on('timeout', () => req.destroy(new Error('timeout')));
    req.on('error', reject);
  });
}

/** GET the URL (loopback http only), then ready-to-show (first load) and did-finish-load (§7.3). */
async function loadPage(w, url) {
  const gen = ++w.loadGen;
  Object.assign(w, { url, loadState: 'loading', httpStatus: null, finalUrl: null });
  w.loads++;
  // A new window's page is requested once its renderer has started, as in Electron. This also keeps
  // the page's IPC registrations apart from what .NET sends just after creating the window: the
  // socket.io client of ElectronNET 13.5.1 can repeat or reorder emits made by two threads at once.
  if (w.loads === 1) await sleep(opt.rendererStart);
  if (gen !== w.loadGen || !S.windows.has(w.id)) return;
  let ok = true;
  if (isLoopbackHttp(url)) {
    const u = new URL(url);
    const port = Number(u.port || 80), host = u.hostname.replace(/^\[|\]$/g, '');
    for (const end = Date.now() + 15000; port === S.ports.web && Date.now() < end && !(await canConnect(host, port));) await sleep(100);
    try {
      const r = await httpGet(url);
      w.httpStatus = r.status; w.finalUrl = r.finalUrl; w.frames = r.frames || []; w.buttons = r.buttons || []; w.text = r.text || '';
      log(`loaded win=${w.id} ${url} -> HTTP ${r.status}${r.finalUrl !== url ? ` (after redirects: ${r.finalUrl})` : ''}`);
    } catch (e) {
      ok = false;
      log(`did-fail-load win=${w.id} ${url}: ${e.message}`);
    }
  } else {
    log(`not fetched (not a loopback http URL), treated as loaded: win=${w.id} ${url}`);
  }
  await sleep(opt.loadDelay);
  if (gen !== w.loadGen || !S.windows.has(w.id)) return;
  if (!w.readyFired) {
    if (w.events.has('ready-to-show')) { w.readyFired = true; fire(w, 'ready-to-show'); } else w.readyPending = true;
  }
  if (ok) {
    if (w.events.has('did-finish-load')) emit(`webContents-didFinishLoad${w.id}`); else w.dflPendingAt = Date.now();
  }
  w.loadState = ok ? 'loaded' : 'failed';
  notify();
}

// ---------------------------------------------------------------- app lifecycle
/** app.quit(): with a before-quit handler .NET answers with appExit; otherwise close all and stop. */
function appQuit() {
  if (S.beforeQuitId != null) return emit(`app-before-quit${S.beforeQuitId}`);
  if (S.quitting) return;
  S.quitting = true;
  for (const w of [...S.windows.values()]) closeWindow(w, true);
  setTimeout(() => endApp(0), 300);
}
/** The app ends: relaunch if one is stored and allowed, else stop .NET and exit with code. */
function endApp(code) {
  if (S.relaunch && opt.allowRelaunch) return stopDotnet({ relaunch: true });
  if (S.relaunch) out(`RELAUNCH REQUESTED args=${short(S.relaunch.args ?? null)} (start with --host-allow-relaunch to follow it)`);
  stopDotnet({ code });
}

let child = null, plannedStop = null;
function startDotnet() {
  const args = [...dotnetCmd.slice(1), `/electronPort=${S.ports.socket}`, `/electronWebPort=${S.ports.web}`];
  child = spawn(dotnetCmd[0], args, { stdio: ['ignore', 'pipe', 'pipe'], env: process.env });
  Object.assign(S.dotnet, { pid: child.pid, running: true, exitCode: null, starts: S.dotnet.starts + 1 });
  log(`started .NET pid=${child.pid}: ${[dotnetCmd[0], ...args].join(' ')}`);
  readline.createInterface({ input: child.stdout }).on('line', (l) => out(`[dotnet] ${l}`));
  readline.createInterface({ input: child.stderr }).on('line', (l) => process.stderr.write(`[dotnet:err] ${l}\n`));
  child.on('error', (e) => { log(`cannot start .NET: ${e.message}`); shutdown(127); });
  child.on('exit', (code, signal) => {
    const exitCode = code ?? 128 + (os.constants.signals[signal] || 0);
    Object.assign(S.dotnet, { running: false, exitCode });
    log(`.NET exited with ${code ?? signal}`);
    const plan = plannedStop; plannedStop = null;
    afterDotnet(plan, exitCode);
  });
}
function afterDotnet(plan, exitCode) {
  if (plan?.relaunch || (!plan && S.relaunch && opt.allowRelaunch)) return relaunch();
  shutdown(plan ? plan.code : exitCode);
}
function stopDotnet(plan) {
  if (!S.dotnet.running) return afterDotnet(plan, S.dotnet.exitCode);
  plannedStop = plan;
  const c = child;
  c.kill(plan.signal || 'SIGTERM');
  setTimeout(() => c.exitCode === null && c.signalCode === null && c.kill('SIGKILL'), 5000).unref();
}
async function relaunch() {
  const args = S.relaunch?.args;
  if (Array.isArray(args)) S.switches = parseSwitches(args);   // Electron: relaunch args replace the old ones
  Object.assign(S, { windows: new Map(), focusedId: null, channels: new Map(), tray: null, quitOnAllClosed: true,
    beforeQuitId: null, relaunch: null, quitting: false, dialogQueue: [] });
  if (sock) { sock.disconnect(true); sock = null; }
  S.ports.web = await freePort();
  startDotnet();
  out(`RELAUNCHED pid=${S.dotnet.pid} socket=${S.ports.socket} web=${S.ports.web} switches=${short(switchObject())}`);
  notify();
}
let servers = [];
function shutdown(code) {
  log(`exiting with ${code}`);
  for (const s of servers) s.close();
  process.exit(code);
}

// ---------------------------------------------------------------- socket events from .NET (§2, §7.4)
const HOOKS = {
  basic_login_account: () => {},
  devtools_enabled: (id) => { if (win(id)) win(id).devtoolsBlocked = true; },
  set_new_window_event: (id) => { if (win(id)) win(id).newWindowHook = true; },
  all_clear_cookie: () => S.cookies.clear(),
  get_command_line_switches: (...a) => emit(`get_command_line_switchesComplete${a.at(-1)}`, switchObject()),
};
const onWin = (fn) => (id, ...a) => { const w = win(id); if (w) return fn(w, ...a); log(`WARN unknown window ${id}`); return fn(null, ...a); };
const H = {
  appCommandLineHasSwitch: (n) => emit('appCommandLineHasSwitchCompleted', S.switches.has(String(n).toLowerCase())),
  appCommandLineGetSwitchValue: (n) => emit('appCommandLineGetSwitchValueCompleted', S.switches.get(String(n).toLowerCase())?.value ?? ''),
  'quit-app-window-all-closed-event': (b) => { S.quitOnAllClosed = !!b; },
  'register-app-before-quit-event': (h) => { S.beforeQuitId = h; },
  appQuit: () => appQuit(),
  appExit: (code) => endApp(Number(code) || 0),
  appRelaunch: (o) => { S.relaunch = o || {}; },
  createBrowserWindow: (o, url) => {
    const w = createWindow(o || {}, url);
    emit('BrowserWindowCreated', w.id);
    loadPage(w, url);
  },
  'register-webContents-didFinishLoad': onWin((w) => {
    if (!w || w.events.has('did-finish-load')) return;
    w.events.add('did-finish-load');
    if (w.dflPendingAt && Date.now() - w.dflPendingAt <= opt.lateRegMs) emit(`webContents-didFinishLoad${w.id}`);
    w.dflPendingAt = 0;
  }),
  browserWindowShow: onWin((w) => { if (w) { w.visible = true; focusWindow(w); } }),
  browserWindowShowInactive: onWin((w) => { if (w) w.visible = true; }),
  browserWindowHide: onWin((w) => { if (w) { w.visible = false; if (S.focusedId === w.id) S.focusedId = null; } }),
  browserWindowFocus: onWin((w) => w && focusWindow(w)),
  browserWindowMinimize: onWin((w) => {
    if (!w || w.minimized) return;
    w.minimized = true; if (S.focusedId === w.id) S.focusedId = null; fire(w, 'minimize');
  }),
  browserWindowMaximize: onWin((w) => w && maximize(w)),
  browserWindowUnmaximize: onWin((w) => w && unmaximize(w)),
  browserWindowIsMaximized: onWin((w) => emit('browserWindow-isMaximized-completed', !!w?.maximized)),
  browserWindowIsClosable: onWin((w) => emit('browserWindow-isClosable-completed', !!w?.closable)),
  browserWindowIsFocused: onWin((w) => emit('browserWindow-isFocused-completed', !!w && S.focusedId === w.id)),
  browserWindowGetBounds: onWin((w) => emit('browserWindow-getBounds-completed', w ? w.bounds : { x: 0, y: 0, width: 0, height: 0 })),
  browserWindowGetSize: onWin((w) => emit('browserWindow-getSize-completed', w ? [w.bounds.width, w.bounds.height] : [0, 0])),
  browserWindowGetPosition: onWin((w) => emit('browserWindow-getPosition-completed', w ? [w.bounds.x, w.bounds.y] : [0, 0])),
  browserWindowSetBounds: onWin((w, r) => w && r && setBounds(w, { x: r.x, y: r.y, width: r.width, height: r.height })),
  browserWindowSetSize: onWin((w, width, height) => w && setBounds(w, { width, height })),
  browserWindowSetPosition: onWin((w, x, y) => w && setBounds(w, { x, y })),
  browserWindowSetMinimumSize: onWin((w, width, height) => { if (w) { w.minSize = [width, height]; setBounds(w, {}); } }),
  browserWindowSetMaximumSize: onWin((w, width, height) => { if (w) { w.maxSize = [width, height]; setBounds(w, {}); } }),
  browserWindowSetFullScreenable: onWin((w, b) => { if (w) w.fullscreenable = !!b; }),
  browserWindowSetMaximizable: onWin((w, b) => { if (w) w.maximizable = !!b; }),
  browserWindowSetClosable: onWin((w, b) => { if (w) w.closable = !!b; }),
  browserWindowFlashFrame: onWin((w, b) => { if (w) w.flashFrame = !!b; }),
  browserWindowSetParentWindow: onWin((w, p) => { if (w) w.parent = p?.id ?? null; }),
  browserWindowGetParentWindow: onWin((w) => {
    if (w && w.parent != null && S.windows.has(w.parent)) return emit('browserWindow-getParentWindow-completed', w.parent);
    log(`ERROR getParentWindow: window ${w?.id} has no parent; no reply (as Electron.NET's host, which throws)`);
  }),
  browserWindowGetChildWindows: onWin((w) => emit('browserWindow-getChildWindows-completed',
    w ? [...S.windows.values()].filter((c) => c.parent === w.id).map((c) => c.id) : [])),
  browserWindowLoadURL: onWin((w, url) => w && loadPage(w, url)),
  browserWindowReload: onWin((w) => w && loadPage(w, w.url)),
  browserWindowClose: onWin((w) => w && closeWindow(w, false)),
  browserWindowDestroy: onWin((w) => w && closeWindow(w, true)),
  'screen-getPrimaryDisplay': () => emit('screen-getPrimaryDisplayCompleted', {
    id: 1, bounds: DISPLAY, workArea: WORK_AREA, size: { width: DISPLAY.width, height: DISPLAY.height },
    workAreaSize: { width: WORK_AREA.width, height: WORK_AREA.height }, scaleFactor: 1, rotation: 0, touchSupport: 'unknown' }),
  showOpenDialog: (...a) => {
    const guid = a.at(-1), answer = S.dialogQueue.length ? S.dialogQueue.shift() : [];
    S.dialogs.push({ windowId: a[0]?.id, options: a[1], answer });
    emit(`showOpenDialogComplete${guid}`, answer);
  },
  showErrorBox: (title, content) => log(`ERROR BOX ${title}: ${content}`),
  'shell-openExternal': (url) => { S.externals.push(url); log(`openExternal recorded (not opened): ${url}`); emit('shell-openExternalCompleted', ''); },
  'webContents-session-clearCache': (id, guid) => emit(`webContents-session-clearCache-completed${guid}`),
  registerIpcMainChannel: (ch) => {
    S.channels.set(ch, (S.channels.get(ch) || 0) + 1);
    if (S.channels.get(ch) > 1) log(`WARN channel ${ch} registered ${S.channels.get(ch)} times: each message is delivered that often`);
  },
  removeAllListenersIpcMainChannel: (ch) => { S.channels.delete(ch); },
  sendToIpcRenderer: (w, ch, ...args) => {
    const m = { seq: ++S.seq, windowId: w?.id ?? null, channel: ch, args, delivered: S.windows.has(w?.id), at: new Date().toISOString() };
    S.sent.push(m);
    out(`SENT #${m.seq} win=${m.windowId} ch=${ch} args=${short(args)}${m.delivered ? '' : ' (dropped: no such open window)'}`);
  },
  'create-tray': (image, ...rest) => {
    const items = Array.isArray(rest[0]) ? rest[0] : rest;
    S.tray = { image, tooltip: S.tray?.tooltip ?? '', clickId: S.tray?.clickId ?? null,
      menu: items.map((i) => ({ label: i.label ?? '', id: i.id ?? null, type: i.type })) };
    if (typeof image === 'string' && !fs.existsSync(image)) log(`WARN tray image not found: ${image}`);
  },
  'tray-setToolTip': (t) => { if (S.tray) S.tray.tooltip = t; },
  'tray-destroy': () => { S.tray = null; },
  'register-tray-click': (h) => { if (S.tray) S.tray.clickId = h; else log('register-tray-click without a tray: ignored'); },
};

function dispatch(name, args) {
  log(`<< ${name} ${name === 'basic_login_account' ? '["***"]' : short(args)}`);
  if (HOOKS[name]) {
    S.hooks.push({ name, args: name === 'basic_login_account' ? ['***'] : args.slice(0, -1) });
    HOOKS[name](...args);
  } else if (H[name]) {
    H[name](...args);
  } else if (name.startsWith('register-browserWindow-')) {
    const ev = name.slice('register-browserWindow-'.length), w = win(args[0]);
    if (!w) return log(`WARN ${name}: unknown window ${args[0]}`);
    w.events.add(ev);
    if (ev === 'ready-to-show' && w.readyPending) { w.readyPending = false; w.readyFired = true; fire(w, ev); }
  } else if (typeof args.at(-1) === 'string' && /^[0-9a-f]{8}-[0-9a-f]{4}-/i.test(args.at(-1))) {
    S.hooks.push({ name, args: args.slice(0, -1), unknown: true });
    log(`HOSTHOOK? ${name} (not known; no reply)`);
  } else {
    S.unhandled.push(name);
    log(`UNHANDLED ${name} ${short(args)}`);
  }
}

// ---------------------------------------------------------------- control surface (§7.5)
const HELP = `commands:
  windows                          open windows (id, url, http status, text, frames, buttons, state, bounds, parent, events)
  channels                         IPC channels .NET registered, with counts
  ipc <winId> <channel> [payload]  send as the page would (ipcRenderer.send); payload: JSON if it parses, else the text as a string
  sent [n]                         the last n messages .NET sent to windows (default 20)
  tray                             tray state (image, tooltip, menu)
  tray-click [alt,shift,ctrl,meta] click the tray icon
  tray-menu <label|index>          click a tray menu item
  close <winId>                    the user closes a window (children first)
  second-instance [--sw=v ...]     replace/append those switches, then send IPC second_instance_start
  dialog-next <json array>|cancel  queue the answer of the next showOpenDialog (default: cancel)
  quit                             user-initiated app.quit()
  kill                             stop .NET and exit now
  wait-window <urlRegex> [ms]      until an open window whose url (or url after redirects) matches has finished loading
  wait-gone <urlRegex> [ms]        until no open window's url matches
  wait-channel <channel> [ms]      until .NET has registered the channel
  wait-sent <channel> [ms] [seq]   until .NET sends on the channel a message newer than seq
                                   (default: the last ipc/tray/close/second-instance/quit command)
  help
HTTP: POST /cmd (body = one command), GET /state, GET /sent?since=<seq>`;

const DEFAULT_WAIT = 15000;
const needWin = (id) => { const w = win(id); if (!w) throw new Error(`no open window ${id}`); return w; };
const regex = (s) => { if (!s) throw new Error('missing urlRegex'); return new RegExp(s, 'i'); };
const action = () => { S.mark = S.seq; };
const urlMatches = (w, r) => r.test(w.url) || r.test(w.finalUrl || '');

const COMMANDS = {
  help: () => HELP,
  windows: () => [...S.windows.values()].map(winInfo),
  channels: () => Object.fromEntries(S.channels),
  ipc: (rest) => {
    const m = /^(\S+)\s+(\S+)(?:\s+([\s\S]*))?$/.exec(rest);
    if (!m) throw new Error('usage: ipc <winId> <channel> [payload]');
    needWin(m[1]);
    const count = S.channels.get(m[2]) || 0;
    if (!count) throw new Error(`channel ${m[2]} is not registered (Electron would drop the message)`);
    let payload = null;
    if (m[3] !== undefined && m[3].trim() !== '') { try { payload = JSON.parse(m[3]); } catch { payload = m[3].trim(); } }
    action();
    for (let i = 0; i < count; i++) emit(m[2], [null, payload]);
    return { channel: m[2], payload, deliveries: count };
  },
  sent: (rest) => S.sent.slice(-(Number(rest) || 20)),
  tray: () => S.tray,
  'tray-click': (rest) => {
    if (!S.tray?.clickId) throw new Error('no tray click handler registered');
    const mods = rest.toLowerCase().split(/[\s,]+/);
    const keys = Object.fromEntries(['alt', 'shift', 'ctrl', 'meta'].map((k) => [`${k}Key`, mods.includes(k)]));
    action();
    emit(`tray-click-event${S.tray.clickId}`, [keys, { x: 0, y: 0, width: 16, height: 16 }]);
    return keys;
  },
  'tray-menu': (rest) => {
    const menu = S.tray?.menu || [], key = rest.trim();
    const item = /^\d+$/.test(key) ? menu[Number(key)]
      : menu.find((i) => i.label === key) || menu.find((i) => i.label.toLowerCase() === key.toLowerCase());
    if (!item) throw new Error(`no tray menu item ${key}`);
    if (!item.id) throw new Error(`tray menu item ${item.label} has no click handler`);
    action();
    emit('trayMenuItemClicked', item.id);
    return item;
  },
  close: (rest) => { const w = needWin(rest.trim()); action(); closeWindow(w, true); return `closed ${w.id}`; },
  'second-instance': (rest) => {
    const args = rest.split(/\s+/).filter(Boolean);
    parseSwitches(args, S.switches);
    const count = S.channels.get('second_instance_start') || 0;
    action();
    for (let i = 0; i < count; i++) emit('second_instance_start', [null, args]);
    return { switches: switchObject(), deliveries: count };
  },
  'dialog-next': (rest) => {
    const answer = rest.trim() === 'cancel' ? [] : JSON.parse(rest);
    if (!Array.isArray(answer) || answer.some((p) => typeof p !== 'string')) throw new Error('dialog-next takes a JSON array of paths, or cancel');
    S.dialogQueue.push(answer);
    return { queued: S.dialogQueue.length };
  },
  quit: () => { action(); appQuit(); return 'quit requested'; },
  kill: () => { setTimeout(() => stopDotnet({ code: 0, signal: 'SIGKILL' }), 50); return 'killing'; },
  'wait-window': (rest) => {
    const [re, ms] = rest.split(/\s+/), r = regex(re);
    return waitFor(() => { const w = [...S.windows.values()].find((x) => urlMatches(x, r) && x.loadState !== 'loading'); return w && winInfo(w); },
      Number(ms) || DEFAULT_WAIT, `a loaded window matching ${re}`);
  },
  'wait-gone': (rest) => {
    const [re, ms] = rest.split(/\s+/), r = regex(re);
    return waitFor(() => ![...S.windows.values()].some((x) => urlMatches(x, r)) && `no window matches ${re}`, Number(ms) || DEFAULT_WAIT, `no window matching ${re}`);
  },
  'wait-channel': (rest) => {
    const [ch, ms] = rest.split(/\s+/);
    return waitFor(() => S.channels.get(ch) && { channel: ch, count: S.channels.get(ch) }, Number(ms) || DEFAULT_WAIT, `channel ${ch}`);
  },
  'wait-sent': (rest) => {
    const [ch, ms, since] = rest.split(/\s+/), after = since !== undefined ? Number(since) : S.mark;
    return waitFor(() => S.sent.find((m) => m.seq > after && m.channel === ch), Number(ms) || DEFAULT_WAIT, `a message on ${ch} after #${after}`);
  },
};

async function runCommand(line) {
  const m = /^(\S+)\s*([\s\S]*)$/.exec(line.trim());
  if (!m) return '';
  const fn = COMMANDS[m[1]];
  if (!fn) throw new Error(`unknown command ${m[1]} (try help)`);
  const result = fn(m[2]);
  notify();
  return result;
}

function state() {
  return {
    ports: S.ports, switches: switchObject(), dotnet: S.dotnet, connected: !!sock,
    windows: [...S.windows.values()].map(winInfo), channels: Object.fromEntries(S.channels), tray: S.tray,
    quitOnAllClosed: S.quitOnAllClosed, beforeQuitRegistered: S.beforeQuitId != null, relaunch: S.relaunch,
    cookies: Object.fromEntries(S.cookies), dialogQueue: S.dialogQueue, dialogs: S.dialogs, externals: S.externals,
    hooks: S.hooks, unhandled: S.unhandled, lastSeq: S.seq,
  };
}

function controlServer() {
  const srv = http.createServer((req, res) => {
    const reply = (code, body) => {
      res.writeHead(code, { 'Content-Type': typeof body === 'string' ? 'text/plain; charset=utf-8' : 'application/json; charset=utf-8' });
      res.end(typeof body === 'string' ? body : JSON.stringify(body));
    };
    const u = new URL(req.url, 'http://127.0.0.1');
    if (req.method === 'GET' && u.pathname === '/state') return reply(200, state());
    if (req.method === 'GET' && u.pathname === '/sent') return reply(200, S.sent.filter((m) => m.seq > (Number(u.searchParams.get('since')) || 0)));
    if (req.method === 'GET' && u.pathname === '/') return reply(200, HELP + '\n');
    if (req.method !== 'POST' || u.pathname !== '/cmd') return reply(404, { ok: false, error: 'not found' });
    let body = '';
    req.setEncoding('utf8');
    req.on('data', (d) => { body += d; });
    req.on('end', async () => {
      log(`control: ${body.trim()}`);
      try { reply(200, { ok: true, result: (await runCommand(body)) ?? null }); } catch (e) { reply(400, { ok: false, error: e.message }); }
    });
  });
  srv.requestTimeout = 0;
  return srv;
}

function printResult(r) {
  if (Array.isArray(r)) { if (!r.length) out('(none)'); r.forEach((x) => out(typeof x === 'string' ? x : JSON.stringify(x))); } else out(typeof r === 'string' ? r : JSON.stringify(r, null, 1));
}

// ---------------------------------------------------------------- start
function listen(srv, port) {
  return new Promise((resolve, reject) => { srv.once('error', reject); srv.listen(port, '127.0.0.1', () => resolve(srv.address().port)); });
}
async function freePort() {
  const s = net.createServer();
  const port = await listen(s, 0);
  await new Promise((r) => s.close(r));
  return port;
}

async function main() {
  const ioHttp = http.createServer();
  const io = new Server(ioHttp, { allowEIO3: true, serveClient: false, maxHttpBufferSize: 1e8, pingTimeout: 60000 });
  io.on('connection', (s) => {
    log(`.NET connected (Engine.IO v${s.conn.protocol})`);
    sock = s;
    s.onAny((name, ...args) => {
      if (s !== sock) return log(`ignored ${name} from an old connection`);
      try { dispatch(name, args); } catch (e) { log(`ERROR handling ${name}: ${e.stack}`); }
      notify();
    });
    s.on('disconnect', (reason) => { log(`.NET disconnected (${reason})`); if (sock === s) sock = null; });
  });
  const ctl = controlServer();
  servers = [io, ctl];
  S.ports.socket = await listen(ioHttp, opt.socketPort);
  S.ports.control = await listen(ctl, opt.controlPort);
  S.ports.web = opt.webPort || await freePort();
  startDotnet();

  const rl = readline.createInterface({ input: process.stdin, terminal: false });
  rl.on('line', async (line) => {
    if (!line.trim()) return;
    try { printResult(await runCommand(line)); } catch (e) { out(`ERROR: ${e.message}`); }
  });
  for (const sig of ['SIGINT', 'SIGTERM']) process.on(sig, () => { log(`${sig}: stopping .NET`); stopDotnet({ code: 128 + os.constants.signals[sig] }); });
  out(`READY socket=${S.ports.socket} web=${S.ports.web} control=http://127.0.0.1:${S.ports.control}/`);
}

main().catch((e) => { process.stderr.write(`${e.stack}\n`); process.exit(1); });
