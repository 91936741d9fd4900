using System;
using System.IO;
using System.Reflection;
using System.Diagnostics;
using System.Collections.Generic;

namespace Sage.Zenvato.API.Resolver
{
  /// <summary>
  /// The class provides behavior for resolving Assembly dependencies, common when using Zenvato API's
  /// </summary>
  internal sealed class AssemblyResolver : IDisposable
  {
    /// <summary>
    /// Attaches the specified folder to be searched when resolving assemblies.
    /// </summary>
    /// <param name="folder">The folder to attach.</param>
    public static void Attach(string folder)
    {
        Instance.AddFolder( folder ); 
    }

    /// <summary>
    /// Detaches the current assembly resolver from the current appdomain.
    /// </summary>
    public static void Release()
    {
      // Double-checked locking: the outer test skips the lock in the common case, and the inner
      // test stops two callers from disposing the same instance.
      if( s_assemblyResolver != null )
      { 
        lock( s_syncRoot )
        {
          if( s_assemblyResolver != null )
          {
              s_assemblyResolver.Dispose();
              s_assemblyResolver = null;
          }
        }
      }
    }

    /// <summary>
    /// The instance accessor
    /// </summary>
    private static AssemblyResolver Instance
    {
      get
      {
        // Double-checked creation under s_syncRoot, so concurrent first calls still share one
        // resolver and hook the AppDomain events only once.
        if( s_assemblyResolver == null )
        {
          lock( s_syncRoot )
          {
            if( s_assemblyResolver == null )
            { 
              s_assemblyResolver = new AssemblyResolver(AppDomain.CurrentDomain); 
            }
          }
        }
        return s_assemblyResolver;
      }
    }

    /// <summary>
    /// Creates an assembly resolver for the specified appdomain.
    /// </summary>
    /// <param name="appDomain">The appdomain being resolved.</param>
    private AssemblyResolver(AppDomain appDomain)
    { m_targetAppDomain = appDomain; }

    /// <summary>
    /// Adds a folder, which is chosen as the part of the path that assemblies can be resolved from.
    /// </summary>
    /// <param name="folder">The path of a folder containing assemblies that may be resolved.</param>
    private void AddFolder(string folder)
    {
      // A duplicate folder is ignored, so a repeated Attach neither re-subscribes the handlers nor
      // prepends to PATH again.
      if(m_folders.Contains( folder ) == false)
      {
        m_folders.Add( folder );

        // Handlers are hooked only when the first folder is added; with more folders they would
        // otherwise be subscribed once per folder.
        if( m_folders.Count == 1 )
        {
          m_targetAppDomain.AssemblyResolve += ResolveAssembly;
          m_targetAppDomain.ReflectionOnlyAssemblyResolve += ResolveAssembly;
        }

        // PATH is changed only when the domain shadow-copies files.
        if ( m_targetAppDomain.ShadowCopyFiles )
        {
            PrependToEnvironmentPath( folder );
        }
      }
    }

    private void PrependToEnvironmentPath( string folder )
    {
        // Get the current PATH environment variable.
        string path = System.Environment.GetEnvironmentVariable( "PATH" );


        // A PATH of "" splits to one empty entry, which never matches, so the folder is still
        // prepended.
        string[] pathArray = path.Split( new char[] { ';' } );

        // if the value was not prepended by this method prepend it.
        // if we don't have a first path, or the paths don't match add this
        if ( pathArray.Length == 0 || CheckPathsMatch( pathArray[0], folder ) == false )
        {
            // Prepend the specified folder to the PATH
            path = folder + ';' + path;

            // Set the updated PATH environment variable 
            System.Environment.SetEnvironmentVariable( "PATH", path );
        }
    }

    private bool CheckPathsMatch( string path1, string path2 )
    {
        bool match = false;
        // A null or empty path never matches anything.
        if ( ( !( string.IsNullOrEmpty( path1 ) ) ) &&
            ( !( string.IsNullOrEmpty( path2 ) ) ) )
        {
            // if the paths do not end in a backslash append one
            if ( !( path1.EndsWith( "\\" ) ) )
                path1 += "\\";

            // A trailing backslash is added to both, so "C:\A" and "c:\a\" compare equal, case
            // ignored.
            if ( !( path2.EndsWith( "\\" ) ) )
                path2 += "\\";

            // check non-case-sensitive
            match = ( string.Compare( path1, path2, true ) == 0 );
        }
        return ( match );
    }

