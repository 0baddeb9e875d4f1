using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;

namespace Master.Tests.Pages;

public class PageRoutesTests
{
    /// <summary>
    /// The pages whose routes are declared in C# are found by the Razor components' endpoints
    /// (the project's global alias makes a bare [Route] the MVC one, which they ignore).
    /// </summary>
    [Fact]
    public void DesignerNavigatorAndErrorPagesAreRoutedAsComponents()
    {
        var builder = WebApplication.CreateSlimBuilder();
        builder.Services.AddRazorComponents().AddInteractiveServerComponents();
        var app = builder.Build();
        app.MapRazorComponents<Master.Pages.App>();

        var routes = ((IEndpointRouteBuilder)app).DataSources.SelectMany(d => d.Endpoints)
            .OfType<RouteEndpoint>().Select(e => e.RoutePattern.RawText).ToList();

        Assert.Contains("/WorkflowSchemas/Edit/{WorkflowSchemaId:long?}", routes);
        Assert.Contains("/Navigator", routes);
        Assert.Contains("/Error/404", routes);
        Assert.Contains("/QueueItems/Edit/{queueItemId:int}", routes);
    }
}
