using System.Reflection;
using Sage.Zenvato.API.Resolver;

[assembly: AssemblyTitle("Sage.Zenvato.API.Resolver")]
[assembly: AssemblyConfiguration(CopyrightAndVersionInfo.AssemblyConfiguration)]
[assembly: AssemblyProduct(CopyrightAndVersionInfo.AssemblyProduct)]
[assembly: AssemblyCompany(CopyrightAndVersionInfo.AssemblyCompany)]
[assembly: AssemblyCopyright(CopyrightAndVersionInfo.AssemblyCopyright)]
[assembly: AssemblyTrademark(CopyrightAndVersionInfo.AssemblyTrademark)]
[assembly: AssemblyVersion(CopyrightAndVersionInfo.AssemblyVersion)]
[assembly: AssemblyFileVersion(CopyrightAndVersionInfo.AssemblyFileVersion)]
