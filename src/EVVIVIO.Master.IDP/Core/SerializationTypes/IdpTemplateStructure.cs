using EVVIVIO.Master.IDP.Core.SerializationTypes.Table;

namespace EVVIVIO.Master.IDP.Core.SerializationTypes;

/// <summary>
/// The elements drawn on a template sample, as JSON from the template editor: the anchor texts
/// that a document of the sample's layout contains, and the named fields and tables read from it.
/// </summary>
public class IdpTemplateStructure
{
    /// <summary>
    /// Texts at their place on the sample; a document fits the sample when it contains all of them.
    /// </summary>
    public List<IdpTextElement> Anchors { get; set; } = [];

    /// <summary>
    /// Named areas of the sample; the words of a document inside an area make that field's text.
    /// </summary>
    public List<IdpTextElement> TextElements { get; set; } = [];

    /// <summary>
    /// Table areas of the sample (as the editor sends them to RecognizeTable); the words of a
    /// document inside an area are split into that table's cells.
    /// </summary>
    public List<IdpTablePropsElement> TableElements { get; set; } = [];

    /// <summary>
    /// The recognition language (a LanguageOptions value).
    /// </summary>
    public long? Language { get; set; }
}
