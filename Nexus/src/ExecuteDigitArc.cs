/*
 * A frame step that does nothing: its constructor and Execute both have empty bodies.
 */
namespace Nexus
{
    internal class ExecuteDigitArc : IExecute
    {
        public ExecuteDigitArc()
        {
        }
    
        public void Execute(Frame frame)
        {
        }
    }
}
