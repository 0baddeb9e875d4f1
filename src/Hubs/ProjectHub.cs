using System.Runtime.CompilerServices;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.SignalR;
using EVVIVIO.Master.Common.Infrastructure.Exceptions;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.RPA.Contracts.SignalR.Hubs;

namespace Master.Hubs;

/// <summary>
/// This hub defines the API to get the package files used in the scope of master.
/// It is aimed at robots only.
/// </summary>
[Authorize(AuthenticationSchemes = "Bearer", Policy = "HubTargetToken")]
public class ProjectHub : Hub, IProjectHub
{
    private readonly IProjectService _projectService;

    public ProjectHub(IProjectService projectService)
    {
        _projectService = projectService;
    }

    /// <summary>
    /// Download file from project version by given identifier.
    /// </summary>
    /// <param name="projectVersionFileId">File id to search in database</param>
    /// <param name="cancellationToken">Request cancellation token </param>
    /// <returns>Async stream data</returns>
    /// <exception cref="ItemNotFoundException">Invalid file id</exception>
    [HubMethodName("GetFile")]
    public async IAsyncEnumerable<byte[]> GetFileAsync(string projectVersionFileId, [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        var version = await TryGetProjectVersionAsync(projectVersionFileId);
        await using var stream = await _projectService.GetFileAsync(version);
        // One buffer is reused for every read.
        var buffer = new byte[83968];
        while (true)
        {
            var count = await stream.ReadAsync(buffer, 0, buffer.Length, cancellationToken);

            // A zero-byte read marks the end of the stream and finishes the enumeration.
            if (0 == count)
            {
                break;
            }

            cancellationToken.ThrowIfCancellationRequested();
            // Each chunk gets its own array because the shared buffer is overwritten by the next
            // read while the yielded chunk may still be in transit.
            var result = new byte[count];

            Array.Copy(buffer, result, count);

            yield return result;
        }
    }

    /// <summary>
    /// A malformed id throws ArgumentException, and a well-formed id with no matching version
    /// throws ItemNotFoundException.
    /// </summary>
    private async Task<RpaProjectVersion> TryGetProjectVersionAsync(string projectVersionFileId)
    {
        if (!Guid.TryParse(projectVersionFileId, out var guid))
        {
            throw new ArgumentException("fileId must be UUID");
        }

        var version = await _projectService.GetVersionAsync(guid);
        return version ?? throw new ItemNotFoundException();
    }
}
