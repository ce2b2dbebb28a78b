/*
 * Event data carrying one FrameType, fixed at construction.
 */
namespace Nexus;

public class DBEventArgs : System.EventArgs
{
    private FrameType _type;
    public DBEventArgs(FrameType type)
    {
        _type = type;
    }

    public FrameType FrameType => _type;
}
