/*
 * Builds the visual for one activity-log row in code rather than markup: a three-column grid of
 * time, origin and message. Each cell binds by property name to whatever object is the row's data
 * context. The origin cell also toggles its "warning" and "error" style classes from the context's
 * IsWarning and IsError values.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Media;

namespace ZebraEmulator.App.Views;

public partial class MainWindow
{
    // One row of the activity log: time, origin and message.
    private Control BuildLogEntry()
    {
        // The first two columns are fixed at 80 and 150 pixels, and the message column takes the
        // remaining width.
        var row = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("80,150,*"),
            Margin = new Thickness(0, 3, 0, 3),
        };

        var time = new TextBlock();
        time.Classes.Add("logTime");
        time.Bind(TextBlock.TextProperty, new Binding("Time"));
        row.Children.Add(time);

        var origin = new TextBlock();
        Grid.SetColumn(origin, 1);
        origin.Classes.Add("logOrigin");
        origin.BindClass("warning", new Binding("IsWarning"), null!);
        origin.BindClass("error", new Binding("IsError"), null!);
        origin.Bind(TextBlock.TextProperty, new Binding("Origin"));
        // The origin is cut off with an ellipsis so it stays inside its 150-pixel column.
        origin.TextTrimming = TextTrimming.CharacterEllipsis;
        row.Children.Add(origin);

        // A SelectableTextBlock lets the user select and copy the message text.
        var message = new SelectableTextBlock();
        Grid.SetColumn(message, 2);
        message.Classes.Add("logMessage");
        message.Bind(TextBlock.TextProperty, new Binding("Message"));
        // The "as" cast yields null if the resource is not an IBrush.
        message.Foreground = this.FindResource("Log.Text") as IBrush;
        // Long messages wrap, so the row grows taller instead of being trimmed like the origin.
        message.TextWrapping = TextWrapping.Wrap;
        row.Children.Add(message);

        return row;
    }
}
