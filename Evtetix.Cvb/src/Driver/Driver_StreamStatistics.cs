using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Evtetix.Cvb.Driver
{
	/// <summary>
	/// This debugger proxy lists only the statistics the stream reports as available.
	/// </summary>
	internal sealed class StreamStatisticsDebuggerView
	{
		private readonly StreamStatistics _statistics;

		public StreamStatisticsDebuggerView(StreamStatistics statistics)
		{
			_statistics = statistics;
		}

		/// <summary>
		/// RootHidden shows the pairs directly under the object instead of under an Items node.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.RootHidden)]
		public KeyValuePair<StreamInfo, double>[] Items => _statistics.ToArray();
	}

	/// <summary>
	/// Gets results of method calls issued to a stream.
	/// </summary>
	[DebuggerTypeProxy(typeof(StreamStatisticsDebuggerView))]
	public abstract class StreamStatistics : IEnumerable<KeyValuePair<StreamInfo, double>>
	{
		/// <summary>
		/// Tries to get the specified value.
		/// </summary>
		/// <param name="query">Parameter to query.</param>
		/// <param name="value">Value of the specified parameter.</param>
		/// <returns>True if specified <paramref name="value"/> was retrieved, otherwise false.</returns>
		public abstract bool TryGetValue(StreamInfo query, out double value);

        /// <summary>
        /// Returns an enumerator that iterates through the collection of statistics.
        /// </summary>
        public IEnumerator<KeyValuePair<StreamInfo, double>> GetEnumerator()
		{
			// Every StreamInfo value is tried in Enum.GetValues order and only the supported ones
			// are yielded. Each enumeration queries the driver again.
			foreach (var key in (StreamInfo[])Enum.GetValues(typeof(StreamInfo))) {
				double value;
				if (TryGetValue(key, out value))
					yield return new KeyValuePair<StreamInfo, double>(key, value);
			}
		}

		/// <exclude/>
		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		/// <summary>
		/// Gets the specified statistics value.
		/// </summary>
		/// <param name="query">Parameter to query.</param>
		/// <returns>Specified value.</returns>
		/// <exception cref="NotSupportedException">Thrown when statistics are not supported.</exception>
		public double this[StreamInfo query]
		{
			get
			{
				double result;
				// Where TryGetValue returns false, the indexer throws instead of returning NaN.
				if (!TryGetValue(query, out result))
					throw new NotSupportedException("");
				return result;
			}
		}
	}

	[DebuggerDisplay("No statistics available")]
	internal class NoStatistics : StreamStatistics
	{
		/// <summary>
		/// Every query fails with NaN, so enumerating yields nothing.
		/// </summary>
		public override bool TryGetValue(StreamInfo query, out double value)
		{
			value = double.NaN;
			return false;
		}

		/// <summary>
		/// Represents a default instance of statistics which always returns <see see="false"/> for all property queries.
		/// </summary>
		public static readonly StreamStatistics Default = new NoStatistics();
	}

	/// <summary>
	/// Specifies results of methods calls issued by types implementing <see cref="IGrab2"/>.
	/// </summary>
	[DebuggerDisplay("IGrab2 statistics")]
	internal class Grab2Statistics : StreamStatistics
	{
		private readonly Device _parent;

		public Grab2Statistics(Device parent)
		{
			_parent = parent;
		}

		public override bool TryGetValue(StreamInfo query, out double value)
		{
			// A disposed device reports nothing instead of throwing, so enumeration stays safe to
			// attempt.
			if (_parent.IsDisposed) {
				value = double.NaN;
				return false;
			}
			// The StreamInfo value is passed as the driver's status code, and a negative driver
			// result means unavailable.
			return DriverLib.G2GetGrabStatus(_parent.Handle, (int)query, out value) >= 0;
		}
	}
}
