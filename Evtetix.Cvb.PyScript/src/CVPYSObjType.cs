/*
 * Numbers the object kinds that the native calls CreateObj and ObjToBuffer take, selecting how a
 * raw buffer is read into or written from a Python object. The plain value kinds run from 0 to 9.
 * Every other kind has bit 24 (0x1000000) set and a running index in the low bits, so one bit test
 * separates the two groups.
 */
namespace Evtetix.Cvb.PyScript
{
    enum CVPYSObjType
    {
        /// <summary>
        /// Zero is the enum's default, so a CVPYSObjType that was never assigned reads as Unknown.
        /// </summary>
        CVPYSOTY_Unknown = 0,
        CVPYSOTY_List = 1,
        CVPYSOTY_Tuple = 2,
        CVPYSOTY_None = 3,
        CVPYSOTY_Bool = 4,
        CVPYSOTY_Int64 = 5,
        CVPYSOTY_UInt64 = 6,
        CVPYSOTY_Float64 = 7,
        CVPYSOTY_String = 8,
        CVPYSOTY_WString = 9,
        /// <summary>
        /// Each value from here on is 0x1000000 plus a running index; for example, Image is
        /// 0x1000000 + 3 = 0x1000003.
        /// </summary>
        CVPYSOTY_Composite = 0x1000000,
        CVPYSOTY_DataType = 0x1000001,
        CVPYSOTY_DensePointCloud = 0x1000002,
        CVPYSOTY_Image = 0x1000003,
        CVPYSOTY_MultiPartImage = 0x1000004,
        CVPYSOTY_PfncBuffer = 0x1000005,
        CVPYSOTY_Plane = 0x1000006,
        CVPYSOTY_SparsePointCloud = 0x1000007,
        CVPYSOTY_Circle = 0x1000008,
        CVPYSOTY_GenICamDevice = 0x1000009,
        CVPYSOTY_CompositeStream = 0x100000A,
        CVPYSOTY_ImageStream = 0x100000B,
        CVPYSOTY_PointCloudStream = 0x100000C,
        CVPYSOTY_BooleanNode = 0x100000D,
        CVPYSOTY_CategoryNode = 0x100000E,
        CVPYSOTY_CommandNode = 0x100000F,
        CVPYSOTY_EnumEntryNode = 0x1000010,
        CVPYSOTY_EnumerationNode = 0x1000011,
        CVPYSOTY_FloatNode = 0x1000012,
        CVPYSOTY_FloatRegNode = 0x1000013,
        CVPYSOTY_IntRegNode = 0x1000014,
        CVPYSOTY_IntegerNode = 0x1000015,
        CVPYSOTY_Node = 0x1000016,
        CVPYSOTY_NodeMap = 0x1000017,
        CVPYSOTY_NodeMapEnumerator = 0x1000018,
        CVPYSOTY_SelectorNode = 0x1000019,
        CVPYSOTY_StringNode = 0x100001A,
        CVPYSOTY_StringRegNode = 0x100001B,
        CVPYSOTY_ValueNode = 0x100001C,
        CVPYSOTY_AffineMatrix2D = 0x100001D,
        CVPYSOTY_AffineMatrix3D = 0x100001E,
        CVPYSOTY_Angle = 0x100001F,
        CVPYSOTY_Cuboid = 0x1000020,
        CVPYSOTY_Line2D = 0x1000021,
        CVPYSOTY_Matrix2D = 0x1000022,
        CVPYSOTY_Matrix3DH = 0x1000023,
        CVPYSOTY_Matrix3D = 0x1000024,
        CVPYSOTY_Plane3D = 0x1000025,
        CVPYSOTY_Point2D = 0x1000026,
        CVPYSOTY_Point3D = 0x1000027,
        CVPYSOTY_Point3DH = 0x1000028,
        CVPYSOTY_PointCloud = 0x1000029,
        CVPYSOTY_Rect = 0x100002A,
        CVPYSOTY_RectLT = 0x100002B,
        CVPYSOTY_Size2D = 0x100002C,
        CVPYSOTY_ValueRange = 0x100002D
    }
}
