// Microsoft.AspNetCore.Components is a global using of the project (for the Razor components' code),
// and it has a RouteAttribute of its own; MVC files mean the MVC one.
global using RouteAttribute = Microsoft.AspNetCore.Mvc.RouteAttribute;
