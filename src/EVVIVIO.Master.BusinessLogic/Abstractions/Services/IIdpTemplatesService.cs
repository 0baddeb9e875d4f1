using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Models.Idp.BusinessLogic;
using EVVIVIO.Master.Common.Models.Idp.Entities;
using EVVIVIO.Master.IDP.Core.SerializationTypes;
using EVVIVIO.Master.IDP.Core.SerializationTypes.Table;
using EVVIVIO.Master.IDP.Core.ViewModels;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services;

/// <summary>
/// Recognition of documents with IDP templates.
/// </summary>
public interface IIdpTemplatesService
{
    /// <summary>
    /// Applies the template to the file; null when the template may not be used.
    /// </summary>
    Task<IdpTemplateResult?> ApplyTemplate(long templateId, string extension, byte[] file);

    IdpTemplateResult TestTemplate(IdpTemplateStructure templateStructure, List<LanguageOptions> languages, ImageProcessingOptions? imageProcessingOptions, byte[] image);

    IdpPreviewImageResponse PreviewImageProcessing(IdpTemplateStructure templateStructure, ImageProcessingOptions? imageProcessingOptions, byte[] image);

    List<IdpTextElement> GetWordPositions(byte[] image, List<LanguageOptions> languages, ImageProcessingOptions? imageProcessingOptions);

    IdpTableLayout RecognizeTableLayout(byte[] image, IdpTablePropsElement tableProperties);

    /// <summary>
    /// A page of the PDF as a base64 image (the first page when no number is given).
    /// </summary>
    string GetImageFromPdf(byte[] pdf, int? pageNumber = null);

    byte[] GetImageBytesFromPdf(byte[] pdf, int? pageNumber = null);
}
