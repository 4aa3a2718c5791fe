// Stand-in for the WPF-UI package (namespaces Wpf.Ui.Controls and Wpf.Ui.Abstractions.Controls),
// which the package registry here does not serve. Only the members the launcher calls, drawn with
// plain WPF controls.
using System.Windows;
using System.Windows.Controls;

namespace Wpf.Ui.Controls
{
    public enum SymbolRegular
    {
        ErrorCircle16,
        ErrorCircle48
    }

    /// <summary>
    /// Shows the symbol as a text glyph; its size follows FontSize.
    /// </summary>
    public class SymbolIcon : System.Windows.Controls.TextBlock
    {
        private SymbolRegular _symbol;

        public SymbolRegular Symbol
        {
            get => _symbol;
            set
            {
                _symbol = value;
                Text = "\u2297";
            }
        }
    }

    public class TextBlock : System.Windows.Controls.TextBlock { }

    public class TextBox : System.Windows.Controls.TextBox { }

    /// <summary>
    /// Shows its content with a close button inside DialogHost until the button is pressed.
    /// </summary>
    public class ContentDialog : ContentControl
    {
        public string CloseButtonText { get; set; } = "Close";
        public ContentPresenter? DialogHost { get; set; }
        public double DialogMaxWidth { get; set; } = double.PositiveInfinity;

        public Task ShowAsync()
        {
            var closed = new TaskCompletionSource();
            var closeButton = new Button
            {
                Content = CloseButtonText,
                HorizontalAlignment = HorizontalAlignment.Right,
                Margin = new Thickness(0, 10, 0, 0),
                Padding = new Thickness(20, 4, 20, 4),
            };
            DockPanel.SetDock(closeButton, Dock.Bottom);
            var frame = new Border
            {
                MaxWidth = DialogMaxWidth,
                Padding = new Thickness(20),
                Background = SystemColors.WindowBrush,
                BorderBrush = SystemColors.ActiveBorderBrush,
                BorderThickness = new Thickness(1),
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                Child = new DockPanel { Children = { closeButton, this } },
            };
            closeButton.Click += (_, _) =>
            {
                frame.Child = null;
                if (DialogHost != null)
                    DialogHost.Content = null;
                closed.SetResult();
            };
            if (DialogHost == null)
                return Task.CompletedTask;
            DialogHost.Content = frame;
            return closed.Task;
        }
    }
}

namespace Wpf.Ui.Abstractions.Controls
{
    public interface INavigationAware
    {
        Task OnNavigatedToAsync();
        Task OnNavigatedFromAsync();
    }
}
