/*
 * Returns localized strings by property name through a ResourceManager over the SharedResource
 * resources embedded in this assembly. Each read uses the current CurrentUICulture, so a change of
 * UI culture takes effect on the next read.
 */
using System.Globalization;
using System.Resources;

namespace Master.Shared
{
	/// <summary>
	/// The strongly typed entries of SharedResource.resx that code names.
	/// </summary>
	public partial class SharedResource
	{
		/// <summary>
		/// The base name must match the embedded resource name, namespace included, or GetString
		/// throws MissingManifestResourceException.
		/// </summary>
		private static readonly ResourceManager ResourceManager = new("Master.Shared.SharedResource", typeof(SharedResource).Assembly);

		/// <summary>
		/// nameof ties each property to a key of the same name. If that key is missing from the
		/// resources, GetString returns null despite the ! operator.
		/// </summary>
		public static string DraftQueueItemFormDataIsInvalid => ResourceManager.GetString(nameof(DraftQueueItemFormDataIsInvalid), CultureInfo.CurrentUICulture)!;

		public static string QueueItemAlreadyChangedByOtherUser => ResourceManager.GetString(nameof(QueueItemAlreadyChangedByOtherUser), CultureInfo.CurrentUICulture)!;

		public static string QueueItemUpdateError => ResourceManager.GetString(nameof(QueueItemUpdateError), CultureInfo.CurrentUICulture)!;

		public static string MaxCountFileUploadException => ResourceManager.GetString(nameof(MaxCountFileUploadException), CultureInfo.CurrentUICulture)!;

		public static string MaxSizeFileUploadException => ResourceManager.GetString(nameof(MaxSizeFileUploadException), CultureInfo.CurrentUICulture)!;

		public static string FileAlreadyAttachmentErrorMessage => ResourceManager.GetString(nameof(FileAlreadyAttachmentErrorMessage), CultureInfo.CurrentUICulture)!;

		public static string FileSizeByte => ResourceManager.GetString(nameof(FileSizeByte), CultureInfo.CurrentUICulture)!;

		public static string FileSizeKiloByte => ResourceManager.GetString(nameof(FileSizeKiloByte), CultureInfo.CurrentUICulture)!;

		public static string FileSizeMegaByte => ResourceManager.GetString(nameof(FileSizeMegaByte), CultureInfo.CurrentUICulture)!;
	}
}
