/*
 * Checks an Entry's text against an engine serial pattern on every change and exposes the outcome
 * as the read-only bindable IsValid. When the check fails, the text turns red, and each outcome is
 * broadcast through MessagingCenter.
 */
using System;
using Xamarin.Forms;
using System.Text.RegularExpressions;

namespace VesselViewMobile.Core.Behaviors
{
    public class SerialNumberBehavior : Behavior<Entry>
    {
        /// <summary>
        ///  Regex to validate serial numbers
        /// </summary>
        /// <remarks>
        ///  Validates the following:
        ///  Engine Family (1 digit)
        ///  Engine Type (1 character)
        ///  Serial Number (0-6 digits)
        /// </remarks>
        /// examples: 0M, 1A1234
        /// reference https://regex101.com/r/N37YyO/3
        const string engineSerialRegex = @"(\A(0|1|2|8){1}\Z)|(\A((0|1|2|8)((?<=0)(L|M|P|W|T)|(?<=1)(A|B|C)|(?<=2)(A|B)|(?<=8)8))(\d{0,6}\Z))";
        /// <summary>
        /// The key stays private so only this behavior can set IsValid; bindings read it through
        /// IsValidProperty.
        /// </summary>
        private static readonly BindablePropertyKey IsValidPropertyKey = BindableProperty.CreateReadOnly(
    propertyName: "IsValid",
    returnType: typeof(bool),
    declaringType: typeof(SerialNumberBehavior),
    defaultValue: default(bool));

        public static readonly BindableProperty IsValidProperty = IsValidPropertyKey.BindableProperty;

        public bool IsValid
        {
            get { return (bool)GetValue(IsValidProperty); }
            private set { SetValue(IsValidPropertyKey, value); }
        }

        protected override void OnAttachedTo(Entry bindable)
        {
            bindable.TextChanged += HandleTextChanged;
        }

        void HandleTextChanged(object sender, TextChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(e.NewTextValue))
            {
                // Matching ignores case, so "0m" passes like "0M". The lookbehinds tie each type
                // letter to the digit before it, so "1B123" passes and "2C" fails. A match taking
                // over 250 ms throws RegexMatchTimeoutException.
                IsValid = Regex.IsMatch(e.NewTextValue, engineSerialRegex, RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(250));
            }
            else
            {
                // Empty text counts as valid, so a cleared field is not shown in red.
                IsValid = true;
            }
            ((Entry)sender).TextColor = IsValid ? Color.Default : Color.Red;
            // Subscribers must listen for a SerialNumberBehavior sender with a bool argument under
            // this message name.
            MessagingCenter.Send(this, "ENGINE_SERIAL_VALIDATION", IsValid);
        }

        protected override void OnDetachingFrom(Entry bindable)
        {
            bindable.TextChanged -= HandleTextChanged;
        }
    }

}
