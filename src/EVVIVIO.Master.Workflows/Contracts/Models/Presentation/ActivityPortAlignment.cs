namespace EVVIVIO.Master.Workflows.Contracts.Models.Presentation;

/// <summary>
/// Where a port sits on its block. BottomCenter is the middle of the bottom edge, the same place as Bottom.
/// </summary>
public enum ActivityPortAlignment
{
    Undefined,
    Top,
    TopRight,
    Right,
    BottomRight,
    Bottom,
    BottomLeft,
    Left,
    TopLeft,
    BottomCenter = Bottom,
}
