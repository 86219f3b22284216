using System;
using Evtetix.Cvb.Visualizing;
using System.Diagnostics;
using Evtetix.Cvb.Properties;

namespace Evtetix.Cvb.Driver {

  /// <summary>
  /// Connection information for a specific VIN device.
  /// </summary>
  [DebuggerDisplay("{DebugDisplay}")]
  public class VinConnectionInformation {

    /// <summary>
    /// Initialises a new instance of <see cref="VinConnectionInformation"/>.
    /// </summary>
    /// <param name="device">Device to get information.</param>
    /// <exception cref="CvbException">Error while getting information.</exception>
    public VinConnectionInformation (Device device) {

      // True once either board or port was queried; a device supporting only one of them gets 0
      // for the other. On the access-token path board and port keep their initial -1.
      var foundInformation = false;

      // CurrentBoard
      var currentBoard = 0;
      // The newer board-select interface is preferred; the older one is queried only when the
      // newer is missing.
      if (DriverLib.CanBoardSelect2(device.Handle)) {
        var result = DriverLib.BS2GetBoard(device.Handle, out currentBoard);
        // A negative result means failure and aborts construction.
        if (result < 0) {
          throw CvbException.FromCvbResult(result, string.Format(Messages.InformationMissing, "CurrentBoard"));
        }
        foundInformation = true;
      }
      else if (DriverLib.CanBoardSelect(device.Handle)) {
        var result = DriverLib.GetBoard(device.Handle, out currentBoard);
        if (result < 0) {
          throw CvbException.FromCvbResult(result, string.Format(Messages.InformationMissing, "CurrentBoard"));
        }
        foundInformation = true;
      }

      // CurrentPort
      var currentPort = 0;
      // Same preference for camera select: the newer interface first, the older only as fallback.
      if (DriverLib.CanCameraSelect2(device.Handle)) {
        var result = DriverLib.CS2GetCamPort(device.Handle, out currentPort);
        if (result < 0) {
          throw CvbException.FromCvbResult(result, string.Format(Messages.InformationMissing, "CurrentPort"));
        }
        foundInformation = true;
      }
      else if (DriverLib.CanCameraSelect(device.Handle)) {
        var result = DriverLib.GetCamPort(device.Handle, out currentPort);
        if (result < 0) {
          throw CvbException.FromCvbResult(result, string.Format(Messages.InformationMissing, "CurrentPort"));
        }
        foundInformation = true;
      }

      // finish
      if (foundInformation) {
        // frame grabber with board select and camera select
        CurrentBoard = currentBoard;
        CurrentPort = currentPort;
      } else if (DeviceFactory.IsAccessToken(device.ResourceLocator)) {
        // cameras without board select and camera select (e.g. FireWire)
        this.AccessToken = device.ResourceLocator;
      }
      else {
        // Without board select, camera select or an access-token locator the device cannot be
        // identified, so construction fails.
        throw CvbException.FromCvbResult(ErrorCodes.NoInterface, string.Format(Messages.NoInterface, "Board- or Camera Select"));
      }
    }

    /// <summary>
    /// Gets the current board index that is used.
    /// </summary>
    /// <exception cref="CvbException">Error getting information.</exception>
    /// <exception cref="NotSupportedException">This device does not support Board Select functionality.</exception>
    /// <remarks>
    /// A PC can typically hold several frame grabbers, numbered from 0 to (NumBoards - 1).
    /// For example, a PC with two frame grabbers will have NumBoards = 2 and numbered from 0 to 1.
    /// This function selects the currently used board.
    /// </remarks>
    public int CurrentBoard { get; private set; } = -1;

    /// <summary>
    /// Gets the current port index.
    /// </summary>
    /// <exception cref="CvbException">Error getting information.</exception>
    /// <exception cref="NotSupportedException">This device does not support Port Select functionality.</exception>
    /// <remarks>
    /// Usually frame grabbers have several ports, numbered from 0 to (NumPorts - 1).
    /// For example, a frame grabber with two ports will have NumPorts = 2 and numbered from 0 to 1.
    /// </remarks>
    public int CurrentPort { get; private set; } = -1;

    /// <summary>
    /// Gets the access token for the device.
    /// </summary>
    /// <remarks>
    /// Only set if this device is identified by an access token and does not support board or port select.
    /// </remarks>
    public string AccessToken { get; private set; }

    /// <summary>
    /// Returns a text for the debugger.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal string DebugDisplay {
      get {
        // Any failure, such as a token that cannot be parsed, falls back to the type name, so the
        // debugger display itself never throws.
        try {
          if (AccessToken != null) {
            return Driver.AccessToken.Parse(AccessToken).Path;
          }
          else {
            return "Board = " + this.CurrentBoard + ", Port = " + CurrentPort;
          }
        }
        catch {
          // debugging fallback
          return typeof(VinConnectionInformation).Name;
        }
      }
    }
  }
}
