/*
 * Empty partial class with a parameterless constructor, used as the type argument for string
 * localizers.
 */
namespace Master.Shared
{
	public partial class SharedResource
	{
		public SharedResource()
		{
		}
	}
}
