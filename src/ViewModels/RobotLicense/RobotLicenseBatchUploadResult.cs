/*
 * Counts successful uploads and gathers skip messages in a list that starts empty.
 */
namespace Master.ViewModels.RobotLicense;

public class RobotLicenseBatchUploadResult
{
    public int SuccessCount { get; set; } = 0;
    public List<string> SkippedMessages { get; } = [];
}
