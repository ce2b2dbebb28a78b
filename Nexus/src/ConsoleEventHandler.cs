/*
 * Internal delegate type for callbacks that take a single DiagnosticMsg and return nothing.
 */
namespace Nexus
{
    internal delegate void ConsoleEventHandler(DiagnosticMsg obj);
}
