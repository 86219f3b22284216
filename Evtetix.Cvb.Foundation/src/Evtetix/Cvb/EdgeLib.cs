using System;
using System.Security;
using System.Runtime.InteropServices;

namespace Evtetix.Cvb {

  /// <summary>
  ///   C#-binding for CVCEdge.dll
  /// </summary>

  [SuppressUnmanagedCodeSecurity()]
  internal static class EdgeLib {

    /// <summary>
    /// Every import below resolves against this native module name, so the native library must be
    /// found on the DLL search path at the first call, or that call throws DllNotFoundException.
    /// </summary>
    public const string EDGELIB = "CVCEdge";

    //***********************************************************************
    //********************* Найти первый перепад  ***************************

    /// <summary>
    ///   Lokalisierung des ersten Grauwertsprungs in der angegebenen
    ///   Richtung auf einem Strahl durch ein Bild.
    ///   (Thread-safe)
    /// </summary>
    [DllImport(EDGELIB)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool TFindFirstEdge(
      IntPtr image, int index, int density, Area2D area,
      double threshold, bool positiveEdge, out Foundation.EdgeResult result
    );

    /// <summary>
    ///   Lokalisierung von zwei Grauwertspruengen in gleicher Richtung auf einem
    ///   Strahl durch ein Bild.
    ///   (Thread-safe)
    /// </summary>
    [DllImport(EDGELIB)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool TFindEdgePair(
      IntPtr image, int index, int density, Area2D area,
      double threshold1, bool positiveEdge1, out Foundation.EdgeResult result1,
      double threshold2, bool positiveEdge2, out Foundation.EdgeResult result2
    );

    /// <summary>
    ///   Lokalisierung von allen Grauwertspruengen auf einem Strahl durch
    ///   ein Bild.
    ///   (Thread-safe)
    /// </summary>
    [DllImport(EDGELIB)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool TFindAllEdges(
      IntPtr image, int index, int density, Area2D area,
      double threshold, bool positiveEdge,
      IntPtr maxEdges, IntPtr results, out IntPtr edgeCount
    );

    /// <summary>
    ///   Lokalisierung des ersten Grauwertsprungs in der angegebenen
    ///   Richtung auf einem Strahl durch ein Bild.
    ///   (non thread-safe)
    /// </summary>
    [DllImport(EDGELIB)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool CFindFirstEdge(
      IntPtr Image, int index, int density, Area2D area,
      double threshold, bool positiveEdge, out Foundation.EdgeResult result
    );

    /// <summary>
    ///   Lokalisierung von zwei Grauwertspruengen in gleicher Richtung auf einem
    ///   Strahl durch ein Bild.
    ///   (non thread-safe)
    /// </summary>
    [DllImport(EDGELIB)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool CFindEdgePair(
      IntPtr image, int index, int density, Area2D area,
      double threshold1, bool positiveEdge1, out Foundation.EdgeResult result1,
      double threshold2, bool positiveEdge2, out Foundation.EdgeResult result2
    );

    /// <summary>
    ///   Lokalisierung von allen Grauwertspruengen auf einem Strahl durch
    ///   ein Bild.
    ///   (non thread-safe)
    /// </summary>
    [DllImport(EDGELIB)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool CFindAllEdges(
      IntPtr image, int index, int density, Area2D area,
      double threshold, bool positiveEdge,
      IntPtr maxEdges, IntPtr results, out IntPtr edgeCount
    );

    /// <summary>
    ///   Lokalisierung des ersten Grauwertsprungs in der angegebenen
    ///   Richtung auf einem Strahl durch ein Bild.
    ///   (Locking for thread-safety)
    /// </summary>
    [DllImport(EDGELIB)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool TSFindFirstEdge(
      IntPtr image, int index, int density, Area2D area,
      double threshold, bool positiveEdge, out Foundation.EdgeResult result
    );

    /// <summary>
    ///   Lokalisierung von zwei Grauwertspruengen in gleicher Richtung auf einem
    ///   Strahl durch ein Bild.
    ///   (Locking for thread-safety)
    /// </summary>
    [DllImport(EDGELIB)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool TSFindEdgePair(
      IntPtr image, int index, int density, Area2D area,
      double threshold1, bool positiveEdge1, out Foundation.EdgeResult result1,
      double threshold2, bool positiveEdge2, out Foundation.EdgeResult result2
    );

    /// <summary>
    ///   Lokalisierung von allen Grauwertspruengen auf einem Strahl durch
    ///   ein Bild.
    ///   (Locking for thread-safety)
    /// </summary>
    [DllImport(EDGELIB)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool TSFindAllEdges(
      IntPtr image, int index, int density, Area2D area,
      double threshold, bool positiveEdge,
      IntPtr maxEdges, IntPtr results, out IntPtr edgeCount
    );

    /// <summary>
    ///   Lokalisierung des ersten Grauwertsprungs in der angegebenen
    ///   Richtung auf einem Strahl durch ein Bild.
    ///   (Critical sections for thread-safety)
    /// </summary>
    [DllImport(EDGELIB)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool CSFindFirstEdge(
      IntPtr image, int index, int density, Area2D area,
      double threshold, bool positiveEdge, out Foundation.EdgeResult result
    );

    /// <summary>
    ///   Lokalisierung von zwei Grauwertspruengen in gleicher Richtung auf einem
    ///   Strahl durch ein Bild.
    ///   (Critical sections for thread-safety)
    /// </summary>
    [DllImport(EDGELIB)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool CSFindEdgePair(
      IntPtr image, int index, int density, Area2D area,
      double threshold1, bool positiveEdge1, out Foundation.EdgeResult result1,
      double threshold2, bool positiveEdge2, out Foundation.EdgeResult result2
    );

    /// <summary>
    ///   Lokalisierung von allen Grauwertspruengen auf einem Strahl durch
    ///   ein Bild.
    ///   (Critical sections for thread-safety)
    /// </summary>
    [DllImport(EDGELIB)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool CSFindAllEdges(
      IntPtr image, int index, int density, Area2D area,
      double threshold, bool positiveEdge,
      IntPtr maxEdges, IntPtr results, out IntPtr edgeCount
    );

    //***********************************************************************
    //************************* Projektion **********************************

    /// <summary>
    ///   Projiziert einen Bildbereich orthogonal und liefert das
    ///   Projektionsobjekt zurueck.
    /// </summary>
    [DllImport(EDGELIB)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool GetProjection(
      IntPtr image, int index, int density, Area2D area, out IntPtr projection,
      IntPtr maxLen
    );

    /// <summary>
    ///   Projiziert einen Bildbereich orthogonal und liefert die
    ///   normalisierte Projektion zurueck.
    /// </summary>
    [DllImport(EDGELIB)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool GetNormProjection(
      IntPtr image, int index, int density, Area2D area, out IntPtr normProjection,
      IntPtr maxLen
    );

    /// <summary>
    ///   Schreibt das Projektionssignal eines Bildbereichs in eine Datei.
    /// </summary>
    [DllImport(EDGELIB)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool WriteProjection(
      IntPtr image, int index, int density, Area2D area
    );

    /// <summary>
    ///   Liefert die Groesse der Projektion eines Bildbereichs in
    ///   angegebener Dichte, falls nur die Groesse gebraucht wird.
    /// </summary>
    [DllImport(EDGELIB)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool GetAreaSize(
      IntPtr image, Area2D area, int density, out int width, out int height
    );

    /// <summary>
    ///   Projiziert einen Bildbereich orthogonal und liefert das
    ///   Projektionsobjekt zurueck.
    ///   Version ohne Angabe einer maximalen Kurvenlaenge.
    /// </summary>
    [DllImport(EDGELIB)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool GetProjectionEx(
      IntPtr image, int index, int density, Area2D area, out IntPtr projection
    );

    /// <summary>
    ///   Projiziert einen Bildbereich orthogonal und liefert die
    ///   normalisierte Projektion zurueck.
    ///   Version ohne Angabe einer maximalen Kurvenlaenge.
    /// </summary>
    [DllImport(EDGELIB)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool GetNormProjectionEx(
      IntPtr image, int index, int density, Area2D area, out IntPtr projection
    );

    /// <summary>
    ///   Prueft, ob das Handle projection ein gueltiges Handle auf
    ///   ein Projektions-Objekt ist.
    /// </summary>
    [DllImport(EDGELIB)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool IsProjection(IntPtr projection);

    /// <summary>
    ///   Zaehler in der Referenzverwaltung des Projection erhoehen.
    /// </summary>
    [DllImport(EDGELIB)]
    public static extern int ShareProjection(IntPtr projection);

    /// <summary>
    ///   Zaehler in der Referenzverwaltung des Projection erniedrigen.
    /// </summary>
    [DllImport(EDGELIB)]
    public static extern int ReleaseProjection(IntPtr projection);

    /// <summary>
    ///   Liefert die Laenge des referenzierten Projektionssignals.
    /// </summary>
    [DllImport(EDGELIB)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool GetLength(
      IntPtr projection, out IntPtr length
    );

    /// <summary>
    ///   Kopiert das referenzierte Projektionssignal in ein schon vorhandenes Long-Buffer.
    /// </summary>
    [DllImport(EDGELIB)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool CopyLongBuffer(IntPtr projection, IntPtr buffer);

    /// <summary>
    ///   Kopiert das referenzierte Projektionssignal in ein schon vorhandenes Double-Buffer.
    /// </summary>
    [DllImport(EDGELIB)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool CopyDoubleBuffer(IntPtr projection, IntPtr buffer);

    /// <summary>
    ///   Filtert eine Projektion.
    /// </summary>
    [DllImport(EDGELIB)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool Filter(
      IntPtr projectionIn,
      IntPtr kernel,
      IntPtr size,
      out IntPtr projectionOut
    );

    /// <summary>
    ///   Leitet die Projektion ab.
    /// </summary>
    [DllImport(EDGELIB)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool Derivation(
      IntPtr projectionIn, out IntPtr projectionOut
    );

    /// <summary>
    ///   Normalisiert die Projektion.
    /// </summary>
    [DllImport(EDGELIB)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool Normalize(
      IntPtr projectionIn, out IntPtr projectionOut
    );

    /// <summary>
    ///   Findet die Spruenge in der Projektion.
    /// </summary>
    [DllImport(EDGELIB)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool ZeroCrossings(
      IntPtr projection, IntPtr maxCount, out IntPtr results
    );

    /// <summary>
    ///   Prueft, ob das Handle results ein gueltiges Handle auf
    ///   ein Edgeresult-Objekt ist.
    /// </summary>
    [DllImport(EDGELIB)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool IsEdgeResults(IntPtr results);

    /// <summary>
    ///   Erhoeht den Reference-Zaehler auf EdgeResults.
    /// </summary>
    [DllImport(EDGELIB)]
    public static extern int ShareEdgeResults(IntPtr results);

    /// <summary>
    ///   Vermindert den Reference-Zaehler auf EdgeResults.
    /// </summary>
    [DllImport(EDGELIB)]
    public static extern int ReleaseEdgeResults(IntPtr results);

    /// <summary>
    ///   Liefert die Anzahl der EdgePoints im Edgeresult-Objekt.
    /// </summary>
    [DllImport(EDGELIB)]
    public static extern int EdgeResultsCount(IntPtr results);

    /// <summary>
    ///   Liefert die Koordinaten und die Qualitaet eines Kontrastsprungs im EdgeResults-Objekt.
    /// </summary>
    [DllImport(EDGELIB)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool EdgeResult(
      IntPtr results, int index, out double x, out double y, out double q
    );

    /// <summary>
    /// The result handle comes back through resultsOut and is not the one passed in, so both the
    /// input and the output results carry their own reference count and each needs its own
    /// ReleaseEdgeResults once it is no longer used. The min and max bounds are passed through
    /// unchecked, so passing min greater than max is left to the native side. The bool return is
    /// marshalled as a single byte (U1), so a false return means resultsOut is not to be used.
    /// </summary>
    [DllImport(EDGELIB)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool ThresholdResults(
      IntPtr resultsIn,
      double min,
      double max,
      out IntPtr resultsOut
    );

    /// <summary>
    /// This produces a third results handle from two inputs instead of changing either one in
    /// place, so the caller ends up owning three references. Both inputs stay valid and still have
    /// to be released separately. Passing the same handle as both inputs is not guarded against
    /// here.
    /// </summary>
    [DllImport(EDGELIB)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool AppendResults(
      IntPtr resultsIn1,
      IntPtr resultsIn2,
      out IntPtr resultsOut
    );

    /// <summary>
    /// This sorts the given results object in place with no new handle. Any index previously read
    /// through EdgeResult can therefore point at a different edge afterwards, so indices have to be
    /// read again after sorting. If the results handle is shared through ShareEdgeResults, every
    /// holder sees the new order.
    /// </summary>
    [DllImport(EDGELIB)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool SortResultsByQuality(IntPtr results);

    /// <summary>
    /// This is an in place sort like SortResultsByQuality, but it orders by the magnitude of the
    /// quality. Positive and negative edges of the same strength therefore rank together, and
    /// earlier indices are no longer valid after the call.
    /// </summary>
    [DllImport(EDGELIB)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool SortResultsByAbsQuality(IntPtr results);

    /// <summary>
    /// This is an in place sort relative to the reference point (px, py), given in the same
    /// coordinate space as the x and y values returned by EdgeResult. Earlier indices are no longer
    /// valid after the call.
    /// </summary>
    [DllImport(EDGELIB)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool SortResultsByPosition(IntPtr results, double px, double py);

    /// <summary>
    ///   Lokalisierung des ersten Kontrastsprungs auf einem Strahl durch ein Bild.
    ///   (One-sided calculation alghorithem)
    /// </summary>
    [DllImport(EDGELIB)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool OSFindFirstEdge(
      IntPtr image, int index, int density, Area2D area,
      double threshold, int polarity, out Foundation.EdgeResult result
    );

    /// <summary>
    ///   Lokalisierung von zwei Kontrastspruengen in der gleichen Richtung auf einem
    ///   Strahl durch ein Bild
    ///   (One-sided calculation alghorithem)
    /// </summary>
    [DllImport(EDGELIB)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool OSFindEdgePair(
      IntPtr image, int index, int density, Area2D area,
      double threshold1, int polarity1, out Foundation.EdgeResult result1,
      double threshold2, int polarity2, out Foundation.EdgeResult result2
    );

    /// <summary>
    ///   Lokalisierung von allen Kontrastspruengen auf einem Strahl durch ein Bild.
    ///   (One-sided calculation alghorithem)
    /// </summary>
    [DllImport(EDGELIB)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool OSFindAllEdges(
      IntPtr image, int index, int density, Area2D area,
      double threshold, int polarity, out IntPtr results
    );

    /// <summary>
    ///   Lokalisierung von bestem Kontrastspruengen auf einem Strahl durch ein Bild.
    ///   (One-sided calculation alghorithem)
    /// </summary>
    [DllImport(EDGELIB)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool OSFindBestEdge(
      IntPtr image, int index, int density, Area2D area,
      int polarity, out Foundation.EdgeResult result
    );

  } //class EdgeLib

} //namespace Evtetix.Cvb
