// Stand-in for the licence library QLicenseCore: it reads licences but never finds one valid.
// The maker's public keys are not in the tree, so no signature can be verified: a licence that
// reads well is still Invalid, and the licence checks of the callers stay in force.

using System.Globalization;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace EVVIVIO.Utilities.QLicenseCore;

public static class LicenseHandler
{
    public const string NotFoundMessage = "License not found";
    public const string UnreadableMessage = "License cannot be read";
    public const string SignatureNotVerifiedMessage = "License signature cannot be verified";

    /// <summary>
    /// Reads a licence given as base64 of its XML text. <paramref name="licenseType"/> is the
    /// LicenseEntity type to fill (a plain LicenseEntity for any other type). The signature is not
    /// checked, so the status is NotFound for no text and Invalid otherwise; the entity carries
    /// what could be read. <paramref name="publicKey"/> and <paramref name="licenseUid"/> are what
    /// a real check would use; here they change nothing.
    /// </summary>
    public static LicenseInfo ParseLicenseFromBASE64String(
        Type licenseType, string base64License, byte[] publicKey, string licenseUid)
    {
        if (string.IsNullOrWhiteSpace(base64License))
            return new LicenseInfo { Status = LicenseStatus.NotFound, ValidationMsg = NotFoundMessage };

        XElement root;
        try
        {
            var text = Encoding.UTF8.GetString(Convert.FromBase64String(base64License.Trim()));
            var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
            using var reader = XmlReader.Create(new StringReader(text), settings);
            root = XDocument.Load(reader).Root;
        }
        catch (Exception e) when (e is FormatException or XmlException)
        {
            root = null;
        }

        var entity = root == null ? null : ReadEntity(licenseType, root);
        return new LicenseInfo
        {
            Status = LicenseStatus.Invalid,
            ValidationMsg = entity == null ? UnreadableMessage : SignatureNotVerifiedMessage,
            Entity = entity
        };
    }

    private static LicenseEntity ReadEntity(Type licenseType, XElement root)
    {
        var id = ReadValue(root, nameof(LicenseEntity.ID));
        var uid = ReadValue(root, nameof(LicenseEntity.UID));
        if (id == null && uid == null)
            return null;

        var entity = licenseType != null && licenseType.IsSubclassOf(typeof(LicenseEntity)) && !licenseType.IsAbstract
            ? (LicenseEntity)Activator.CreateInstance(licenseType)
            : new LicenseEntity();
        entity.ID = id;
        entity.UID = uid;
        entity.LicenseType = Enum.TryParse(ReadValue(root, nameof(LicenseEntity.LicenseType)), true, out LicenseTypes type)
            && Enum.IsDefined(type)
            ? type
            : LicenseTypes.NotFound;
        entity.StartDate = ReadDate(root, nameof(LicenseEntity.StartDate));
        entity.StopDate = ReadDate(root, nameof(LicenseEntity.StopDate));
        return entity;
    }

    /// <summary>
    /// The value of an attribute of the root, or else of the first leaf element, with that name
    /// (case ignored).
    /// </summary>
    private static string ReadValue(XElement root, string name)
    {
        var attribute = root.Attributes()
            .FirstOrDefault(a => string.Equals(a.Name.LocalName, name, StringComparison.OrdinalIgnoreCase));
        if (attribute != null)
            return attribute.Value.Trim();
        return root.Descendants()
            .FirstOrDefault(e => !e.HasElements && string.Equals(e.Name.LocalName, name, StringComparison.OrdinalIgnoreCase))
            ?.Value.Trim();
    }

    private static DateTime ReadDate(XElement root, string name) =>
        DateTime.TryParse(ReadValue(root, name), CultureInfo.InvariantCulture, DateTimeStyles.None, out var date)
            ? date
            : default;
}
