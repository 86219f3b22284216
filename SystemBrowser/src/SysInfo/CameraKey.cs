/*
 * Wraps one string key in a data contract, so serializers read and write it as the Key member.
 */
using System.Runtime.Serialization;

namespace SystemBrowser.SysInfo
{
  [DataContract(Namespace = "")]
  internal class CameraKey
  {
    #region Constructor

    public CameraKey(string key)
    {
      Key = key;
    }

    #endregion // Constructor

    #region Properties

    [DataMember]
    public string Key { get; set; }

    #endregion // Properties
  }
}
