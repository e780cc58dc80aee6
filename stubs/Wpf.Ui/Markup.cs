// Stand-in for WPF-UI's resource dictionaries: they hold no styles, so plain WPF controls show.
using System.Windows;
using Wpf.Ui.Appearance;

namespace Wpf.Ui.Markup;

public class ThemesDictionary : ResourceDictionary
{
    public ApplicationTheme Theme { get; set; }
}

public class ControlsDictionary : ResourceDictionary
{
}
