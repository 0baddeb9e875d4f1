/*
 * Paged parameter list request filtered by the parameter list filter type.
 */
using Master.Models.Common;
using EVVIVIO.Master.Common.Filters.Models.Filters;

namespace Master.Models.Data.Request;

public sealed class DataListRequest : ListRequestBase<RpaParameterListFilter>;
