namespace Master.Services.WorkflowsUI.DragAndDrop;

/// <summary>
/// Holds the item being dragged until it is dropped.
/// </summary>
public interface IDragAndDropService<THeldItem>
{
    void Drag(THeldItem item);

    THeldItem? Drop();
}
