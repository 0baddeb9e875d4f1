/*
 * A form field wrapper with only parameters and an injected file version provider. The label,
 * optional input id, section, required and error flags and child content are read by the markup,
 * and there is no logic here.
 */
using System.ComponentModel.DataAnnotations;
using Master.HtmlHelpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Mvc.ViewFeatures;

namespace Master.Pages.Common.Elements
{
    public partial class FormField
    {
        /// <summary>
        /// EditorRequired only makes the tooling warn when the label is left out. At runtime an
        /// omitted label stays the empty string.
        /// </summary>
        [Parameter]
        [EditorRequired]
        public string Label { get; set; } = "";

        [Parameter]
        public string? InputId { get; set; }

        [Parameter]
        public bool IsSection { get; set; } = false;

        [Parameter]
        public RenderFragment? ChildContent { get; set; }

        [Parameter]
        public bool IsRequired { get; set; } = false;

        [Parameter]
        public bool HasError { get; set; } = false;

        [Inject]
        private IFileVersionProvider FileVersionProvider { get; set; } = null!;


    }
}
