namespace Evtetix.Cvb.GenApi
{
    /// <summary>
    /// Visibility level of a node, numbered as the native node info returns it.
    /// </summary>
    public enum Visibility
    {
        Beginner = 0,
        Expert = 1,
        Guru = 2,
        Invisible = -1
    }
}
