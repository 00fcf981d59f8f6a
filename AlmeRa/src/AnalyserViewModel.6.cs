using Avalonia.Controls;
using Avalonia.Markup.Xaml.MarkupExtensions;
using CommunityToolkit.Mvvm.ComponentModel;
using ParnasBaseControls;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace AlmeRa;

public partial class AnalyserViewModel : ObservableObject
{
}
