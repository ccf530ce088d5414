// Stand-in for the maker's application framework (AbDefault): a plain trial screen that says the
// copy is not licensed, lists the features and closes on its button.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace AbDefault.View.Controls.TrialScreen
{
    public class TrialRunningScreen : UserControl
    {
        public static readonly DependencyProperty Feature1Property = DependencyProperty.Register(nameof(Feature1), typeof(string), typeof(TrialRunningScreen));
        public static readonly DependencyProperty Feature2Property = DependencyProperty.Register(nameof(Feature2), typeof(string), typeof(TrialRunningScreen));
        public static readonly DependencyProperty Feature3Property = DependencyProperty.Register(nameof(Feature3), typeof(string), typeof(TrialRunningScreen));
        public static readonly DependencyProperty Feature4Property = DependencyProperty.Register(nameof(Feature4), typeof(string), typeof(TrialRunningScreen));
        public static readonly DependencyProperty Feature5Property = DependencyProperty.Register(nameof(Feature5), typeof(string), typeof(TrialRunningScreen));

        public event EventHandler OnClose;

        public TrialRunningScreen()
        {
            var panel = new StackPanel { Margin = new Thickness(24) };
            panel.Children.Add(new TextBlock { Text = "This copy is not licensed. It runs as a trial.", FontSize = 16, Margin = new Thickness(0, 0, 0, 12) });
            foreach (var property in new[] { Feature1Property, Feature2Property, Feature3Property, Feature4Property, Feature5Property })
            {
                var feature = new TextBlock();
                feature.SetBinding(TextBlock.TextProperty, new Binding(property.Name) { Source = this });
                panel.Children.Add(feature);
            }
            var close = new Button { Content = "OK", Margin = new Thickness(0, 12, 0, 0), HorizontalAlignment = HorizontalAlignment.Right, MinWidth = 80 };
            close.Click += (sender, e) => OnClose?.Invoke(this, EventArgs.Empty);
            panel.Children.Add(close);
            Content = panel;
        }

        public string Feature1 { get => (string)GetValue(Feature1Property); set => SetValue(Feature1Property, value); }
        public string Feature2 { get => (string)GetValue(Feature2Property); set => SetValue(Feature2Property, value); }
        public string Feature3 { get => (string)GetValue(Feature3Property); set => SetValue(Feature3Property, value); }
        public string Feature4 { get => (string)GetValue(Feature4Property); set => SetValue(Feature4Property, value); }
        public string Feature5 { get => (string)GetValue(Feature5Property); set => SetValue(Feature5Property, value); }
    }
}
