// Project edit: a private project belongs to no access group, so ticking IsPrivate clears and
// locks the access group list; unticking it frees the list again.
function AccessGroupsToggle() {
    const isPrivate = document.getElementById('IsPrivate');
    const accessGroups = document.getElementById('accessGroupsList');
    if (!isPrivate || !accessGroups) {
        return;
    }
    if (isPrivate.checked) {
        accessGroups.value = '';
    }
    accessGroups.disabled = isPrivate.checked;
}

document.addEventListener('DOMContentLoaded', AccessGroupsToggle);
