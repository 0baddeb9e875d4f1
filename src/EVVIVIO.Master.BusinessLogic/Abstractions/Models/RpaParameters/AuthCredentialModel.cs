namespace EVVIVIO.Master.BusinessLogic.Abstractions.Models.RpaParameters;

/// <summary>
/// The login and password of a credential parameter; its JSON form is the parameter's stored
/// (encrypted) value.
/// </summary>
public class AuthCredentialModel
{
    public AuthCredentialModel()
    {
    }

    public AuthCredentialModel(string login, string password)
    {
        Login = login;
        Password = password;
    }

    public string? Login { get; set; }

    public string? Password { get; set; }
}
