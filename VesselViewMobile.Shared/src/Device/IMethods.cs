using System;
using System.Threading.Tasks;

namespace VesselViewMobile.Shared.Device
{
    /// <summary>
    /// Platform actions: closing the app, the documents folder and the PDF viewer.
    /// </summary>
    public interface IMethods
    {
        Task CloseApplication();
        string GetDocumentsPath();
        void OpenPdf(string path);
        bool DeletePdf(string path);

        /// <summary>
        /// Raised when the PDF preview is closed, so the shown files can be deleted.
        /// </summary>
        event EventHandler PdfEndPreview;
    }
}
