using System;
using System.Collections;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Reflection;
using static Cvb.Image;

namespace Cvb
{
    public static class Plugin
    {
        /// <summary>
        /// The state when to update the plug-ins in the window
        /// </summary>
        public enum TDWFlag
        {
            /// <summary>
            /// Do not update automatically
            /// </summary>
            NOMARKER = 0,
            /// <summary>
            /// Update automatically
            /// </summary>
            MARKER = 1
        }

        /// <summary>
        /// Font weights
        /// </summary>
        public enum TFontWeight
        {
            /// <summary>
            /// This is the default weight for the font
            /// </summary>
            DONTCARE = 0,
            /// <summary>
            /// Extremely thin
            /// </summary>
            THIN = 100,
            /// <summary>
            /// Very very thin
            /// </summary>
            EXTRALIGHT = 200,
            /// <summary>
            /// Light
            /// </summary>
            LIGHT = 300,
            /// <summary>
            /// Normal font weight
            /// </summary>
            NORMAL = 400,
            /// <summary>
            /// Slight bolder font weight
            /// </summary>
            MEDIUM = 500,
            /// <summary>
            /// Medium bolder font weight
            /// </summary>
            SEMIBOLD = 600,
            /// <summary>
            /// Bold
            /// </summary>
            BOLD = 700,
            /// <summary>
            /// Fat
            /// </summary>
            EXTRABOLD = 800,
            /// <summary>
            /// Very fat
            /// </summary>
            HEAVY = 900
        }

        /// <summary>
        /// Pen styles
        /// </summary>
        public enum TPenStyle
        {
            /// <summary>
            /// Solid line
            /// </summary>
            SOLID = 0,
            /// <summary>
            /// Dash line
            /// </summary>
            DASH = 1,
            /// <summary>
            /// Dot line
            /// </summary>
            DOT = 2,
            /// <summary>
            /// Dash dot line
            /// </summary>
            DASHDOT = 3,
            /// <summary>
            /// Dash dot dot line
            /// </summary>
            DASHDOTDOT = 4
        }

        /// <summary>
        /// String types
        /// </summary>
        public enum TStringType
        {
            /// <summary>
            /// Wide char string
            /// </summary>
            BSTR = 0,
            /// <summary>
            /// Multi byte char string
            /// </summary>
            LPSTR = 1
        }

        /// <summary>
        /// Target types
        /// </summary>
        public enum TTargetType
        {
            /// <summary>
            /// Circular target
            /// </summary>
            CIRCULAR = 0,
            /// <summary>
            /// Rectangular target
            /// </summary>
            RECTANGLE = 1,
            /// <summary>
            /// Rounded rectangular target
            /// </summary>
            ROUNDEDRECTANGLE = 2
        }

        /// <summary>
        /// Class container for the TBitmapPlugIn plug-in
        /// </summary>
        public class TBitmapPlugInData : OverlayPlugInBase
        {
            [StructLayout(LayoutKind.Sequential)]
            private struct Data
            {
                /// <summary>
                /// This leading int takes up the first slot of the native layout ahead of Filename.
                /// Removing it would shift every later field and break the layout the plug-in
                /// expects.
                /// </summary>
                private int Dummy;
                /// <summary>
                /// Marshaled as a pointer to a null-terminated UTF-16 string. StructureToPtr
                /// allocates that string in unmanaged memory, separately from the struct block
                /// itself.
                /// </summary>
                [MarshalAs(UnmanagedType.LPWStr)]  public string Filename;
                public int Transparent;
                /// <summary>
                /// Holds a GDI HBITMAP handle. A null handle means the plug-in is expected to use
                /// Filename instead.
                /// </summary>
                public IntPtr Bitmap;
            }

            private Data _data;

            /// <summary>
            /// Constructs the default TBitmapPlugIn object
            /// </summary>
            public TBitmapPlugInData() : base(typeof(Data))
            {
                _data = new Data();
            }

            /// <summary>
            /// Constructs the TBitmapPlugIn object
            /// </summary>
            /// <param name="filename">The filename of the bitmap. This must be a bitmap file in *.bmp format.</param>
            /// <param name="transparent">Transparent color</param>
            public TBitmapPlugInData(string filename, Color transparent) : base(typeof(Data))
            {
                _data = new Data();
                _data.Filename = filename;
                // Only the RGB part of the color is kept, and the alpha channel is lost in the
                // conversion.
                _data.Transparent = Plugin.ColorToInt32(transparent);
                // IntPtr.Zero marks that no handle is in use, so the filename is the active
                // source.
                _data.Bitmap = IntPtr.Zero;
            }

            /// <summary>
            /// Constructs the TBitmapPlugIn object
            /// </summary>
            /// <param name="filename">The filename of the bitmap. This must be a bitmap file in *.bmp format.</param>
            /// <remarks> Color.FromArgb(255, 255, 255, 255) is the transparent color.</remarks>
            public TBitmapPlugInData(String filename) : this(filename, Color.FromArgb(255, 255, 255, 255))
            {
            }

            /// <summary>
            /// Constructs the TBitmapPlugIn object
            /// </summary>
            /// <param name="bitmap">Bitmap object</param>
            /// <param name="transparent">Transparent color</param>
            public TBitmapPlugInData(Bitmap bitmap, Color transparent) : base (typeof(Data))
            {
                _data = new Data();
                // Filename and Bitmap exclude each other, so the filename is cleared when a handle
                // is supplied.
                _data.Filename = null;
                _data.Transparent = Plugin.ColorToInt32(transparent);
                // GetHbitmap creates a new GDI bitmap each time it is called. The handle is stored
                // here, and nothing in this class ever deletes it.
                _data.Bitmap = bitmap.GetHbitmap();
            }

            /// <summary>
            /// Constructs the TBitmapPlugIn object
            /// </summary>
            /// <param name="bitmap">Bitmap object</param>
            /// <remarks> Color.FromArgb(255, 255, 255, 255) is the transparent color.</remarks>
            public TBitmapPlugInData(Bitmap bitmap) : this(bitmap, Color.FromArgb(255, 255, 255, 255))
            {
            }

            /// <summary>
            /// Copies the data from this object to unmanaged memory.
            /// </summary>
            /// <param name="pData">Pointer to unmanaged memory block where the the struct needs to be copied</param>
            protected override void CopyStruct(IntPtr pData)
            {
                // fDeleteOld is false, so strings marshaled into pData by an earlier copy are not
                // freed here.
                Marshal.StructureToPtr(_data, pData, false);
            }

            /// <summary>
            /// The filename of the bitmap
            /// </summary>
            /// <remarks>
            /// The bitmap must have the win32 BITMAPINFOHEADER format.<br/>
            /// If assigning a filename a previously specified bitmap given by its handle (see
            /// <see cref="Bitmap"/>) will be ignored then.
            /// </remarks>
            /// <seealso cref="Bitmap"/>
			public string Filename
			{
				get	{ return _data.Filename; }
				set
				{
                    _data.Filename = value;
                    // Assigning a filename drops any handle that was stored before. The handle
                    // itself is not freed here, only forgotten.
                    _data.Bitmap = IntPtr.Zero;
				}
			}

            /// <summary>
            /// Transparent color
            /// </summary>
            /// <remarks>
            ///  This color will be made transparent. You can convert 
            ///  System.Drawing.Color values to Int32 via the function Plugin.ColorToInt32
            /// </remarks>
            public int Transparent
            {
                get { return _data.Transparent; }
                set { _data.Transparent = value; }
            }

