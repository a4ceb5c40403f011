/*
 * Builds a read-only mission form model from an XML document, and provides helpers for template
 * discovery, checkbox option values and PDF page layout. MissionForm's private constructor does
 * all the parsing. ParseXml, LoadFile and FromZipEntry each hand it the root element; FromZipEntry
 * disposes the entry stream once loading ends. The root yields three field lists, along with
 * titles, subtitles, version text and author. PdfLayout works on ceTe DynamicPDF merge documents:
 * it adds margin-free pages, flattens a document into a single importable page area, and stacks
 * such areas vertically.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;
using System;
using ceTe.DynamicPDF;
using ceTe.DynamicPDF.Merger;




namespace Routing{internal class MissionForm
{private List<MissionField> routeFields;private readonly string routeFieldsTitle;
private readonly string routeFieldsSubtitle;private List<MissionField> waypointFields;
private List<MissionField> checklistFields;private readonly string checklistFieldsTitle;
private readonly string checklistFieldsSubtitle;private readonly string versionText;private readonly string author;
/// <summary>
/// Validates the root before reading anything. A wrong element name or a version attribute other
/// than 1 throws FormatException.
/// </summary>
private MissionForm(XElement root)
{if (!root.Name.LocalName.Equals(ResourceStrings.GetString(70501)))
{throw new FormatException(ResourceStrings.GetString(70536));}
if ((int)root.Attribute(ResourceStrings.GetString(39135)) != 1)
{throw new FormatException(ResourceStrings.GetString(70619));}XElement routeElement = root.Element(ResourceStrings.GetString(70680));
// A missing section element produces an empty list, and GetAttribute returns an empty string for a
// missing element or attribute, so titles and subtitles are never null.
RouteFields = ReadFields(routeElement, false);routeFieldsTitle = GetAttribute(routeElement, ResourceStrings.GetString(27593));routeFieldsSubtitle = GetAttribute(routeElement, ResourceStrings.GetString(70703));
// The waypoint section passes promptsOnly as true, so ReadFields keeps only prompt children there
// and drops text elements. In every section, children with any other name are ignored.
WaypointFields = ReadFields(root.Element(ResourceStrings.GetString(70720)), true);XElement checklistElement = root.Element(ResourceStrings.GetString(70749));
ChecklistFields = ReadFields(checklistElement, false);checklistFieldsTitle = GetAttribute(checklistElement, ResourceStrings.GetString(27593));
checklistFieldsSubtitle = GetAttribute(checklistElement, ResourceStrings.GetString(70703));versionText = (string)root.Attribute(ResourceStrings.GetString(70780));
// Version and author are optional attributes. When either is absent, the checks that follow
// replace null with an empty string, so callers never see null.
author = (string)root.Attribute(ResourceStrings.GetString(70803));if (VersionText == null)
{versionText = string.Empty;}if (Author == null)
{author = string.Empty;}}public static MissionForm ParseXml(string xml)
{return new MissionForm(XElement.Parse(xml));}public static MissionForm LoadFile(string path)
{return new MissionForm(XElement.Load(path));}private string GetAttribute
(XElement element, string name)
{if (element == null)
{return string.Empty;}XAttribute attribute = element.Attribute(name);if (attribute == null)
{return string.Empty;}return (string)attribute;}internal static MissionForm FromZipEntry(ZipArchiveEntry entry)
{Stream stream = entry.Open();try{return new MissionForm(XElement.Load(stream));}finally{if (stream != null)
{stream.Dispose();}}}private List<MissionField> ReadFields(XElement element, bool promptsOnly = false)
{List<MissionField> fields = new List<MissionField>();if (element != null)
{using (IEnumerator<XElement> enumerator = element.Elements().GetEnumerator()){while (enumerator.MoveNext())
{XElement field = enumerator.Current;string name = field.Name.LocalName;if (name == ResourceStrings.GetString(70490))
{fields.Add(new TextPrompt(field));
}else if (name == ResourceStrings.GetString(32920))
{if (!promptsOnly)
{fields.Add(new TextField(field));}}}}}return fields;}public List<MissionField> RouteFields
{get{return routeFields;}private set{routeFields = value;}}public string RouteFieldsTitle
{get{return routeFieldsTitle;}}public string RouteFieldsSubtitle
{get{return routeFieldsSubtitle;}}public List<MissionField> WaypointFields
{get{return waypointFields;}private set{waypointFields = value;}}public List<MissionField> ChecklistFields
{get{return checklistFields;}private set{checklistFields = value;}}public string ChecklistFieldsTitle
{get{return checklistFieldsTitle;}}
public string ChecklistFieldsSubtitle
{get{return checklistFieldsSubtitle;}}public string VersionText
{get{return versionText;}}public string Author
{get{return author;}}}internal class TemplateLibrary2
{private List<DocumentSource> templates;public TemplateLibrary2
(string fileFolder, string documentFolder)
{Templates = new List<DocumentSource>();
// Folders that are null, empty or missing are skipped without error. The resulting order is
// matching files from fileFolder, then matching files from documentFolder, then matching
// subdirectories of documentFolder.
if (!string.IsNullOrEmpty(fileFolder))
{if (Directory.Exists(fileFolder))
{IEnumerable<string> files = Directory.EnumerateFiles(fileFolder, ResourceStrings.GetString(70816), SearchOption.TopDirectoryOnly);Templates.AddRange(files.Select(path => new DocumentSource(path)).ToList());}}if (!string.IsNullOrEmpty(documentFolder))
{if (Directory.Exists(documentFolder))
{IEnumerable<string> documents = Directory.EnumerateFiles(documentFolder, ResourceStrings.GetString(70816), SearchOption.TopDirectoryOnly);Templates.AddRange(documents.Select(path => new DocumentSource(path)).ToList());IEnumerable<string> folders = Directory
.EnumerateDirectories(documentFolder, ResourceStrings.GetString(3407), SearchOption.TopDirectoryOnly);Templates.AddRange(folders.Select(path => new DocumentSource(path))
);}}}public List<DocumentSource> Templates
{get{return templates;}private set{templates = value;}}}internal abstract class MissionField
{protected MissionField() {}
}internal class TextField : MissionField
{private string text;public
TextField(XElement element)
{Text = element.Value;}public string Text
{get{return text;}private set{text = value;}}}internal class OptionValue
{public string Label;public bool IsChecked;
/// <summary>
/// Disabled and Checked build a new instance on each access with an empty label, so changing one
/// result never affects later ones. Create gives an enabled, unchecked option.
/// </summary>
public bool IsEnabled;private OptionValue
(string label)
{Label = label;
IsEnabled = true;IsChecked = false;}private OptionValue() {Label = string.Empty;}public static OptionValue Disabled
{get
{return new OptionValue()
{IsEnabled = false,
IsChecked = false,
};}}public static OptionValue Checked
{get
{return new OptionValue()
{IsEnabled = true,
IsChecked = true,
};}}public static OptionValue Create(string label)
{return new OptionValue(label)
;}}
/// <summary>
/// Implements IPackageResolver by handing each label straight to OptionValue.Create.
/// </summary>
internal class OptionFactory : IPackageResolver
{public OptionFactory
() {}
public OptionValue Resolve
(string label)
{return OptionValue.Create(label);}}internal static class PdfLayout
{public static Page AddBorderlessPage
(ref MergeDocument document, PageDimensions dimensions)
{int index = document.Pages.Add(new Page(dimensions));Page page = document.Pages[index];page.Dimensions.BottomMargin = 0;page.Dimensions.TopMargin = 0;page.Dimensions.RightMargin = 0;
// Zeroing the margins on the page taken back from the collection lets imported content start at
// the page corner. ImportDocument sets form output to Flatten before drawing, so form fields are
// flattened into the rendered page.
page.Dimensions.LeftMargin = 0;return page;}public static ceTe.DynamicPDF.Merger.ImportedPageArea ImportDocument(ceTe.DynamicPDF.Merger.MergeDocument document)
{document.Form.Output = ceTe.DynamicPDF.Forms.FormOutput.Flatten;return ImportDocument(new ceTe.DynamicPDF.Merger.PdfDocument(document.Draw()))
;}
/// <summary>
/// Only the first page is imported, at origin 0,0. GetOrientation treats widths up to Legal
/// portrait width plus half a point as portrait, so 612.4 is portrait and 613 is landscape.
/// PlaceImportedArea returns the next free top: top 100 with height 200 gives 300.
/// </summary>
public static ceTe.DynamicPDF.Merger.ImportedPageArea ImportDocument(ceTe.DynamicPDF.Merger.PdfDocument document)
{return new ceTe.DynamicPDF.Merger.ImportedPageArea(document.Pages[0], 0, 0)
;}public static PageOrientation GetOrientation(float width)
{if (width <= new PageDimensions(PageSize.Legal, PageOrientation.Portrait).Width + .5)
{return PageOrientation.Portrait;}return PageOrientation.Landscape;}public static float PlaceImportedArea
(ref Page page, ceTe.DynamicPDF.Merger.ImportedPageArea area, float top)
{area.Y = top;page.Elements.Add(area);return top + area.Height;}}}
