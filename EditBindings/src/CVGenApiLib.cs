using System;
using System.Runtime.InteropServices;
using System.Text;

namespace EditBindings {
  /// <summary>
  /// Provides low-level access to CVGenApi native functionality.
  /// </summary>
  internal class CVGenApiLib {
    /// <summary>
    /// The name of the CVGenApi library.
    /// </summary>
    private const string LIBRARYNAME = "CVGenApi";

    /// <summary>
    /// Creates a node map instance.
    /// </summary>
    /// <param name="nodemap">
    /// Receives the handle of the created node map.
    /// </param>
    /// <returns>
    /// The result code of the call; less than zero on error.
    /// You can retrieve the last occurred error with a call to CVRGetLastErrorString()
    /// from the Registry library.
    /// </returns>
    /// <seealso cref="M:EditBindings.CVRegistryLib.CVRGetLastErrorString(System.Text.StringBuilder,System.IntPtr@)"/>
    /// <seealso cref="M:EditBindings.CVRegistryLib.CVRGetLastErrorString(System.IntPtr,System.IntPtr@)"/>
    [DllImport(LIBRARYNAME, EntryPoint = "CreateNodeMap")]
    public static extern int CreateNodeMap(out IntPtr nodemap);

    /// <summary>
    /// Loads an XML file with GenApi description into the node map.
    /// </summary>
    /// <param name="nodemap">
    /// The node map in which the file should be loaded.
    /// </param>
    /// <param name="fileName">
    /// The path to the XML file to be loaded.
    /// </param>
    /// <returns>
    /// The result code of the call; less than zero on error.
    /// You can retrieve the last occurred error with a call to CVRGetLastErrorString()
    /// from the Registry library.
    /// </returns>
    /// <seealso cref="M:EditBindings.CVRegistryLib.CVRGetLastErrorString(System.Text.StringBuilder,System.IntPtr@)"/>
    /// <seealso cref="M:EditBindings.CVRegistryLib.CVRGetLastErrorString(System.IntPtr,System.IntPtr@)"/>
    [DllImport(LIBRARYNAME, EntryPoint = "NMLoadXMLFile", CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern int NMLoadXMLFile(IntPtr nodemap, string fileName);

  } // class CVGenApiLib

} // namespace EditBindings
