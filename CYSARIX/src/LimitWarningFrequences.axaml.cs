/*
 * Wraps a UserControl with bindable styled properties for a label width, a numeric limit and a
 * choice between two list entries. The constructor keeps the boolean IsAll and the selected string
 * TypeList in step, so a binding to either one drives the other.
 */
using System;
using System.Collections.Generic;
using Avalonia;
using Avalonia.Controls;

namespace CYSARIX;

public partial class LimitWarningFrequences : UserControl
{
    public double WidthLabel
    {
        get => GetValue(WidthLabelProperty);
        set => SetValue(WidthLabelProperty, value);
    }

    public static readonly StyledProperty<double> WidthLabelProperty =
        AvaloniaProperty.Register<LimitWarningFrequences, double>("WidthLabel", 60);


    public List<string> TypesList
    {
        get => GetValue(TypesListProperty);
        set => SetValue(TypesListProperty, value);
    }

    /// <summary>
    /// The constructor indexes this list directly: entry 0 stands for IsAll being true and entry 1
    /// for false, so a replacement list needs at least two items.
    /// </summary>
    public static readonly StyledProperty<List<string>> TypesListProperty =
        AvaloniaProperty.Register<LimitWarningFrequences, List<string>>("TypesList",
            new List<string>() { "Все", "Опасные" });

    public string TypeList
    {
        get => GetValue(TypeListProperty);
        set => SetValue(TypeListProperty, value);
    }

    public static readonly StyledProperty<string> TypeListProperty =
        AvaloniaProperty.Register<LimitWarningFrequences, string>("TypeList", "Все");

    public double Limit
    {
        get => GetValue(LimitProperty);
        set => SetValue(LimitProperty, value);
    }

    public static readonly StyledProperty<double> LimitProperty =
        AvaloniaProperty.Register<LimitWarningFrequences, double>("Limit", 1);

    public bool IsAll
    {
        get => GetValue(IsAllProperty);
        set => SetValue(IsAllProperty, value);
    }

    public static readonly StyledProperty<bool> IsAllProperty = AvaloniaProperty.Register<LimitWarningFrequences, bool>
        ("IsAll", true);

    public LimitWarningFrequences()
    {
        InitializeComponent();
        // Any TypeList value other than the first entry makes IsAll false, including strings not
        // in the list.
        this.GetObservable(TypeListProperty).Subscribe(value => IsAll = value == TypesList[0]);
        // Going back the other way, with the default list, turning IsAll off sets TypeList to the
        // second entry, and turning it on sets it to the first. Setting TypeList to an unlisted
        // string while IsAll is true flips IsAll to false, and this callback then replaces that
        // string with entry 1.
        this.GetObservable(IsAllProperty).Subscribe(value => TypeList = TypesList[IsAll ? 0 : 1]);
    }
}
