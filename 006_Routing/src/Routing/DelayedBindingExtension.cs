namespace Routing
{
    #region Using Directives

    using System;
    using System.ComponentModel;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;
    using System.Windows.Markup;

    #endregion

    /// <summary>
    /// The delayed binding extension.
    /// </summary>
    [MarkupExtensionReturnType(typeof(object))]
    public class DelayedBindingExtension : MarkupExtension
    {
        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DelayedBindingExtension"/> class. 
        /// </summary>
        public DelayedBindingExtension()
        {
            // Default debounce of half a second when markup gives no Delay.
            this.Delay = TimeSpan.FromSeconds(0.5);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DelayedBindingExtension"/> class. 
        /// </summary>
        /// <param name="path">
        /// The path.
        /// </param>
        public DelayedBindingExtension(PropertyPath path)
            : this()
        {
            // Supports the positional form, e.g. {DelayedBinding Name}.
            this.Path = path;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets Converter.
        /// </summary>
        public IValueConverter Converter { get; set; }

        /// <summary>
        /// Gets or sets ConverterParameter.
        /// </summary>
        public object ConverterParameter { get; set; }

        /// <summary>
        /// Gets or sets ElementName.
        /// </summary>
        public string ElementName { get; set; }

        /// <summary>
        /// Gets or sets RelativeSource.
        /// </summary>
        public RelativeSource RelativeSource { get; set; }

        /// <summary>
        /// Gets or sets Source.
        /// </summary>
        public object Source { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether ValidatesOnDataErrors.
        /// </summary>
        public bool ValidatesOnDataErrors { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether ValidatesOnExceptions.
        /// </summary>
        public bool ValidatesOnExceptions { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether NotifyOnValidationError.
        /// </summary>
        public bool NotifyOnValidationError { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether DelayReturn.
        /// </summary>
        public bool DelayReturn { get; set; }

        /// <summary>
        /// Gets or sets UpdateSourceTrigger.
        /// </summary>
        public UpdateSourceTrigger UpdateSourceTrigger { get; set; }

        /// <summary>
        /// Gets or sets Delay.
        /// </summary>
        public TimeSpan Delay { get; set; }

        /// <summary>
        /// Gets or sets Path.
        /// </summary>
        [ConstructorArgument("path")]
        public PropertyPath Path { get; set; }

        /// <summary>
        /// Gets or sets ConverterCulture.
        /// </summary>
        [TypeConverter(typeof(CultureInfoIetfLanguageTagConverter))]
        public CultureInfo ConverterCulture { get; set; }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// The provide value.
        /// </summary>
        /// <param name="serviceProvider">
        /// The service provider.
        /// </param>
        /// <returns>
        /// The <see cref="object"/>.
        /// </returns>
        /// <exception cref="NotSupportedException">
        /// </exception>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Without a provide-value target, for example in some design-time or template
            // contexts, null is returned and no binding is made.
            IProvideValueTarget provideValueTarget = serviceProvider.GetService(typeof(IProvideValueTarget)) as IProvideValueTarget;
            if (provideValueTarget != null)
            {
                DependencyObject targetObject = provideValueTarget.TargetObject as DependencyObject;
                DependencyProperty targetProperty = provideValueTarget.TargetProperty as DependencyProperty;

                // The binding needs a dependency property on a dependency object; plain CLR
                // properties or setters end here.
                if (targetProperty == null || targetObject == null)
                {
                    throw new NotSupportedException(
                        string.Format(
                            "AutoBindingExtension can only be used on DependencyProperty of a DependencyObject, not {0} of {1}.", 
                            provideValueTarget.TargetProperty, 
                            provideValueTarget.TargetObject));
                }

                Binding binding = new Binding();
                binding.Path = this.Path;
                binding.Converter = this.Converter;
                binding.ConverterCulture = this.ConverterCulture;
                binding.ConverterParameter = this.ConverterParameter;

                // Only set when given, because Binding allows just one of ElementName,
                // RelativeSource and Source; assigning a second throws.
                if (this.ElementName != null)
                {
                    binding.ElementName = this.ElementName;
                }

                if (this.RelativeSource != null)
                {
                    binding.RelativeSource = this.RelativeSource;
                }

                if (this.Source != null)
                {
                    binding.Source = this.Source;
                }

                binding.ValidatesOnDataErrors = this.ValidatesOnDataErrors;
                binding.ValidatesOnExceptions = this.ValidatesOnExceptions;
                binding.NotifyOnValidationError = this.NotifyOnValidationError;
                // Copied for completeness but replaced with Explicit inside DelayedBinding.Bind.
                binding.UpdateSourceTrigger = this.UpdateSourceTrigger;

                // DelayReturn is passed as the KeyReturn flag: true disables the Enter shortcut.
                return DelayedBinding.Bind(targetObject, targetProperty, this.Delay, this.DelayReturn, binding);
            }

            return null;
        }

        #endregion
    }
}
