namespace EVVIVIO.Master.BusinessLogic.Exceptions;

/// <summary>
/// A stored secret could not be decrypted with the current key.
/// </summary>
public class DecryptionException : Exception
{
    public DecryptionException()
    {
    }

    public DecryptionException(string message) : base(message)
    {
    }
}
