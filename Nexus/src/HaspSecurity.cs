using System;
using Aladdin.Hasp;
using System.Threading;

namespace Nexus
{

    /// <summary>
    /// This class provides access to the Aladdin HASP Security Key.
    /// </summary>
    public sealed class HaspSecurity
    {
        private HaspSecurity()
        {
        }

        /// <summary>
        /// Creates HASP memory read operation.
        /// </summary>
        /// <param name="address">Memory word address.</param>
        /// <param name="words">Number words to read.</param>
        /// <returns>Buffer read from the HASP memory.</returns>
        public static byte[] ReadBlock(int address, int words)
        {
            Random randomGenerator = new Random();
            // Only zero is rejected; a negative count throws when the array is allocated.
            if (words == 0)
            {
                throw new NexusException("Read Block failed: Invalid data length");
            }

            int nStatus = 0;
            byte[] bufferToRead = new byte[words * 2];

            // The Hasp call takes object parameters, so the status is read back from the boxed
            // object after the call.
            object addressParam = address;
            object wordsParam = words;
            object status = nStatus;

            HaspKey.Hasp(HaspService.ReadBlock, randomGenerator.Next(), 0, 8349, 27292, addressParam, wordsParam, status, bufferToRead);
            nStatus = (int)status;

            if (nStatus != 0)
            {
                throw new NexusException("Read Block failed: " + Helper.Item(nStatus));
            }

            return bufferToRead;
        }

        /// <summary>
        /// Checks if there is a hardware key connected.
        /// </summary>
        public static bool CheckHasp()
        {
            int nStat = 0;
            int nCheckMemory = 0;

            object status = nStat;
            object partition = nCheckMemory;
            Random rmgr = new Random();

            // The status slot returns presence and the partition slot the error code; a non-zero
            // error throws before presence is checked.
            HaspKey.Hasp(HaspService.IsHasp, rmgr.Next(), 0, 0, 0, status, null, partition, null);

            nStat = (int)status;
            nCheckMemory = (int)partition;

            if (nCheckMemory != 0)
            {
                throw new NexusException("HASP Error: " + Helper.Item(nCheckMemory));
            }

            // Any positive status means a key was found.
            return (0 < nStat);
        }

        /// <summary>
        /// Creates a hardware key write operation.
        /// </summary>
        /// <param name="address">Memory word address.</param>
        /// <param name="buffer">Buffer to write to the HASP memory.</param>
        public static void WriteBlock(int address, byte[] buffer)
        {
            Random randomGenerator = new Random();
            // Integer division: a 5-byte buffer writes 2 words and the last byte is dropped. A
            // buffer under 2 bytes is rejected.
            int wordTotal = buffer.Length / 2;
            if (wordTotal == 0)
            {
                throw new NexusException("Write Block failed: Invalid data length");
            }

            int nStatus = 0;

            object addressParam = address;
            object wordsParam = wordTotal;
            object status = nStatus;

            HaspKey.Hasp(HaspService.WriteBlock, randomGenerator.Next(), 0, 8349, 27292, addressParam, wordsParam, status, buffer);
            nStatus = (int)status;

            if (nStatus != 0)
            {
                throw new NexusException("Write Block failed: " + Helper.Item(nStatus));
            }
        }


        /// <summary>
        /// Waits until the hardware key is present.
        /// </summary>
        /// <returns>Returns true if the hardware key is present.</returns>
        public static bool WaitUntilHaspIsPresent(out Exception exceptionOccurred)
        {
            bool hasBeenChecked = false;
            int timeChecked = 0;
            Exception caughtException = null;
            exceptionOccurred = null;

            // Do not check for RMDS Key if the probe is Digit Arc 
            if (!DigitArcValidator.Instance.IsDigitArc && RMDSValidator.Instance.RequireKey)
            {
                // Tries about once per second for up to 120 tries, so it can block the caller for
                // around two minutes.
                while (!hasBeenChecked && timeChecked < 120)
                {
                    try
                    {
                        hasBeenChecked = CheckHasp();
                    }
                    catch (Exception e)
                    {
                        if (caughtException == null)
                        {
                            // Reports the first exception to the caller; later ones only update
                            // the message that gets logged.
                            exceptionOccurred = e;
                        }
                        caughtException = e;
                    }
                    Thread.Sleep(1000);

                    // Nothing is logged after the first try, so a key that turns up on the second
                    // try produces one message at most.
                    if (timeChecked > 0)
                    {
                        if (caughtException != null)
                        {
                            Diagnostic.Send(new DiagnosticMsg(MsgType.Critical, "Waiting for HASP: " + caughtException.Message, caughtException));
                        }
                        else
                        {
                            Diagnostic.Send(new DiagnosticMsg(MsgType.Critical, "Waiting for HASP: Please connect it."));
                        }
                    }

                    timeChecked++;
                }
            }
            else
            {
                // Without a key requirement, or on a DigitArc probe, this returns true at once.
                hasBeenChecked = true;
            }

            return hasBeenChecked;
        }

    }
}
