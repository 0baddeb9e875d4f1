// Linked by the Blazor pages. The monitoring donuts are SVG drawn to the size of their box, so they
// follow window resizes without a script; nothing here is called.
