using ceTe.DynamicPDF;
using ceTe.DynamicPDF.PageElements;

namespace Routing
{
    /// <summary>
    /// The background page of a profile's certificate: one Letter page headed with the profile
    /// template's name, drawn behind every page of the certificate.
    /// </summary>
    internal abstract class TemplateSource
    {
        private byte[] content;

        /// <summary>
        /// The template name, from the profile's template class.
        /// </summary>
        public string Name
        {
            get { return GetType().Name.Replace("TemplateSource", string.Empty); }
        }

        /// <summary>
        /// The template as PDF bytes, built once.
        /// </summary>
        public byte[] Content
        {
            get
            {
                if (content == null)
                {
                    Document document = new Document();
                    Page page = new Page(PageSize.Letter);
                    page.Elements.Add(new TextArea(Name, 0, 0, page.Dimensions.Body.Width, 0, Font.HelveticaBold, 10, TextAlign.Right));
                    document.Pages.Add(page);
                    content = document.Draw();
                }
                return content;
            }
        }
    }

    internal class LorlavikTemplateSource : TemplateSource { }

    internal class LanlaVexTemplateSource : TemplateSource { }

    internal class SrhTemplateSource : TemplateSource { }

    internal class DefaultTemplateSource : TemplateSource { }

    internal class RenberenTemplateSource : TemplateSource { }

    internal class AkademiTemplateSource : TemplateSource { }

    internal class BelveNoTemplateSource : TemplateSource { }

    internal class BsoTemplateSource : TemplateSource { }

    internal class DralerexTemplateSource : TemplateSource { }

    internal class GardeRiaTemplateSource : TemplateSource { }

    internal class GsoTemplateSource : TemplateSource { }

    internal class HyTemplateSource : TemplateSource { }

    internal class PritavoTemplateSource : TemplateSource { }
}