    /// <summary>
    /// Resolves the assembly, given the folders that the target appdomain contains.
    /// </summary>
    /// <param name="sender">The object that sent the message.</param>
    /// <param name="args">The resolve args needed to resolve an assembly.</param>
    /// <returns>The resolved assembly, or null if none was found.</returns>
    private Assembly ResolveAssembly(object sender, ResolveEventArgs args)
    {
      System.Reflection.Assembly assembly = null;

      if( (args != null) && (string.IsNullOrEmpty( args.Name ) == false) )
      {
        string[] args_split = args.Name.Split( new char[] {','} );

        AssemblyName reqAssemblyName = new AssemblyName( args.Name );
        // A missing token becomes an empty array, so BitConverter gives "" and does not fail.
        string reqPublicKeyToken = BitConverter.ToString( reqAssemblyName.GetPublicKeyToken() ?? new byte[0] );

        // Folders are tried in the order they were added, and the first exact match wins.
        foreach( string folder in m_folders )
        {
          string candidatePath = Path.Combine( folder, args_split[0] ) + ".dll";

          if( File.Exists(candidatePath) == true )
          {
            // Only reads the file's identity without loading it; a file that is not an assembly
            // throws out of the handler.
            AssemblyName candAssemblyName = AssemblyName.GetAssemblyName( candidatePath );
            string candPublicKeyToken = BitConverter.ToString( candAssemblyName.GetPublicKeyToken() ?? new byte[0] );

            Trace.WriteLine( "Considering Assembly at path:" + candidatePath );

            // If the Candidate assembly FullName exactly matches the FullName of the requested assembly, accept this assembly as a match.
            if( candAssemblyName.FullName == reqAssemblyName.FullName )
            {
              Trace.WriteLine( "Sage.Zenvato.API.Resolver - Assembly FullName values match exactly.  Assembly accepted." );
              // A reflection-only assembly's dependency is loaded reflection-only as well.
              if( (args.RequestingAssembly != null) && args.RequestingAssembly.ReflectionOnly )
                assembly = Assembly.ReflectionOnlyLoadFrom( candidatePath );
              else
                assembly = Assembly.LoadFrom( candidatePath );
              break;
            }
            else
            {
              Trace.WriteLine( "Sage.Zenvato.API.Resolver - Requested Assembly: [" + reqAssemblyName.FullName + "]" );
              Trace.WriteLine( "Sage.Zenvato.API.Resolver -     Found Assembly: [" + candAssemblyName.FullName + "]" );
              Trace.WriteLine( "Sage.Zenvato.API.Resolver - Assembly FullName values do not match exactly.  Assembly rejected - check installed configuration." );
            }
          }
        }
      }
      // Returning null lets the runtime go on to other handlers or fail the load.
      return assembly;
    }

    /// <summary>
    /// Dispose and release memory, alleviating the need to detach.
    /// </summary>
    public void Dispose()
    {
      // The handlers are removed here, so a disposed instance resolves nothing.
      m_folders.Clear();
      m_targetAppDomain.AssemblyResolve -= ResolveAssembly;
      m_targetAppDomain.ReflectionOnlyAssemblyResolve -= ResolveAssembly;
    }
      
    /// <summary>
    /// The appdomain the assembly resolver resolves assembly references for.
    /// </summary>
    private AppDomain m_targetAppDomain = null;

    /// <summary>
    /// The collection of folders to resolve assemblies from.
    /// </summary>
    private List<string> m_folders = new List<string>();

    /// <summary>
    /// The current resolver being used.
    /// </summary>
    private static AssemblyResolver s_assemblyResolver = null;
    
    /// <summary>
    /// The object used for syncronization.
    /// </summary>
    private static object s_syncRoot = new object();
  }
}
