namespace Routing
{
  /// <summary>
  /// The stored choices of the backup and restore tab: folders, overlay flags and the open tab.
  /// </summary>
  internal interface IDisplayOptions
  {
    string ExportPath { get; set; }
    string ImportPath { get; set; }
    bool ExportOverlaysFlag { get; set; }
    bool ImportOverlaysFlag { get; set; }
    int ActiveTab { get; set; }
  }
}
