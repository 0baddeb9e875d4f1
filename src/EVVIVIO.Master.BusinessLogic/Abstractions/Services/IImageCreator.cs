using EVVIVIO.Master.IDP.Core.SerializationTypes;
using EVVIVIO.Master.IDP.Core.ViewModels;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services;

public interface IImageCreator
{
    /// <summary>
    /// Stacks the images one under another and returns the result as base64.
    /// </summary>
    string ConcatenateImages(List<Base64Image> images);
}
