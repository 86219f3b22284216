using System;
using Evtetix.Cvb.Driver;
using Evtetix.Cvb.Properties;

namespace Evtetix.Cvb.Driver {
  /// <summary>
  /// Enumeration utilities for VIN drivers.
  /// </summary>
  internal readonly struct VinDriverEnumeration {

    /// <summary>
    /// Camera select support.
    /// </summary>
    [Flags]
    private enum CameraSelect {
      /// <summary>
      /// Flags, so a device may report both versions at once.
      /// </summary>
      None = 0,
      V1 = 1,
      V2 = 2,
    }

    /// <summary>
    /// Device used to enumerate boards and therefore ports.
    /// </summary>
    private readonly Device _device;

    /// <summary>
    /// Number of boards in system.
    /// </summary>
    private readonly int _numBoards;

    /// <summary>
    /// Currently selected board number.
    /// </summary>
    private readonly int _currentBoard;

    /// <summary>
    /// Camera select support.
    /// </summary>
    private readonly CameraSelect _cameraSelectSupport;

    /// <summary>
    /// Initialises a new instance of the <see cref="VinDriverEnumeration"/> struct.
    /// </summary>
    /// <param name="device">Device for query.</param>
    /// <exception cref="CvbException">Error querying board or port count.</exception>
    public VinDriverEnumeration(Device device) {

      _device = device;

      // query board select support
      if (DriverLib.CanBoardSelect2(device.Handle)) {
        // Boards are counted only through the newer board-select interface.
        var result = DriverLib.BS2GetNumBoards(device.Handle, out _numBoards);
        if (result < 0) {
          throw CvbException.FromCvbResult(result, string.Format(Messages.InformationMissing, "NumBoards"));
        }
        result = DriverLib.BS2GetBoard(device.Handle, out _currentBoard);
        if (result < 0) {
          throw CvbException.FromCvbResult(result, string.Format(Messages.InformationMissing, "CurrentBoard"));
        }
      }
      else { // no board select, assume one board
        // Without board select the system is treated as a single board numbered 0.
        _numBoards = 1;
        _currentBoard = 0;
      }

      // query camera select support
      _cameraSelectSupport = CameraSelect.None;
      if (DriverLib.CanCameraSelect(device.Handle)) {
        _cameraSelectSupport |= CameraSelect.V1;
      }
      if (DriverLib.CanCameraSelect2(device.Handle)) {
        _cameraSelectSupport |= CameraSelect.V2;
      }
    }

    /// <summary>
    /// Gets number of boards in system.
    /// </summary>
    public int NumBoards => _numBoards;

    /// <summary>
    /// Gets number of ports for specified board in system.
    /// </summary>
    /// <param name="board">Board to query.</param>
    /// <returns>Number of ports for specified board.</returns>
    /// <exception cref="ArgumentOutOfRangeException"><paramref name="board"/> is invalid.</exception>
    /// <exception cref="CvbException">Error querying board or port count.</exception>
    public int GetNumPortsForBoard(int board) {

      // check board
      if (board < 0 || board >= NumBoards) {
        // Valid boards run from 0 to NumBoards - 1.
        throw new ArgumentOutOfRangeException(
          string.Format(Messages.ValueOutOfRange, 0, board, NumBoards));
      }

      // no camera select - assume one port
      if (_cameraSelectSupport == CameraSelect.None) {
        // Without camera select every board is reported with one port.
        return 1;
      }

      // select initial device for camera select
      var device = _device;
      // The stored device is bound to its current board; any other board needs its own temporarily
      // opened device, which the finally block disposes even when the query throws.
      var tempOpen = board != this._currentBoard;
      if (tempOpen) {
        device = DeviceFactory.OpenBoard(_device.ResourceLocator, board);
      }

      try {

        int numPorts = 0;

        // query port count with the supported camera select version
        int result;
        // V2 wins when both versions are supported.
        if ((_cameraSelectSupport & CameraSelect.V2) != 0) {
          result = DriverLib.CS2GetNumPorts(device.Handle, out numPorts);
        }
        else {
          result = DriverLib.GetNumPorts(device.Handle, out numPorts);
        }

        if (result < 0) {
          throw CvbException.FromCvbResult(result, string.Format(Messages.InformationMissing, "NumPorts"));
        }

        return numPorts;
      }
      finally {
        if (tempOpen) {
          device.Dispose();
        }
      }
    }
  }
}
