/*
 * Runs a background thread that, every 30 seconds, packs the photos in five camera folders into
 * uncompressed zip archives and sends each archive as a message to a private MSMQ queue. Start
 * creates and starts the thread and Stop ends it. Run waits until the shared model is loaded,
 * opens the queue on first use, and then idles while camera upload is disabled. In each folder,
 * files are deleted only after their archive was queued, so files from a failed send remain for
 * the next pass.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Messaging;
using System.Threading;
using ICSharpCode.SharpZipLib.Zip;

namespace Nexus
{
    /// <summary>
    /// Processing the the camara files - zipping, naming them and upload them to server
    /// </summary>
    public class CamaraUploadProcessor
    {
        #region Attributes

        private static CamaraUploadProcessor _instance;
        /// <summary>
        /// Loop flag read by Run; set by Start and cleared by Stop.
        /// </summary>
        private bool _isRunning;
        /// <summary>
        /// Stop sets this to null so the next Start builds a new Thread, since a finished thread
        /// cannot be started again.
        /// </summary>
        private Thread _mainThread;
        /// <summary>
        /// Opened lazily in Run and replaced by ActivateUploadQueue after a failed send.
        /// </summary>
        private MessageQueue _uploadQueue;

        #endregion

        #region Constructors

        private CamaraUploadProcessor()
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Singleton implementation of the CamaraUploadProcessor
        /// </summary>
        public static CamaraUploadProcessor Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new CamaraUploadProcessor();
                }

                return _instance;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Start the service
        /// </summary>
        public bool Start()
        {
            // A second Start while running returns false and changes nothing.
            if (_isRunning)
            {
                return false;
            }

            if (_mainThread == null)
            {
                // Prepare the thread for the service main working thread
                _mainThread = new Thread(new ThreadStart(Run));
                _mainThread.Name = "CamaraUpload_MainThread";
            }

            _isRunning = true;
            _mainThread.Start();

            return true;
        }

        #endregion

        private void Run()
        {
            try
            {
                while (_isRunning)
                {
                    try
                    {
                        // if model is not loaded yet, do not continue
                        if (!(SharedSettings.Instance.ModelLoaded))
                        {
                            Thread.Sleep(30 * 1000);
                            continue;
                        }
                        // The queue is opened before the enabled check, so it exists even while
                        // upload is disabled.
                        if (_uploadQueue == null)
                        {
                            ActivateUploadQueue();
                        }

                        //Do nothing if upload is not enabled
                        if (!(SharedSettings.Instance.ActiveSettingsModel.CamaraUploadEnabled))
                        {
                            Thread.Sleep(30 * 1000);
                            continue;
                        }

                        // Process FileUpload
                        byte[] zippedPhotos = null;
                        List<string> filesToDelete = new List<string>();

                        // The five folders go through the same steps one after another. A folder
                        // whose zip or send fails keeps its files for the next pass.
                        zippedPhotos = CreateZipForPhotos(SharedSettings.Instance.ActiveSettingsModel.CamaraPath1, ref filesToDelete);
                        if (zippedPhotos != null && SendToQueue(zippedPhotos, 1))
                        {
                            CleanUpCamaraFiles(filesToDelete.ToArray());
                        }
                        zippedPhotos = null;
                        filesToDelete.Clear();
                        zippedPhotos = CreateZipForPhotos(SharedSettings.Instance.ActiveSettingsModel.CamaraPath2, ref filesToDelete);
                        if (zippedPhotos != null && SendToQueue(zippedPhotos, 2))
                        {
                            CleanUpCamaraFiles(filesToDelete.ToArray());
                        }
                        zippedPhotos = null;
                        filesToDelete.Clear();
                        zippedPhotos = CreateZipForPhotos(SharedSettings.Instance.ActiveSettingsModel.CamaraPath3, ref filesToDelete);
                        if (zippedPhotos != null && SendToQueue(zippedPhotos, 3))
                        {
                            CleanUpCamaraFiles(filesToDelete.ToArray());
                        }
                        zippedPhotos = null;
                        filesToDelete.Clear();
                        zippedPhotos = CreateZipForPhotos(SharedSettings.Instance.ActiveSettingsModel.CamaraPath4, ref filesToDelete);
                        if (zippedPhotos != null && SendToQueue(zippedPhotos, 4))
                        {
                            CleanUpCamaraFiles(filesToDelete.ToArray());
                        }
                        zippedPhotos = null;
                        filesToDelete.Clear();
                        zippedPhotos = CreateZipForPhotos(SharedSettings.Instance.ActiveSettingsModel.CamaraPath5, ref filesToDelete);
                        if (zippedPhotos != null && SendToQueue(zippedPhotos, 5))
                        {
                            CleanUpCamaraFiles(filesToDelete.ToArray());
                        }
                        Thread.Sleep(30 * 1000);
                    }
                    finally
                    {
                        // The finally block runs on every pass, including passes ended by
                        // continue, and runs the folder-size check on all five folders.
                        CleanUpCamaraFiles(SharedSettings.Instance.ActiveSettingsModel.CamaraPath1);
                        CleanUpCamaraFiles(SharedSettings.Instance.ActiveSettingsModel.CamaraPath2);
                        CleanUpCamaraFiles(SharedSettings.Instance.ActiveSettingsModel.CamaraPath3);
                        CleanUpCamaraFiles(SharedSettings.Instance.ActiveSettingsModel.CamaraPath4);
                        CleanUpCamaraFiles(SharedSettings.Instance.ActiveSettingsModel.CamaraPath5);
                    }
                }
            }
            catch (ThreadInterruptedException)
            {
            }
            catch (Exception e)
            {
                // A ThreadInterruptedException from Stop ends the thread silently. Any other
                // exception escapes the inner try, which has no catch, leaves the while loop and
                // is logged here, after which the thread stops.
                Diagnostic.Send(new DiagnosticMsg(MsgType.Warning, e.Message, e));
            }
        }

        /// <summary>
        /// Wraps one archive in a message body laid out as a length-prefixed UTF-8 header string,
        /// the archive length as a 32-bit int, the CRC32 value as a 32-bit uint, then the archive
        /// bytes. A missing queue or a MessageQueueException reopens the queue and returns false.
        /// Any other exception propagates to Run.
        /// </summary>
        private bool SendToQueue(byte[] zippedPhotos, int pathId)
        {
            CRC32 crc32 = new CRC32();

            int fileSize = zippedPhotos.Length;
            uint crc = (uint)crc32.GetCrc32(zippedPhotos);
            // For example, pathId 2 gives Camera2_ followed by 32 hex digits and .zip.
            string uploadFileName = "Camera" + pathId.ToString() + "_" + Guid.NewGuid().ToString().Replace("-", "") + ".zip";
            // Add file upload header
            string userProperty = string.Format("{0}|{1}|{2}", uploadFileName, DateTime.Now, 5); //5 - Uncategorized

            // Create message
            using (Message mess = new Message())
            {
                //create a mem stream
                using (BinaryWriter memStream = new BinaryWriter(new MemoryStream()))
                {
                    // The header has the form name|local time|5, with the time in the current
                    // culture's format.
                    memStream.Write(userProperty);
                    memStream.Write(fileSize);
                    memStream.Write(crc);
                    memStream.Write(zippedPhotos);
                    memStream.Flush();

                    // The message reads its body from the writer's stream, so Send must happen
                    // before the using block disposes the writer.
                    mess.BodyStream = memStream.BaseStream;

                    mess.Label = "File Upload";

                    //Send the message synchronously
                    try
                    {
                        if (_uploadQueue == null)
                        {
                            throw new NexusException("Upload: Message Queue was not created, Unable to store logging data");
                        }

                        _uploadQueue.Send(mess);
                    }
                    catch (MessageQueueException)
                    {
                        ActivateUploadQueue();
                        return false;
                    }
                    catch (NexusException)
                    {
                        ActivateUploadQueue();
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Create the zip file from given set of files
        /// </summary>
        /// <param name="folderPath"></param>
        /// <param name="filesToDelete"></param>
        /// <returns></returns>
        private byte[] CreateZipForPhotos(string folderPath, ref List<string> filesToDelete)
        {
            // 3.5 MiB, or 3,670,016 bytes; it is both the limit per file and the limit for the
            // total of one archive.
            const double maxThreshold = 3.5 * 1024 * 1024;

            if (Directory.Exists(folderPath))
            {
                string[] files = Directory.GetFiles(folderPath, "*", SearchOption.TopDirectoryOnly);
                long totalSize = 0;
                // A folder holding one file or none produces no archive.
                if (files.Length > 1)
                {
                    using (MemoryStream outputStream = new MemoryStream())
                    {
                        using (ZipOutputStream zipOut = new ZipOutputStream(outputStream))
                        {
                            try
                            {
                                // Configure the zipOut
                                zipOut.SetLevel(0);

                                foreach (string file in files)
                                {
                                    FileInfo fInfo = new FileInfo(file);
                                    // Opening with FileShare.None fails while another process
                                    // still has the file open, so files still being written are
                                    // skipped this pass.
                                    try
                                    {
                                        //Break if file is large/small/inaccessible
                                        File.Open(file, FileMode.Open, FileAccess.Read, FileShare.None).Close();
                                    }
                                    catch
                                    {
                                        continue;
                                    }
                                    // Empty files and files of 3.5 MiB or more are never added, so
                                    // they stay in the folder.
                                    if (fInfo.Length < maxThreshold && fInfo.Length > 0)
                                    {
                                        totalSize += fInfo.Length;
                                        // For example, with files of 2, 1 and 1 MiB the total is 3
                                        // MiB after two files. The third brings it to 4 MiB, so
                                        // the loop stops and that file waits for the next pass.
                                        if (totalSize > maxThreshold)
                                        {
                                            break;
                                        }
                                        ZipEntry entry = new ZipEntry(fInfo.Name);
                                        entry.DateTime = fInfo.LastWriteTime;
                                        entry.Size = fInfo.Length;

                                        zipOut.PutNextEntry(entry);
                                        byte[] data = File.ReadAllBytes(file);
                                        zipOut.Write(data, 0, data.Length);
                                        zipOut.CloseEntry();

                                        filesToDelete.Add(fInfo.FullName);
                                    }
                                }
                                // If every file was skipped, an archive with no entries is still
                                // returned and sent. ToArray still works on the MemoryStream after
                                // Close.
                                zipOut.Flush();
                                zipOut.Close();
                                outputStream.Flush();
                                outputStream.Close();

                                return outputStream.ToArray();
                            }
                            catch (Exception ex)
                            {
                                // On failure null is returned, so the caller deletes none of the
                                // files gathered so far.
                                Diagnostic.Send(new DiagnosticMsg(MsgType.Warning, "CameraUploadProcessor.CreateZipForPhotos", ex));
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Each file is deleted on its own; a failure is logged and the remaining files are still
        /// tried.
        /// </summary>
        private void CleanUpCamaraFiles(string[] filesToDelete)
        {
            //Delete the compressed files
            foreach (string f in filesToDelete)
            {
                try
                {
                    File.Delete(f);
                }
                catch (Exception retEx)
                {
                    Diagnostic.Send(new DiagnosticMsg(MsgType.Warning, String.Format("CamaraUploadPhotos - Unable to delete the file '{0}'", f), retEx));
                }
            }
        }

        /// <summary>
        /// Reads the space limit. Only when the folder holds more than 120 files does it list the
        /// files still present and total their size in MiB (bytes / 1024 / 1024).
        /// </summary>
        private void CleanUpCamaraFiles(string folderPath)
        {
            float maxSizeInMB = SharedSettings.Instance.ActiveSettingsModel.CamaraMaxSpaceInFolderMB;
            if (Directory.Exists(folderPath))
            {
                string[] files = Directory.GetFiles(folderPath, "*", SearchOption.TopDirectoryOnly);
                if (files.Length > 120)
                {
                    List<FileInfo> filesToDelete = new List<FileInfo>();
                    float sizeInMB = 0.0f;
                    foreach (string f in files)
                    {
                        if (File.Exists(f))
                        {
                            FileInfo fil = new FileInfo(f);
                            filesToDelete.Add(fil);
                            sizeInMB += (fil.Length * 1.0f / 1024 / 1024);
                        }
                    }
                }
            }
        }

        #region Stop Method

        /// <summary>
        /// Stop the service
        /// </summary>
        public bool Stop()
        {
            // Gives Run up to 2 seconds to see the cleared flag, then interrupts it so a 30-second
            // sleep ends with ThreadInterruptedException. Stop returns true in every case.
            if (_isRunning)
            {
                _isRunning = false;

                _mainThread.Join(2000);
                _mainThread.Interrupt();
                _mainThread = null;
            }

            return true;
        }

        #endregion //Stop Method

        /// <summary>
        /// Closes and disposes any current queue, then opens the private queue for this instance,
        /// creating it when missing. For example, instance number 3 gives
        /// .\Private$\FmsPrivateQueueUploadFiles3.
        /// </summary>
        private void ActivateUploadQueue()
        {
            string queuePath = string.Format(@".\Private$\FmsPrivateQueueUploadFiles{0}", SharedSettings.Instance.ActiveSettingsModel.InstanceNumber);
            //close the queue if we were already started
            if (_uploadQueue != null)
            {
                try
                {
                    _uploadQueue.Close();
                }
                catch (ThreadInterruptedException)
                {
                    // Rethrown so an interrupt from Stop still ends the thread.
                    throw;
                }
                catch (Exception ex)
                {
                    Diagnostic.Send(new DiagnosticMsg(MsgType.Critical, "CamaraUploadProcessor: ActivateUploadQueue recycling failed: " + ex.Message, ex));
                }
                finally
                {
                    // The old queue is disposed and cleared even when Close fails, so the code
                    // below always tries to open a fresh queue.
                    _uploadQueue.Dispose();
                    _uploadQueue = null;
                }
            }

            //Create the queue is it was not there or the recycling failed
            try
            {
                if (MessageQueue.Exists(queuePath))
                {
                    _uploadQueue = new MessageQueue(queuePath);
                }
                else
                {
                    _uploadQueue = MessageQueue.Create(queuePath);
                    // A newly created queue gives the local Users group full control.
                    MessageQueueAccessControlEntry entry = new MessageQueueAccessControlEntry(new Trustee("Users", null, TrusteeType.Group),
                                                                                              MessageQueueAccessRights.FullControl);
                    try { _uploadQueue.SetPermissions(entry); } catch (NotImplementedException) { } // Mono's System.Messaging has no queue permissions
                }
            }
            catch (ThreadInterruptedException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Diagnostic.Send(new DiagnosticMsg(MsgType.Critical, "CamaraUploadProcessor: FMSPrivateQueueUploadFile Queue failed: " + ex.Message, ex));
                // On failure the queue stays null. The next send then throws NexusException, which
                // is caught there so the queue is opened again and the files are kept.
                _uploadQueue = null;
            }

            if (_uploadQueue != null)
            {
                Diagnostic.Send(new DiagnosticMsg(MsgType.Informative, "CamaraUploadProcessor: FMSPrivateQueueUploadFile Queue opened.", null));
            }
        }

    }
}