            /// <summary>
            /// The bitmap
            /// </summary>
            /// <remarks>
            /// The bitmap must have the win32 BITMAPINFOHEADER format.<br/>
            /// If assigning a bitmap (given as its handle) a previously specified filename (see <see cref="Filename"/>)
            /// will be ignored then.
            /// </remarks>
            /// <seealso cref="Filename"/>
            public IntPtr Bitmap
            {
                get { return _data.Bitmap; }
                set
                {
                    _data.Bitmap = value;
                    // Assigning a handle clears the filename, so only one source is ever set after
                    // a property assignment.
                    _data.Filename = null;
                }
            }
        }

        /// <summary>
        /// Class container for the TRotatedRectPlugIn and the TMultipleRotatedRectPlugIn plug-ins
        /// </summary>
        public class TRotatedRectPlugInData : OverlayPlugInBase
        {
            /// <summary>
            /// This struct has no StructLayout attribute, but C# structs default to sequential
            /// layout. The fields are laid out as two ints followed by a double.
            /// </summary>
            private struct Data
            {
                public int Width;
                public int Height;
                public double Rotation;
            }

            private Data _data;

            /// <summary>
            /// Constructs the default TRotatedRectPlugIn/TMultipleRotatedRectPlugIn object
            /// </summary>
            public TRotatedRectPlugInData() : base(typeof(Data))
            {
                _data = new Data();
            }

            /// <summary>
            /// Constructs the TRotatedRectPlugIn/TMultipleRotatedRectPlugIn object
            /// </summary>
            /// <param name="width">Width of the rectangle</param>
            /// <param name="height">Height of the rectangle</param>
            /// <param name="rotation">Rotation angle of the rectangle (degrees)</param>
            public TRotatedRectPlugInData(int width, int height, double rotation) : base(typeof(Data))
            {
                _data = new Data();
                _data.Width = width;
                _data.Height = height;
                _data.Rotation = rotation;
            }

            /// <summary>
            /// Copies the data from this object to unmanaged memory.
            /// </summary>
            /// <param name="pData">Pointer to unmanaged memory block where the the struct needs to be copied</param>
            protected override void CopyStruct(IntPtr pData)
            {
                Marshal.StructureToPtr(_data, pData, false);
            }

            /// <summary>
            /// Width of the rectangle
            /// </summary>
            public int Width
            {
                get { return _data.Width; }
                set { _data.Width = value; }
            }

            /// <summary>
            /// Height of the rectangle
            /// </summary>
            public int Height
            {
                get { return _data.Height; }
                set { _data.Height = value; }
            }

            /// <summary>
            /// Rotation angle of the rectangle (degrees)
            /// </summary>
            public double Rotation
            {
                get { return _data.Rotation; }
                set { _data.Rotation = value; }
            }
        }

        /// <summary>
        /// Class container for the TMultipleRotatedRectPlugIn plug-in
        /// </summary>
        public class TMultipleRotatedRectPlugInData : OverlayPlugInBase
        {
            /// <summary>
            /// Pack = 1 keeps this layout free of padding, which makes the 28-byte stride in
            /// ToIntPtr exact.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, Pack = 1)]
            internal struct Data
            {
                /// <summary>
                /// Only element 0 in a list carries a non-zero count here. AdjustNumObjects keeps
                /// this true after every change made through the list.
                /// </summary>
                public int NumObjects;
                public int PosX;
                public int PosY;
                public int Width;
                public int Height;
                public double Rotation;
            }

            internal Data _data;

            /// <summary>
            /// This constructor is internal so that only the list can set NumObjects. Public
            /// callers always get a count of 0.
            /// </summary>
            internal TMultipleRotatedRectPlugInData(int numObjects, int posX, int posY, int width, int height, double rotation) : base(typeof(Data))
            {
                _data = new Data();
                _data.NumObjects = numObjects;
                _data.PosX = posX;
                _data.PosY = posY;
                _data.Width = width;
                _data.Height = height;
                _data.Rotation = rotation;
            }

            /// <summary>
            /// Constructs the default TMultipleRotatedRectPlugIn object
            /// </summary>
            public TMultipleRotatedRectPlugInData() : this(0, 0, 0, 0, 0.0){}

            /// <summary>
            /// Constructs the TMultipleRotatedRectPlugIn object
            /// </summary>
            /// <param name="posX">x-coordinate of the left top corner</param>
            /// <param name="posY">y-coordinate of the left top corner</param>
            /// <param name="width">Width of the rectangle</param>
            /// <param name="height">Height of the rectangle</param>
            /// <param name="rotation">Rotation angle of the rectangle (degrees)</param>
            public TMultipleRotatedRectPlugInData(int posX, int posY, int width, int height, double rotation) : this(0, posX, posY, width, height, rotation) {}

            /// <summary>
            /// Copies the data from this object to unmanaged memory.
            /// </summary>
            /// <param name="pData">Pointer to unmanaged memory block where the the struct needs to be copied</param>
            protected override void CopyStruct(IntPtr pData)
            {
                Marshal.StructureToPtr(_data, pData, false);
            }

            /// <summary>
            /// Number of objects in the list
            /// </summary>
            internal int NumObjects
            {
                get { return _data.NumObjects; }
                set { _data.NumObjects = value; }
            }

            /// <summary>
            /// x-coordinate of the left top corner
            /// </summary>
            public int PosX
            {
                get { return _data.PosX; }
                set { _data.PosX = value; }
            }

            /// <summary>
            /// y-coordinate of the left top corner
            /// </summary>
            public int PosY
            {
                get { return _data.PosY; }
                set { _data.PosY = value; }
            }

            /// <summary>
            /// Width of the rectangle
            /// </summary>
            public int Width
            {
                get { return _data.Width; }
                set { _data.Width = value; }
            }

            /// <summary>
            /// Height of the rectangle
            /// </summary>
            public int Height
            {
                get { return _data.Height; }
                set { _data.Height = value; }
            }

            /// <summary>
            /// Rotation angle of the rectangle (degrees)
            /// </summary>
            public double Rotation
            {
                get { return _data.Rotation; }
                set { _data.Rotation = value; }
            }
        }

        #region TMultipleRotatedRectPlugInDataList Class

        /// <summary>
        /// Container class for multiple TMultipleRotatedRectPlugInData which can be used to draw multiple
        /// rectangles in a display
        /// </summary>
        public class TMultipleRotatedRectPlugInDataList : ICollection
        {
            private ArrayList list;

            #region Constructors
            /// <summary>
            /// Create an empty TMultipleRotatedRectPlugInDataList with the default capacity (one)
            /// </summary>
            public TMultipleRotatedRectPlugInDataList() : this(1) {}

            /// <summary>
            /// Create an empty TMultipleRotatedRectPlugInDataList with a defined starting capacity
            /// </summary>
            /// <param name="capicity">Starting capacity</param>
            public TMultipleRotatedRectPlugInDataList(int capicity)
            {
                list = new ArrayList(capicity);
            }

            /// <summary>
            /// Create an TMultipleRotatedRectPlugInDataList from an existing list of TMultipleRotatedRectPlugInData objects
            /// </summary>
            /// <param name="list">Existing list of TMultipleRotatedRectPlugInData objects</param>
            public TMultipleRotatedRectPlugInDataList(TMultipleRotatedRectPlugInData[] list) : this(list.Length)
            {
                // Goes through AddRange so that the head element's count is set right away.
                AddRange(list);
            }
            #endregion

