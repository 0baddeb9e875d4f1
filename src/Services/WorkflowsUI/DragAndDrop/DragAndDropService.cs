namespace Master.Services.WorkflowsUI.DragAndDrop;

/// <summary>
/// Service used for resolving what currently being held during DragAndDrop operation.
/// Additionally it stores the state for process to resume even after page re-render.
/// </summary>
/// <typeparam name="THeldItem">Typeof the data which should be held by this instance.</typeparam>
public class DragAndDropService<THeldItem> : IDragAndDropService<THeldItem>
{
    /// <summary>
    /// Holds at most one item at a time. A second Drag call overwrites the first.
    /// </summary>
    private THeldItem? Item { get; set; }

    public void Drag(THeldItem item)
    {
        Item = item;
    }

    /// <summary>
    /// Accessing item held and simultaneously clearing it up.
    /// </summary>
    public THeldItem? Drop()
    {
        var item = Item;
        // Resetting to default means a second Drop returns default until the next Drag.
        Item = default;

        return item;
    }
}
