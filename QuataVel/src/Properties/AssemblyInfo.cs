using System.Reflection;

[assembly: AssemblyVersion(QuataVel.Constants.ServerVersion)]
[assembly: AssemblyFileVersion(QuataVel.Constants.ServerFileVersion)]
