/*
 * Supplies the usage examples that the CommandLine library prints in the generated help text. Each
 * Example pairs a caption with an Options instance, and the library turns that instance's set
 * properties back into a sample command line under the alias given below.
 */
using System.Collections.Generic;
using System.Linq;
using CommandLine;
using CommandLine.Text;

namespace EditBindings
{
    /// <summary>
    /// Usage examples of the command-line switches declared in Options.cs, for the generated help.
    /// </summary>
    partial class Options
    {
        /// <summary>
        /// The add and export examples show the flat pair layout their handlers expect: an
        /// even-length list read two items at a time, either serial then XML path or id then output
        /// path. The remove examples take bare ids.
        /// </summary>
        [Usage(ApplicationAlias = "EditBindings")]
        public static IEnumerable<Example> Examples =>
        new List<Example>() {
            new Example("List devices", new Options {ListDevices = true}),
            new Example("Show all bindings or only device bindings", new Options {ListBindings = true}),
            new Example("Show only all bindings", new Options {ListAllBindings = true}),
            new Example("Show all links or only device links", new Options {ListLinks = true}),
            new Example("Show only all links", new Options {ListAllLinks = true}),
            new Example("Add bindings (by, in this case 2, pairs of device serial number xml path)", new Options {BindingsToAdd = new [] {"10166085", "path_to_xml1", "8111170138-39", "path_to_xml2"}}),
            new Example("Add links (by, in this case 2, pairs of device serial number xml path)", new Options {LinksToAdd = new [] {"10166985", "path_to_xml1", "8111170138-39", "path_to_xml2"}}),
            new Example("Export bindings from new registry (by, in this case 2, pairs of id path)", new Options {BindingsToExport = new [] {"1", "path_to_out_file1", "2", "path_to_out_file2"}}),
            new Example("Export links from new registry (by, in this case 2, pairs of id path)", new Options {LinksToExport = new [] {"1", "path_to_out_file1", "2", "path_to_out_file2"}}),
            new Example("Remove bindings from new registry (by, in this case 2, id numbers)", new Options {BindingsToRemove = new [] {1, 2}}),
            new Example("Remove links from new registry (by, in this case 2, id numbers)", new Options {LinksToRemove = new [] {1, 2}}),
        };
    }
}
