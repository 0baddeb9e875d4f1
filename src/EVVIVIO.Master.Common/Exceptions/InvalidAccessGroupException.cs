namespace EVVIVIO.Master.Common.Exceptions;

/// <summary>
/// The user has no access to the given access group.
/// </summary>
public class InvalidAccessGroupException : Exception
{
    public InvalidAccessGroupException(string userId, long accessGroupId)
        : base($"User {userId} has no access to access group {accessGroupId}")
    {
        UserId = userId;
        AccessGroupId = accessGroupId;
    }

    public string UserId { get; }

    public long AccessGroupId { get; }
}
