using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Markup;
using System.Runtime.Versioning;
using System.Resources;

// Make internal classes visible to test project
[assembly: InternalsVisibleTo("DefectDetailView.Test")]

// This declares whether the .NET Framework has app-specific customizations 
// and where to find the dictionary with localized resources.
[assembly: NeutralResourcesLanguageAttribute("en-US", UltimateResourceFallbackLocation.MainAssembly)]
