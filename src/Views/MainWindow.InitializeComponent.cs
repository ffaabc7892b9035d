/*
 * Window that builds its controls from its matching Avalonia XAML markup.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace ZebraEmulator.App.Views;

public partial class MainWindow : Window
{
    /// <summary>
    /// Parses the markup and attaches the resulting controls to this instance.
    /// </summary>
    private void InitializeComponent()
        => AvaloniaXamlLoader.Load(this);
}
