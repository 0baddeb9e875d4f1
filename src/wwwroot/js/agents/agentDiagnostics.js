// The agent's diagnostic data and screenshot pages (the partials _DiagnosticData and _Screenshot):
// they ask the connected agent through the agents screen's Request actions and show its answer.
const AgentDiagnostics = {
    async request(url) {
        const response = await fetch(url, { headers: { 'X-Requested-With': 'XMLHttpRequest' } });
        if (!response.ok) {
            throw new Error(`${url}: ${response.status}`);
        }
        return response.text();
    },

    // The agent answers its DiagnosticData as JSON text (none when it did not answer in time).
    diagnosticData(agentId, agentName) {
        $('#DiagnosticAgentId').val(agentId);
        $('#diagnosticInformationHeader').text(agentName);
        const load = async () => {
            const query = new URLSearchParams({ agentId, processCount: $('#ProcessCounter').val(), logCount: $('#LogCounter').val() });
            const text = await this.request(`/Agents/RequestAgentDiagnosticData?${query}`);
            this.fill(text ? JSON.parse(text) : {});
        };
        $('#ProcessCounter, #LogCounter').on('change', load);
        $('#DiagnosticScreenshot').on('click', () => window.location.assign(`/Agents/Screenshot/${agentId}`));
        return load();
    },

    fill(data) {
        $('#AllocatedMemoryPercent').text(data.AllocatedMemoryPercent ?? '');
        this.rows('#TopConsumingProcesses', data.TopConsumingProcesses, p => [p.Name, p.WorkingSetSize]);
        const message = m => [m.RecordNumber, m.TimeGenerated, m.EventType, m.SourceName, m.Message];
        this.rows('#LastMessagesFromSystemEventLog', data.LastMessagesFromSystemEventLog, message);
        this.rows('#LastMessagesFromApplicationEventLog', data.LastMessagesFromApplicationEventLog, message);
    },

    rows(table, items, cells) {
        $(`${table} tbody`).empty().append((items ?? []).map(item =>
            $('<tr>').append(cells(item).map(value => $('<td>').text(value ?? '')))));
    },

    // The agent's screen comes as the image's bytes (JSON base64; empty when it did not answer).
    screenshot(agentId, agentName) {
        $('#DiagnosticAgentId').val(agentId);
        $('#DiagnosticAgentName').val(agentName);
        $('#diagnosticScreenShotHeader').text(agentName);
        const image = $('#ScreenshotPlace');
        const load = async () => {
            const bytes = JSON.parse(await this.request(`/Agents/RequestAgentScreenshot?agentId=${agentId}`));
            image.attr('src', bytes ? `data:image/png;base64,${bytes}` : null);
        };
        const blob = () => image.attr('src') ? fetch(image.attr('src')).then(r => r.blob()) : Promise.reject(new Error('No screenshot'));
        $('#UpdateScreenshot').on('click', load);
        $('#OpenScreenshotInNewTab').on('click', () => blob().then(b => window.open(URL.createObjectURL(b), '_blank')));
        $('#DownloadScreenshot').on('click', () => blob().then(b => {
            const link = document.createElement('a');
            link.href = URL.createObjectURL(b);
            link.download = `${agentName}.png`;
            link.click();
        }));
        return load();
    }
};
