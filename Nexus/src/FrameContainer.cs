namespace Nexus;

/// <summary>
/// Pairs a frame with its type; both are fixed at construction and exposed read-only.
/// </summary>
public class FrameContainer
{
    //a container that hold a frame and its type
    private Frame _frame;
    private FrameType _type;

    public FrameContainer(Frame frame, FrameType type)
    {
        _frame = frame;
        _type = type;
    }

    #region properties

    public Frame Frame => _frame;

    public FrameType FrameType => _type;

    #endregion properties
}
