namespace EVVIVIO.Master.IDP.Core.SerializationTypes.Table;

/// <summary>
/// Properties of a table drawn in the template editor, as JSON. No caller reads a member yet.
/// </summary>
public class IdpTablePropsElement
{
}
