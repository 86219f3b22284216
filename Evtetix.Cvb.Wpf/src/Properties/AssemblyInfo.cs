using System.Windows;

// The control templates of this assembly's controls are in Themes/Generic.xaml; there are no
// theme-specific dictionaries.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
