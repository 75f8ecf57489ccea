using System.Windows;

// Splash and AnimatedExpander take their default templates from Themes/Generic.xaml of this
// assembly.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
