// Stand-in for Hardcodet.NotifyIcon.Wpf: the program's XAML writes
// xmlns:tb="http://www.hardcodet.net/taskbar" and uses tb:TaskbarIcon through it.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://www.hardcodet.net/taskbar", "Hardcodet.Wpf.TaskbarNotification")]
[assembly: XmlnsPrefix("http://www.hardcodet.net/taskbar", "tb")]
