/*
 * Calls the dependency controller's ReadNuspec directly, without a host. The controller gets a
 * DefaultHttpContext whose form holds a single uploaded file. The result's Value is unwrapped as a
 * NuspecModel. Package builds an in-memory zip holding one .nuspec entry. The test expects a
 * .nupkg file name to fill all six fields, and the same bytes under a .zip name to leave Name
 * null.
 */
using System.IO.Compression;
using System.Text;
using EVVIVIO.Master.BusinessLogic.Services;
using Master.Controllers;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Primitives;

namespace Master.Tests.Mvc;

/// <summary>
/// The dependency upload form fills its fields from the .nuspec of the chosen package.
/// </summary>
public class NuspecReadingTests
{
    private static NuspecModel Read(string fileName, byte[] content)
    {
        // Only the logger is a real object; every other constructor argument is null, so
        // ReadNuspec is reached with no services behind it.
        var controller = new DependenciesController(null!, null!, null!, null!, null!, null!, NullLogger<DependenciesController>.Instance, null!, null!, null!);
        var context = new DefaultHttpContext();
        // The file spans the whole stream, from offset 0 to the content length, under the form
        // field name "file".
        var file = new FormFile(new MemoryStream(content), 0, content.Length, "file", fileName);
        context.Request.Form = new FormCollection(new Dictionary<string, StringValues>(), new FormFileCollection { file });
        controller.ControllerContext = new ControllerContext { HttpContext = context };
        // The cast throws InvalidCastException if ReadNuspec answers with a value of any other
        // type.
        return (NuspecModel)controller.ReadNuspec().Value!;
    }

    private static byte[] Package()
    {
        var stream = new MemoryStream();
        // leaveOpen keeps the MemoryStream usable after the archive is disposed, which is when the
        // zip directory is written.
        using (var archive = new ZipArchive(stream, ZipArchiveMode.Create, true))
        {
            // The writer is disposed at the end of this block, before the archive, so the entry's
            // text is flushed first.
            using var writer = new StreamWriter(archive.CreateEntry("Robot.Tools.nuspec").Open(), Encoding.UTF8);
            writer.Write("""
                <?xml version="1.0" encoding="utf-8"?>
                <package xmlns="http://schemas.microsoft.com/packaging/2013/05/nuspec.xsd">
                  <metadata>
                    <id>Robot.Tools</id><version>1.2.3</version><authors>Ann, Bob</authors>
                    <license type="expression">MIT</license><tags>rpa tools</tags><description>Helpers</description>
                  </metadata>
                </package>
                """);
        }

        // ToArray runs after the archive is closed, so the bytes form a complete zip.
        return stream.ToArray();
    }

    [Fact]
    public void ANupkgGivesItsManifestAndAnyOtherFileNothing()
    {
        var nuspec = Read("Robot.Tools.1.2.3.nupkg", Package());
        Assert.Equal(("Robot.Tools", "1.2.3", "Ann, Bob", "MIT", "rpa tools", "Helpers"),
            (nuspec.Name, nuspec.Version, nuspec.Authors, nuspec.License, nuspec.Tags, nuspec.Description));

        // Identical bytes give a null Name, so the choice rests on the file extension alone.
        Assert.Null(Read("Robot.Tools.zip", Package()).Name);
    }
}
