using System.Reflection;
using System.Windows;
using System.Runtime.InteropServices;

// Allgemeine Informationen über eine Assembly werden über die folgenden 
// Attribute gesteuert. Ändern Sie diese Attributwerte, um die Informationen zu ändern,
// die mit einer Assembly verknüpft sind.
[assembly: AssemblyTitle("ReelManagerSetupCut")]
[assembly: AssemblyDescription("ReelManager with Autoscript")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyCompany("Example Industries")]
[assembly: AssemblyProduct("ReelManagerSetupCut")]
[assembly: AssemblyCopyright("Copyright © Example Industries 2012")]
[assembly: AssemblyTrademark("")]
[assembly: AssemblyCulture("")]

[assembly: ThemeInfo(ResourceDictionaryLocation.None /*Speicherort von deignweise, wo resourceDictionary gefunden werden*/,
    ResourceDictionaryLocation.SourceAssembly /*Speicherort von generic, wo resource dictionary gefunden wird*/)]

[assembly: ComVisible(false)]

// Die folgende GUID bestimmt die ID der Typbibliothek, wenn dieses Projekt für COM verfügbar gemacht wird
[assembly: Guid("749ac683-45a9-4d83-8691-e18f992eacf7")]

// Versionsinformationen für eine Assembly bestehen aus den folgenden vier Werten:
//
//      Hauptversion
//      Nebenversion
//      Buildnummer
//      Revision
//
[assembly: EmbeddedData.AssemblyInfo(Program.BuildId)]
[assembly: System.Reflection.AssemblyVersion(Program.BuildId)]
[assembly: System.Reflection.AssemblyFileVersion(Program.BuildId)]
