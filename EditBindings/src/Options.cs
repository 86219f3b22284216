using System.Collections.Generic;
using CommandLine;

namespace EditBindings {
  /// <summary>
  /// Container for command line options.
  /// </summary>
  internal partial class Options {
    // Switches should only ever be used to very simple commands (like list bindings, list links)

    /// <summary>
    /// Gets or sets a value indicating whether a list of all available device should be displayed.
    /// </summary>
    /// <value>
    ///   <c>true</c> if the list should be displayed; otherwise, <c>false</c>.
    /// </value>
    [Option('d', "listdevices", Default = false, Required = false,
      HelpText = "Prints a list of all connected devices")]
    public bool ListDevices { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether a list of all bindings should be displayed.
    /// </summary>
    /// <value>
    ///   <c>true</c> if the list should be displayed; otherwise, <c>false</c>.
    /// </value>
    [Option('b', "listbindings", Default = false, Required = false,
      HelpText = "Prints a list of all configured device bindings. Combine with --allbindings to get a list of all bindings.")]
    public bool ListBindings { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether all bindings should be displayed.
    /// </summary>
    /// <value>
    ///   <c>true</c> if the list should be displayed; otherwise, <c>false</c>.
    /// </value>
    [Option("allbindings", Default = false, Required = false,
      HelpText = "Use in conjunction with --listbindings to list all bindings, not only device bindings")]
    public bool ListAllBindings { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether a list of all links should be displayed.
    /// </summary>
    /// <value>
    ///   <c>true</c> if the list should be displayed; otherwise, <c>false</c>.
    /// </value>
    [Option('l', "listlinks", Default = false, Required = false,
      HelpText = "Prints a list of all configured device links. Combine with --alllinks to get a list of all links.")]
    public bool ListLinks { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether all links should be displayed.
    /// </summary>
    /// <value>
    ///   <c>true</c> if the list should be displayed; otherwise, <c>false</c>.
    /// </value>
    [Option("alllinks", Default = false, Required = false,
      HelpText = "Use in conjunction with --listlinks to list all links, not only device links")]
    public bool ListAllLinks { get; set; }

    // The following commands are complex and use values that are specified with the command
    // --helpcommand "arg1,arg2,arg3"

    /// <summary>
    /// Gets or sets the path of an XML file that should be validated.
    /// </summary>
    /// <value>
    /// The string containing the path of the XML file.
    /// </value>
    [Option("validate", Default = null, Required = false,
      HelpText = "Validates a specific XML file. When using this option, none others are considered! Usage: --validate \"path/to/file.xml\" ")]
    public string XMLToValidate { get; set; }

    /// <summary>
    /// Gets or sets the string containing the serial number of a device and the path to the XML file to add binding to.
    /// </summary>
    /// <value>
    /// The string containing the serial number of a device and the path to the XML file to add binding to.
    /// </value>
    [Option("addbinding", Default = null, Required = false, Separator = ',',
      HelpText = "Adds one or more bindings between a device and a xml file. The device is identified by its serial number. If you want to use the linked file for the binding you can do so by replacing the file path with 'linked'. You can add multiple bindings by comma seperating the values. Usage: --addbinding \"camserial1,path/to/file1.xml,camserial2,path/to/file2.xml,camserial3,linked\"")]
    public IEnumerable<string> BindingsToAdd { get; set; }

    /// <summary>
    /// Gets or sets the string containing the serial number of a device and the path to the XML file to add link to.
    /// </summary>
    /// <value>
    /// The string containing the serial number of a device and the path to the XML file to add link to.
    /// </value>
    [Option("addlink", Default = null, Required = false, Separator = ',',
      HelpText = "Adds one or more links between a device and a xml file. The device is identified by its serial number. You can add multiple links by comma seperating the values. Usage: --addlink \"camserial1,path/to/file1.xml,camserial2,path/to/file2.xml\"")]
    public IEnumerable<string> LinksToAdd { get; set; }

    /// <summary>
    /// Gets or sets the string containing the IDs of one or multiple bindings that should be removed.
    /// </summary>
    /// <value>
    /// The string containing the IDs of one or multiple bindings that should be removed.
    /// </value>
    [Option("removebinding", Default = null, Required = false, Separator = ',',
      HelpText = "Removes one or more bindings. You can specify which bindings should be removed via the ID of the bindings, seperated by comma. The ID can be checked by using --listbindings. Usage: --removebinding \"1,3,5\"")]
    public IEnumerable<int> BindingsToRemove { get; set; }

    /// <summary>
    /// Gets or sets the string containing the IDs of one or multiple links that should be removed.
    /// </summary>
    /// <value>
    /// The string containing the IDs of one or multiple links that should be removed.
    /// </value>
    [Option("removelink", Default = null, Required = false, Separator = ',',
      HelpText = "Removes one or more links. You can specify which links should be removed via the ID of the links, seperated by comma. The ID can be checked by using --listlinks. Usage: --removelink \"1,3,5\"")]
    public IEnumerable<int> LinksToRemove { get; set; }

    /// <summary>
    /// Gets or sets the string containing the ID of the binding and the path to the XML file that should be exported.
    /// </summary>
    /// <value>
    /// The string containing the ID of the binding and the path to the XML file that should be exported.
    /// </value>
    [Option("exportbindingxml", Default = null, Required = false, Separator = ',',
      HelpText = "Export the xml file from one or more bindings. The binding is specified via the ID. The ID can be checked by using --listbindings. Usage: --exportbindingxml \"2,path/to/file1.xml,5,path/to/file2.xml\"")]
    public IEnumerable<string> BindingsToExport { get; set; }

    /// <summary>
    /// Gets or sets the string containing the ID of the link and the path to the XML file that should be exported.
    /// </summary>
    /// <value>
    /// The string containing the ID of the link and the path to the XML file that should be exported.
    /// </value>
    [Option("exportlinkxml", Default = null, Required = false, Separator = ',',
      HelpText = "Export the xml file from one or more links. The link is specified via the ID. The ID can be checked by using --listlinks. Usage: --exportlinkxml \"2,path/to/file1.xml,5,path/to/file2.xml\"")]
    public IEnumerable<string> LinksToExport { get; set; }
  }
}
