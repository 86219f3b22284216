using System;
using System.Collections.Generic;
using System.Linq;
using Evtetix.Cvb.Utilities;

namespace Evtetix.Cvb.Collections.Generic {
  /// <summary>
  /// Provides extensions to handle collections of <see cref="LicenseInfo"/> objects.
  /// </summary>
  public static class LicenseCollectionExtensions {

    /// <summary>
    /// Verifies whether a given serial number is available in a list.
    /// </summary>
    public static bool IsSerialNumberAvailable (this ICollection<LicenseInfo> list, int serialNumber) {
      // Count > 0 walks the whole list; an empty list gives false.
      return list.Count(x => x.SerialNumber == serialNumber) > 0;
    }

    /// <summary>
    /// Verifies whether a Foundation license is available in a list.
    /// </summary>
    public static bool IsFoundationLicenseAvailable (this ICollection<LicenseInfo> list) {
      return list.Count(x => x.IsFoundationLicense) > 0;
    }

    /// <summary>
    /// Verifies whether a given tool magic number is available in a list.
    /// </summary>
    /// <param name="ignoreTrialLicenses">If true then trial licenses will not be taken accounted.</param>
    public static bool IsMagicNumberAvailable (this ICollection<MagicNumberEntry> list, string toolID, bool ignoreTrialLicenses) {
      // Entries with serial number 999 are left out only when ignoreTrialLicenses is true; with
      // false any entry for the tool counts.
      return list.Count(x => (x.ToolID == toolID && (x.SerialNumber != 999 || !ignoreTrialLicenses))) > 0;
    }

    /// <summary>
    /// Verifies whether a given tool magic number is available in a list.
    /// </summary>
    public static bool IsMagicNumberAvailable(this ICollection<MagicNumberEntry> list, string toolID) {
      // By default trial entries count as available.
      return IsMagicNumberAvailable(list, toolID, ignoreTrialLicenses: false);
    }
  }
}
