namespace EVVIVIO.Master.IDP.Core.Interfaces;

public interface IPdfReader
{
    /// <summary>
    /// Renders each page of the PDF document to an image, in page order.
    /// </summary>
    List<byte[]> GetPages(byte[] pdfDocument);
}
