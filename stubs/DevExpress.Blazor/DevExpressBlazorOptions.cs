// Stand-in for DevExpress Blazor: the options that AddDevExpressBlazor takes.

namespace DevExpress.Blazor;

public class DevExpressBlazorOptions
{
    public BootstrapVersion BootstrapVersion { get; set; }

    public SizeMode SizeMode { get; set; }
}
