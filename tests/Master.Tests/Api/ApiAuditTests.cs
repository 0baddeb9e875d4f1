/*
 * Tests the audit and exception filters directly, without a host. It uses a small controller with
 * audited actions, an action context built by hand for user alice, and fakes for the audit service
 * and the feature manager. Audit runs the audit filter with a next delegate that invokes the
 * action by reflection, then returns the record the fake service captured. Throw runs the
 * exception filter with a finalizer stored under the audit filter's key, which captures the result
 * passed to it.
 */
using System.Security.Claims;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.Audit;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Infrastructure.Exceptions;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Workflows.Core.Exceptions;
using Master.Api.Controllers;
using Master.Attributes;
using Master.Attributes.ExceptionHandlers;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Abstractions;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.FeatureManagement;

namespace Master.Tests.Api;

public class ApiAuditTests
{
    public class ThingsController : AbstractAuditableApiController
    {
        /// <summary>
        /// The changed-object template reads the "createdId" local that the action records through
        /// AuditVar. The doubled braces {{ok}} come out as a single {ok}. Trace: 42 gives ObjectId
        /// "42", the lookup gives "thing 42", and the comment becomes "alice made thing 42 #42
        /// {ok}".
        /// </summary>
        [ApiAudit(changedObjectTemplate: "{Locals[\"createdId\"]}", successCommentTemplate: "{UserDisplay} made {ObjectName} #{ObjectId} {{ok}}")]
        public IActionResult Create()
        {
            var createdId = 42;
            AuditVar(createdId);
            return Ok();
        }

        [ApiAudit(action: LoggableAction.Stop)]
        public IActionResult Stop(string id) => Ok();

        /// <summary>
        /// The filter gets the object name from here, so id "42" gives "thing 42".
        /// </summary>
        public override Task<string> GetObjectNameByIdAsync(string id) => Task.FromResult($"thing {id}");
    }

    private static ActionContext Action(string name, string method = "POST")
    {
        // The only claim is the name "alice". A non-empty authentication type ("test") makes the
        // identity authenticated.
        var http = new DefaultHttpContext { User = new ClaimsPrincipal(new ClaimsIdentity([new Claim(ClaimTypes.Name, "alice")], "test")) };
        http.Request.Method = method;
        var descriptor = new ControllerActionDescriptor
        {
            ControllerName = "Things", ActionName = name, MethodInfo = typeof(ThingsController).GetMethod(name)
        };
        return new ActionContext(http, new RouteData(), descriptor);
    }

    private static async Task<AuditRecord> Audit(string name, Dictionary<string, object> args, bool fail = false)
    {
        AuditRecord written = null;
        // If the filter never calls AddAuditRecordAnywayAsync, written stays null and the asserts
        // fail with a NullReferenceException.
        var audit = Fake<IAuditService>.With(new()
        {
            ["AddAuditRecordAnywayAsync"] = a => { written = (AuditRecord)a[0]; return Task.CompletedTask; }
        });
        // Every feature is reported as enabled, so no feature check can stop the record from being
        // written.
        var features = Fake<IFeatureManager>.With(new() { ["IsEnabledAsync"] = _ => Task.FromResult(true) });
        var action = Action(name);
        var controller = new ThingsController { ControllerContext = new ControllerContext(action) };
        var executing = new ActionExecutingContext(action, [], args, controller);
        await new ApiAuditFilterAttribute(audit, features).OnActionExecutionAsync(executing, () =>
        {
            // The argument values are passed in dictionary order, so they must match the parameter
            // order. When fail is set, the action's own result is replaced by a 404 ObjectResult
            // with the value "no".
            var result = typeof(ThingsController).GetMethod(name).Invoke(controller, args.Values.ToArray());
            return Task.FromResult(new ActionExecutedContext(action, [], controller)
            {
                Result = fail ? new ObjectResult("no") { StatusCode = 404 } : (IActionResult)result
            });
        });
        return written;
    }

    [Fact]
    public async Task TemplatesOfTheActionFillTheRecordFromItsLocals()
    {
        var record = await Audit(nameof(ThingsController.Create), []);

        Assert.Equal(LoggableAction.Create, record.Action);
        Assert.Equal("42", record.ObjectId);
        Assert.Equal("thing 42", record.ObjectName);
        Assert.Equal("alice made thing 42 #42 {ok}", record.Comment);
    }

    [Fact]
    public async Task WithoutTemplatesTheDeclaredActionAndTheErrorResultAreRecorded()
    {
        var record = await Audit(nameof(ThingsController.Stop), new() { ["id"] = "5" }, fail: true);

        Assert.Equal(LoggableAction.Stop, record.Action);
        Assert.Equal("Things", record.Section);
        // The expected comment has the form "Error performing Stop on <object>: no.". The object
        // part is not checked.
        Assert.StartsWith("Error performing Stop on ", record.Comment);
        Assert.EndsWith(": no.", record.Comment);
    }

    private static async Task<(ExceptionContext Context, ApiExceptionHandlerResult Audited)> Throw(Exception exception)
    {
        ApiExceptionHandlerResult audited = null;
        var context = new ExceptionContext(Action("Stop"), []) { Exception = exception };
        // The exception filter looks up the finalizer under this key and hands it the handler
        // result, which the test keeps for its asserts.
        context.HttpContext.Items[ApiAuditFilterAttribute.AuditFinalyzerKey] =
            new Func<ExceptionContext, ApiExceptionHandlerResult, Task>((_, r) => { audited = r; return Task.CompletedTask; });
        await new ApiExceptionFilterAttribute<ThingsController>(NullLogger<ThingsController>.Instance).OnExceptionAsync(context);
        return (context, audited);
    }

    [Theory]
    [InlineData("missing", 404)]
    [InlineData("argument", 400)]
    [InlineData("workflow", 400)]
    [InlineData("other", 500)]
    public async Task ExceptionsBecomeTheirStatusAndReachTheAudit(string kind, int status)
    {
        // Expected mapping: not-found gives 404, argument and workflow-start errors give 400, and
        // anything else gives 500.
        var (context, audited) = await Throw(kind switch
        {
            "missing" => new ItemNotFoundException("boom"),
            "argument" => new ArgumentException("boom"),
            "workflow" => new WorkflowStartingException("boom"),
            _ => new NotSupportedException("boom")
        });

        Assert.Equal(status, context.HttpContext.Response.StatusCode);
        Assert.Equal(status, audited.StatusCode);
        // A 500 response hides the exception message behind a generic controller.action message.
        // The 404 and 400 responses return the message itself.
        Assert.Equal(status == 500 ? "Things.Stop: An unhandled error occurred" : "boom", ((ObjectResult)context.Result).Value);
    }
}
