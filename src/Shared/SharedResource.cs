namespace Master.Shared
{
	/// <summary>
	/// Marker type for IStringLocalizer to locate shared resource strings.
	/// </summary>
	public class SharedResource
	{
		public SharedResource()
		{
		}
	}
}
