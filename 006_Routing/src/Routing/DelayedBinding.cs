namespace Routing
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Threading;

    /// <summary>
    /// The delayed binding.
    /// </summary>
    public class DelayedBinding
    {
        #region Fields

        /// <summary>
        /// The _expression.
        /// </summary>
        private readonly BindingExpressionBase _expression;

        /// <summary>
        /// The _timer.
        /// </summary>
        private readonly DispatcherTimer _timer;

        /// <summary>
        /// The _explicit control return bool.
        /// </summary>
        private bool explicitControlReturnBool;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DelayedBinding"/> class. 
        /// </summary>
        /// <param name="bindingExpression">
        /// The binding expression.
        /// </param>
        /// <param name="target">
        /// The target.
        /// </param>
        /// <param name="prop">
        /// The prop.
        /// </param>
        /// <param name="delayTime">
        /// The delay time.
        /// </param>
        /// <param name="KeyReturn">
        /// The key Return.
        /// </param>
        protected DelayedBinding(
            BindingExpressionBase bindingExpression, DependencyObject target, DependencyProperty prop, TimeSpan delayTime, bool KeyReturn)
        {
            // Defers a two-way binding's source update until the value has been unchanged for the
            // delay, or Enter is released.
            this._expression = bindingExpression;
            this.explicitControlReturnBool = KeyReturn;

            DependencyPropertyDescriptor dpd = DependencyPropertyDescriptor.FromProperty(prop, target.GetType());
            // AddValueChanged holds a strong reference to this instance, which keeps it alive
            // without any field referencing it.
            dpd.AddValueChanged(target, this.propertyValueChanged);

            // Only FrameworkElements get the Enter shortcut; other targets update only when the
            // timer fires.
            if (target is FrameworkElement)
            {
                ((FrameworkElement)target).KeyUp += this.DelayedBinding_KeyUp;
                // The value-change subscription lives only while the element is in a loaded tree.
                ((FrameworkElement)target).Unloaded += (s, e) => dpd.RemoveValueChanged(target, this.propertyValueChanged);
                ((FrameworkElement)target).Loaded += (s, e) =>
                {
                    dpd.RemoveValueChanged(target, this.propertyValueChanged);
                    dpd.AddValueChanged(target, this.propertyValueChanged);
                };
            }

            this._timer = new DispatcherTimer();
            this._timer.Tick += Timer_Tick;
            this._timer.Interval = delayTime;
        }

        #endregion

        #region Methods

        /// <summary>
        /// The delayed binding_ key up.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void DelayedBinding_KeyUp(object sender, KeyEventArgs e)
        {
            // When the flag passed as KeyReturn is set, Enter does not commit and only the timer
            // does.
            if (e.Key == Key.Return && !this.explicitControlReturnBool)
            {
                // Stop first, so the pending tick does not push the same value a second time.
                this._timer.Stop();
                this._expression.UpdateSource();
            }
        }

        /// <summary>
        /// The property value changed.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void propertyValueChanged(object sender, EventArgs e)
        {
            // Restarting on every change makes it a debounce: with 0.5 s delay, typing every 0.3 s
            // never commits until a 0.5 s pause.
            this._timer.Stop();
            this._timer.Start();
        }

        /// <summary>
        /// The timer_ tick.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void Timer_Tick(object sender, EventArgs e)
        {
            // One-shot: the timer stays stopped until the next value change.
            this._timer.Stop();
            this._expression.UpdateSource();
        }

        #endregion

        /// <summary>
        /// The bind.
        /// </summary>
        /// <param name="element">
        /// The element.
        /// </param>
        /// <param name="p">
        /// The p.
        /// </param>
        /// <param name="delayTime">
        /// The delay time.
        /// </param>
        /// <param name="KeyReturn">
        /// The key Return.
        /// </param>
        /// <param name="binding">
        /// The binding.
        /// </param>
        /// <returns>
        /// The <see cref="object"/>.
        /// </returns>
        public static object Bind(
            System.Windows.DependencyObject element, System.Windows.DependencyProperty p, TimeSpan delayTime, bool KeyReturn, Binding binding)
        {
            // Explicit trigger is forced so only this class pushes values to the source,
            // overriding whatever trigger the caller set.
            binding.Mode = BindingMode.TwoWay;
            binding.UpdateSourceTrigger = UpdateSourceTrigger.Explicit;
            // The instance is not stored; its event subscriptions keep it alive.
            new DelayedBinding(BindingOperations.SetBinding(element, p, binding), element, p, delayTime, KeyReturn);

            // Returns the value already produced by the binding, so the markup extension result
            // does not overwrite it.
            return element.GetValue(p);
        }
    }
}
