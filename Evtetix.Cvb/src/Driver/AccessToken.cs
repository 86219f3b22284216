namespace Evtetix.Cvb.Driver
{
	using System;
	using System.Diagnostics;
	using System.IO;
	using System.Linq;
	using System.Runtime.Serialization;
	using System.Runtime.Serialization.Json;
	using System.Text;

	/// <summary>
	/// Represents an AccessToken obtained from device discovery.
	/// </summary>
	[DataContract]
	[DebuggerDisplay("AccessToken = {DiscoveryLayer}")]
	public class AccessToken
	{
		/// <summary>
		/// One serializer instance is shared by every Parse call because building a
		/// DataContractJsonSerializer means reflecting over the whole contract.
		/// </summary>
		private static readonly DataContractJsonSerializer Serializer = new DataContractJsonSerializer(typeof(AccessToken));
		private const char PathSeparator = '▸';

		[DataMember(Name = "tls")]
		[OptionalField]
		public readonly TransportLayer[] TransportLayers;

		[DataMember(Name = "vins")]
		[OptionalField]
		public readonly Vin[] Vins;

		private AccessToken()
		{ }

		/// <summary>
		/// Transforms the json input into an <see cref="AccessToken"/>
		/// object. 
		/// </summary>
		/// <param name="json">The JSON data.</param>
		/// <returns>A new AccessToken instance.</returns>
		public static AccessToken Parse(string json)
		{
			// The string is encoded as UTF-8 because the JSON serializer reads bytes. Input that
			// is not valid JSON, or does not fit the contract, throws from ReadObject.
			return (AccessToken)Serializer.ReadObject(new MemoryStream(Encoding.UTF8.GetBytes(json)));
		}

		/// <summary>
		/// Returns a json string for the most buried tl/if/dev subnodes only.
		/// </summary>
		public string ToStrippedJson()
		{
			var b = new StringBuilder();
			b.Append('{');
			// Only the first transport layer, interface and device are kept. Every Infos,
			// Parameters and Features array is dropped, so the result holds at most one "id" per
			// level.
			if (this.TransportLayers?.Length > 0)
			{
				var tl = this.TransportLayers[0];
				AppendNodeOpen(b, "tls");
				AppendNodeId(b, tl);

				// Each nested array opens inside the parent's object and after a comma following
				// its "id". That gives a shape like {"tls":[{"id":"a","ifaces":[{"id":"b"}]}]}.
				if (tl.Interfaces?.Length > 0)
				{
					var iface = tl.Interfaces[0];
					b.Append(',');
					AppendNodeOpen(b, "ifaces");
					AppendNodeId(b, iface);
					
					if (iface.Devices?.Length > 0)
					{
						b.Append(',');
						AppendNodeOpen(b, "devices");
						AppendNodeId(b, iface.Devices[0]);
						AppendNodeClose(b);
					}

					AppendNodeClose(b);
				}

				// Every AppendNodeOpen needs exactly one AppendNodeClose, or the brackets stop
				// balancing.
				AppendNodeClose(b);
			}
			else if (this.Vins?.Length > 0)
			{
				// Vins are written only when there are no transport layers. If neither is present
				// the result is "{}".
				AppendNodeOpen(b, "vins");
				AppendNodeId(b, this.Vins[0]);
				AppendNodeClose(b);
			}
			b.Append('}');
			return b.ToString();
		}

		private static void AppendNodeOpen(StringBuilder buffer, string id)
		{
			buffer.Append('"');
			buffer.Append(id);
			buffer.Append("\":[{");
		}

		private static void AppendNodeId(StringBuilder buffer, Node node)
		{
			buffer.Append("\"id\":\"");
			// Only backslashes are escaped, so a Windows path such as C:\x becomes C:\\x. Quotes
			// and control characters inside an ID pass through unchanged.
			buffer.Append(node.ID.Replace("\\", "\\\\"));
			buffer.Append('"');
		}

		private static void AppendNodeClose(StringBuilder buffer)
		{
			buffer.Append("}]");
		}

		/// <summary>
		/// Class to hold properties about an object.
		/// </summary>
		[DataContract]
		[DebuggerDisplay("{Value}", Name = "{PropertyID}")]
		public class Info
		{
			[DataMember(Name = "name")]
			public readonly string Name;

			[DataMember(Name = "value")]
			public readonly string Value;

			[DataMember(Name = "id")]
			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			private readonly int ID;
			/// <summary>
			/// The raw integer from "id" is cast without checking, so a value outside the enum
			/// still yields a DiscoveryProperties value.
			/// </summary>
			public DiscoveryProperties PropertyID { get { return (DiscoveryProperties)ID; } }
		}

		/// <summary>
		/// Class to hold information about an node in the network tree.
		/// </summary>
		[DataContract]
		[DebuggerDisplay("{ModuleLayer} = {ID}")]
		public class Node
		{
			[DataMember(Name = "lvl")]
			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			private readonly int Level;
			/// <summary>
			/// "lvl" is cast straight to ModuleLayer, so an unlisted level yields an unnamed enum
			/// value rather than Unknown.
			/// </summary>
			public ModuleLayer ModuleLayer { get { return (ModuleLayer)this.Level; } }

			[DataMember(Name = "id")]
			public readonly string ID;

			/// <summary>
			/// From the Access Token: Array of any extra, property.
			/// </summary>
			[DataMember(Name = "infos")]
			[OptionalField]
			public readonly Info[] Infos;

			/// <summary>
			/// From the Access Token: Array of any extra, property.
			/// </summary>
			[DataMember(Name = "params")]
			[OptionalField]
			public readonly Parameter[] Parameters;

			[DataMember(Name = "features")]
			[OptionalField]
			public readonly GenApiFeature[] GenApiFeatures;
		}

		/// <summary>
		/// Class to hold information order information about parent nodes in the network tree.
		/// </summary>
		[DataContract]
		[DebuggerDisplay("{Value}", Name = "{Name}")]
		public class Parameter
		{
			[DataMember(Name = "name")]
			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			public readonly string Name;

			[DataMember(Name = "value")]
			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			public readonly string Value;
		}

		/// <summary>
		/// Class to hold the properties of a GenApi feature provided via the AccessToken for
		/// quick camera connection/inspection.
		/// </summary>
		[DataContract]
		[DebuggerDisplay("{NodeValue}", Name = "{DebugKey}")]
		public class GenApiFeature
		{
			[DataMember(Name = "nodemap")]
			public readonly string NodeMapId;

			[DataMember(Name = "name")]
			public readonly string NodeName;

			[DataMember(Name = "value")]
			public readonly string NodeValue;

			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			internal string DebugKey { get { return string.Join(".", this.NodeMapId, this.NodeName); } }
		}

		/// <summary>
		/// Class to hold information about a VIN node.
		/// </summary>
		[DataContract]
		public class Vin : Node { }

		/// <summary>
		/// Class to hold information about an Transport Layer, that is, a single "device driver" instance.
		/// </summary>
		[DataContract]
		public class TransportLayer : Node
		{
			[DataMember(Name = "ifaces")]
			[OptionalField]
			public readonly Interface[] Interfaces;
		}

		/// <summary>
		/// Class to hold information about an interface in the network tree.
		/// </summary>
		[DataContract]
		public class Interface : Node
		{
			[DataMember(Name = "devices")]
			[OptionalField]
			public readonly Device[] Devices;
		}
		
		/// <summary>
		/// Class to hold information about an device in the network tree.
		/// </summary>
		[DataContract]
		public class Device : Node { }

		/// <summary>
		/// The smallest ModuleLayer of all top-level objects.
		/// </summary>
		public ModuleLayer DiscoveryLayer
		{
			get
			{
				// Each transport layer is scored by the layer of its first interface's first
				// device, then falls back to the interface and then to the transport layer itself.
				// The largest score across transport layers wins. An empty Devices or Vins array
				// makes First() throw.
				return (TransportLayers?.Max(tl => tl.Interfaces?.Max(iface => iface.Devices?.First().ModuleLayer ?? iface.ModuleLayer) ?? tl.ModuleLayer) ??
						Vins?.First().ModuleLayer) ?? ModuleLayer.Unknown;
			}
		}


		/// <summary>
		/// This gives a display path of file name, then interface ID, then device ID, joined with
		/// '▸'. An example is "drv.cti▸if0▸dev0".
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		internal string Path
		{
			get
			{
				// An empty array makes First() throw, and a null ID or a null element makes a
				// later call throw. The catch turns both into "Unknown".
				try
				{
					if (this.TransportLayers != null)
					{
						var tl = TransportLayers.First();
						// GetFileName removes the directory part of the transport layer ID, which
						// is treated as a file path here.
						var path = System.IO.Path.GetFileName(tl.ID);
						if (tl.Interfaces != null)
						{
							var iface = tl.Interfaces.First();
							path += (PathSeparator + iface.ID);
							if (iface.Devices != null)
							{
								path += (PathSeparator + iface.Devices.First().ID);
							}
						}
						return path;
					}
					else if (this.Vins != null)
					{
						return System.IO.Path.GetFileName(Vins.First().ID);
					}
				}
				catch { }
				return ModuleLayer.Unknown.ToString();
			}
		}
	}
}
