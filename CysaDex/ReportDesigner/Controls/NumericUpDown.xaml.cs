/*
 * A numeric spinner control and a double-to-string converter. Value is a dependency property that
 * binds two-way by default, so a bound source stays in step with the control. The up and down
 * buttons add or subtract Increment and clamp only against the limit they move toward. Leaving the
 * text box parses its text into Value, falling back to 0 when parsing fails. The converter turns
 * any value into its ToString text and parses text back to a double, returning "0" or 0 if either
 * direction throws.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;

namespace CysaDex.ReportDesigner.Controls
{
    /// <summary>
    /// Interaction logic for NumericUpDown.xaml
    /// </summary>
    /**********************************************************************************
     * 使用范例：
     * <CysaDex:NumericUpDown Value="{Binding Width, ElementName=designer1, Mode=TwoWay}" MinValue="250"/>
    **********************************************************************************/
    public partial class NumericUpDown : UserControl, INotifyPropertyChanged
    {
        public NumericUpDown()
        {
            this.InitializeComponent();
        }
        public static readonly DependencyProperty ValueProperty =
                       DependencyProperty.Register("Value", typeof(double), typeof(NumericUpDown),
                               new FrameworkPropertyMetadata((double)0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public double Value
        {
            get
            {
                return (double)GetValue(ValueProperty);
            }
            set
            {
                SetValue(ValueProperty, value);
            }
        }

        /// <summary>
        /// Increment, MaxValue and MinValue are plain CLR properties, so they cannot be binding
        /// targets. Increment and MinValue start at 0 and MaxValue at double.MaxValue unless set.
        /// </summary>
        public double Increment
        {
            get;
            set; 
        }

        public double MaxValue
        {
            get;
            set;
        } = double.MaxValue;
        public double MinValue
        {
            get;
            set;
        }
        private void UpButton_Click(object sender, RoutedEventArgs e)
        {
            // Example: Value 10, Increment 5 and MaxValue 12 give 15, which is clamped to 12;
            // MinValue is not checked on the way up.
            double value = Value + Increment;

            if (value > MaxValue)
                this.Value = MaxValue;
            else
                this.Value = value;
        }

        private void DownButton_Click(object sender, RoutedEventArgs e)
        {
            double value = Value - Increment;

            if (value < MinValue)
                this.Value = MinValue;
            else
                this.Value = value;
        }

        private void ValueText_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                // Parsing uses the current culture, and typed text is not held to MinValue or
                // MaxValue; empty or malformed text sets Value to 0.
                this.Value = Double.Parse(ValueText.Text);
            }
            catch (Exception ex)
            {
                this.Value = 0;
            }
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        public void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

    }
    [ValueConversion(typeof(double), typeof(String))]
    public class DoubleValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                // A null value throws here and is turned into "0".
                return value.ToString();
            }
            catch (Exception ex)
            {
                return "0";
            }

        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                // A non-string value fails the cast and malformed text fails Parse; both fall
                // through to the catch.
                return Double.Parse((string)value);
            }
            catch (Exception ex)
            {
                return 0;
            }

        }
    }
}
