namespace Master.Requests;

/// <summary>
/// A project and one of its versions to open for editing.
/// </summary>
public class EditProjectRequestObject
{
    public long ProjectId { get; set; }

    public long ProjectVersionId { get; set; }

    public bool HasValidValues() => ProjectId > 0 && ProjectVersionId > 0;
}
