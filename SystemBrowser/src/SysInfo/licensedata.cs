/*
 * Declares LicenseData, an internal class that has no members.
 */
using Evtetix.Cvb;
using Evtetix.Cvb.Utilities;

namespace SystemBrowser.SysInfo
{
  internal class LicenseData
  {
  }
}
