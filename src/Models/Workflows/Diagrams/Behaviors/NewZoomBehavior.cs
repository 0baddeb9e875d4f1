/*
 * Zooms the diagram with Ctrl plus the mouse wheel while keeping the content point under the
 * cursor in place. The constructor forces inverse zoom and subscribes to the diagram's wheel
 * event, and Dispose removes the same handler.
 */
using Blazor.Diagrams.Core;
using Blazor.Diagrams.Core.Behaviors;
using Blazor.Diagrams.Core.Events;
using System;

namespace Master.Models.Workflows.Diagrams.Behaviors;

public class NewZoomBehavior : Behavior
{
    public NewZoomBehavior(Diagram diagram)
        : base(diagram)
    {
        // With Inverse on, a negative DeltaY (wheel rolled away from the user) becomes a positive
        // direction below and zooms in.
        base.Diagram.Options.Zoom.Inverse = true;
        base.Diagram.Wheel += new Action<WheelEventArgs>(this.Diagram_Wheel);
    }

    private void Diagram_Wheel(WheelEventArgs e)
    {
        if (!e.CtrlKey || base.Diagram.Container == null || e.DeltaY == 0.0 || !base.Diagram.Options.Zoom.Enabled)
            return;
        double scaleFactor = base.Diagram.Options.Zoom.ScaleFactor;
        double zoom = base.Diagram.Zoom;
        double direction = base.Diagram.Options.Zoom.Inverse ? e.DeltaY * -1.0 : e.DeltaY;
        // Each wheel event moves zoom by exactly one ScaleFactor step, whatever the size of
        // DeltaY.
        double unclampedZoom = direction > 0.0 ? zoom * scaleFactor : zoom / scaleFactor;
        double newZoom = Math.Clamp(unclampedZoom, base.Diagram.Options.Zoom.Minimum, base.Diagram.Options.Zoom.Maximum);
        // Stops when clamping leaves zoom unchanged, for example when already at Minimum or
        // Maximum.
        if (newZoom < 0.0 || newZoom == base.Diagram.Zoom)
            return;
        double width = base.Diagram.Container.Width;
        double height = base.Diagram.Container.Height;
        double deltaWidth = width * newZoom - width * zoom;
        double deltaHeight = height * newZoom - height * zoom;
        double clientX = e.ClientX - base.Diagram.Container.Left;
        double clientY = e.ClientY - base.Diagram.Container.Top;
        double offsetPctX = (clientX - base.Diagram.Pan.X) / zoom / width;
        double offsetPctY = (clientY - base.Diagram.Pan.Y) / zoom / height;
        // Example: width 1000, zoom 1, newZoom 2, cursor clientX 300, Pan.X 100 gives offsetPctX
        // 0.2 and newPanX -100; the content point 200 then lands at -100 + 200 × 2 = 300 again.
        double newPanX = base.Diagram.Pan.X - deltaWidth * offsetPctX;
        double newPanY = base.Diagram.Pan.Y - deltaHeight * offsetPctY;
        // Pan and zoom are applied in one batch so the diagram updates once with both values.
        base.Diagram.Batch(() =>
        {
            base.Diagram.SetPan(newPanX, newPanY);
            base.Diagram.SetZoom(newZoom);
        });
    }

    public override void Dispose() => base.Diagram.Wheel -= new Action<WheelEventArgs>(this.Diagram_Wheel);
}
