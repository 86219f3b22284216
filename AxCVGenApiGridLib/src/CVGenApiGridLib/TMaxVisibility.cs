namespace CVGenApiGridLib
{
    /// <summary>
    /// Highest feature visibility the grid lists; the values of the GenICam visibility levels.
    /// </summary>
    public enum TMaxVisibility
    {
        Beginner = 0,
        Expert = 1,
        Guru = 2,
        Invisible = 3
    }
}
