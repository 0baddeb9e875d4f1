/*
 * Per-request middleware that, for page requests other than API or hub calls, builds a
 * RequestSettings object from path-based defaults and browser cookies. It stores that object on
 * the HttpContext before the rest of the pipeline runs. Sorting, paging and filter cookies apply
 * only when the CurrentPage cookie names the requested path, so saved list state follows the page
 * it was saved on. The client time-zone offset and the menu collapse state come from their own
 * cookies on every page request. API and hub requests pass through with nothing stored.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.AspNetCore.Http;
using EVVIVIO.Master.BusinessLogic.Services.Extensions;
using EVVIVIO.Master.Common.Filters;
using EVVIVIO.Master.Common.Extensions;
using EVVIVIO.Master.Common.JsonConverters;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;

namespace Master.Filters
{
    public class PageCookiesProcessorMiddleware
    {
        private readonly RequestDelegate _next;

        public PageCookiesProcessorMiddleware(RequestDelegate next)
        {
            _next = next;
        }

        public async Task InvokeAsync(HttpContext context)
        {
            if (!context.IsApiOrHubContext())
            {
                var cookies = context.Request.Cookies;
                // Lowercased so that the comparison with the lowercased CurrentPage cookie ignores
                // case.
                var requestPath = context.Request.Path.Value.ToLower();

                var requestSettings = new RequestSettings();
                SetDefaultRequestSettingsByPath(requestPath, requestSettings);

                var currentPage = string.Empty;
                if (cookies.TryGetValue("CurrentPage", out string cookieCurrentPage))
                {
                    currentPage = cookieCurrentPage.ToLower();
                }
                // Example: on /Audit with CurrentPage=/audit, the cookie sort and page replace the
                // ActionTime descending default; with CurrentPage=/users the defaults stay and the
                // page is 1.
                if (!string.IsNullOrEmpty(currentPage)
                    && requestPath == currentPage)
                {
                    requestSettings = GetCookieParameters(requestSettings, cookies);
                }

                // A cookie that is present but not an integer leaves the offset at the
                // RequestSettings default; only a missing cookie uses the server zone.
                if (cookies.TryGetValue("ClientTimeZoneOffset", out string timeZoneOffsetStr))
                {
                    if(int.TryParse(timeZoneOffsetStr, out int timeZoneOffset))
                    {
                        requestSettings.ClientTimeZoneOffset = timeZoneOffset;
                    }
                }
                else
                {
                    // Only whole hours of the server's current UTC offset are kept: a +05:30 zone
                    // gives 5.
                    requestSettings.ClientTimeZoneOffset = TimeZoneInfo.Local.GetUtcOffset(DateTime.Now).Hours;
                }
                if (cookies.TryGetValue("navCollapsed", out string strCollapsed)
                    && bool.TryParse(strCollapsed, out var boolCollapsed))
                {
                    requestSettings.IsMenuCollapsed = boolCollapsed;
                }

                context.SetRequestSettings(requestSettings);
            }
            // Called for every request, whether or not settings were stored.
            await _next(context).ConfigureAwait(true);
        }

        /// <summary>
        /// The two known list pages sort newest first by their time column; all other paths get no
        /// sort column and ascending order, and every path starts at page 1.
        /// </summary>
        private void SetDefaultRequestSettingsByPath(string path, RequestSettings requestSettings)
        {
            switch (path)
            {
                case "/licenseutilization":
                    requestSettings.SortColumnName = nameof(LicenseUtilization.UtilizeStartTime);
                    requestSettings.SortType = SortType.Descending;
                    break;
                case "/audit":
                    requestSettings.SortColumnName = nameof(AuditLogLine.ActionTime);
                    requestSettings.SortType = SortType.Descending;
                    break;
                default:
                    requestSettings.SortColumnName = string.Empty;
                    requestSettings.SortType = SortType.Ascending;
                    break;
            }
            requestSettings.PageNumber = 1;
        }

        private RequestSettings GetCookieParameters(RequestSettings requestSettings, IRequestCookieCollection cookies)
        {
            // Enum values may arrive as names, numbers may arrive as strings, and filter items go
            // through the custom FilterSetItem converter.
            var JsonSerializerOptions = new JsonSerializerOptions()
            {
                DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
            };
            JsonSerializerOptions.Converters.Add(new JsonStringEnumConverter());
            JsonSerializerOptions.Converters.Add(new StringToNumberConverter());
            JsonSerializerOptions.Converters.Add(new FilterSetItemConverter());

            if (cookies.TryGetValue("FilterSet", out string filterSetStr))
            {
                // Malformed JSON in the FilterSet cookie is ignored and the default filter is kept.
                try
                {
                    requestSettings.FilterSet = JsonSerializer.Deserialize<FilterSet>(filterSetStr, JsonSerializerOptions);
                }
                catch (JsonException)
                {
                }
            }
            if (cookies.TryGetValue("SortColumnName", out string sortColumnNameStr))
            {
                requestSettings.SortColumnName = sortColumnNameStr;
            }
            // A missing cookie gives null, which fails the parse and keeps the default; both names
            // such as Descending and numeric strings parse.
            if (Enum.TryParse(cookies["SortType"], out SortType sortType))
            {
                requestSettings.SortType = sortType;
            }
            // A missing or non-numeric PageNumber keeps page 1; any integer, including zero or a
            // negative one, is stored as is.
            if (int.TryParse(cookies["PageNumber"], out int pageNumber))
            {
                requestSettings.PageNumber = pageNumber;
            }
            // Returns the same instance it was given, now updated.
            return requestSettings;
        }
    }
}
