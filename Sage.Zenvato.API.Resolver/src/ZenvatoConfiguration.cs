using System;
using System.IO;
using System.Text;
using System.Runtime.InteropServices;

namespace Sage.Zenvato.API.Resolver
{
  /// <summary>
  /// Reads the installation configuration of the program.
  /// </summary>
  internal sealed class ZenvatoConfiguration
  {
    /// <summary>
    /// The PAW version.
    /// </summary>
    private const int PAW_VERSION = 27;

    /// <summary>
    /// Declaring these from Kernel32 instead of the registry to avoid registry virtualization with Wow64 assemblies
        /// Note that we have to do this to overcome a Windows bug in passing a string buffer - it must be non-pinned
    /// </summary>
    private const string KERNEL32_DLL = "kernel32.dll";

    /// <summary>
    /// The key to the zenvato path in the INI file.
    /// </summary>
    private const string ZENVATO_PATH_KEY = "ZenvatoPath";

    /// <summary>
    /// A BCL conforming wrapper for the windows API
    /// </summary>
    /// <param name="lpApplicationName">Section Name</param>
    /// <param name="lpKeyName">Key Name</param>
    /// <param name="lpDefault">Default Value</param>
    /// <param name="lpReturnedString">Return Value (Note that we have to do this to overcome a Windows bug in passing a string buffer - it must be non-pinned)</param>
    /// <param name="nSize">Size</param>
    /// <param name="lpFileName">INI File</param>
    /// <returns>Number of bytes read</returns>
    [DllImport(KERNEL32_DLL, EntryPoint = "GetPrivateProfileStringA")]
    private static extern int GetPrivateProfileString(
        string lpApplicationName, 
        string lpKeyName,        
        string lpDefault,        
        StringBuilder lpReturnedString, 
        int nSize,               
        string lpFileName);

    private ZenvatoConfiguration()
    { /* This is a static accessor - no need to declare the default constructor. */ }
		
    /// <summary>
    /// Gets the zenvato installation path for this type of installation.
    /// </summary>
    public static string ProgramPath
    {
      get
      {
        // An empty cached value causes the file to be read again.
        if( string.IsNullOrEmpty( s_programPath ) )
        { s_programPath = GetProgramPathFromINI(); }
        return s_programPath;
      }
    }

    /// <summary>
    /// Gets the path specified by the program's INIFile.
    /// </summary>
    private static string GetProgramPathFromINI()
    {
      string programPath = string.Empty;

      string iniFileName = INIFileName;
      // A missing settings file is reported by name, not as an empty path.
      if( File.Exists( iniFileName ) == false )
      { throw new System.IO.FileNotFoundException( iniFileName + " does not exist." ); }

      // The value is cut to fit 1024 characters, terminator included.
      StringBuilder buf = new StringBuilder( s_pawProgramCapacity );
      // BUG FIX NOTES: In Windows, there is a bug where GetPrivateProfileString will not write to a pinned string's buffer.
      // We allocate a managed string builder; convert to a string
      int lenRead = GetPrivateProfileString( "INSTALL", "PROGRAMPATH", string.Empty,
          buf, s_pawProgramCapacity, iniFileName );

      // The empty default returns length zero, so a missing key or an empty value is treated as an
      // error.
      if( lenRead == 0 )
      { throw new ApplicationException( "The zenvato program path was not specified in " + iniFileName ); }

      programPath = buf.ToString();

      // The folder must exist now; it is not checked again on later reads.
      if( Directory.Exists( programPath ) == false )
      { throw new DirectoryNotFoundException( "The directory " + programPath + " does not exist" ); }

      return programPath;
    }

    /// <summary>
    /// The control panel INI file accessor.
    /// </summary>
    private static string INIFileName
    {
      get 
      { 
        // With PAW_VERSION 27 this is "Sage\Zenvato\Zenvato270.ini" under the common application
        // data folder.
        string iniFile = string.Format
            ( "Sage\\Zenvato\\Zenvato{0}0.ini", PAW_VERSION ); 
        return Path.Combine( System.Environment.GetFolderPath( Environment.SpecialFolder.CommonApplicationData ), iniFile );
      }
    }

    /// <summary>
    /// The length of the string to store for the Paw program path.
    /// </summary>
    private static readonly int s_pawProgramCapacity = 1024;
		
    private static string s_programPath = string.Empty;
    private static string s_iniFileName = string.Empty;
  }
}
