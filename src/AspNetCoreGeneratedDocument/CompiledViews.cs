using Microsoft.AspNetCore.Razor.Hosting;

// The compiled views of this folder stand for the .cshtml of the paths they name; MVC finds a
// compiled view through this assembly attribute, as it finds the views Razor compiles itself.
[assembly: RazorCompiledItem(typeof(AspNetCoreGeneratedDocument.Views_WorkDefinitions_Delete), "mvc.1.0.view", "/Views/WorkDefinitions/Delete.cshtml")]
[assembly: RazorCompiledItem(typeof(AspNetCoreGeneratedDocument.Views_IdpProcesses_Details), "mvc.1.0.view", "/Views/IdpProcesses/Details.cshtml")]
[assembly: RazorCompiledItem(typeof(AspNetCoreGeneratedDocument.Views_Agents_Edit), "mvc.1.0.view", "/Views/Agents/Edit.cshtml")]
[assembly: RazorCompiledItem(typeof(AspNetCoreGeneratedDocument.Views_Agents__DiagnosticData), "mvc.1.0.view", "/Views/Agents/_DiagnosticData.cshtml")]
[assembly: RazorCompiledItem(typeof(AspNetCoreGeneratedDocument.Views_Agents__Screenshot), "mvc.1.0.view", "/Views/Agents/_Screenshot.cshtml")]
[assembly: RazorCompiledItem(typeof(AspNetCoreGeneratedDocument.Views_QueueItems__QueueDashboard), "mvc.1.0.view", "/Views/QueueItems/_QueueDashboard.cshtml")]
[assembly: RazorCompiledItem(typeof(AspNetCoreGeneratedDocument.Views_Shared__ImageProcessingOptions), "mvc.1.0.view", "/Views/Shared/_ImageProcessingOptions.cshtml")]
[assembly: RazorCompiledItem(typeof(AspNetCoreGeneratedDocument.Views_WorkDefinitions__Table), "mvc.1.0.view", "/Views/WorkDefinitions/_Table.cshtml")]
[assembly: RazorCompiledItem(typeof(AspNetCoreGeneratedDocument.Views_WorkflowHistories_Index), "mvc.1.0.view", "/Views/WorkflowHistories/Index.cshtml")]
