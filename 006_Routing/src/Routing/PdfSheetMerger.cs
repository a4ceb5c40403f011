/*
 * Builds a multi-page, Letter-sized PDF by filling form templates with values from package
 * resolvers and stacking the filled forms down each page. MergeRecords resets the layout state and
 * places each header form, then every stop form, then the trailing forms. All of these pass
 * through one placement path, which starts a new page when there is no page yet, when the
 * orientation changes, or when the next block would not fit above the padding. While stops are
 * being placed, each new page first receives the repeated _FooterOverflow block. Text longer than
 * a field's maximum length moves into extra copies of the same form, stacked under the original on
 * one tall page.
 */
using ceTe.DynamicPDF;
using ceTe.DynamicPDF.Forms;
using ceTe.DynamicPDF.Merger;
using System;
using System.Collections.Generic;

namespace Routing {
  class PdfSheetMerger {
    private List<PdfDocument> _Header;
    private List<PdfDocument> _HeaderOverflow;

    private PdfDocument _Footer;
    private PdfDocument _FooterOverflow;

    /// <summary>
    /// Layout cursor shared by every placement method: the current page and the vertical offset
    /// already used on it. MergeRecords resets both.
    /// </summary>
    private Page _Page;
    private Single _RunningHeight;
    /// <summary>
    /// Set only while stops are placed, so that each page started in that phase repeats
    /// _FooterOverflow before anything else.
    /// </summary>
    private Boolean _PreppingForOverflow;
    
    private MergeDocument _Document;

    public PdfSheetMerger(DocumentSource source) {
      _Header = source.GetDocuments();
      _FooterOverflow = source.GetFirstDocumentOrDefault();
      _Footer = source.GetFirstDocument();
      _HeaderOverflow = source.GetEntryDocuments();
      // _Footer is the template filled once per stop, so construction fails without it.
      if(_Footer == null) { throw new ArgumentException(ResourceStrings.GetString(70381)); }
    }

    /// <summary>
    /// Space reserved at the bottom of each page, and also the offset at which every new page
    /// starts.
    /// </summary>
    private const Single FOOTER_PADDING = 20;
    /// <summary>
    /// Each call starts a fresh MergeDocument. The single resolver fills both the header and the
    /// trailing forms, while each stop fills its own copy of _Footer.
    /// </summary>
    public MergeDocument MergeRecords(IPackageResolver resolver, IEnumerable<IPackageResolver> stops) {
      _Document = new MergeDocument();
      _Page = null;
      _RunningHeight = 0;
      _PreppingForOverflow = false;

      foreach (PdfDocument item in _Header) {
        _AddHeader(item, resolver);
      }       

      _AddStops(stops); 
      foreach (PdfDocument item in _HeaderOverflow) 
      {
        _AddHeader(item, resolver);
      }     

      return _Document;
    }

    private void _AddStops(IEnumerable<IPackageResolver> stops) {
      // Placed once before the first stop; the flag set below makes every later page repeat it.
      _Footer_prepareForAdditionalStops();

      _PreppingForOverflow = true;
      foreach (IPackageResolver item in stops) {
        ImportedPageArea area = PdfLayout.ImportDocument(_FillFormWithOverflow(_Footer, item));
        _AddImportedAreaWithOverflow(area);
      }

      _PreppingForOverflow = false;
    }

    private void _AddHeader(PdfDocument document, IPackageResolver resolver) {
      ImportedPageArea area = PdfLayout.ImportDocument(_FillForm(document, resolver));
      _AddImportedAreaWithOverflow(area);
    }

    private void _Footer_prepareForAdditionalStops() {
      if(_FooterOverflow == null) { return; }
      ImportedPageArea area = PdfLayout.ImportDocument(_FooterOverflow);
      _AddImportedAreaWithOverflow(area);
    }

    private void _AddImportedAreaWithOverflow(ImportedPageArea area) {
      _CheckForOverflow(area);
      _RunningHeight = PdfLayout.PlaceImportedArea(ref _Page, area, _RunningHeight);
    }

    private void _CheckForOverflow(ImportedPageArea area) {      
      if(_Page == null) {
        _SetOrStartNewPage(PdfLayout.GetOrientation(area.Width));
        return;
      }
            

      PageOrientation orientation = PdfLayout.GetOrientation(area.Width);
      PageOrientation orientationCurrent = PdfLayout.GetOrientation(_Page.Dimensions.Width);
      if(orientation != orientationCurrent) {
        _SetOrStartNewPage(orientation);
        return;
      }


      // Example: on a 792-high page with 500 already used, a block taller than 272 starts a new
      // page.
      if (area.Height > _Page.Dimensions.Height - (_RunningHeight + FOOTER_PADDING)) {
        _SetOrStartNewPage(orientation);
        return;
      }
    }

