/*
 * Buffer lock settings; the unnumbered members take 0, 1 and 2 in order.
 */
namespace CVRINGBUFFERLib
{
    public enum LockMode
    {
        LOCKMODE_AUTO,
        LOCKMODE_OFF,
        LOCKMODE_ON
    }
}
