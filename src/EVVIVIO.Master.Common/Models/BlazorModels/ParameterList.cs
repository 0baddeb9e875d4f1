namespace EVVIVIO.Master.Common.Models.BlazorModels;

/// <summary>
/// The choices of a monitoring widget's filter box.
/// </summary>
public class ParameterList
{
    public List<ComboBoxItem> Items { get; set; } = [];
}
