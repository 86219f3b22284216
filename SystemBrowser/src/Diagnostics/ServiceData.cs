/*
 * Serializable pair of a service name and whether it is running.
 */
using System.Runtime.Serialization;
using System.ServiceProcess;

namespace SystemBrowser.Diagnostics
{
  [DataContract(Namespace = "")]
  public struct ServiceData
  {
    [DataMember]
    public string Name { get; set; }

    [DataMember]
    public bool IsRunning { get; set; }

    public ServiceData(string name, bool isRunning)
    {
      Name = name;
      IsRunning = isRunning;
    }
  }
}
