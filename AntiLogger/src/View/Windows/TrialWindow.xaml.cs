/*
 * Shows a trial screen control inside a window and configures that control from a
 * TrialScreenParameter. The constructor sets the parameter as data context, loads the XAML, then
 * applies the startup location, feature resource references and language to the hosted control.
 * Once the control loads, the window is resized to fit it, and the control's close event closes
 * the window.
 */
using System;
using System.Windows;
using AbCommons.Helper;
using AbDefault.Model.TrialScreen;
using AbDefault.View.Controls.TrialScreen;

namespace AntiLogger.View.Windows;

/// <summary>
/// Interaction logic for TrialWindow.xaml
/// </summary>
public partial class TrialWindow
{
	#region Properties

	/// <summary>
	/// The empty-string default means the getter returns "" rather than null until a value is set.
	/// </summary>
	public static readonly DependencyProperty AdditionalTextProperty = DependencyProperty.Register("AdditionalText", typeof(string), typeof(TrialWindow), new PropertyMetadata(""));

	public string AdditionalText
	{
		get { return (string)GetValue(AdditionalTextProperty); }
		set { SetValue(AdditionalTextProperty, value); }
	}

	#endregion

	#region Constructors

	public TrialWindow(TrialScreenParameter parameter)
	{
		// This oversized start is replaced when the hosted control raises Loaded and the window is
		// resized to it.
		Width = int.MaxValue;
		Height = int.MaxValue;
		DataContext = parameter;

		InitializeComponent();

		// With a null parameter every check below is skipped, and only CenterScreen overrides the
		// location set in XAML.
		if (parameter?.WindowStartupLocation == WindowStartupLocation.CenterScreen)
		{
			WindowStartupLocation = WindowStartupLocation.CenterScreen;
		}

		if (!string.IsNullOrEmpty(parameter?.Feature1Key))
		{
			// A resource reference makes the feature text follow the resource under that key,
			// including later changes to it; a null or empty key leaves the property as it is.
			TrialRunningScreen.SetResourceReference(TrialRunningScreen.Feature1Property, parameter.Feature1Key);
		}
		if (!string.IsNullOrEmpty(parameter?.Feature2Key))
		{
			TrialRunningScreen.SetResourceReference(TrialRunningScreen.Feature2Property, parameter.Feature2Key);
		}
		if (!string.IsNullOrEmpty(parameter?.Feature3Key))
		{
			TrialRunningScreen.SetResourceReference(TrialRunningScreen.Feature3Property, parameter.Feature3Key);
		}
		if (!string.IsNullOrEmpty(parameter?.Feature4Key))
		{
			TrialRunningScreen.SetResourceReference(TrialRunningScreen.Feature4Property, parameter.Feature4Key);
		}
		if (!string.IsNullOrEmpty(parameter?.Feature5Key))
		{
			TrialRunningScreen.SetResourceReference(TrialRunningScreen.Feature5Property, parameter.Feature5Key);
		}

		TrialRunningScreen.Language = parameter?.Language;
	}

	#endregion

	#region Methods

	private void TrialRunningScreen_OnOnClose(object sender, EventArgs e)
	{
		Close();
	}

	private void TrialRunningScreen_OnLoaded(object sender, RoutedEventArgs e)
	{
		WindowHelper.ResizeToContent(this, TrialRunningScreen);
	}

	#endregion
}
