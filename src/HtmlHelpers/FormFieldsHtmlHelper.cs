using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.ViewFeatures;

namespace Master.HtmlHelpers;

/// <summary>
/// Renders any view model for the shared Create/Edit/Delete/Details views: an input per simple
/// property, one level into nested models, and a select where the model or ViewData carries the
/// choices (X, SelectedX, XId, XIds matched by a sibling XList, XsList, XSelectList or ViewData["X..."]).
/// </summary>
public static class FormFieldsHtmlHelper
{
    private enum Mode { Edit, Display, Hidden }

    /// <summary>The fields of the model, or of its nested model <paramref name="property"/> alone; nested models are walked unless told not to.</summary>
    public static IHtmlContent FormFields(this IHtmlHelper html, string? property = null, bool nested = true) =>
        Render(html, Mode.Edit, property, nested);

    public static IHtmlContent DisplayFields(this IHtmlHelper html) => Render(html, Mode.Display);

    public static IHtmlContent HiddenFields(this IHtmlHelper html) => Render(html, Mode.Hidden);

    private static IHtmlContent Render(IHtmlHelper html, Mode mode, string? property = null, bool nested = true)
    {
        var content = new HtmlContentBuilder();
        if (html.ViewData.Model == null) return content;
        var explorer = html.ViewData.ModelExplorer;
        var sources = new Dictionary<string, IEnumerable<SelectListItem>>(StringComparer.OrdinalIgnoreCase);
        foreach (var (key, value) in html.ViewData)
            if (value is IEnumerable<SelectListItem> items) sources[Key(key)] = items;
        foreach (var p in explorer.Properties)
            if (p.Model is IEnumerable<SelectListItem> items) sources[Key(p.Metadata.PropertyName!)] = items;
        // The users a model may take (AssignableUsers) are the choices of its user lists (Users, UserGroupAdmins).
        if (explorer.Properties.FirstOrDefault(p => p.Metadata.PropertyName == "AssignableUsers")?.Model is IEnumerable<SelectListItem> users)
            foreach (var p in explorer.Properties.Where(p => p.Metadata.ModelType == typeof(List<Guid>)))
                sources.TryAdd(Key(p.Metadata.PropertyName!), users);
        if (property != null)
            Walk(html, explorer.GetExplorerForProperty(property), property + ".", sources, mode, content, false);
        else
            Walk(html, explorer, "", sources, mode, content, nested);
        return content;
    }

    private static void Walk(IHtmlHelper html, ModelExplorer explorer, string prefix,
        Dictionary<string, IEnumerable<SelectListItem>> sources, Mode mode, HtmlContentBuilder content, bool nested)
    {
        foreach (var p in explorer.Properties)
        {
            var m = p.Metadata;
            var name = prefix + m.PropertyName;
            var type = m.UnderlyingOrModelType;
            // A nested model's field that the outer model also carries is posted by the outer one;
            // the nested model's own Id, and a field named like an outer nested model, are its own.
            if (prefix.Length > 0 && nested && m.PropertyName != "Id" && html.ViewData.ModelMetadata.Properties[m.PropertyName!] is { IsComplexType: false }) continue;
            if (typeof(IEnumerable<SelectListItem>).IsAssignableFrom(m.ModelType)) continue;
            sources.TryGetValue(Key(m.PropertyName!), out var choices);
            var isFile = typeof(IFormFile).IsAssignableFrom(type) || typeof(IEnumerable<IFormFile>).IsAssignableFrom(type);
            if (isFile)
            {
                if (mode == Mode.Edit)
                    content.AppendHtml(Row(html, name, new HtmlString($"<input type=\"file\" class=\"form-control\" name=\"{name}\" id=\"{html.GenerateIdFromName(name)}\"{(m.IsEnumerableType ? " multiple" : "")} />")));
                continue;
            }
            if (m.IsComplexType && !m.IsEnumerableType)
            {
                if (prefix.Length == 0 && nested && type.Namespace?.Contains("Master") == true)
                    Walk(html, p, name + ".", sources, mode, content, true);
                continue;
            }
            if (m.IsEnumerableType && type != typeof(string) && choices == null)
            {
                // A list of strings the form was built with (a package's versions) travels back, one input an item.
                if (mode == Mode.Hidden && p.Model is IEnumerable<string> values)
                    foreach (var value in values) content.AppendHtml($"<input type=\"hidden\" name=\"{name}\" value=\"{html.Encode(value)}\" />");
                continue;
            }
            if (m.IsReadOnly && mode != Mode.Display) continue;
            // Nothing to pick (a list the user may not use, a feature that is off, an enum without members): no field.
            if ((choices != null && !choices.Any() || type.IsEnum && Enum.GetValues(type).Length == 0) && mode == Mode.Edit) continue;
            if (name.EndsWith("AccessGroupId") && html.ViewData["CanSetAccessGroups"] is false) continue;
            // An id with no choices to pick from (the item's own or its parent's) travels hidden.
            var fixedId = m.PropertyName == "Id" || choices == null && m.PropertyName!.EndsWith("Id") && (type == typeof(int) || type == typeof(long));
            if (mode == Mode.Hidden || (mode == Mode.Edit && (fixedId || m.HideSurroundingHtml)))
            {
                if ((!m.IsEnumerableType || type == typeof(string)) && !(mode == Mode.Hidden && Secret(name)))
                    content.AppendHtml(html.Hidden(name));
                continue;
            }
            if (mode == Mode.Display)
            {
                // A delete model's ErrorMessage is the refusal that the Delete view shows as its alert.
                if (m.PropertyName is "Id" or "ErrorMessage" || Secret(name)) continue;
                var text = choices == null ? Convert.ToString(p.Model)
                    : string.Join(", ", choices.Where(c => Values(p.Model).Contains(c.Value)).Select(c => c.Text));
                if (string.IsNullOrEmpty(text)) continue;
                content.AppendHtml(new HtmlString($"<dt class=\"col-sm-3\">{html.Encode(m.GetDisplayName())}</dt><dd class=\"col-sm-9\">{html.Encode(text)}</dd>"));
                continue;
            }
            content.AppendHtml(Row(html, name, Input(html, m, name, type, choices)));
        }
    }

