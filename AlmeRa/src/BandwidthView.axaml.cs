/*
 * A user control that exposes three styled properties its markup or a parent can bind: two integer
 * selection indexes that start at 1 and a label width that starts at 65.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace AlmeRa;

public partial class BandwidthView : UserControl
{
	/// <summary>
	/// A styled property, so bindings and styles can supply the value; each instance reads the
	/// default of 1 until something sets it.
	/// </summary>
	public static readonly StyledProperty<int> SelectedIndexUnitRBWProperty =
		AvaloniaProperty.Register<BandwidthView, int>(nameof(SelectedIndexUnitRBW), 1);

	public int SelectedIndexUnitRBW
	{
		get => GetValue(SelectedIndexUnitRBWProperty);
		set => SetValue(SelectedIndexUnitRBWProperty, value);
	}

	public static readonly StyledProperty<int> SelectedIndexUnitVBWProperty =
		AvaloniaProperty.Register<BandwidthView, int>(nameof(SelectedIndexUnitVBW), 1);

	public int SelectedIndexUnitVBW
	{
		get => GetValue(SelectedIndexUnitVBWProperty);
		set => SetValue(SelectedIndexUnitVBWProperty, value);
	}

	public static readonly StyledProperty<double> WidthLabelProperty =
		AvaloniaProperty.Register<BandwidthView, double>(nameof(WidthLabel), 65.0);

	public double WidthLabel
	{
		get => GetValue(WidthLabelProperty);
		set => SetValue(WidthLabelProperty, value);
	}

	/// <summary>
	/// Loads the paired markup, so the child controls exist once the constructor returns.
	/// </summary>
	public BandwidthView()
	{
		InitializeComponent();
	}

}
