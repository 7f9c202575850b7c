/*
 * Extends a slider with an int CompletedValue dependency property that follows Value, but holds it
 * back while the thumb is dragged and writes it once, when the drag completes, so a binding to it
 * sees only settled positions. The two flags are shared state: _duringThumbDrag mutes the
 * Value-to-CompletedValue push, and _duringClearBinding mutes both directions while a binding is
 * removed. Setting CompletedValue moves Value, which sets CompletedValue again to the same number;
 * WPF raises change callbacks only on a real change, so the echo stops there.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace EPPlus.UI
{
    /// <summary>
    /// Slider override compabible with via databinding.
    /// </summary>
    public class CustomSlider : Slider
    {
        private bool _duringThumbDrag = false;
        private bool _duringClearBinding = false;

        #region DP "CompletedValue"

        public int CompletedValue
        {
            get
            {
                return (int)GetValue(CompletedValueProperty);
            }
            set
            {
                SetValue(CompletedValueProperty, value);
            }
        }

        public static readonly DependencyProperty CompletedValueProperty = DependencyProperty.Register(
            nameof(CompletedValue),
            typeof(int),
            typeof(CustomSlider),
            new FrameworkPropertyMetadata(0, new PropertyChangedCallback(OnPropertyChanged)),
            new ValidateValueCallback(ValidateCompletedValueProperty));

        private static bool ValidateCompletedValueProperty(object value)
        {
            // Only a boxed int passes, so setting a double or long throws.
            return value != null && value.GetType() == typeof(int);
        }

        private static void OnPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var slider = obj as CustomSlider;

            if (slider == null)
            {
                return;
            }

            if (e.Property == CompletedValueProperty
                && !slider._duringClearBinding)
            {
                slider.Value = (int)e.NewValue;
            }
        }

        #endregion

        /// <summary>
        /// Constructor.
        /// </summary>
        public CustomSlider()
        {
            ValueChanged += CustomSlider_ValueChanged;
        }

        /// <summary>
        /// Remove DP binding.
        /// </summary>
        public void ClearBinding(DependencyProperty dp)
        {
            if (dp == RangeBase.ValueProperty
                || dp == CompletedValueProperty)
            {
                // The flag stays set during the clear so the value the property reverts to is not
                // copied into the other property.
                _duringClearBinding = true;
                BindingOperations.ClearBinding(this, dp);
                _duringClearBinding = false;
            }
        }

        #region Event Handling

        private void CustomSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!_duringThumbDrag
                && !_duringClearBinding)
            {
                // The cast truncates, e.g. a Value of 3.7 yields 3.
                CompletedValue = (int)e.NewValue;
            }
        }

        /// <summary>
        /// Start dragging.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnThumbDragStarted(DragStartedEventArgs e)
        {
            base.OnThumbDragStarted(e);
            _duringThumbDrag = true;
        }

        /// <summary>
        /// End dragging.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnThumbDragCompleted(DragCompletedEventArgs e)
        {
            base.OnThumbDragCompleted(e);
            _duringThumbDrag = false;
            // Commits the final thumb position once, since ValueChanged ignored every step of the
            // drag.
            CompletedValue = (int)Value;
        }

        #endregion
    }
}
