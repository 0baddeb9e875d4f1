using EVVIVIO.Master.IDP.Core.SerializationTypes.Table;

namespace EVVIVIO.Master.IDP.Core.SerializationTypes;

/// <summary>
/// The elements recognized on one page, placed at the page's vertical offset in a stacked image.
/// </summary>
public class IdpTemplateMatch
{
    public int Y { get; set; }
    public List<IdpTextElement> TextElements { get; set; } = [];
    public List<IdpTableElement> TableElements { get; set; } = [];
}
