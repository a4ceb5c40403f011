using ceTe.DynamicPDF;

namespace Routing
{
    /// <summary>
    /// Holds a built PDF document until it is saved; Save draws it to the given file.
    /// </summary>
    internal class PdfSaver
    {
        private readonly Document document;

        public PdfSaver(Document document)
        {
            this.document = document;
        }

        public void Save(string path)
        {
            document.Draw(path);
        }
    }
}
