using System.Reflection;

[assembly: AssemblyVersion(SolreVan.Constants.ServerVersion)]
[assembly: AssemblyFileVersion(SolreVan.Constants.ServerFileVersion)]