            #region Properties
            /// <summary>
            /// The number of TMultipleRotatedRectPlugInData objects in this TMultipleRotatedRectPlugInDataList
            /// </summary>
            public int Count
            {
                get { return list.Count; }
            }

            /// <summary>
            /// The starting capacity of this TMultipleRotatedRectPlugInDataList
            /// </summary>
            public int Capacity
            {
                get { return list.Capacity; }
                set { list.Capacity = value; }
            }

            /// <summary>
            /// True, if the access to this TMultipleRotatedRectPlugInDataList object is synchronized (thread safe)
            /// </summary>
            public bool IsSynchronized
            {
                get { return list.IsSynchronized; }
            }

            /// <summary>
            /// An object that can be used to synchronize access to this TMultipleRotatedRectPlugInDataList
            /// </summary>
            public object SyncRoot
            {
                get { return list.SyncRoot; }
            }

            /// <summary>
            /// Indexer
            /// </summary>
            public TMultipleRotatedRectPlugInData this[int index]
            {
                // Stores the item as given and does not call AdjustNumObjects. A count set through
                // here can therefore disagree with the list until the next mutating call.
                set { list[index] = value; }
                get { return (TMultipleRotatedRectPlugInData)list[index]; }
            }
            #endregion

            #region Public Functions
            /// <summary>
            /// Add a TMultipleRotatedRectPlugInData object
            /// </summary>
            /// <param name="val">TMultipleRotatedRectPlugInData object to add</param>
            public void Add(TMultipleRotatedRectPlugInData val)
            {
                list.Add(val);
                AdjustNumObjects();
            }

            /// <summary>
            /// Add array of TMultipleRotatedRectPlugInData objects to the list
            /// </summary>
            /// <param name="c">The items to add</param>
            public void AddRange(ICollection c)
            {
                // Accepts any ICollection, so items that are not of this type can be stored. Those
                // items then fail the cast in the indexer and in AdjustNumObjects.
                list.AddRange(c);
                AdjustNumObjects();
            }

            /// <summary>
            /// Clear the list
            /// </summary>
            public void Clear()
            {
                // The list is left empty, so there is no count left to adjust.
                list.Clear();
            }

            /// <summary>
            /// Copy the list to an existing list of TMultipleRotatedRectPlugInData structures
            /// </summary>
            /// <param name="array">The array to copy the list to</param>
            /// <param name="arrayIndex">The index from which to start copying</param>
            public void CopyTo(Array array, int arrayIndex)
            {
                list.CopyTo(array, arrayIndex);
            }

            /// <summary>
            /// Copy the list to a TMultipleRotatedRectPlugInData array
            /// </summary>
            /// <param name="array">The TMultipleRotatedRectPlugInData array that will be created</param>
            public void CopyTo(Array array)
            {
                list.CopyTo(array);
            }

            /// <summary>
            ///  You can use this member to iterate through all the items in the list
            /// </summary>
            /// <returns>An enumerator over all items</returns>
            public IEnumerator GetEnumerator()
            {
                return list.GetEnumerator();
            }

            /// <summary>
            /// You can use this member to iterate a partial set of items in the list
            /// </summary>
            /// <param name="index">Starting index</param>
            /// <param name="count">Number of items</param>
            /// <returns>An enumerator over the given range of items</returns>
            public IEnumerator GetEnumerator(int index, int count)
            {
                return list.GetEnumerator(index, count);
            }

            /// <summary>
            /// Insert a new TMultipleRotatedRectPlugInData object into the list
            /// </summary>
            /// <param name="index">Index where the item will be inserted</param>
            /// <param name="val">The item to add</param>
            public void Insert(int index, TMultipleRotatedRectPlugInData val)
            {
                // After an insert at index 0, the new item becomes the head element and is given
                // the count.
                list.Insert(index, val);
                AdjustNumObjects();
            }

            /// <summary>
            /// Insert a range of TMultipleRotatedRectPlugInData objects into the list
            /// </summary>
            /// <param name="index">Index where the items will be inserted</param>
            /// <param name="c">The items to insert</param>
            public void InsertRange(int index, ICollection c)
            {
                list.InsertRange(index, c);
                AdjustNumObjects();
            }

            /// <summary>
            /// Remove an item from the list
            /// </summary>
            /// <param name="val">The item to remove</param>
            public void Remove(TMultipleRotatedRectPlugInData val)
            {
                // Removal compares by reference. AdjustNumObjects keeps the stored instances and
                // only sets their counts, so a reference kept from Add still matches.
                list.Remove(val);
                AdjustNumObjects();
            }

            /// <summary>
            /// Remove an item at an index from the list
            /// </summary>
            /// <param name="index">Index of the item to remove</param>
            public void RemoveAt(int index)
            {
                // Removing item 0 makes the next item the head. AdjustNumObjects then gives that
                // new head the count.
                list.RemoveAt(index);
                AdjustNumObjects();
            }

            /// <summary>
            /// Remove a range from the list
            /// </summary>
            /// <param name="index">Starting index</param>
            /// <param name="count">Number of object to remove</param>
            public void RemoveRange(int index, int count)
            {
                list.RemoveRange(index, count);
                AdjustNumObjects();
            }

            /// <summary>
            /// Copy all TMultipleRotatedRectPlugInData objects to an unmanaged array which then can be used to
            /// draw multiple rectangles in a display
            /// </summary>
            /// <returns>Points to an unmanaged array of TMultipleRotatedRectPlugInData objects</returns>
            /// <remarks>The unmanaged block of memory must be freed with Marshal.FreeHGlobal when it is no longer necessary</remarks>
            public IntPtr ToIntPtr()
            {
                // An empty list returns IntPtr.Zero and allocates nothing, so callers must not
                // pass that result to code that expects a block.
                if (Count <= 0) return IntPtr.Zero;
                // The element stride is the marshaled size of the packed Data struct, not the size
                // of the managed class. Pack = 1 keeps the double Rotation directly after the five
                // ints with no padding, so the stride is 5 × 4 + 8 = 28 bytes.
                int StructSize = Marshal.SizeOf(typeof(TMultipleRotatedRectPlugInData.Data));
                // The block holds Count back-to-back structs. For example, 3 items need 3 × 28 =
                // 84 bytes. The caller owns the block and must release it with
                // Marshal.FreeHGlobal.
                IntPtr pPtr = Marshal.AllocHGlobal(StructSize * Count);
                for (int i = 0; i < Count ; ++i)
                    Marshal.StructureToPtr(this[i]._data, new IntPtr(pPtr.ToInt64() + i * StructSize), false);
                return pPtr;
            }
            #endregion

            #region Private Functions
            /// <summary>
            /// Restores the rule that only element 0 holds the count and all the others hold 0.
            /// Every mutating method that changes the order or count calls this, except Clear,
            /// which leaves no items. The indexer setter also skips this call, so storing an item
            /// through the indexer leaves its NumObjects exactly as it was given.
            /// </summary>
            private void AdjustNumObjects()
            {
                // With an empty list there is no head element to receive a count, so nothing is
                // rewritten.
                if (Count <= 0) return;

                // Item 0 gets NumObjects set to the list count, so the first element of the
                // unmanaged array carries the element count. The items are set in place, so they
                // stay the instances the caller added.
                this[0].NumObjects = Count;
                // Every other item gets NumObjects of 0, so only the head of the array carries a
                // count. Items move when inserting or removing, so an item that used to be first
                // loses its stale count here.
                for (int i = 1; i < Count; ++i)
                    this[i].NumObjects = 0;
            }
            #endregion
        }
        #endregion