    private static IHtmlContent Input(IHtmlHelper html, ModelMetadata m, string name, Type type, IEnumerable<SelectListItem>? choices)
    {
        var attrs = new Dictionary<string, object> { ["class"] = "form-control" };
        if (choices != null)
            return m.IsEnumerableType && type != typeof(string) ? html.ListBox(name, choices, attrs) : html.DropDownList(name, choices, "", attrs);
        if (type.IsEnum)
            return html.DropDownList(name, html.GetEnumSelectList(type), m.IsNullableValueType ? "" : null, attrs);
        if (type == typeof(bool))
            return m.IsNullableValueType
                ? html.DropDownList(name, new[] { new SelectListItem("true", "true"), new SelectListItem("false", "false") }, "", attrs)
                : html.CheckBox(name, new { @class = "form-check-input" });
        if (Secret(name))
            return html.Password(name, null, new { @class = "form-control", autocomplete = "new-password" });
        if (m.DataTypeName == "MultilineText" || name.EndsWith("Description") || name.EndsWith("Body"))
            return html.TextArea(name, null, 3, 0, attrs);
        if (type == typeof(DateTime) || type == typeof(DateTimeOffset))
        {
            attrs["type"] = "datetime-local";
            return html.TextBox(name, null, "{0:yyyy-MM-ddTHH:mm}", attrs);
        }
        if (type.IsPrimitive || type == typeof(decimal))
        {
            attrs["type"] = "number";
            if (type == typeof(double) || type == typeof(float) || type == typeof(decimal)) attrs["step"] = "any";
        }
        return html.TextBox(name, null, attrs);
    }

    private static IHtmlContent Row(IHtmlHelper html, string name, IHtmlContent input)
    {
        var row = new HtmlContentBuilder();
        row.AppendHtml("<div class=\"row form-group mb-2\"><div class=\"col-md-3\">");
        row.AppendHtml(html.Label(name, null, new { @class = "control-label" }));
        row.AppendHtml("</div><div class=\"col-md-6\">");
        row.AppendHtml(input);
        row.AppendHtml(html.ValidationMessage(name, null, new { @class = "text-danger" }));
        return row.AppendHtml("</div></div>");
    }

    private static bool Secret(string name) => name.Contains("Password") || name.Contains("Secret");

    private static HashSet<string?> Values(object? model) =>
        model is System.Collections.IEnumerable list and not string
            ? list.Cast<object>().Select(Convert.ToString).ToHashSet()
            : [Convert.ToString(model)];

    /// <summary>AccessGroupId, AccessGroupsList, SelectedAgentGroupIds and AgentGroupsSelectList share the key of their stem.</summary>
    private static string Key(string name)
    {
        foreach (var prefix in new[] { "Selected", "Used", "Available" })
            if (name.StartsWith(prefix)) name = name[prefix.Length..];
        foreach (var suffix in new[] { "SelectList", "List", "Ids", "Id" })
            if (name.EndsWith(suffix) && name.Length > suffix.Length) { name = name[..^suffix.Length]; break; }
        return name.EndsWith('s') ? name[..^1] : name;
    }
}
