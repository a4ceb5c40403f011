// Stand-in for the control suite's rich-text editor (RadRichTextBox, namespace Telerik.Windows.Controls),
// its context menu (Telerik.Windows.Controls.RichTextBoxUI[.Menus]) and its commands
// (Telerik.Windows.Documents.RichTextBoxCommands): a plain control holding a document, with the
// members the route notes page uses. It renders no editing surface.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Telerik.Windows.Controls.RichTextBoxUI.Menus;
using Telerik.Windows.Documents.Model;
using Telerik.Windows.Documents.RichTextBoxCommands;

namespace Telerik.Windows.Controls
{
    public class RadRichTextBox : Control
    {
        private readonly RichTextBoxUI.ContextMenu contextMenu = new RichTextBoxUI.ContextMenu();

        public RadRichTextBox()
        {
            ContextMenu = contextMenu;
            contextMenu.Opened += (s, e) => contextMenu.RaiseShowing();
        }

        public event EventHandler<HyperlinkClickedEventArgs> HyperlinkClicked;

        public RadDocument Document { get; set; } = new RadDocument();

        public bool IsReadOnly { get; set; }

        public RichTextBoxCommands Commands { get; } = new RichTextBoxCommands();

        public IList<ICommand> RegisteredApplicationCommands { get; } = new List<ICommand>();

        /// <summary>Appends a hyperlink range with the given text to the last paragraph.</summary>
        public void InsertHyperlink(HyperlinkInfo info, string text)
        {
            if (IsReadOnly)
            {
                return;
            }
            Section section = Document.Sections.LastOrDefault();
            if (section == null)
            {
                section = new Section();
                Document.Sections.Add(section);
            }
            Paragraph paragraph = section.Blocks.OfType<Paragraph>().LastOrDefault();
            if (paragraph == null)
            {
                paragraph = new Paragraph();
                section.Blocks.Add(paragraph);
            }
            int id = Document.EnumerateChildrenOfType<HyperlinkRangeStart>().Select(h => h.AnnotationID).DefaultIfEmpty(0).Max() + 1;
            paragraph.Inlines.Add(new HyperlinkRangeStart { AnnotationID = id, HyperlinkInfo = info });
            paragraph.Inlines.Add(new Span(text) { StyleName = RadDocumentDefaultStyles.HyperlinkStyleName });
            paragraph.Inlines.Add(new HyperlinkRangeEnd { AnnotationID = id });
        }

        /// <summary>Reports a click on a hyperlink; returns whether a handler took it.</summary>
        protected internal bool OnHyperlinkClicked(HyperlinkInfo info)
        {
            HyperlinkClickedEventArgs args = new HyperlinkClickedEventArgs(info.NavigateUri);
            HyperlinkClicked?.Invoke(this, args);
            return args.Handled;
        }
    }
}

namespace Telerik.Windows.Controls.RichTextBoxUI
{
    /// <summary>Editor context menu; Showing lets the page change its groups before they are shown.</summary>
    public class ContextMenu : System.Windows.Controls.ContextMenu
    {
        private readonly ContextMenuGroupCollection groups = new ContextMenuGroupCollection
        {
            new ContextMenuGroup
            {
                new RadMenuItem { Header = "Cut", Command = ApplicationCommands.Cut },
                new RadMenuItem { Header = "Copy", Command = ApplicationCommands.Copy },
                new RadMenuItem { Header = "Paste", Command = ApplicationCommands.Paste },
                new RadMenuItem { Header = "Spelling", Command = new ShowSpellCheckingDialogCommand() }
            }
        };

        public event EventHandler<Menus.ContextMenuEventArgs> Showing;

        internal void RaiseShowing()
        {
            Showing?.Invoke(this, new Menus.ContextMenuEventArgs(groups));
            Items.Clear();
            foreach (ContextMenuGroup group in groups)
            {
                foreach (RadMenuItem item in group.Where(i => i.Visibility == Visibility.Visible))
                {
                    Items.Add(item);
                }
            }
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is RadMenuItem || base.IsItemItsOwnContainerOverride(item);
        }
    }
}

namespace Telerik.Windows.Controls.RichTextBoxUI.Menus
{
    public class ContextMenuGroup : List<RadMenuItem>
    {
    }

    public class ContextMenuGroupCollection : List<ContextMenuGroup>
    {
    }

    public class ContextMenuEventArgs : EventArgs
    {
        public ContextMenuEventArgs(ContextMenuGroupCollection groups)
        {
            ContextMenuGroupCollection = groups;
        }

        public ContextMenuGroupCollection ContextMenuGroupCollection { get; }
    }
}

namespace Telerik.Windows.Documents.RichTextBoxCommands
{
    /// <summary>New and old value of a toggled style property, such as bold.</summary>
    public class StylePropertyChangedEventArgs<T> : EventArgs
    {
        public StylePropertyChangedEventArgs(T oldValue, T newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public T OldValue { get; }

        public T NewValue { get; }
    }

    /// <summary>Command that toggles a style property and reports its new state.</summary>
    public class ToggleStyleCommand : ICommand
    {
        private bool state;

        public event EventHandler CanExecuteChanged;

        public event EventHandler<StylePropertyChangedEventArgs<bool>> ToggleStateChanged;

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            bool old = state;
            state = !state;
            ToggleStateChanged?.Invoke(this, new StylePropertyChangedEventArgs<bool>(old, state));
        }
    }

    /// <summary>The editor's commands that the page listens to.</summary>
    public class RichTextBoxCommands
    {
        public ToggleStyleCommand ToggleBoldCommand { get; } = new ToggleStyleCommand();

        public ToggleStyleCommand ToggleItalicCommand { get; } = new ToggleStyleCommand();
    }

    /// <summary>Opens the spell-checking dialog; the stand-in editor has no spell checker, so it is never available.</summary>
    public class ShowSpellCheckingDialogCommand : ICommand
    {
        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return false;
        }

        public void Execute(object parameter)
        {
        }
    }
}
