using Master.HtmlHelpers;
using Microsoft.AspNetCore.Mvc.TagHelpers;
