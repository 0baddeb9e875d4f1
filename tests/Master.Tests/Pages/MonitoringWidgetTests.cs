using System.Reflection;
using Master.Pages.MonitoringWidgets;

namespace Master.Tests.Pages;

public class MonitoringWidgetTests
{
    private sealed class Widget : WidgetComponentBase
    {
        public CancellationToken Token => Cts.Token;
    }

    /// <summary>
    /// A widget whose page goes while its statistics still load (sign-in lands on the monitoring page,
    /// the user moves on) reads its token after disposal: it gets a cancelled one, not an exception.
    /// </summary>
    [Fact]
    public void ADisposedWidgetHandsItsLoadsACancelledToken()
    {
        var widget = new Widget();
        var combined = new CombinedInfoWidget();

        widget.Dispose();
        combined.Dispose();

        Assert.True(widget.Token.IsCancellationRequested);
        var source = (CancellationTokenSource)typeof(CombinedInfoWidget).GetField("_cts", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(combined)!;
        Assert.True(source.Token.IsCancellationRequested);
    }
}
