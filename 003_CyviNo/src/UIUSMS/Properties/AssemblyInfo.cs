using System.Reflection;

[assembly: AssemblyTitle("uiusms")]
[assembly: AssemblyDescription("Universal Imaging Utility task-sequence step plug-in")]
[assembly: AssemblyVersion("5.0.0.0")]
[assembly: AssemblyFileVersion("5.0.0.0")]
