// Stand-in for the Aladdin HASP4 dongle API with no key attached, written for this project.
// It always answers "no key": IsHasp reports no key present, and ReadBlock/WriteBlock fail with
// "HASP not found" without touching the data buffer.

using System.Runtime.InteropServices;

namespace Aladdin.Hasp
{
    public static class HaspKey
    {
        /// <summary>
        /// HASPERR_HASP_NOT_FOUND of Nexus.HaspError.
        /// </summary>
        private const int HaspNotFound = -3;

        /// <summary>
        /// Results come back in the boxed int arguments: for IsHasp par1 is presence and par3 the
        /// error (both left at 0: no key, no error); for ReadBlock/WriteBlock par3 is the status,
        /// set here to HaspNotFound when it is a boxed int.
        /// </summary>
        public static void Hasp(HaspService service, int seedCode, int lptNum, int password1, int password2,
            object par1, object par2, object par3, object par4)
        {
            if (service != HaspService.IsHasp && par3 is int)
            {
                // The caller reads the status back from the same box, so it is written in place.
                GCHandle box = GCHandle.Alloc(par3, GCHandleType.Pinned);
                try
                {
                    Marshal.WriteInt32(box.AddrOfPinnedObject(), HaspNotFound);
                }
                finally
                {
                    box.Free();
                }
            }
        }
    }
}
