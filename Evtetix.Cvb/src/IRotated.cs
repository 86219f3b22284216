/*
 * Read-only contract for objects that expose their rotation as an Angle value.
 */
namespace Evtetix.Cvb
{
    public interface IRotated
    {
        Angle Rotation { get; }
    }
}
