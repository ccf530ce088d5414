/*
 * Plays a Lottie animation while the empty-list grid is visible and cancels it once the grid is
 * hidden. Both steps are queued on the dispatcher captured at construction. The view also clears
 * any list selection as it happens and unchecks toggle buttons right after they are checked.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using AbCommons.Helper;
using LottieSharp;

namespace AntiLogger.View.Views
{
    /// <summary>
    /// Interaction logic for ThreatlistView.xaml
    /// </summary>
    public partial class ThreatlistView : UserControl
    {

        /// <summary>
        /// Set in the constructor, so it is the dispatcher of the thread that built the control.
        /// </summary>
        private Dispatcher dispatcher;
        public ThreatlistView()
        {
            InitializeComponent();
            dispatcher = Dispatcher.CurrentDispatcher;
        }

        private void preventSelection(object sender, SelectionChangedEventArgs e)
        {
            tlist.UnselectAll(); // Deselect any items selected by the mouse scroll wheel
        }
        private void BlockButton_Checked(object sender, RoutedEventArgs e)
        {
            // WPF bug: Button remains Visually checked if IgnoreChecked click event is called, this removes the check state again
            ((System.Windows.Controls.Primitives.ToggleButton)sender).IsChecked = false;
        }

        /// <summary>
        /// NewValue holds the new IsVisible value as a boxed bool.
        /// </summary>
        private void Grid_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                StartAnimation();
            } else
            {
                StopAnimation();
            }
        }

        private void StopAnimation()
        {
            dispatcher.BeginInvoke(new Action(() => {
                EmptyListAnimation.CancelAnimation();
            }));
        }

        public void StartAnimation()
        {
            dispatcher.BeginInvoke(new Action(() => {
                // Stops any playback already running before the file is swapped and played again.
                EmptyListAnimation.CancelAnimation();
                EmptyListAnimation.FileName = Path.Combine(ApplicationPathHelper.GetApplicationPath(), "Assets/Animations/clear_unhandled_list.json");
                EmptyListAnimation.RepeatCount = 10;
                EmptyListAnimation.PlayAnimation();
            }));
        }
    }
}
