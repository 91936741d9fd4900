namespace Sage.Zenvato.API.Resolver
{
    /// <summary>
    /// The class provides methods for attaching or detaching the Assembly Resolver extensions.
    /// </summary>
    public static class AssemblyInitializer
    {
        /// <summary>
        /// Initializes the assembly resolver extensions.
        /// </summary>
        public static void Initialize() 
        { 
            // Reading ProgramPath loads and checks the settings file, so this throws before any
            // handler is attached if the file, key or folder is missing.
            AssemblyResolver.Attach(ZenvatoConfiguration.ProgramPath); 
        }

        /// <summary>
        /// Stops innitilization of the assembly resolver extensions.
        /// </summary>
        public static void UnInitialize() 
        { 
            // Safe to call when nothing was attached; a later Initialize builds a new resolver.
            AssemblyResolver.Release();
        } 
    }
}
