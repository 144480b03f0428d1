using System.Reflection;
using System.Windows;
using System.Runtime.CompilerServices;

[assembly: AssemblyVersion("2.7.9.0")]
[assembly: AssemblyTitle("SyraTroScreen")]
