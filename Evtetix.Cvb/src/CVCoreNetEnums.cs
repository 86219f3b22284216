namespace Evtetix.Cvb
{
  #region CVCore library enums

  /// <summary>
  ///<para>This enumeration type defines the allowed values for composite containers.</para>
  /// </summary>
  public enum CompositePurpose
  {
    /// <summary>
    ///<para>A custom composite.</para>
    /// </summary>
    Custom = -1,

    /// <summary>
    ///<para>A composite holding a single image.</para>
    /// </summary>
    Image = 0,

    /// <summary>
    ///<para>A composite holding a list of images.</para>
    /// </summary>
    ImageList = 1,

    /// <summary>
    ///<para>A composite holding multiple images representing different regions of interest.</para>
    /// </summary>
    MultiAoi = 2,

    /// <summary>
    ///<para>Reserved value.</para>
    /// </summary>
    RangeMap = 3,

    /// <summary>
    ///<para>Reserved value.</para>
    /// </summary>
    PointCloud = 4,

    /// <summary>
    ///<para>Reserved value.</para>
    /// </summary>
    ImageCube = 5,
  }

  /// <summary>
  ///<para>Connection state of the device.</para>
  /// </summary>
  public enum ConnectionState
  {
    /// <summary>
    ///<para>Connection state is not supported or not available.</para>
    /// </summary>
    NotSupported = 0,

    /// <summary>
    ///<para>The device is connected or reconnected.</para>
    /// </summary>
    Connected = 1,

    /// <summary>
    ///<para>The device is disconnected.</para>
    /// </summary>
    Disconnected
  }

  /// <summary>
  ///<para>Enumeration of color models.</para>
  /// </summary>
  public enum ColorModel
  {
    /// <summary>
    ///<para>Reserved value.</para>
    /// </summary>
    RGBGuess = -2,

    /// <summary>
    ///<para>Reserved value.</para>
    /// </summary>
    MonoGuess = -1,

    /// <summary>
    ///<para>Unknown or unspecified color model.</para>
    /// </summary>
    Unknown = 0,

    /// <summary>
    ///<para>Monochrome or mono color model.</para>
    /// </summary>
    Mono = 1,

    /// <summary>
    ///<para>The RGB color model.</para>
    /// </summary>
    RGB = 2,

    /// <summary>
    ///<para>Reserved value.</para>
    /// </summary>
    YUV = 3,

    /// <summary>
    ///<para>Reserved value.</para>
    /// </summary>
    HSI = 4,

    /// <summary>
    ///<para>The YCbCr color model.</para>
    /// </summary>
    YCbCr = 5,

    /// <summary>
    ///<para>Reserved value.</para>
    /// </summary>
    CieLUV = 6,

    /// <summary>
    ///<para>The CIELab color model.</para>
    /// </summary>
    CieLab = 7,

    /// <summary>
    ///<para>Reserved value.</para>
    /// </summary>
    HLS = 8,

    /// <summary>
    ///<para>Reserved value.</para>
    /// </summary>
    YCC = 9,

    /// <summary>
    ///<para>Reserved value.</para>
    /// </summary>
    HSV = 10,

    /// <summary>
    ///<para>Reserved value.</para>
    /// </summary>
    CieXYZ = 11,
  }

  #endregion
}
