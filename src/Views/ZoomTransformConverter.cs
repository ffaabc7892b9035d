/*
 * Turns the preview's Zoom and FitToWindow into the scale of the preview's layout: none while the
 * preview fits the window, the zoom factor otherwise.
 */
using System.Globalization;
using Avalonia.Data.Converters;
using Avalonia.Media;

namespace ZebraEmulator.App.Views;

public sealed class ZoomTransformConverter : IMultiValueConverter
{
    public object? Convert(IList<object?> values, Type targetType, object? parameter, CultureInfo culture) =>
        values is [double zoom, false] ? new ScaleTransform(zoom, zoom) : null;
}
