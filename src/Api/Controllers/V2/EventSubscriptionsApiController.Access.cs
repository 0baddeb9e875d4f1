using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Exceptions;
using EVVIVIO.Master.EventHandling.Abstractions.Models;

namespace Master.Api.Controllers.V2;

public partial class EventSubscriptionsApiController
{
    /// <summary>
    /// The subscription, when the user holds <paramref name="permission"/> in its access group
    /// (a subscription of no group needs the endpoint's permission alone).
    /// </summary>
    /// <exception cref="ArgumentException">the id is negative</exception>
    /// <exception cref="NotAuthorizedException">the user may not <paramref name="operation"/> it</exception>
    private async Task<EventSubscriptionModelEdit> GetSubscriptionWithAccessCheckAsync(long id, PermissionEnum permission, string operation,
        CancellationToken cancellationToken)
    {
        ValidateIdOrThrow(id);
        var subscription = await _eventSubscriptionService.GetByIdAsync(id, cancellationToken);
        if (subscription.AccessGroupId.HasValue && !await _currentUser.CheckAccessGroupAsync(subscription.AccessGroupId, permission))
        {
            throw new NotAuthorizedException($"The user may not {operation} event subscription {id}.");
        }

        return subscription;
    }
}
