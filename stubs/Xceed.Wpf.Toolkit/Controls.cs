// Stand-in for the Extended WPF Toolkit (xmlns http://schemas.xceed.com/wpf/xaml/toolkit), which no
// registry here serves: MaskedTextBox, DateTimePicker and ColorPicker as plain text boxes that edit
// their values. Only the members the launcher's XAML and code use.
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// A text box with a mask: 'L' takes a letter, '0' a digit, any other character stays as
    /// written. An empty box shows the mask with '_' in each free place ("L:" reads "_:").
    /// </summary>
    public class MaskedTextBox : TextBox
    {
        public static readonly DependencyProperty MaskProperty = DependencyProperty.Register("Mask", typeof(string), typeof(MaskedTextBox),
            new PropertyMetadata("", (d, e) => ((MaskedTextBox)d).ShowPrompt()));

        public string Mask
        {
            get { return (string)GetValue(MaskProperty); }
            set { SetValue(MaskProperty, value); }
        }

        private void ShowPrompt()
        {
            MaxLength = Mask.Length;
            if (string.IsNullOrEmpty(Text))
                Text = new string(Mask.Select(c => c == 'L' || c == '0' ? '_' : c).ToArray());
        }

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            e.Handled = true;
            var text = Text.PadRight(Mask.Length, '_').ToCharArray();
            for (var i = 0; i < Mask.Length && e.Text.Length > 0; i++)
            {
                var c = e.Text[0];
                if ((Mask[i] == 'L' && char.IsLetter(c) || Mask[i] == '0' && char.IsDigit(c)) && (text[i] == '_' || i >= CaretIndex))
                {
                    text[i] = char.ToUpper(c);
                    Text = new string(text);
                    CaretIndex = i + 1;
                    return;
                }
            }
        }
    }

    public enum DateTimeFormat
    {
        ShortDate,
        Custom
    }

    /// <summary>
    /// A text box for a date and time: Value shows as FormatString (Format Custom) or as a short
    /// date, and a typed text that reads as a date sets Value when the box loses focus.
    /// </summary>
    public class DateTimePicker : TextBox
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(DateTime?), typeof(DateTimePicker),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((DateTimePicker)d).ShowValue()));

        public DateTime? Value
        {
            get { return (DateTime?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public DateTimeFormat Format { get; set; }

        public string FormatString { get; set; }

        private string Pattern
        {
            get { return Format == DateTimeFormat.Custom && !string.IsNullOrEmpty(FormatString) ? FormatString : "d"; }
        }

        private void ShowValue()
        {
            Text = Value.HasValue ? Value.Value.ToString(Pattern, CultureInfo.CurrentCulture) : "";
        }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            base.OnLostFocus(e);
            DateTime date;
            if (DateTime.TryParseExact(Text, Pattern, CultureInfo.CurrentCulture, DateTimeStyles.None, out date))
                Value = date;
            ShowValue();
        }
    }

    /// <summary>
    /// A text box for a colour: SelectedColor shows as #AARRGGBB, and a typed colour (a name or a
    /// #value) sets it when the box loses focus; the box takes the colour as its background.
    /// </summary>
    public class ColorPicker : TextBox
    {
        public static readonly DependencyProperty SelectedColorProperty = DependencyProperty.Register("SelectedColor", typeof(Color?), typeof(ColorPicker),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((ColorPicker)d).ShowColor()));

        public Color? SelectedColor
        {
            get { return (Color?)GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }

        private void ShowColor()
        {
            Text = SelectedColor.HasValue ? SelectedColor.Value.ToString() : "";
            Background = SelectedColor.HasValue ? new SolidColorBrush(SelectedColor.Value) : null;
        }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            base.OnLostFocus(e);
            try
            {
                SelectedColor = (Color)ColorConverter.ConvertFromString(Text);
            }
            catch (FormatException)
            {
            }
            ShowColor();
        }
    }
}
