// Stand-in for DevExpress Blazor: what a combo box's drop-down button reaches in its combo box.

namespace DevExpress.Blazor;

internal interface IComboBoxOwner
{
    Task ToggleAsync();
}
