/*
 * Adds register details to the string node: Address and Length are each fetched through
 * GetInfoAsInt on every read, so no value is cached here.
 */
using System;
using System.Diagnostics.CodeAnalysis;

using Evtetix.Cvb.Runtime.InteropServices;

namespace Evtetix.Cvb.GenApi
{
  public class StringRegNode : StringNode, IRegisterNode
  {
    internal StringRegNode(NodeMap parent, IntPtr handle)
      : base(parent, handle)
    {
    }
    public long Address
    {
      get
      {
        return GetInfoAsInt(NodeInfo.RegisterAddress);
      }
    }
    public long Length
    {
      get
      {
        return GetInfoAsInt(NodeInfo.RegisterLength);
      }
    }

  }
}
