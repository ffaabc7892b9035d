/*
 * A line icon: a geometry drawn on a 24 × 24 grid, stroked with round ends in the foreground brush
 * and scaled to Size.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;

namespace ZebraEmulator.App.Controls;

/// <summary>
/// The geometry is only stroked and never filled, so shapes come out as outlines in Foreground.
/// </summary>
public sealed class LucideIcon : Control
{
    public static readonly StyledProperty<Geometry?> DataProperty = AvaloniaProperty.Register<LucideIcon, Geometry?>(nameof(Data));
    public static readonly StyledProperty<double> SizeProperty = AvaloniaProperty.Register<LucideIcon, double>(nameof(Size), 16);
    public static readonly StyledProperty<IBrush?> ForegroundProperty = AvaloniaProperty.Register<LucideIcon, IBrush?>(nameof(Foreground), Brushes.Black);

    static LucideIcon()
    {
        // Data and Foreground change only the pixels, so they ask for a redraw, while Size changes
        // the desired size, so it asks for a new measure.
        AffectsRender<LucideIcon>(DataProperty, ForegroundProperty);
        AffectsMeasure<LucideIcon>(SizeProperty);
    }

    public Geometry? Data { get => GetValue(DataProperty); set => SetValue(DataProperty, value); }
    public double Size { get => GetValue(SizeProperty); set => SetValue(SizeProperty, value); }
    public IBrush? Foreground { get => GetValue(ForegroundProperty); set => SetValue(ForegroundProperty, value); }

    /// <summary>
    /// Always asks for a Size × Size square, whatever space is offered; with the default 16 that is
    /// 16 × 16.
    /// </summary>
    protected override Size MeasureOverride(Size availableSize) => new(Size, Size);

    public override void Render(DrawingContext context)
    {
        if (Data is null)
            return;

        // For example, Size 16 gives a scale of 16/24, so the grid point (24, 24) lands at (16,
        // 16) and the pen of width 2 is drawn about 1.33 wide.
        var scale = Size / 24;
        using (context.PushTransform(Matrix.CreateScale(scale, scale)))
            context.DrawGeometry(null, new Pen(Foreground, 2, lineCap: PenLineCap.Round, lineJoin: PenLineJoin.Round), Data);
    }
}
