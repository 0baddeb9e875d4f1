/*
 * Holds no rendering logic: Execute is empty, and the class carries only an injected property.
 */
#pragma warning disable 1591
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Mvc.ViewFeatures;

namespace Master.Pages
{
    public class _Imports
    {
        protected void Execute()
        {
        }

        [Inject]
        private IFileVersionProvider FileVersionProvider { get; set; }
    }
}
#pragma warning restore 1591
