using System.Collections.Generic;
using System.Linq;
using CommandLine;
using CommandLine.Text;

namespace EditBindings
{
    /// <summary>
    /// Command-line switches parsed by CommandLineParser. Options with different SetNames ("add",
    /// "export", "remove", "xml") cannot be combined in one call. The list switches have no set and
    /// combine with any of them.
    /// </summary>
    class Options
    {
        [Option('d', "listdevices", Required = false, HelpText = "Show all available devices (default)")]
        public bool ListDevices { get; set; } = false;

        /// <summary>
        /// -b alone lists only bindings of the device module. The program appends -b itself when
        /// --allbindings is given.
        /// </summary>
        [Option('b', "listbindings", Required = false, HelpText ="Shows all configured bindings. If -a, --allbindings is specified all bindings are shown. Otherwise only device bindings are shown.")]
        public bool ListBindings { get; set; } = false;

        [Option('a', "allbindings", Required = false, HelpText = "Show all configured bidnings. Automatically with -b, --listbindings.")]
        public bool ListAllBindings { get; set; } = false;

        [Option('l', "listlinks", Required = false, HelpText="Show all configured links. If -a, --alllinks is specified all links are shown. Otherwise only device links are shown.")]
        public bool ListLinks { get; set; } = false;

        [Option("alllinks", Required = false, HelpText="Show all links. Automatically with -l, --listlinks")]
        public bool ListAllLinks { get; set; } = false;

        /// <summary>
        /// Values are read as serial/path pairs, so Max = 5 allows at most two pairs. A fifth value
        /// makes the count odd, and then nothing is added.
        /// </summary>
        [Option("addbindings", SetName="add", HelpText="Add bindings by the given device serial number followed by an xml file for each. Specify \"linked\" instead of an xml to automatically link the device to the xml linked with the device.", Min = 1, Max = 5)]
        public IEnumerable<string> BindingsToAdd { get; set; }

        [Option("addlinks", SetName="add", HelpText="Add links by the given device serial number followed by an xml file for each.", Min=1, Max=5)]
        public IEnumerable<string> LinksToAdd { get; set; }

        /// <summary>
        /// Values are read as id/path pairs, so Max = 10 allows up to five exports per call.
        /// </summary>
        [Option("exportbindings", SetName="export", HelpText="Export bindings from new registry by the given id of the binding in the new registry followed by the path to export the underlying xml file to.", Max = 10, Min = 1)]
        public IEnumerable<string> BindingsToExport { get; set; }

        [Option("exportlinks", SetName="export", HelpText="Export links from new registry by the given id of the link in the new registry followed by the path to export the underlying xml file to.", Max = 10, Min = 1)]
        public IEnumerable<string> LinksToExport { get; set; }

        /// <summary>
        /// Ids that match no binding are ignored without a message.
        /// </summary>
        [Option("removebindings", SetName="remove", HelpText="List of binding ids to remove from new registry. (Ids are next to binding in binding overview)", Max = 5)]
        public IEnumerable<int> BindingsToRemove { get; set; }

        [Option("removelinks", SetName="remove", HelpText="List of link ids to remove from new registry. (Ids are next to link in link overview)", Max = 5)]
        public IEnumerable<int> LinksToRemove { get; set; }

        /// <summary>
        /// When this is given, only the validation runs and the registry is never opened.
        /// </summary>
        [Option("validate-xml", Required = false, HelpText="Validates given xml file", SetName="xml")]
        public string XMLToValidate { get; set; }

        /// <summary>
        /// Rendered into the generated help text from the option values each example sets.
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
