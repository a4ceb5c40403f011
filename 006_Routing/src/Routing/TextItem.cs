/*
 * Defines two chart-list entries, each of which gives a key and a value string through GetKey and
 * GetValue. TextItem copies a text field's text once and uses a fixed resource key. FormFieldItem
 * wraps a TextPrompt and takes its key, label and line limits from that prompt. It also holds an
 * editable value, and a change to that value selects the item in the collection that owns it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using System.Net.Http;
using static System.ComponentModel.DesignerProperties;

namespace Routing
{
    class TextItem : ChartListItem
    {
        public TextItem(TextField field)
        {
            this.Text = field.Text;
        }

        public override string GetKey()
        {
            return ResourceStrings.GetString(32920);
        }

        string text;
        public string Text
        {
            get => this.text;
            private set => this.text = value;
        }

        public override string GetValue()
        {
            return this.Text;
        }
    }
    class FormFieldItem : ChartListItem
    {
        private readonly TextPrompt prompt;
        private string value = string.Empty;
        ChartCollectionViewModel collection;
        public FormFieldItem()
        {
            // The parameterless and XML constructors fill prompt and Value only under the WPF
            // designer, which gives sample content. They never set collection.
            if (GetIsInDesignMode(new DependencyObject()))
            {
                this.prompt = new TextPrompt(XElement.Parse(ResourceStrings.GetString(32933)));
                this.Value = ResourceStrings.GetString(33383);
            }
        }

        public FormFieldItem(string xml)
        {
            if (GetIsInDesignMode(new DependencyObject()))
            {
                this.prompt = new TextPrompt(XElement.Parse(xml));
                this.Value = ResourceStrings.GetString(33383);
            }
        }

        public FormFieldItem(ChartCollectionViewModel collection, TextPrompt prompt, string value)
        {
            this.prompt = prompt;
            this.collection = collection;
            this.value = value;
        }

        public override string GetKey()
        {
            return this.Name;
        }

        private TextPrompt Field => this.prompt;

        public string Name => this.Field.Name;

        public string Label => this.Field.Label;

        public int MinLines => this.Field.MinLines;

        public int MaxLines => this.Field.MaxLines;

        /// <summary>
        /// Multi-line entry and wrapping both follow MaxLines. For example, a MaxLines of 1 gives
        /// no returns and NoWrap, while a MaxLines of 4 gives returns and Wrap.
        /// </summary>
        public bool AcceptsReturn => this.Field.MaxLines > 1;

        public System.Windows.TextWrapping TextWrapping => this.AcceptsReturn ? System.Windows.TextWrapping.Wrap : System.Windows.TextWrapping.NoWrap;

        public string Value
        {
            get => this.value;
            set
            {
                // Selection is requested only when SetProperty returns true. Designer-built items
                // have a null collection, so the ?. skips the call for them.
                if (this.SetProperty<string>(ref this.value, value, ResourceStrings.GetString(26830)))
                {
                    this.collection?.SelectItem(this);
                }
            }
        }

        public override string GetValue()
        {
            return this.Value;
        }
    }
}
