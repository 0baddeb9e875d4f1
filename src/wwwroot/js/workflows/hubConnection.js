// The data event hub (/dataEventHub): a list page subscribes to the events of its sections and
// hands each event to its handlers, through the SignalR client (lib/signalr, loaded by the layout).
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
    onHostStatusUpdate(handler) { return this.on('HostStatusUpdate', 'hosts', handler); }
    onWorkDefinitionStatusUpdate(handler) { return this.on('WorkDefinitionStatusUpdate', 'workdefinitions', handler); }
    onWorkQueuesStatusUpdate(handler) { return this.on('WorkQueuesStatusUpdate', 'workqueues', handler); }
    onProcessHistoryUpdate(handler) { return this.on('ProcessHistoryUpdate', 'processes', handler); }
    onSchedulerUpdate(handler) { return this.on('SchedulerUpdate', 'schedulers', handler); }

    async start() {
        const connection = new signalR.HubConnectionBuilder().withUrl('/dataEventHub').withAutomaticReconnect().build();
        Object.entries(this.handlers).forEach(([target, handlers]) =>
            connection.on(target, (...args) => handlers.forEach(handler => handler(...args))));
        await connection.start();
        await Promise.all([...this.sections].map(section => connection.invoke('Subscribe', section)));
        return this;
    }
}
