using System.Security.Permissions;

namespace Nexus
{
    /// <summary>
    /// Component lifecycle. SetParameters takes the model and a shutdown handler, and Start carries
    /// a link demand for unrestricted environment permission.
    /// </summary>
    internal interface IEngine
    {
        /// <summary>
        /// Sets the parameters using a data model for a component.
        /// </summary>
        /// <param name="model">
        /// The domain context.
        /// </param>
        void SetParameters(Model model, ReadyForShutDownEventHandler handler);

        /// <summary>
        /// Called when the component is started.
        /// </summary>
        [EnvironmentPermissionAttribute(SecurityAction.LinkDemand, Unrestricted = true)]
        void Start();

        /// <summary>
        /// Called when the component is stopped.
        /// </summary>
        void Stop();
    }
}
