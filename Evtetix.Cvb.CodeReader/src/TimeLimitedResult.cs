/*
 * Pairs a sequence of decoded results with the status of the time limit they were gathered under.
 */
using System;
using System.Collections.Generic;

namespace Evtetix.Cvb.CodeReader;

public readonly struct TimeLimitedResult
{
	#region Basic Infrastructure

	internal TimeLimitedResult(IEnumerable<Result> resultData, TimeLimitStatus status)
	{
		// A null sequence throws here, but default(TimeLimitedResult) still has a null ResultData.
		ResultData = resultData ?? throw new ArgumentNullException(nameof(resultData));
		Status = status;
	}


	public IEnumerable<Result> ResultData { get; }


	public TimeLimitStatus Status { get; }

	#endregion
}