        /// <summary>
        /// Class container for the TStaticTextOutPlugIn plug-in
        /// </summary>
        public class TStaticTextOutPlugInData : OverlayPlugInBase
        {
            [StructLayout(LayoutKind.Sequential)]
            private struct Data
            {
                public TDWFlag Flags;
                /// <summary>
                /// The text is marshaled as UTF-16 no matter what StringType says. StringType is
                /// set to BSTR to match that.
                /// </summary>
                [MarshalAs(UnmanagedType.LPWStr)]  public string Text;
                public TStringType StringType;
            }

            private Data _data;

            /// <summary>
            /// Constructs the default TStaticTextOutPlugIn object
            /// </summary>
            public TStaticTextOutPlugInData() : base(typeof(Data))
            {
                _data = new Data();
                // The default state also marks the string as wide characters, because the Text
                // field is always marshaled as UTF-16.
                _data.StringType = TStringType.BSTR;
            }

            /// <summary>
            /// Constructs the TStaticTextOutPlugIn object
            /// </summary>
            /// <param name="text">Static label for the image overlay plug-in window</param>
            /// <param name="withMarker">Do additional updates of this plug-in</param>
            public TStaticTextOutPlugInData(String text, Boolean withMarker) : base(typeof(Data))
            {
                _data = new Data();
                // Maps the bool onto the two defined TDWFlag values, MARKER = 1 and NOMARKER = 0.
                _data.Flags = withMarker ? TDWFlag.MARKER : TDWFlag.NOMARKER;
                _data.Text = text;
                _data.StringType = TStringType.BSTR;
            }

            /// <summary>
            /// Copies the data from this object to unmanaged memory.
            /// </summary>
            /// <param name="pData">Pointer to unmanaged memory block where the the struct needs to be copied</param>
            protected override void CopyStruct(IntPtr pData)
            {
                Marshal.StructureToPtr(_data, pData, false);
            }

            /// <summary>
            /// Marker option
            /// </summary>
            /// <remarks>Set this flag if the displayed text should be automatically updated by this overlay plug-in.</remarks>
            public TDWFlag Flags
            {
                get { return _data.Flags; }
                set { _data.Flags = value; }
            }

            /// <summary>
            /// Text
            /// </summary>
            public String Text
            {
                get { return _data.Text; }
                set { _data.Text = value; }
            }
        }

        /// <summary>
        /// Class container for the TPolyLinePlugIn plug-in
        /// </summary>
        public class TPolyLinePlugInData : OverlayPlugInBase
        {
            [StructLayout(LayoutKind.Sequential)]
            private struct Data
            {
                public TPenStyle PenStyle;
                public int PenWidth;
                /// <summary>
                /// Holds only the vertex count. This struct has no field that points to the
                /// vertices themselves.
                /// </summary>
                public int NumVertices;
            }

            private Data _data;

            /// <summary>
            /// Constructs the default TPolyLinePlugIn object
            /// </summary>
            public TPolyLinePlugInData() : base(typeof(Data))
            {
                _data = new Data();
            }

            /// <summary>
            /// Constructs the TPolyLinePlugIn object
            /// </summary>
            /// <param name="penStyle">Pen style</param>
            /// <param name="penWidth">Pen width</param>
            /// <param name="numVertices">Number of points</param>
            public TPolyLinePlugInData(TPenStyle penStyle, int penWidth, int numVertices) : base(typeof(Data))
            {
                _data = new Data();
                _data.PenStyle = penStyle;
                _data.PenWidth = penWidth;
                _data.NumVertices = numVertices;
            }

            /// <summary>
            /// Copies the data from this object to unmanaged memory.
            /// </summary>
            /// <param name="pData">Pointer to unmanaged memory block where the the struct needs to be copied</param>
            protected override void CopyStruct(IntPtr pData)
            {
                Marshal.StructureToPtr(_data, pData, false);
            }

            /// <summary>
            /// Pen style
            /// </summary>
            public TPenStyle PenStyle
            {
                get { return _data.PenStyle; }
                set { _data.PenStyle = value; }
            }

            /// <summary>
            /// Pen width
            /// </summary>
            public int PenWidth
            {
                get { return _data.PenWidth; }
                set { _data.PenWidth = value; }
            }

            /// <summary>
            /// Number of points
            /// </summary>
            public int NumVertices
            {
                get { return _data.NumVertices; }
                set { _data.NumVertices = value; }
            }
        }

        /// <summary>
        /// Class container for the TPixelListPlugIn plug-in
        /// </summary>
        public class TPixelListPlugInData : OverlayPlugInBase
        {
            [StructLayout(LayoutKind.Sequential)]
            private struct Data
            {
                public IntPtr PixelList;
                public TPenStyle PenStyle;
                public int PenWidth;
            }

            private Data _data;

            /// <summary>
            /// Constructs the default TPixelListPlugIn object
            /// </summary>
            public TPixelListPlugInData() : base(typeof(Data))
            {
                _data = new Data();
            }

            /// <summary>
            /// Constructs the TPixelListPlugIn object
            /// </summary>
            /// <param name="pixelList">Handle of the PIXELLIST object</param>
            /// <param name="penStyle">Pen style</param>
            /// <param name="penWidth">Pen width</param>
            public TPixelListPlugInData(Image.PIXELLIST pixelList, TPenStyle penStyle, int penWidth) : base(typeof(Data))
            {
                _data = new Data();
                // Only the raw handle is stored. The PIXELLIST object itself is not kept, so its
                // lifetime is not tied to this object.
                _data.PixelList = (IntPtr)pixelList;
                _data.PenStyle = penStyle;
                _data.PenWidth = penWidth;
            }

            /// <summary>
            /// Copies the data from this object to unmanaged memory.
            /// </summary>
            /// <param name="pData">Pointer to unmanaged memory block where the the struct needs to be copied</param>
            protected override void CopyStruct(IntPtr pData)
            {
                Marshal.StructureToPtr(_data, pData, false);
            }

            /// <summary>
            /// Handle of the PIXELLIST object
            /// </summary>
            public IntPtr PixelList
            {
                get { return _data.PixelList; }
                set { _data.PixelList = value; }
            }

            /// <summary>
            /// Pen style
            /// </summary>
            public TPenStyle PenStyle
            {
                get { return _data.PenStyle; }
                set { _data.PenStyle = value; }
            }

            /// <summary>
            /// Pen width
            /// </summary>
            public int PenWidth
            {
                get { return _data.PenWidth; }
                set { _data.PenWidth = value; }
            }
        }

        /// <summary>
        /// Class container for the TNamedCompassPlugIn plug-in
        /// </summary>
        public class TNamedCompassPlugInData : OverlayPlugInBase
        {
            [StructLayout(LayoutKind.Sequential)]
            private struct Data
            {
                public int Length;
                public double Alpha;
                public int BaseRadius;
                public int BaseCircleRadius;
                public int PenWidth;
                public int FontSize;
                /// <summary>
                /// A bool field with default marshaling becomes a 4-byte Win32 BOOL. Changing it to
                /// a 1-byte form would shift every later field.
                /// </summary>
                public bool TransparentText;
                /// <summary>
                /// The text is always marshaled as UTF-16, which is why StringType has to stay at
                /// BSTR.
                /// </summary>
                [MarshalAs(UnmanagedType.LPWStr)]  public String Text;
                public TStringType StringType;
                public bool FixToInitialLength;
                public bool SnapBack;
                public bool ShowAngle;
            }

