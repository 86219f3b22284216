/*
 * Declares an internal enum with two members, numbered 0 and 1.
 */
namespace Evtetix.Cvb.PyScript
{
    enum CVPYSEnv
    {
        CVPYSE_SystemPath,
        CVPYSE_PyEnv,
    }
}
