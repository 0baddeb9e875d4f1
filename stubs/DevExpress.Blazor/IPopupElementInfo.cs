// Stand-in for DevExpress Blazor: the context that a popup passes to its templates (the pages use
// none of its members).

namespace DevExpress.Blazor;

public interface IPopupElementInfo
{
}
