// Linked by the Blazor pages. The licence alert above each page is a Blazor component that shows
// and closes itself on the server; nothing here is called.
