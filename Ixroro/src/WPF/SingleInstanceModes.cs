/*
 * Defines the modes for running a single application instance.
 */
namespace Ixroro.WPF
{
    public enum SingleInstanceModes
    {
        NotInited = 0,
        ForEveryUser = 1
    }
}
