// Stand-in for the LottieSharp animation renderer, which is not served: a plain control that
// holds the animation file and its play state and draws no animation.
using System;
using System.Windows;
using System.Windows.Controls;

namespace LottieSharp
{
    public class LottieAnimationView : Control, IDisposable
    {
        public static readonly DependencyProperty FileNameProperty = DependencyProperty.Register(nameof(FileName), typeof(string), typeof(LottieAnimationView));

        public string FileName
        {
            get => (string)GetValue(FileNameProperty);
            set => SetValue(FileNameProperty, value);
        }

        public int RepeatCount { get; set; }

        // No renderer stands behind this control, so there is nothing to start, stop or free.
        public void PlayAnimation() { }

        public void PauseAnimation() { }

        public void CancelAnimation() { }

        public void Dispose() { }
    }

    public static class LottieLog
    {
        public static bool TraceEnabled { get; set; }
    }
}
