/*
 * Delete-confirmation data for a queue: its Id and name, the subscriptions that depend on it keyed
 * by Id, and an error message.
 */
using System.ComponentModel.DataAnnotations;

namespace Master.Models.InputModels;

public sealed class QueueDeleteModel
{
    public long Id { get; set; }
    [Display(Name = "Name")]
    public string? Name { get; set; }
    public Dictionary<long, string> DependentSubscriptions { get; set; } = new Dictionary<long, string>();
    public string? ErrorMessage { get; set; }
}
