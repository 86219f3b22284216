/*
 * Internal two-valued turning sense, clockwise or counterclockwise, for bit-overlay code.
 */
namespace Evtetix.Cvb.Wpf.BitOverlays {

	internal enum Direction {
		Clockwise,
		CounterClockwise
	}

}
