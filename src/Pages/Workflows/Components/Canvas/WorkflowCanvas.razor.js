// The diagram zooms on the mouse wheel; this keeps the page from scrolling at the same time.
export function CreateMouseWheelListener(canvasId) {
    const canvas = document.getElementById(canvasId);
    if (!canvas || canvas.dataset.wheelListener) return;
    canvas.dataset.wheelListener = 'true';
    canvas.addEventListener('wheel', e => e.preventDefault(), { passive: false });
}
