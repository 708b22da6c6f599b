// Stand-in for the Catel MVVM library (assembly Catel.MVVM): assembly-level attributes.
// The program's XAML writes xmlns:catel="http://catel.codeplex.com" and uses catel:UserControl
// through it, so that URI maps to Catel.Windows.Controls.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://catel.codeplex.com", "Catel.Windows.Controls")]
[assembly: XmlnsPrefix("http://catel.codeplex.com", "catel")]