            private Data _data;

            /// <summary>
            /// Constructs the default TNamedCompassPlugIn object
            /// </summary>
            public TNamedCompassPlugInData() : base(typeof(Data))
            {
                _data = new Data();
                // Without this the default struct would have StringType 0, which is BSTR anyway.
                // Setting it explicitly keeps the value tied to the wide-string marshaling of
                // Text.
                _data.StringType = TStringType.BSTR;
            }

            /// <summary>
            /// Constructs the TNamedCompassPlugIn object
            /// </summary>
            /// <param name="nLength">Length vector</param>
            /// <param name="dAlpha">Angle</param>
            /// <param name="nBaseRadius">Circle size</param>
            /// <param name="nBaseCircleRadius">Inner circle size</param>
            /// <param name="nPenWidth">Pen width</param>
            /// <param name="nFontSize">FontSize for the angle size display</param>
            /// <param name="bTransparentText">If the font should be transparent</param>
            /// <param name="lpstrText">A static text for this overlay</param>
            /// <param name="bFixToInitialLength">If the vector has constant length</param>
            /// <param name="bSnapBack">Move the vector to the center when clicking into the circle or leave it</param>
            /// <param name="bShowAngle">Show the angle</param>
            public TNamedCompassPlugInData(int nLength, double dAlpha, int nBaseRadius, int nBaseCircleRadius, int nPenWidth, int nFontSize, bool bTransparentText, String lpstrText, bool bFixToInitialLength, bool bSnapBack, bool bShowAngle) : base(typeof(Data))
            {
                _data = new Data();
                _data.Length = nLength;
                _data.Alpha = dAlpha;
                _data.BaseRadius = nBaseRadius;
                _data.BaseCircleRadius = nBaseCircleRadius;
                _data.PenWidth = nPenWidth;
                _data.FontSize = nFontSize;
                _data.TransparentText = bTransparentText;
                _data.Text = lpstrText;
                _data.StringType = TStringType.BSTR;
                _data.FixToInitialLength = bFixToInitialLength;
                _data.SnapBack = bSnapBack;
                _data.ShowAngle = bShowAngle;
            }

            /// <summary>
            /// Copies the data from this object to unmanaged memory.
            /// </summary>
            /// <param name="pData">Pointer to unmanaged memory block where the the struct needs to be copied</param>
            protected override void CopyStruct(IntPtr pData)
            {
                Marshal.StructureToPtr(_data, pData, false);
            }

            /// <summary>
            /// Length vector
            /// </summary>
            [Obsolete("Use Length property instead.", false)]
            public int nLength
            {
                get	{ return _data.Length; }
                set { _data.Length = value; }
            }

            /// <summary>
            /// Length vector
            /// </summary>
            public int Length
            {
                get	{ return _data.Length; }
                set { _data.Length = value; }
            }

            /// <summary>
            /// Angle
            /// </summary>
            [Obsolete("Use Alpha property instead.", false)]
            public double dAlpha
            {
                get	{ return _data.Alpha; }
                set { _data.Alpha = value; }
            }

            /// <summary>
            /// Angle
            /// </summary>
            public double Alpha
            {
                get	{ return _data.Alpha; }
                set { _data.Alpha = value; }
            }

            /// <summary>
            /// Circle size
            /// </summary>
            [Obsolete("Use BaseRadius property instead.", false)]
            public int nBaseRadius
            {
                get { return _data.BaseRadius; }
                set { _data.BaseRadius = value; }
            }

                    /// <summary>
                    /// Circle size
                    /// </summary>
                    public int BaseRadius
            {
                get { return _data.BaseRadius; }
                set { _data.BaseRadius = value; }
            }

            /// <summary>
            /// Inner circle size
            /// </summary>
            [Obsolete("Use BaseCircleRadius property instead.", false)]
            public int nBaseCircleRadius
            {
                get	{ return _data.BaseCircleRadius; }
                set { _data.BaseCircleRadius = value; }
            }

            /// <summary>
            /// Inner circle size
            /// </summary>
            public int BaseCircleRadius
            {
                get	{ return _data.BaseCircleRadius; }
                set { _data.BaseCircleRadius = value; }
            }

            /// <summary>
            /// Pen width
            /// </summary>
            [Obsolete("Use PenWidth property instead.", false)]
            public int nPenWidth
            {
                get	{ return _data.PenWidth; }
                set { _data.PenWidth = value; }
            }

            /// <summary>
            /// Pen width
            /// </summary>
            public int PenWidth
            {
                get	{ return _data.PenWidth; }
                set { _data.PenWidth = value; }
            }

            /// <summary>
            /// FontSize for the angle size display
            /// </summary>
            [Obsolete("Use FontSize property instead.", false)]
            public int nFontSize
            {
                get	{ return _data.FontSize; }
                set { _data.FontSize = value; }
            }

                    /// <summary>
                    /// FontSize for the angle size display
                    /// </summary>
                    public int FontSize
            {
                get	{ return _data.FontSize; }
                set { _data.FontSize = value; }
            }

            /// <summary>
            /// If the font should be transparent
            /// </summary>
            [Obsolete("Use TransparentText property instead.", false)]
            public bool bTransparentText
            {
                get	{ return _data.TransparentText; }
                set { _data.TransparentText = value; }
            }

                    /// <summary>
                    /// If the font should be transparent
                    /// </summary>
                    public bool TransparentText
            {
                get	{ return _data.TransparentText; }
                set { _data.TransparentText = value; }
            }

            /// <summary>
            /// Text for this compass
            /// </summary>
            [Obsolete("Use Text property instead.", false)]
            public String lpstrText
            {
                get	{ return _data.Text; }
                set { _data.Text = value; }
            }

            /// <summary>
            /// Text for this compass
            /// </summary>
            public String Text
            {
                get	{ return _data.Text; }
                set { _data.Text = value; }
            }

            /// <summary>
            /// String type - can only be BSTR
            /// </summary>
            [Obsolete("Do not use this method as only BSTR is implemented.", false)]
            public TStringType nStringType
            {
                get	{ return _data.StringType; }
                set
                {
                    // LPSTR is rejected because Text is always marshaled as UTF-16. Setting LPSTR
                    // would make the plug-in read wide bytes as a multi-byte string.
                    if (value != TStringType.BSTR) throw new ArgumentException("Only BSTR type is supported.");
                    _data.StringType = value;
                }
            }

            /// <summary>
            /// When moving the circle, the length remains constant
            /// </summary>
            [Obsolete("Use FixToInitialLength property instead.", false)]
            public bool bFixToInitialLength
            {
                get	{ return _data.FixToInitialLength; }
                set { _data.FixToInitialLength = value; }
            }

            /// <summary>
            /// When moving the circle, the length remains constant
            /// </summary>
            public bool FixToInitialLength
            {
                get	{ return _data.FixToInitialLength; }
                set { _data.FixToInitialLength = value; }
            }

            /// <summary>
            /// Snaps back to the center when clicking into the circle
            /// </summary>
            [Obsolete("Use SnapBack property instead.", false)]
            public bool bSnapBack
            {
                get	{ return _data.SnapBack; }
                set { _data.SnapBack = value; }
            }

