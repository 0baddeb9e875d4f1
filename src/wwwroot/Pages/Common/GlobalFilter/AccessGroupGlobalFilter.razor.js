// The access group filter of the navigation bar: a searchable list over the read-only input.
// Choosing a group sets the input and raises change, which the component handles (cookie, reload).
const CookieName = 'GlobalFilterForAccessGroup';

export function Initialize() {
    const container = document.getElementById('globalFilterContainer');
    if (!container || container.dataset.ready) return;
    container.dataset.ready = 'true';

    const input = document.getElementById('globalFilterInput');
    const list = document.getElementById('customSelectOptions');
    const search = document.getElementById('globalFilterSearchInput');
    const clear = document.getElementById('clearFilterButton');
    const badge = document.getElementById('filterBadge');
    const options = () => [...list.querySelectorAll('.option')];

    const chosen = options().find(o => o.dataset.id === readCookie(CookieName));
    if (chosen) {
        input.value = chosen.dataset.value;
        chosen.classList.add('selected');
        clear.hidden = false;
        badge.hidden = false;
    }

    const open = show => {
        list.style.display = show ? 'block' : 'none';
        if (show) {
            search.value = '';
            options().forEach(o => o.hidden = false);
            search.focus();
        }
    };
    const choose = value => {
        open(false);
        input.value = value;
        input.dispatchEvent(new Event('change', { bubbles: true }));
    };

    container.addEventListener('click', e => {
        if (clear.contains(e.target)) choose('');
        else if (!list.contains(e.target)) open(list.style.display === 'none');
    });
    list.addEventListener('click', e => {
        const option = e.target.closest('.option');
        if (option) choose(option.dataset.value);
    });
    search.addEventListener('input', () => {
        const term = search.value.toLowerCase();
        options().forEach(o => o.hidden = !o.dataset.value.toLowerCase().includes(term));
    });
    document.addEventListener('click', e => {
        if (!container.contains(e.target)) open(false);
    });
    container.addEventListener('keydown', e => {
        if (e.key === 'Escape') open(false);
    });
}

export function WriteCookie(name, value) {
    document.cookie = `${name}=${encodeURIComponent(value)}; path=/; max-age=31536000; samesite=lax`;
    return true;
}

function readCookie(name) {
    const pair = document.cookie.split('; ').find(c => c.startsWith(name + '='));
    return pair ? decodeURIComponent(pair.substring(name.length + 1)) : null;
}
