// Stand-in for the Aladdin HASP4 dongle API with no key attached, written for this project.

namespace Aladdin.Hasp
{
    /// <summary>
    /// The HASP services the program calls.
    /// </summary>
    public enum HaspService
    {
        IsHasp,
        ReadBlock,
        WriteBlock,
    }
}
