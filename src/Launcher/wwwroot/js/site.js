// Connects a page to the launcher over Electron's IPC.
// data-ipc="channel": a click sends ipcRenderer.send(channel, value); the value is data-value,
//   or the value of the field whose id data-input names (a checkbox gives "true"/"false";
//   data-input="a b" sends the fields as one JSON object keyed by id).
// data-ipc-interval="ms": sends the element's channel once now and then every ms.
// data-show="channel ...": shows what arrives on those channels in the element (a message that
//   carries nothing shows the element's data-show-empty text).
const { ipcRenderer } = require('electron');

function fieldValue(id) {
    const field = document.getElementById(id);
    return field.type === 'checkbox' ? String(field.checked) : field.value;
}

function ipcValue(el) {
    if (!el.dataset.input) return el.dataset.value || '';
    const ids = el.dataset.input.split(' ');
    if (ids.length === 1) return fieldValue(ids[0]);
    return JSON.stringify(Object.fromEntries(ids.map(id => [id, fieldValue(id)])));
}

document.addEventListener('click', e => {
    const el = e.target.closest('[data-ipc]');
    if (el) ipcRenderer.send(el.dataset.ipc, ipcValue(el));
});

document.querySelectorAll('[data-ipc-interval]').forEach(el => {
    const send = () => ipcRenderer.send(el.dataset.ipc, ipcValue(el));
    send();
    setInterval(send, Number(el.dataset.ipcInterval));
});

document.querySelectorAll('[data-show]').forEach(el => {
    el.dataset.show.split(' ').forEach(channel => ipcRenderer.on(channel, (event, ...args) => {
        el.textContent = args.length ? args.join(' ') : (el.dataset.showEmpty || '');
    }));
});
