/*
 * Holds a titled, observable list of chart detail rows built from mission fields. Prompts become
 * form-field rows labelled through the package resolver, text fields become text rows, and any
 * other field type throws. Selecting a row sends its key and value through the messenger, stores
 * the same pair on the log sink and then runs an optional callback. The parameterless constructor
 * fills sample rows only in the WPF designer. ChartListItem is the abstract base that gives every
 * row its key and value.
 */
namespace Routing
{
	internal class ChartCollectionViewModel : NotifyPropertyChangedBase
	{
		private WindowMessenger _messenger;

		private ILogSink _logSink;

		private System.Action _onDelete;
		private readonly string _title;

		private readonly string _subtitle;

		private System.Collections.ObjectModel.ObservableCollection<ChartListItem> _items =
			new System.Collections.ObjectModel.ObservableCollection<ChartListItem>();

		public ChartCollectionViewModel()
		{
			// Outside the designer this constructor leaves Items empty and Title and Subtitle
			// null.
			if (System.ComponentModel.DesignerProperties.GetIsInDesignMode(new System.Windows.DependencyObject()))
			{
				Items.Add(new FormFieldItem(ResourceStrings.GetString(31505)));
				Items.Add(new FormFieldItem(ResourceStrings.GetString(31919)));
				Items.Add(new FormFieldItem(ResourceStrings.GetString(32205)));

				_title = nameof(Title);
				_subtitle = nameof(Subtitle);
			}
		}

		public ChartCollectionViewModel(System.Collections.Generic.IEnumerable<MissionField> fields,
			IPackageResolver resolver, string title, string subtitle, WindowMessenger messenger, ILogSink logSink, System.Action onDelete = null)
		{
			_title = title;
			_subtitle = subtitle;

			foreach (MissionField field in fields)
			{
				// Rows are created before the messenger, sink and callback fields are assigned, so
				// CreateItem relies only on the resolver.
				Items.Add(CreateItem(resolver, field));
			}

			_messenger = messenger;
			_logSink = logSink;
			_onDelete = onDelete;
		}

		public System.Collections.ObjectModel.ObservableCollection<ChartListItem> Items
		{
			get { return _items; }
			set
			{
				SetProperty(ref _items, value, nameof(Items));
			}
		}

		/// <summary>
		/// Queues a message carrying the log sink's id and the item's key and value, sets the same
		/// pair on the sink, then runs the delete callback if one was given.
		/// </summary>
		internal void SelectItem(ChartListItem item)
		{
			_messenger.QueueAndNotify(new XmlMessage(ResourceStrings.GetString(31396))
				.AddField("Entitlements", _logSink.Id)
				.AddField(ResourceStrings.GetString(11696), item.GetKey())
				.AddField(ResourceStrings.GetString(26830), item.GetValue()));

			_logSink.SetProperty(item.GetKey(), item.GetValue());
			
			// The field is read once into a local, so the null check and the call use the same
			// delegate.
			var onDelete = _onDelete;
			if (onDelete == null)
			{
				return;
			}

			onDelete();
		}

		private ChartListItem CreateItem(IPackageResolver resolver, MissionField field)
		{
			if (field is TextPrompt)
			{
				var prompt = (TextPrompt) field;
				// The resolver looks up the label by the prompt's name.
				string d = resolver.Resolve(prompt.Name).Label;
				return new FormFieldItem(this, prompt, d);
			}

			if (field is TextField)
			{
				return new TextItem((TextField) field);
			}

			// A single unsupported field aborts the whole constructor.
			throw new System.ArgumentException("Unknown avcs chart detail type", nameof(field));
		}

		public string Title
		{
			get { return _title; }
		}

		public string Subtitle
		{
			get { return _subtitle; }
		}
	}

	/// <summary>
	/// SelectItem reads the key and value from the same row for the message and for the sink.
	/// </summary>
	internal abstract class ChartListItem : NotifyPropertyChangedBase
	{
		public abstract string GetKey();

		public abstract string GetValue();
	}
}
