// The data event hub (/dataEventHub): a list page subscribes to the events of its sections and
// hands each event to its handlers. A plain SignalR client: the JSON protocol over a WebSocket.
class DataEventsHubHandler {
    constructor() {
        this.handlers = {};
        this.sections = new Set();
    }

    on(target, section, handler) {
        (this.handlers[target] ??= []).push(handler);
        this.sections.add(section);
        return this;
    }

    onAgentStatusUpdate(handler) { return this.on('AgentStatusUpdate', 'agents', handler); }
    onAgentActionUpdate(handler) { return this.on('AgentActionUpdate', 'agents', handler); }
    onWorkDefinitionStatusUpdate(handler) { return this.on('WorkDefinitionStatusUpdate', 'workdefinitions', handler); }
    onWorkQueuesStatusUpdate(handler) { return this.on('WorkQueuesStatusUpdate', 'workqueues', handler); }
    onProcessHistoryUpdate(handler) { return this.on('ProcessHistoryUpdate', 'processes', handler); }
    onSchedulerUpdate(handler) { return this.on('SchedulerUpdate', 'schedulers', handler); }

    async start() {
        const negotiation = await fetch('/dataEventHub/negotiate?negotiateVersion=1', { method: 'POST' }).then(r => r.json());
        const url = new URL(`/dataEventHub?id=${encodeURIComponent(negotiation.connectionToken)}`, window.location.href);
        url.protocol = url.protocol === 'https:' ? 'wss:' : 'ws:';
        const socket = new WebSocket(url);
        const send = message => socket.send(`${JSON.stringify(message)}\u001e`);
        let handshaken = false;
        socket.onopen = () => send({ protocol: 'json', version: 1 });
        socket.onmessage = e => e.data.split('\u001e').filter(text => text).forEach(text => {
            const message = JSON.parse(text);
            if (!handshaken) {
                handshaken = true;
                this.sections.forEach(section => send({ type: 1, target: 'Subscribe', arguments: [section] }));
            } else if (message.type === 1) {
                (this.handlers[message.target] ?? []).forEach(handler => handler(...message.arguments));
            }
        });
        // The server drops a client it has not heard from for 30 seconds.
        const ping = setInterval(() => socket.readyState === WebSocket.OPEN ? send({ type: 6 }) : clearInterval(ping), 15000);
        return this;
    }
}
