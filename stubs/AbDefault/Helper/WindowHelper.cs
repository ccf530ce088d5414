// Stand-in for the maker's application framework (AbDefault): sizes a window to its content.
using System.Windows;

namespace AbCommons.Helper
{
    public static class WindowHelper
    {
        public static void ResizeToContent(Window window, FrameworkElement content)
        {
            content.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            window.Width = double.NaN;
            window.Height = double.NaN;
            window.SizeToContent = SizeToContent.WidthAndHeight;
        }
    }
}