            /// <summary>
            /// Snaps back to the center when clicking into the circle
            /// </summary>
            public bool SnapBack
            {
                get	{ return _data.SnapBack; }
                set { _data.SnapBack = value; }
            }

            /// <summary>
            /// Display the angle  
            /// </summary>
            [Obsolete("Use ShowAngle property instead.", false)]
            public bool bShowAngle
            {
                get	{ return _data.ShowAngle; }
                set { _data.ShowAngle = value; }
            }

            /// <summary>
            /// Display the angle  
            /// </summary>
            public bool ShowAngle
            {
                get	{ return _data.ShowAngle; }
                set { _data.ShowAngle = value; }
            }
        }

        /// <summary>
        /// Class container for the TCVCImgPlugIn plug-in
        /// </summary>
        public class TCVCImgPlugInData : OverlayPlugInBase
        {

            [StructLayout(LayoutKind.Sequential)]
            private struct Data
            {
                public int Left;
                public int Top;
                public int Right;
                public int Bottom;
                /// <summary>
                /// Raw image handle. This class only stores it and does not keep the IMG object
                /// alive.
                /// </summary>
                public IntPtr Image;
                public int Reserved1;
                public int Reserved2;
            }

            private Data _data;

            /// <summary>
            /// Constructs the default TCVCImgPlugIn object
            /// </summary>
            public TCVCImgPlugInData() : base(typeof(Data))
            {
                _data = new Data();
            }

            /// <summary>
            /// Constructs the TCVCImgPlugIn object
            /// </summary>
            /// <param name="left">Left</param>
            /// <param name="top">Top</param>
            /// <param name="right">Right</param>
            /// <param name="bottom">Bottom</param>
            /// <param name="imageHandle">Handle of the IMG object</param>
            public TCVCImgPlugInData(int left, int top, int right, int bottom, IntPtr imageHandle) : base(typeof(Data))
            {
                _data = new Data();
                _data.Left = left;
                _data.Top = top;
                _data.Right = right;
                _data.Bottom = bottom;
                _data.Image = imageHandle;
            }

            /// <summary>
            /// Constructs the TCVCImgPlugIn object
            /// </summary>
            /// <param name="left">Left</param>
            /// <param name="top">Top</param>
            /// <param name="right">Right</param>
            /// <param name="bottom">Bottom</param>
            /// <param name="imageHandle">The IMG object</param>
            public TCVCImgPlugInData(int left, int top, int right, int bottom, IMG imageHandle) : this(left, top, right, bottom, imageHandle != null ? imageHandle.ToIntPtr() : 0) {}

            /// <summary>
            /// Copies the data from this object to unmanaged memory.
            /// </summary>
            /// <param name="pData">Pointer to unmanaged memory block where the the struct needs to be copied</param>
            protected override void CopyStruct(IntPtr pData)
            {
                Marshal.StructureToPtr(_data, pData, false);
            }

            /// <summary>
            /// nLeft
            /// </summary>
            [Obsolete("Use Left property instead.", false)]
            public int nLeft
            {
                get { return _data.Left; }
                set { _data.Left = value; }
            }

            /// <summary>
            /// Left
            /// </summary>
            public int Left
            {
                get { return _data.Left; }
                set { _data.Left = value; }
            }

            /// <summary>
            /// nTop - Not used, use Set and GetPosition methods of OverlayPlugInBase class instead.
            /// </summary>
            [Obsolete("Use Top property instead.", false)]
            public int nTop
            {
                get { return _data.Top; }
                set { _data.Top = value; }
            }

            /// <summary>
            /// Top - Not used, use Set and GetPosition methods of OverlayPlugInBase class instead.
            /// </summary>
            public int Top
            {
                get { return _data.Top; }
                set { _data.Top = value; }
            }

            /// <summary>
            /// nRight - Not used, use Set and GetPosition methods of OverlayPlugInBase class instead.
            /// </summary>
            [Obsolete("Use Right property instead.", false)]
            public int nRight
            {
                get { return _data.Right; }
                set { _data.Right = value; }
            }

            /// <summary>
            /// Right - Not used, use Set and GetPosition methods of OverlayPlugInBase class instead.
            /// </summary>
            public int Right
            {
                get { return _data.Right; }
                set { _data.Right = value; }
            }

            /// <summary>
            /// nBottom - Not used, use Set and GetPosition methods of OverlayPlugInBase class instead.
            /// </summary>
            [Obsolete("Use Bottom property instead.", false)]
            public int nBottom
            {
                get { return _data.Bottom; }
                set { _data.Bottom = value; }
            }

            /// <summary>
            /// Bottom - Not used, use Set and GetPosition methods of OverlayPlugInBase class instead.
            /// </summary>
            public int Bottom
            {
                get { return _data.Bottom; }
                set { _data.Bottom = value; }
            }

            /// <summary>
            /// Image
            /// </summary>
            public IntPtr Image
            {
                get { return _data.Image; }
                set { _data.Image = value; }
            }

            /// <summary>
            /// Reserved1
            /// </summary>
            [Obsolete("Do not use this property.", false)]
            public int Reserved1
            {
                get { return _data.Reserved1; }
                set { _data.Reserved1 = value; }
            }

            /// <summary>
            /// Reserved2
            /// </summary>
            [Obsolete("Do not use this property.", false)]
            public int Reserved2
            {
                get { return _data.Reserved2; }
                set { _data.Reserved2 = value; }
            }      
        }

        /// <summary>
        /// Class container for the TTextOutPlugIn plug-in
        /// </summary>
        public class TTextOutPlugInData : OverlayPlugInBase
        {
            [StructLayout(LayoutKind.Sequential)]
            private struct Data
            {
                public int FontSize;
                public TFontWeight FontWeight;
                /// <summary>
                /// Rotation is stored as whole degrees. TRotatedRectPlugInData, by contrast, uses a
                /// double for its angle.
                /// </summary>
                public int Rotation;
                /// <summary>
                /// Italic and Underline each take up 4 bytes, as Win32 BOOL values, in the native
                /// layout.
                /// </summary>
                public bool Italic;
                public bool Underline;
                /// <summary>
                /// Both FontName and Text are marshaled as UTF-16 strings in separately allocated
                /// memory.
                /// </summary>
                [MarshalAs(UnmanagedType.LPWStr)]  public string FontName;
                [MarshalAs(UnmanagedType.LPWStr)]  public string Text;
                public TStringType StringType;
                public int Flags;
            }

            private Data _data;

             /// <summary>
             /// Constructs the default TTextOutPlugIn object
             /// </summary>
             public TTextOutPlugInData() : base(typeof(Data))
            {
                _data = new Data();
                _data.StringType = TStringType.BSTR;
            }

            /// <summary>
            /// Constructs the TTextOutPlugIn object
            /// </summary>
            /// <param name="fontSize">Font size</param>
            /// <param name="fontWeight">Font weight</param>
            /// <param name="rotation">Rotation in deg!</param>
            /// <param name="italics">Italics or not</param>
            /// <param name="underline">Underline or not</param>
            /// <param name="fontName">Font name</param>
            /// <param name="text">Text to display</param>
            /// <param name="flags">Flags</param>
            public TTextOutPlugInData(int fontSize, TFontWeight fontWeight, int rotation, bool italics, bool underline,
                                      String fontName, String text, int flags) : base(typeof(Data))
            {
                _data = new Data();
                _data.FontSize = fontSize;
                _data.FontWeight = fontWeight;
                _data.Rotation = rotation;
                _data.Italic = italics;
                _data.Underline = underline;
                _data.FontName = fontName;
                _data.Text = text;
                _data.StringType = TStringType.BSTR;
                _data.Flags = flags;
            }

