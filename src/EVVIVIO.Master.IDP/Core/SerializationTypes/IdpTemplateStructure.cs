namespace EVVIVIO.Master.IDP.Core.SerializationTypes;

/// <summary>
/// The elements drawn on a template sample, as JSON from the template editor.
/// No caller reads a member yet.
/// </summary>
public class IdpTemplateStructure
{
}
