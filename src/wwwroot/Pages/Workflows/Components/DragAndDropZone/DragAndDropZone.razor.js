// The pan and zoom of the diagram, as the CSS transform of its layer: "translate(Xpx, Ypx) scale(Z)".
export function getCurrentCanvasOffset() {
    const layer = document.querySelector('#canvasDragZone .diagram-html-layer, #canvasDragZone .diagram-svg-layer');
    return layer ? layer.style.transform : '';
}

// Where the canvas sits in the window: a drop is placed by the pointer from there, whatever element
// (a block, a port) it lands on.
export function getCanvasOrigin() {
    const canvas = document.querySelector('#canvasDragZone .diagram-canvas');
    const rect = canvas ? canvas.getBoundingClientRect() : { left: 0, top: 0 };
    return [rect.left, rect.top];
}
