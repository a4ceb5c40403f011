/*
 * Provides contact links whose navigation handlers open the clicked URI with the shell. Before
 * opening it, they append the white-label value for a website link or the email subject for an
 * email link. The two dependency properties supply these values, and each is appended only when it
 * is not blank. Any failure is logged as a warning and swallowed, so a bad link never throws to
 * the caller.
 */
using System;
using System.Diagnostics;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Navigation;

namespace Routing
{
  public partial class ContactLinksView : UserControl
  {
    /// <summary>
    /// Both properties default to null, so links open unchanged until a value is set.
    /// </summary>
    public static readonly DependencyProperty EmailSubjectProperty = DependencyProperty.Register(ResourceStrings.GetString(35646), typeof (string), typeof (ContactLinksView), new UIPropertyMetadata(null));
    public static readonly DependencyProperty WhiteLabelProperty = DependencyProperty.Register(ResourceStrings.GetString(35671), typeof (string), typeof (ContactLinksView), new UIPropertyMetadata(null));

    public ContactLinksView()
    {
      this.Resources = ResourceLoader.SharedResources;
      this.InitializeComponent();
    }

    public string EmailSubject
    {
      get => (string) this.GetValue(ContactLinksView.EmailSubjectProperty);
      set => this.SetValue(ContactLinksView.EmailSubjectProperty, value);
    }

    public string WhiteLabel
    {
      get => (string) this.GetValue(ContactLinksView.WhiteLabelProperty);
      set => this.SetValue(ContactLinksView.WhiteLabelProperty, value);
    }

    private void HyperlinkNavigateWebsite(object sender, RequestNavigateEventArgs e)
    {
      try
      {
        if (!(sender is Hyperlink))
          return;
        string absoluteUri = e.Uri.AbsoluteUri;
        // Every occurrence of the resource string is removed from the white label, which is then
        // HTML-encoded and appended after a resource separator.
        if (!string.IsNullOrWhiteSpace(this.WhiteLabel))
          absoluteUri = absoluteUri + ResourceStrings.GetString(35462) + HttpUtility.HtmlEncode(this.WhiteLabel.Replace(ResourceStrings.GetString(21530), string.Empty));
        // UseShellExecute hands the URI to its default handler instead of treating it as an
        // executable path.
        Process.Start(new ProcessStartInfo(absoluteUri) { UseShellExecute = true });
      }
      catch (Exception ex)
      {
        CrashLogger.LogWarning(ResourceStrings.GetString(35465), ex);
      }
    }

    private void HyperlinkNavigateEmail(object sender, RequestNavigateEventArgs e)
    {
      try
      {
        if (!(sender is Hyperlink))
          return;
        string absoluteUri = e.Uri.AbsoluteUri;
        if (!string.IsNullOrWhiteSpace(this.EmailSubject))
          absoluteUri = absoluteUri + ResourceStrings.GetString(35504) + this.EmailSubject;
        Process.Start(new ProcessStartInfo(absoluteUri) { UseShellExecute = true });
      }
      catch (Exception ex)
      {
        CrashLogger.LogWarning(ResourceStrings.GetString(35465), ex);
      }
    }
  }
}