    private void _SetOrStartNewPage(PageOrientation orientation) {
      _Page = PdfLayout.AddBorderlessPage(ref _Document, new PageDimensions(PageSize.Letter, orientation));
      // New pages begin at FOOTER_PADDING rather than zero.
      _RunningHeight = FOOTER_PADDING;
      
      // This runs before the block that caused the page break is placed, so the repeated block
      // comes first on the new page.
      if (_PreppingForOverflow) {
        _Footer_prepareForAdditionalStops();
      }
    }

    private MergeDocument _FillFormWithOverflow(PdfDocument form, IPackageResolver resolver) {
      MergeOptions options = new MergeOptions(true);
      MergeDocument result = new MergeDocument(form, options);

      List<MergeDocument> list = new List<MergeDocument>();
      // Overflow from each field first fills the copies already made for earlier fields, in order,
      // and only then adds new copies, so all fields share one set of copies.
      foreach (ceTe.DynamicPDF.Forms.TextField field in result.Form.Fields.GetTextFields()) {
        String value = resolver.Resolve(field.FullName).Label;
        String overflow = _SafeCut(ref value, field.MaximumLength);

        foreach (MergeDocument doc in list) {
          overflow = _FillFormAndGenerateOverflow(field.FullName, overflow, doc);
        }

        // Each new copy takes at most MaximumLength more characters, until nothing is left.
        while (overflow.Length > 0) {
          MergeDocument overflowDoc = new MergeDocument(form, options);
          overflow = _FillFormAndGenerateOverflow(field.FullName, overflow, overflowDoc);
          list.Add(overflowDoc);
        }

        field.Value = value;
      }

      Int32 pageCount = list.Count;

      MergeDocument section = new MergeDocument();
      Single width = result.Pages[0].Dimensions.Width;
      // Example: two overflow copies of a 300-high form give one 900-high page holding all three,
      // stacked.
      Single height = (pageCount + 1) * result.Pages[0].Dimensions.Height;
      Page page = PdfLayout.AddBorderlessPage(ref section, new PageDimensions(width, height));

      ImportedPageArea docArea = PdfLayout.ImportDocument(result);
      Single runningHeight = PdfLayout.PlaceImportedArea(ref page, docArea, 0);

      foreach (MergeDocument item in list) {
        ImportedPageArea area = PdfLayout.ImportDocument(item);
        runningHeight = PdfLayout.PlaceImportedArea(ref page, area, runningHeight);
      }

      return section;
    }

    private String _FillFormAndGenerateOverflow(String fieldName, String value, MergeDocument doc) {
      ceTe.DynamicPDF.Forms.TextField field = (ceTe.DynamicPDF.Forms.TextField)doc.Form.Fields[fieldName];
      String overflowValue = _SafeCut(ref value, field.MaximumLength);
      doc.Form.Fields[field.FullName].Value = value;
      return overflowValue;
    }

    private String _SafeCut(ref String value, Int32 maxLength) {
      // A maximum of -1 keeps the whole value and reports no overflow.
      if (maxLength == -1) {
        return "";
      }

      Int32 cutIndex = _CutIndex(value, maxLength);

      // Example: "ABCDEFG" with a maximum of 4 leaves "ABCD" in the field and returns "EFG" as
      // overflow.
      String overflowValue = value.Substring(cutIndex);
      value = value.Substring(0, cutIndex).Trim();
      return overflowValue.Trim();
    }

    private Int32 _CutIndex(String text, Int32 maxLength) {
      // The cut position is searched on this replaced copy; the caller's value is not changed
      // here.
      text = text.Replace(ResourceStrings.GetString(70373), ResourceStrings.GetString(23571)).Replace(ResourceStrings.GetString(70376), ResourceStrings.GetString(23571));

      Int32 lineBreak = text.IndexOf('\n');
      if (lineBreak != -1) {
        // A line break before the limit ends the field at that break; the break starts the
        // overflow and is trimmed away.
        if (lineBreak < maxLength) {
          return lineBreak;
        }
      }

      // A maximum of 0 never cuts, so the whole text stays in the field and no overflow copy is
      // made.
      if (maxLength > 0) {
        if (text.Length > maxLength) {
          return maxLength;
        }
      }

      return text.Length;
    }

    private MergeDocument _FillForm(PdfDocument form, IPackageResolver resolver) {
      MergeOptions options = new MergeOptions(true);
      MergeDocument result = new MergeDocument(form, options);
      foreach (ceTe.DynamicPDF.Forms.TextField field in result.Form.Fields.GetTextFields()) {
        // Unlike the stop path, fields here are looked up by Name rather than FullName, and values
        // are never cut.
        OptionValue option = resolver.Resolve(field.Name);
        field.Value = option.Label;
      }
      return result;
    }
  }
}
