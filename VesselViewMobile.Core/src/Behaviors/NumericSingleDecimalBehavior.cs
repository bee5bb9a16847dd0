/*
 * Keeps an Entry's text to a number with at most one digit after the culture's decimal separator,
 * no doubled separator, no more than 9999 and no less than the negative of MinValue. Each rejected
 * keystroke is undone by dropping the last character. Setting Text raises TextChanged again, so
 * the shortened text passes through the same checks.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace VesselViewMobile.Core.Behaviors
{
    public class NumericSingleDecimalBehavior : BehaviorBase<Entry>
    {
        /// <summary>
        /// Bindable, so the lower bound can come from a two-way binding. The default of 0 rejects
        /// any negative number.
        /// </summary>
        public static readonly BindableProperty MinValueProperty =
            BindableProperty.Create<NumericSingleDecimalBehavior, double>(p => p.MinValue, 0, BindingMode.TwoWay,
                propertyChanged: HandleTextChanged);

        public double MinValue
        {
            get { return (double)GetValue(MinValueProperty); }
            set { SetValue(MinValueProperty, value); }
        }

        const double MAX_FUEL = 9999;
        const double MIN_FUEL = 0;

        private static void HandleTextChanged(BindableObject bindable, double oldValue, double newValue)
        {
            ((NumericSingleDecimalBehavior)bindable).MinValue = newValue;
        }

        protected override void OnAttachedTo(Entry entry)
        {
            entry.TextChanged += OnEntryTextChanged;
            base.OnAttachedTo(entry);
        }

        protected override void OnDetachingFrom(Entry entry)
        {
            entry.TextChanged -= OnEntryTextChanged;
            base.OnDetachingFrom(entry);
        }

        void OnEntryTextChanged(object sender, TextChangedEventArgs args)
        {
            if (!string.IsNullOrWhiteSpace(args.NewTextValue))
            {
                var separator = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
                var separatorIndex = args.NewTextValue.IndexOf(separator);

                if (separatorIndex != -1)
                {
                    // More than one character after the separator is trimmed. For example, "12.34"
                    // has its separator at index 2, and 2+2 < 5, so it becomes "12.3".
                    if ((separatorIndex + 2) < args.NewTextValue.Length)
                    {
                        ((Entry)sender).Text = args.NewTextValue.Remove(args.NewTextValue.Length - 1);
                    }
                    else
                    {
                        if (args.NewTextValue.Length >= (separatorIndex + 2))
                        {
                            // Exactly one character follows the separator and it is a second
                            // separator, so "12.." becomes "12.".
                            if (args.NewTextValue[separatorIndex + 1].ToString() == separator)
                            {
                                ((Entry)sender).Text = args.NewTextValue.Remove(args.NewTextValue.Length - 1);
                            }
                        }
                    }
                }

                // Parses with the current culture, matching the separator used above. With
                // MinValue 50, "-60" is below -50 and becomes "-6", and "99999" becomes "9999".
                if (double.TryParse(args.NewTextValue, out double result))
                {
                    if ((result > MAX_FUEL) ||
                        (result < (MinValue * -1)))
                        ((Entry)sender).Text = args.NewTextValue.Remove(args.NewTextValue.Length - 1);
                }
            }
        }
    }
}
