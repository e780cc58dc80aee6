// Stand-in for WPF-UI's window controls: a plain Window and a title strip, no backdrop effects.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.lepo.co/wpfui/2022/xaml", "Wpf.Ui.Controls")]
[assembly: XmlnsDefinition("http://schemas.lepo.co/wpfui/2022/xaml", "Wpf.Ui.Markup")]

namespace Wpf.Ui.Controls;

public enum WindowBackdropType
{
    None,
    Mica,
}

/// <summary>A Window that keeps the system title bar; the backdrop is only recorded.</summary>
public class FluentWindow : Window
{
    public bool ExtendsContentIntoTitleBar { get; set; }

    public WindowBackdropType WindowBackdropType { get; set; }
}

/// <summary>A strip at the top of the window that shows its Title.</summary>
public class TitleBar : ContentControl
{
    public TitleBar()
    {
        Padding = new Thickness(16, 8, 16, 8);
    }

    public string? Title
    {
        get => Content as string;
        set => Content = value;
    }
}
