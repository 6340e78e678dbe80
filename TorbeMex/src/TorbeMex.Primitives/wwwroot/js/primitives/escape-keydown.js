// One Escape listener for every open layer: only the most recently registered instance is told,
// so the topmost dialog or drawer closes first.
const instances = new Map();

function onKeyDown(e) {
    if (e.key !== 'Escape' || instances.size === 0) return;
    [...instances.values()].pop().invokeMethodAsync('JsOnEscapeKey');
}

export function initialize(dotNetRef, instanceId) {
    instances.delete(instanceId);
    instances.set(instanceId, dotNetRef);
    if (instances.size === 1) document.addEventListener('keydown', onKeyDown);
}

export function dispose(instanceId) {
    if (instances.delete(instanceId) && instances.size === 0) document.removeEventListener('keydown', onKeyDown);
}
