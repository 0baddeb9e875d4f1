// The agents and hosts lists: their rows link to their pages (ListDefinitions) and offer the live agent
// actions of the screens: an agent's diagnostic data and screenshot pages and its disconnection
// (AgentsController), the start and stop of an agent on its host (HostsController). The lists show
// their page again on the data event hub's status updates.
class AgentActionListDefinitions extends ListDefinitions {
    // An agent's cell tells beside its name whether it is connected (the row's agent.isConnect, isReconnecting).
    columns(definitions) {
        return super.columns(definitions).map(c => c.field !== 'agent' ? c : { ...c, formatter: cell => {
            const agent = cell.getValue() ?? {};
            const state = agent.isReconnecting ? 'Reconnecting' : agent.isConnect ? 'Connected' : 'Disconnected';
            return `${AgentActionListDefinitions.text(agent.name)} <span class="badge ${agent.isConnect ? 'bg-success' : 'bg-secondary'}">${state}</span>`;
        } });
    }

    // The actions wrap within the service column.
    links(row) {
        return `<div class="text-wrap">${this.actionLinks(row)}</div>`;
    }

    actionLinks(row) {
        const pages = super.links(row);
        if (this.listName === 'hosts') {
            return [pages, ...(row.agents ?? []).map(a => `${AgentActionListDefinitions.text(a.name)}: `
                + AgentActionListDefinitions.button('/Hosts/StartAgent', a.id, 'startAgent', 'Start')
                + ' ' + AgentActionListDefinitions.button('/Hosts/StopAgent', a.id, 'stopAgent', 'Stop'))].join('<br>');
        }

        const actions = [
            `<a href="/Agents/DiagnosticData/${encodeURIComponent(row.id)}">${AgentActionListDefinitions.word('diagnosticData', 'Diagnostics')}</a>`,
            `<a href="/Agents/Screenshot/${encodeURIComponent(row.id)}">${AgentActionListDefinitions.word('screenshot', 'Screenshot')}</a>`,
            AgentActionListDefinitions.button('/Agents/Disconnect', row.id, 'disconnect', 'Disconnect')
        ];
        if (row.host) {
            actions.push(AgentActionListDefinitions.button('/Hosts/StartAgent', row.id, 'startAgent', 'Start'),
                AgentActionListDefinitions.button('/Hosts/StopAgent', row.id, 'stopAgent', 'Stop'));
        }
        return [pages, ...actions].join(' ');
    }

    static word(key, fallback) {
        const words = typeof translations !== 'undefined' ? translations : {};
        return AgentActionListDefinitions.text(words[`${key}Link`] ?? fallback);
    }

    static text(value) {
        const span = document.createElement('span');
        span.textContent = value ?? '';
        return span.innerHTML;
    }

    static button(url, agentId, key, fallback) {
        return `<button type="button" class="btn btn-link btn-sm p-0 align-baseline" data-agent-action="${url}" data-agent-id="${agentId}">`
            + `${AgentActionListDefinitions.word(key, fallback)}</button>`;
    }

    // Posts the action with the agent's id (as its form field agentId); a refusal (the host's session
    // limit, an agent without host) shows the screen's message.
    static async post(url, agentId) {
        const body = new URLSearchParams({ agentId });
        const token = document.querySelector('input[name="__RequestVerificationToken"]');
        if (token) {
            body.append(token.name, token.value);
        }
        const response = await fetch(url, { method: 'POST', body, headers: { 'X-Requested-With': 'XMLHttpRequest' } });
        if (!response.ok) {
            alert((await response.text()) || `${response.status}`);
        }
        reloadListPage();
    }

    static followStatusUpdates(listName) {
        const hub = new DataEventsHubHandler();
        (listName === 'hosts' ? hub.onHostStatusUpdate(() => reloadListPage()) : hub.onAgentStatusUpdate(() => reloadListPage())).start();
    }
}

document.addEventListener('click', e => {
    const button = e.target.closest('[data-agent-action]');
    if (button) {
        AgentActionListDefinitions.post(button.dataset.agentAction, button.dataset.agentId);
    }
});
