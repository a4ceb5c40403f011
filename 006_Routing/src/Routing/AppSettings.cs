/*
 * Persists a set of display and backup/restore options by reading and writing each property
 * directly through AppConfiguration against its settings file on every get and set. No copy is
 * cached, so a change made to that file elsewhere shows up on the next read. Missing entries fall
 * back to false, an empty string or zero.
 */
namespace Routing
{
  /// <summary>
  /// Holds no state of its own, so any two instances report the same values because both read the
  /// same settings file.
  /// </summary>
  internal class AppSettings : IDisplayOptions
  {
    /// <summary>
    /// These five keys are resolved from resource strings once, at type initialization. The later
    /// properties use nameof, so their stored key is the property name itself, and renaming one of
    /// them would leave its saved value unread.
    /// </summary>
    static readonly string EnabledKey = ResourceStrings.GetString(60682);
    static readonly string VisibleKey = ResourceStrings.GetString(60711);
    /// <summary>
    /// Priority, like ActiveTab, is stored as a double and cast back to int, which truncates toward
    /// zero: a stored 2.9 reads back as 2, and -1.5 as -1.
    /// </summary>
    static readonly string PriorityKey = ResourceStrings.GetString(60740);
    static readonly string TitleKey = ResourceStrings.GetString(60763);
    static readonly string DescriptionKey = ResourceStrings.GetString(60784);
    /// <summary>Gets/sets the stored enabled flag.</summary>
    public bool Enabled { get { return AppConfiguration.GetValue(AppConfiguration.SettingsFile, EnabledKey, false); } set { AppConfiguration.SetValue(AppConfiguration.SettingsFile, EnabledKey, value); } }
    /// <summary>Gets/sets the stored visibility flag.</summary>
    public bool Visible { get { return AppConfiguration.GetValue(AppConfiguration.SettingsFile, VisibleKey, false); } set { AppConfiguration.SetValue(AppConfiguration.SettingsFile, VisibleKey, value); } }
    /// <summary>Gets/sets the stored priority.</summary>
    public int Priority { get { return (int)AppConfiguration.GetNumber(AppConfiguration.SettingsFile, PriorityKey, 0d); } set { AppConfiguration.SetNumber(AppConfiguration.SettingsFile, PriorityKey, value); } }
    /// <summary>Gets/sets the stored description.</summary>
    public string Description { get { return AppConfiguration.GetValue(AppConfiguration.SettingsFile, DescriptionKey, string.Empty); } set { AppConfiguration.SetValue(AppConfiguration.SettingsFile, DescriptionKey, value); } }
    /// <summary>Gets/sets the stored title.</summary>
    public string Title { get { return AppConfiguration.GetValue(AppConfiguration.SettingsFile, TitleKey, string.Empty); } set { AppConfiguration.SetValue(AppConfiguration.SettingsFile, TitleKey, value); } }
    /// <summary>Gets/sets the stored backup folder.</summary>
    public string ExportPath { get { return AppConfiguration.GetValue(AppConfiguration.SettingsFile, nameof(ExportPath), string.Empty); } set { AppConfiguration.SetValue(AppConfiguration.SettingsFile, nameof(ExportPath), value); } }
    /// <summary>Gets/sets the stored restore folder.</summary>
    public string ImportPath { get { return AppConfiguration.GetValue(AppConfiguration.SettingsFile, nameof(ImportPath), string.Empty); } set { AppConfiguration.SetValue(AppConfiguration.SettingsFile, nameof(ImportPath), value); } }
    /// <summary>Gets/sets whether overlays are backed up.</summary>
    public bool ExportOverlaysFlag { get { return AppConfiguration.GetValue(AppConfiguration.SettingsFile, nameof(ExportOverlaysFlag), false); } set { AppConfiguration.SetValue(AppConfiguration.SettingsFile, nameof(ExportOverlaysFlag), value); } }
    /// <summary>Gets/sets whether overlays are restored.</summary>
    public bool ImportOverlaysFlag { get { return AppConfiguration.GetValue(AppConfiguration.SettingsFile, nameof(ImportOverlaysFlag), false); } set { AppConfiguration.SetValue(AppConfiguration.SettingsFile, nameof(ImportOverlaysFlag), value); } }
    /// <summary>Gets/sets the open tab.</summary>
    public int ActiveTab { get { return (int)AppConfiguration.GetNumber(AppConfiguration.SettingsFile, nameof(ActiveTab), 0d); } set { AppConfiguration.SetNumber(AppConfiguration.SettingsFile, nameof(ActiveTab), value); } }
  }
}
