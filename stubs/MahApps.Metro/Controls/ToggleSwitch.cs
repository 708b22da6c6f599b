// Stand-in for MahApps.Metro (MahApps.Metro.Controls.ToggleSwitch): an on/off switch
// (<metro:ToggleSwitch x:Name="PairEnabled"/> in FolderPairControl).
using System.Windows.Controls;

namespace MahApps.Metro.Controls
{
    /// <summary>
    /// On/off switch: a CheckBox, so IsChecked, Checked/Unchecked and the check box look come
    /// from WPF.
    /// </summary>
    public class ToggleSwitch : CheckBox
    {
    }
}