            /// <summary>
            /// Copies the data from this object to unmanaged memory.
            /// </summary>
            /// <param name="pData">Pointer to unmanaged memory block where the the struct needs to be copied</param>
            protected override void CopyStruct(IntPtr pData)
            {
                Marshal.StructureToPtr(_data, pData, false);
            }

            /// <summary>
            /// Font size
            /// </summary>
            [Obsolete("Use the FontSize property instead.", false)]
            public int nFontSize
            {
                get	{ return _data.FontSize; }
                set { _data.FontSize = value; }
            }

            /// <summary>
            /// Font size
            /// </summary>
            public int FontSize
            {
                get	{ return _data.FontSize; }
                set { _data.FontSize = value; }
            }

            /// <summary>
            /// Font weight
            /// </summary>
            [Obsolete("Use the FontWeight property instead.", false)]
            public TFontWeight nFontWeight
            {
                get	{ return _data.FontWeight; }
                set { _data.FontWeight = value; }
            }

            /// <summary>
            /// Font weight
            /// </summary>
            public TFontWeight FontWeight
            {
                get	{ return _data.FontWeight; }
                set { _data.FontWeight = value; }
            }

            /// <summary>
            /// Rotation
            /// </summary>
            [Obsolete("Use the Rotation property instead.", false)]
            public int nRotation
            {
                get	{ return _data.Rotation; }
                set { _data.Rotation = value; }
            }

            /// <summary>
            /// Rotation
            /// </summary>
            public int Rotation
            {
                get	{ return _data.Rotation; }
                set { _data.Rotation = value; }
            }

            /// <summary>
            /// Italic flag
            /// </summary>
            [Obsolete("Use the Italic property instead.", false)]
            public bool bItalic
            {
                get	{ return _data.Italic; }
                set { _data.Italic = value; }
            }

            /// <summary>
            /// Italic flag
            /// </summary>
            public bool Italic
            {
                get	{ return _data.Italic; }
                set { _data.Italic = value; }
            }

            /// <summary>
            /// Underline flag
            /// </summary>
            [Obsolete("Use the Underline property instead.", false)]
            public bool bUnderline
            {
                get	{ return _data.Underline; }
                set { _data.Underline = value; }
            }

            /// <summary>
            /// Underline flag
            /// </summary>
            public bool Underline
            {
                get	{ return _data.Underline; }
                set { _data.Underline = value; }
            }

            /// <summary>
            /// Font name
            /// </summary>
            [Obsolete("Use the FontName property instead.", false)]
            public String strFontName
            {
                get	{ return _data.FontName; }
                set { _data.FontName = value; }
            }

            /// <summary>
            /// Font name
            /// </summary>
            public String FontName
            {
                get	{ return _data.FontName; }
                set { _data.FontName = value; }
            }

            /// <summary>
            /// String to display
            /// </summary>
            [Obsolete("Use the Text property instead.", false)]
            public String strTextOut
            {
                get	{ return _data.Text; }
                set { _data.Text = value; }
            }

            /// <summary>
            /// String to display
            /// </summary>
            public String Text
            {
                get	{ return _data.Text; }
                set { _data.Text = value; }
            }

            /// <summary>
            /// String type
            /// </summary>
            [Obsolete("Do not use this property as only BSTR is supported.", false)]
            public TStringType nStringType
            {
                get	{ return _data.StringType; }
                set
                {
                    // Only BSTR is accepted, because FontName and Text are always marshaled as
                    // UTF-16.
                    if (value != TStringType.BSTR) throw new ArgumentException("Only BSTR is supported.");
                    _data.StringType = value;
                }
            }

            /// <summary>
            /// Flags
            /// </summary>
            [Obsolete("Use the Flags property instead.", false)]
            public int dwFlags
            {
                get	{ return _data.Flags; }
                set { _data.Flags = value; }
            }

            /// <summary>
            /// Flags
            /// </summary>
            public int Flags
            {
                get	{ return _data.Flags; }
                set { _data.Flags = value; }
            }
        }

        /// <summary>
        /// Class container for the TTargetPlugIn plug-in
        /// </summary>
        public class TTargetPlugInData : OverlayPlugInBase
        {
            [StructLayout(LayoutKind.Sequential)]
            private struct Data
            {
                public TPenStyle PenStyle;
                public Int32 PenWidth;
                /// <summary>
                /// The number of targets is stored here. The target positions themselves are not
                /// part of this struct.
                /// </summary>
                public Int32 NumTargets;
                public TTargetType TargetType;
                public int TargetRadius;
                public int CrossHairWidth;
                public Int32 RoundRadius;
            }

            private Data _data;

            /// <summary>
            /// Constructs the default TTargetPlugIn object
            /// </summary>
            public TTargetPlugInData() : base(typeof(Data))
            {
                _data = new Data();
            }

            /// <summary>
            /// Constructs the TTargetPlugIn object
            /// </summary>
            /// <param name="penStyle">Pen style</param>
            /// <param name="penWidth">Pen width</param>
            /// <param name="numTargets">Number of targets</param>
            /// <param name="targetType">Target type</param>
            /// <param name="targetRadius">Target radius</param>
            /// <param name="crossHairWidth">Crosshair width</param>
            /// <param name="roundRadius">Round radius</param>
            public TTargetPlugInData(TPenStyle penStyle, int penWidth, int numTargets,
                                     TTargetType targetType, int targetRadius,
                                     int crossHairWidth, int roundRadius) : base(typeof(Data))
            {
                _data = new Data();
                _data.PenStyle = penStyle;
                _data.PenWidth = penWidth;
                _data.NumTargets = numTargets;
                _data.TargetType = targetType;
                _data.TargetRadius = targetRadius;
                _data.CrossHairWidth = crossHairWidth;
                _data.RoundRadius = roundRadius;
            }

            /// <summary>
            /// Copies the data from this object to unmanaged memory.
            /// </summary>
            /// <param name="pData">Pointer to unmanaged memory block where the the struct needs to be copied</param>
            protected override void CopyStruct(IntPtr pData)
            {
                Marshal.StructureToPtr(_data, pData, false);
            }

            /// <summary>
            /// Pen style
            /// </summary>
            public TPenStyle PenStyle
            {
                get { return _data.PenStyle; }
                set { _data.PenStyle = value; }
            }

            /// <summary>
            /// Pen width
            /// </summary>
            public int PenWidth
            {
                get { return _data.PenWidth; }
                set { _data.PenWidth = value; }
            }

            /// <summary>
            /// Number of targets
            /// </summary>
            public int NumTargets
            {
                get { return _data.NumTargets; }
                set { _data.NumTargets = value; }
            }

            /// <summary>
            /// Target type
            /// </summary>
            public TTargetType TargetType
            {
                get { return _data.TargetType; }
                set { _data.TargetType = value; }
            }

            /// <summary>
            /// Target radius
            /// </summary>
            public int TargetRadius
            {
                get { return _data.TargetRadius; }
                set { _data.TargetRadius = value; }
            }

            /// <summary>
            /// Crosshair width
            /// </summary>
            public int CrossHairWidth
            {
                get { return _data.CrossHairWidth; }
                set { _data.CrossHairWidth = value; }
            }

