/*
 * Message severities rising from Informative at zero through Warning and Critical to Fatal at
 * three.
 */
namespace Nexus
{
    public enum MsgType
    {
        Informative = 0,
        Warning,
        Critical,
        Fatal
    }
}
