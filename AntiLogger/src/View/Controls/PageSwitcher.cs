using System.Windows.Controls;

namespace AntiLogger.View.Controls
{
    /// <summary>Shows one page of the main window at a time.</summary>
    public class PageSwitcher : ContentControl
    {
        public UserControl ActualPage => Content as UserControl;

        /// <summary>A null page keeps the page that is shown.</summary>
        public void ShowPage(UserControl page)
        {
            if (page != null)
            {
                Content = page;
            }
        }
    }
}
