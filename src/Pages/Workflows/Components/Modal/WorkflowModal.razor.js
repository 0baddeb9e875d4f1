// Bootstrap popovers and tooltips of the activity dialog; called again after each render.
const popoverSelector = '[data-bs-toggle="popover"]';
const tooltipSelector = '[data-bs-toggle="tooltip"]';

export function popoverInit() {
    document.querySelectorAll(popoverSelector).forEach(el => bootstrap.Popover.getOrCreateInstance(el));
}

export function tooltipsInit() {
    document.querySelectorAll(tooltipSelector).forEach(el => bootstrap.Tooltip.getOrCreateInstance(el));
}

export function popoverDispose() {
    document.querySelectorAll(popoverSelector).forEach(el => bootstrap.Popover.getInstance(el)?.dispose());
}
