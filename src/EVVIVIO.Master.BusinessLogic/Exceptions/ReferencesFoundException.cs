using System.Collections;
using EVVIVIO.Master.Common.Enums;

namespace EVVIVIO.Master.BusinessLogic.Exceptions;

/// <summary>
/// The item is still referenced, so it cannot be deleted. References holds the referencing items
/// by kind (for example id-to-name dictionaries).
/// </summary>
public class ReferencesFoundException : Exception
{
    public ReferencesFoundException()
        : base("The item is referenced by other items")
    {
    }

    public ReferencesFoundException(ReferenceType referenceType, IEnumerable references)
        : base($"The item is referenced by other items of type {referenceType}")
    {
        References[referenceType] = references;
    }

    public Dictionary<ReferenceType, IEnumerable> References { get; } = new();
}
