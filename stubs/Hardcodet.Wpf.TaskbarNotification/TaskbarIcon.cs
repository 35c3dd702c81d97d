/*
 * Stand-in for Hardcodet's WPF NotifyIcon (TaskbarIcon, XAML namespace
 * http://www.hardcodet.net/taskbar). It hands on to H.NotifyIcon.Wpf's TaskbarIcon.
 */
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://www.hardcodet.net/taskbar", "Hardcodet.Wpf.TaskbarNotification")]

namespace Hardcodet.Wpf.TaskbarNotification
{
    public class TaskbarIcon : H.NotifyIcon.TaskbarIcon
    {
    }
}