            /// <summary>
            /// Round radius
            /// </summary>
            public int RoundRadius
            {
                get { return _data.RoundRadius; }
                set { _data.RoundRadius = value; }
            }
        }

        /// <summary>
        /// Class container for the TArcPlugIn plug-in
        /// </summary>
        public class TArcPlugInData : OverlayPlugInBase
        {
            /// <summary>
            /// Pack = 1 places the doubles straight after the leading int with no 4-byte gap. On
            /// the managed side the layout is 4 + 8 + 8 + 8 + 4 + 4 + 4 = 40 bytes.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, Pack = 1)]
            private struct Data
            {
                /// <summary>
                /// This leading int fills the first slot that the native layout expects before
                /// Radius.
                /// </summary>
                public int Reserved;
                public double Radius;
                public double StartAngle;
                public double StopAngle;
                public int LineWidth;
                public bool ShowHandles;
                /// <summary>
                /// Stored as a plain int rather than TPenStyle. The PenStyle property casts to and
                /// from this int.
                /// </summary>
                public int PenStyle;
            }

            private Data _data;

            /// <summary>
            /// Constructs the default TArcPlugIn object
            /// </summary>
            public TArcPlugInData() : base(typeof(Data))
            {
                _data = new Data();
            }

            /// <summary>
            /// Copies the data from this object to unmanaged memory.
            /// </summary>
            /// <param name="pData">Pointer to unmanaged memory block where the the struct needs to be copied</param>
            protected override void CopyStruct(IntPtr pData)
            {
                Marshal.StructureToPtr(_data, pData, false);
            }

            /// <summary>
            /// Reserved
            /// </summary>
            [Obsolete("Do not use this property.", false)]
            public int Reserved
            {
                get { return _data.Reserved; }
                set { _data.Reserved = value; }
            }

            /// <summary>
            /// Radius
            /// </summary>
            [Obsolete("Use the Radius property instead.", false)]
            public double nRadius
            {
                get	{ return _data.Radius; }
                set { _data.Radius = value; }
            }

            /// <summary>
            /// Radius
            /// </summary>
            public double Radius
            {
                get	{ return _data.Radius; }
                set { _data.Radius = value; }
            }

            /// <summary>
            /// Start angle
            /// </summary>
            [Obsolete("Use the StartAngle property instead.", false)]
            public double dStartAngle
            {
                get	{ return _data.StartAngle; }
                set { _data.StartAngle = value; }
            }

            /// <summary>
            /// Start angle
            /// </summary>
            public double StartAngle
            {
                get	{ return _data.StartAngle; }
                set { _data.StartAngle = value; }
            }

            /// <summary>
            /// Stop angle
            /// </summary>
            [Obsolete("Use the StopAngle property instead.", false)]
            public double dStopAngle
            {
                get	{ return _data.StopAngle; }
                set { _data.StopAngle = value; }
            }

            /// <summary>
            /// Stop angle
            /// </summary>
            public double StopAngle
            {
                get	{ return _data.StopAngle; }
                set { _data.StopAngle = value; }
            }

            /// <summary>
            /// Line width
            /// </summary>
            [Obsolete("Use the LineWidth property instead.", false)]
            public int nLineWidth
            {
                get	{ return _data.LineWidth; }
                set { _data.LineWidth = value; }
            }

            /// <summary>
            /// Line width
            /// </summary>
            public int LineWidth
            {
                get	{ return _data.LineWidth; }
                set { _data.LineWidth = value; }
            }

            /// <summary>
            /// Show handles
            /// </summary>
            [Obsolete("Use the ShowHandles property instead.", false)]
            public bool bShowHandles
            {
                get	{ return _data.ShowHandles; }
                set { _data.ShowHandles = value; }
            }

            /// <summary>
            /// Show handles
            /// </summary>
            public bool ShowHandles
            {
                get	{ return _data.ShowHandles; }
                set { _data.ShowHandles = value; }
            }

            /// <summary>
            /// Pen style
            /// </summary>
            [Obsolete("Use the PenStype property instead.", false)]
            public Int32 nPenStyle
            {
                get { return _data.PenStyle; }
                set  {_data.PenStyle = value;}
            }

            /// <summary>
            /// Pen style
            /// </summary>
            public TPenStyle PenStyle
            {
                // The cast does not check the value, so an int outside 0 to 4 that was set through
                // nPenStyle comes back as an unnamed TPenStyle.
                get { return (TPenStyle)_data.PenStyle; }
                set  {_data.PenStyle = (int)value;}
            }
        }

        /// <summary>
        /// Class container for the TPenStylePlugIn plug-in
        /// </summary>
        public class TPenStylePlugInData : OverlayPlugInBase
        {
            /// <summary>
            /// Two 4-byte fields in a row, so Pack = 1 does not change this layout.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, Pack = 1)]
            private struct Data
            {
                public TPenStyle PenStyle;
                public Int32 PenWidth;
            }

            private Data _data;

            /// <summary>
            /// Constructs the default TPenStylePlugIn object
            /// </summary>
            public TPenStylePlugInData() : base(typeof(Data))
            {
                _data = new Data();
            }

            /// <summary>
            /// Constructs the TPenStylePlugIn object
            /// </summary>
            /// <param name="style">Pen style</param>
            /// <param name="width">Pen width</param>
            public TPenStylePlugInData(TPenStyle style, Int32 width) : base(typeof(Data))
            {
                _data = new Data();
                _data.PenStyle = style;
                _data.PenWidth = width;
            }

            /// <summary>
            /// Copies the data from this object to unmanaged memory.
            /// </summary>
            /// <param name="pData">Pointer to unmanaged memory block where the the struct needs to be copied</param>
            protected override void CopyStruct(IntPtr pData)
            {
                Marshal.StructureToPtr(_data, pData, false);
            }

            /// <summary>
            /// Pen style
            /// </summary>
            public TPenStyle PenStyle
            {
                get { return _data.PenStyle; }
                set  {_data.PenStyle = value;}
            }

            /// <summary>
            /// Pen width
            /// </summary>
            public Int32 PenWidth
            {
                get { return _data.PenWidth;}
                set { _data.PenWidth = value;}
            }
        }

        /// <summary>
        /// Copies any marshalable structure into a new HGlobal block and returns the pointer to it.
        /// </summary>
        internal static IntPtr StructureToIntPtr(Object structure)
        {
            // Allocates exactly the marshaled size of the structure, and the returned block
            // belongs to the caller.
            IntPtr p = Marshal.AllocHGlobal(Marshal.SizeOf(structure));
            // Passing false, because the memory at p has only just come from AllocHGlobal and
            // holds no old structure whose unmanaged data StructureToPtr could free.
            Marshal.StructureToPtr(structure, p, false);
            return p;
        }

        /// <summary>
        /// Converts a System.Drawing.Color value to an Int32 value.
        /// </summary>
        /// <param name="color">System.Drawing.Color value</param>
        /// <returns>Returns the Int32 value to be used for transparent color value.</returns>
        public static Int32 ColorToInt32(Color color)
        {
            // Packs the color as 0x00BBGGRR, with red in the low byte and the alpha channel
            // dropped. For example, R=0x12, G=0x34, B=0x56 gives 0x00563412. Because alpha is
            // discarded, two colors that differ only in alpha map to the same value.
            return color.R | (color.G << 8) | (color.B << 16);
        }
    }
}
