namespace Master.Controllers;

public partial class IdpTemplatesController
{
    public sealed partial class GetWordPositionsRequest
    {
        /// <summary>
        /// Whether the words are to be read from a stored sample rather than an uploaded image.
        /// </summary>
        public bool HasSample() => SampleId.HasValue;
    }
}
