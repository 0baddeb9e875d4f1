// The pan and zoom of the diagram, as the CSS transform of its layer: "translate(Xpx, Ypx) scale(Z)".
export function getCurrentCanvasOffset() {
    const layer = document.querySelector('#canvasDragZone .diagram-html-layer, #canvasDragZone .diagram-svg-layer');
    return layer ? layer.style.transform : '';
}
