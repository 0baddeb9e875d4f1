namespace EVVIVIO.Master.Common.Models.EventHandling;

/// <summary>
/// Marks the models of the event subscription create and edit screens.
/// </summary>
public interface IEventSubscriptionViewModel;
