/*
 * Turns one License plus the shared list of unassociated tools into display text: a product name
 * chosen by serial number and foundation flag, the serial number and a tool list.
 */
using Evtetix.Cvb;
using Evtetix.Cvb.Utilities;
using SystemBrowser.MVVM;
using System;
using System.Linq;

namespace SystemBrowser.SysInfo
{
  internal class LicenseInfoViewModel : IViewModel
  {
    #region Fields

    private readonly License License;
    private readonly ToolLicense[] UnassociatedTools;

    #endregion // Fields

    #region Constructor

    public LicenseInfoViewModel(License license, ToolLicense[] unassociatedTools)
    {
      License = license ?? throw new ArgumentNullException(nameof(license));
      // A null list is replaced by an empty array, so Tools can concatenate without a null check.
      UnassociatedTools = unassociatedTools ?? new ToolLicense[0];
    }

    #endregion // Constructor

    #region Properties

    public string Name
    {
      get
      {
        // Serials 0 and 999 get fixed names before the foundation flag is looked at.
        switch (License.SerialNumber)
        {
        case 0:
          return "CameraSuite";

        case 999:
          return "Test/Development";

        default:
          return License.IsFoundation ? "Foundation" : "Image Manager";
        }
      }
    }

    public int SerialNumber
    {
      get { return License.SerialNumber; }
    }

    public string Tools
    {
      get
      {
        if (License.HasAllTools)
        {
          return "All tools";
        }
        else
        {
          // Associated tools come first, then the unassociated ones in parentheses, for example A,
          // B, (C).
          return string.Join(", ", License.AssociatedMagicNumbers.Select(mn => mn.Name)
                                      .Concat(UnassociatedTools.Select(mn => $"({mn.Name})")));
        }
      }
    }

    #endregion // Properties
  }
}
