// Switches a scheduler on or off from its list row: Schedulers/ChangeStatus stores the status and
// schedules or removes its job; the list's page is then shown again with the next run.
const SchedulerService = {
    activeSwitch(cell) {
        const input = document.createElement('input');
        input.type = 'checkbox';
        input.className = 'form-check-input';
        input.checked = cell.getValue() === true;
        input.disabled = typeof isDisabled !== 'undefined' && isDisabled;
        input.addEventListener('click', e => e.stopPropagation());
        input.addEventListener('change', () => SchedulerService.changeStatus(cell.getRow().getData().id, input.checked)
            .then(() => reloadListPage())
            .catch(() => {
                input.checked = !input.checked;
                alert(typeof translations !== 'undefined' ? translations.accessErrorMessage : 'Error');
            }));
        return input;
    },

    changeStatus(id, isActive) {
        const body = new URLSearchParams({ id, isActive });
        const token = document.querySelector('input[name="__RequestVerificationToken"]');
        if (token) {
            body.append(token.name, token.value);
        }
        return fetch('/Schedulers/ChangeStatus', { method: 'POST', body }).then(response => {
            if (!response.ok) {
                throw new Error(`ChangeStatus: ${response.status}`);
            }
            // The answer is empty (204) when no scheduler has a next run left.
            return response.status === 204 ? null : response.json();
        });
    }
};
