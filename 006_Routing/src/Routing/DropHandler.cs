/*
 * Handles drag-and-drop of template files onto a panel. While a drag is over the panel, the copy
 * effect is shown only when exactly one file is dragged and the template library accepts it. On
 * drop, that single file is imported into the library.
 */
using System;
using System.Linq;
using System.Windows;

namespace Routing
{
    class DropHandler
    {
        private TemplateLibrary templateLibrary;

        public DropHandler(TemplateLibrary library)
        {
            templateLibrary = library;
        }

        public void OnDragEnter(object sender, DragEventArgs e)
        {
            try
            {
                // Effects is reset to None first, so if the validation throws and is caught below,
                // the drop stays refused.
                e.Effects = DragDropEffects.None;
                if (IsSingleValidTemplate(e))
                    e.Effects = DragDropEffects.Copy;
            }
            catch (Exception ex)
            {
                CrashLogger.WriteToFile("Panel_DragOver", ex);
            }
            finally
            {
                // Setting Handled in finally stops the event from routing further even when
                // validation threw.
                e.Handled = true;
            }
        }

        public void OnDrop(object sender, DragEventArgs e)
        {
            e.Handled = true;

            var files = (string[])e.Data.GetData(DataFormats.FileDrop);
            // Drops of several files are ignored without any message; only a single file is
            // imported.
            if (files.Length == 1)
                templateLibrary.ImportTemplate(files.First());
        }

        private bool IsSingleValidTemplate(DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
                // Dragging two PDFs together returns false here, so the cursor shows that the drop
                // is not allowed.
                if (files.Length != 1)
                {
                    return false;
                }
                return templateLibrary.IsValidTemplate(files[0]);
            }
            return false;
        }
    }
}
