/*
 * Holds the observable list of PDF templates, the selected template and the remembered selection
 * name in app configuration. The constructor loads templates from a folder under the data folder
 * through TemplateLibrary2. It then restores the selection by saved name, falling back to the
 * first template. Setting SelectedTemplate saves the new name and raises TemplateChanged.
 * IsValidTemplate and ImportTemplate are used by the drop handler; the import copies a dropped PDF
 * into the template folder and makes it the selection.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

using ceTe.DynamicPDF.Merger;

namespace Routing
{
    class TemplateLibrary
    {
        private DocumentSource selectedTemplate;
        private ObservableCollection<DocumentSource> templates;
        private readonly string templateFolder;

        public TemplateLibrary(string dataFolder)
        {
            try
            {
                // appFolder is the directory of the running assembly, passed to the loader
                // together with the template folder.
                var appFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

                templateFolder = Path.Combine(dataFolder, "PanTemplates");
                var library = new TemplateLibrary2(appFolder, templateFolder);

                var loaded = library.Templates;
                Templates = new ObservableCollection<DocumentSource>(loaded);
                // The loop does not stop at the first hit, so if names repeat under
                // case-insensitive comparison, the last match becomes selected.
                foreach (DocumentSource template in Templates)
                {
                    if (template.Name.Equals(LastTemplateName, StringComparison.InvariantCultureIgnoreCase))
                        SelectedTemplate = template;
                }
                // If no name matched, the first template is chosen; an empty list leaves the
                // selection null.
                if (SelectedTemplate == null && Templates.Any())
                    SelectedTemplate = Templates.First();
            }
            catch (Exception ex)
            {
                // Failures are logged and not rethrown, so the library object is still
                // constructed.
                CrashLogger.WriteToFile("Could not load in the Templates pane.", ex);
            }

        }

        private void OnTemplateChanged()
        {
            if (TemplateChanged != null)
                TemplateChanged();
        }

        [ComVisible(false)]
        public delegate void TemplateChangedHandler();

        public event TemplateChangedHandler TemplateChanged;

        private string LastTemplateName
        {
            get
            {
                return AppConfiguration.GetValue(AppConfiguration.Current, "c2f9ba8b133b3924e93321d1673fe2427", string.Empty);
            }
            set
            {
                AppConfiguration.SetValue(AppConfiguration.Current, "c2f9ba8b133b3924e93321d1673fe2427", value);
            }
        }

        public ObservableCollection<DocumentSource> Templates
        {
            get { return templates; }
            set { templates = value; }
        }

        public DocumentSource SelectedTemplate
        {
            get { return selectedTemplate; }
            set
            {
                // Assigning the current value changes nothing. Assigning null raises the event but
                // keeps the last saved name.
                if (selectedTemplate != value)
                {
                    selectedTemplate = value;
                    if (selectedTemplate != null)
                        LastTemplateName = selectedTemplate.Name;
                    OnTemplateChanged();
                }
            }
        }

        public bool IsValidTemplate(string path)
        {
            if (!File.Exists(path))
                return false;
            if (!Path.GetExtension(path).Equals(".pdf", StringComparison.InvariantCultureIgnoreCase))
                return false;
            try
            {
                // A file is valid only if it exists, has a .pdf extension in any letter case, and
                // can be opened as a DocumentSource. The opened object is then discarded.
                new DocumentSource(path);
                return true;
            }
            catch (Exception ex)
            {
                CrashLogger.WriteToFile("Dragging template into pane that is not valid: " + path, ex);
                return false;
            }
        }

        public void ImportTemplate(string path)
        {
            var template = new DocumentSource(path);
            // These reads run before the copy, so if they throw for an unreadable PDF, nothing is
            // copied and the list is left unchanged.
            template.GetEntryDocuments();
            template.GetDocuments();
            PdfDocument document = template.GetFirstDocument();

            var target = Path.Combine(templateFolder, Path.GetFileName(path));

            if (File.Exists(target))
            {
                FileInfo info = new FileInfo(target);
                // Clearing the read-only flag lets File.Copy overwrite an existing template that
                // has the same file name.
                info.IsReadOnly = false;
            }

            // CreateDirectory does nothing when the folder already exists.
            var folder = Directory.CreateDirectory(templateFolder);
            File.Copy(path, target, true);
            // Any entry with the same Name is replaced. When nothing matches, FirstOrDefault
            // yields null and Remove simply returns false.
            var removed = Templates.Remove(Templates.FirstOrDefault(t => t.Name == template.Name));
            Templates.Add(template);
            SelectedTemplate = template;
        }
    }
}
