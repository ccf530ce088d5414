/*
 * WPF user control that plays a Lottie empty-list animation while it is visible and cancels it
 * when hidden. Visibility changes call StartAnimation or StopAnimation, which queue their work on
 * the application dispatcher. The list and toggle buttons are reset so they never keep a selection
 * or checked state.
 */
using AbCommons.Helper;
using LottieSharp;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;


namespace AntiLogger.View.Views
{
    /// <summary>
    /// Interaction logic for BlockedThreatListView.xaml
    /// </summary>
    public partial class BlockedThreatListView : UserControl
    {
        public BlockedThreatListView()
        {
            this.InitializeComponent();
            LottieLog.TraceEnabled = true;
        }

        private void Grid_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // NewValue carries the new IsVisible value as a boxed bool.
            if ((bool)e.NewValue)
            {
                this.StartAnimation();
            }
            else
            {
                this.StopAnimation();
            }
        }

        public void StartAnimation()
        {
            Application.Current.Dispatcher.BeginInvoke(new System.Threading.ThreadStart(() =>
            {
                // Pause, reload the file, then play, so the animation starts again each time the
                // view becomes visible.
                this.EmptyListAnimation.PauseAnimation();
                this.EmptyListAnimation.FileName = System.IO.Path.Combine(ApplicationPathHelper.GetApplicationPath(), "Assets/Animations/empty_list_animation.json");
                this.EmptyListAnimation.PlayAnimation();
            }));
        }

        private void StopAnimation()
        {
            Application.Current.Dispatcher.BeginInvoke(new System.Threading.ThreadStart(() =>
            {
                this.EmptyListAnimation.CancelAnimation();
            }));
        }

        private void preventSelection(object sender, SelectionChangedEventArgs e)
        {
            // Clearing every selection makes the list display-only. The SelectionChanged raised by
            // UnselectAll finds nothing left to clear.
            this.tlist.UnselectAll();
        }

        /// <summary>
        /// Unchecking at once means the toggle acts like a plain button and never stays checked.
        /// </summary>
        private void BlockButton_Checked(object sender, RoutedEventArgs e)
        {
            ((ToggleButton)sender).IsChecked = false;
        }
    }
}
