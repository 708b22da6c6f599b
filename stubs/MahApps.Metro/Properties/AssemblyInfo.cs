// Stand-in for MahApps.Metro: assembly-level attributes. The default styles of MetroWindow,
// WindowCommands and Flyout are in Themes/Generic.xaml of this assembly.
using System.Windows;

[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
