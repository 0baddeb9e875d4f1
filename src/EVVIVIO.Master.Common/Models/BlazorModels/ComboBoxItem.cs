namespace EVVIVIO.Master.Common.Models.BlazorModels;

/// <summary>
/// One choice of a combo box: the value and the text shown.
/// </summary>
public class ComboBoxItem
{
    public int Id { get; set; }

    public string Name { get; set; } = string.Empty;
}
