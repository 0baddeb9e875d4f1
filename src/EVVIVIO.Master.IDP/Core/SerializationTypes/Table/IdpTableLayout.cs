namespace EVVIVIO.Master.IDP.Core.SerializationTypes.Table;

/// <summary>
/// The rows and columns recognized in a table area. No caller reads a member yet.
/// </summary>
public class IdpTableLayout
{
}
