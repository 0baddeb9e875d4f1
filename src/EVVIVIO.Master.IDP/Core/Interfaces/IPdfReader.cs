namespace EVVIVIO.Master.IDP.Core.Interfaces;

public interface IPdfReader
{
    /// <summary>
    /// Splits the PDF document into one-page PDF documents, in page order (each keeps its text
    /// layer, so that its words can be read without OCR).
    /// </summary>
    List<byte[]> GetPages(byte[] pdfDocument);
}
