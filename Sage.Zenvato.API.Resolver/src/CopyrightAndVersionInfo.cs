namespace Sage.Zenvato.API.Resolver
{
    internal static class CopyrightAndVersionInfo
    {
        public const string AssemblyConfiguration = "Release";
        public const string AssemblyProduct = "Northwind 50 Accounting";
        public const string AssemblyCompany = "Northwind Traders";
        public const string AssemblyCopyright = "Copyright (c) 2019 Northwind Traders.  All rights reserved.";
        public const string AssemblyTrademark = "";
        /// <summary>
        /// Assembly and file versions hold the same four-part value.
        /// </summary>
        public const string AssemblyVersion = "2020.0.00.0070";
        public const string AssemblyFileVersion = "2020.0.00.0070";
    }
}
