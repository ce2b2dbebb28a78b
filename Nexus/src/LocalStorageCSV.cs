/*
 * Writes the contents of a CSVStorageFile to disk as a zipped CSV, handling one file at a time on
 * a single background worker. SendToCSV checks the request and waits until the worker is free. The
 * worker then checks the target directory and the drive's free space, and SaveCSV picks a
 * timestamp and frame count based on the file type. SaveCSVToDisk builds a dated folder path. It
 * either writes a fresh zip or, for Event files whose zip already exists, appends rows to the
 * stored entry through UpdateZip, retrying under new names on IO errors. Results and failures go
 * out as Diagnostic messages instead of being returned.
 */
using System;
using System.Data;
using System.IO;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;
using Nexus.extensions;

namespace Nexus
{
    public class LocalStorageCSV
    {
        private static LocalStorageCSV _instance;

        /// <summary>
        /// Created on first access and reused after that.
        /// </summary>
        public static LocalStorageCSV Instance => _instance ?? (_instance = new LocalStorageCSV());

        #region Helper member

        /// <summary>
        /// One worker serves every request, so at most one file is written at a time; SendToCSV
        /// waits while it is busy.
        /// </summary>
        private readonly System.ComponentModel.BackgroundWorker _bgWorker = new System.ComponentModel.BackgroundWorker();

        #endregion

        #region Constructor

        private LocalStorageCSV()
        {
            _bgWorker.DoWork += bgWorker_DoWork;

            _bgWorker.RunWorkerCompleted += bgWorker_RunWorkerCompleted;
        }

        #endregion

        #region Background worker methods

        /// <summary>
        /// Exceptions that escape DoWork arrive here in e.Error and are logged as a warning; a
        /// normal finish does nothing.
        /// </summary>
        private static void bgWorker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            if (e.Error == null)
            {
                return;
            }

            Diagnostic.Send(new DiagnosticMsg(MsgType.Warning, "Local Store CSV failed with exception", e.Error));
        }

        private static void bgWorker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            var f = (CSVStorageFile)e.Argument;

            if (Directory.Exists(f.PathToStore) == false)
            {
                Diagnostic.Send(new DiagnosticMsg(MsgType.Critical, "Local Store CSV path does not exists, CSV will not be generated"));
                return;
            }

            // Check if file can be stores
            try
            {
                // Retrieve target directory
                var selectedDrive = f.PathToStore.Substring(0, 1);

                // Check if directory has more than 2% space free
                foreach (var driveInfo in DriveInfo.GetDrives())
                {
                    // Only the first character, the drive letter, is compared: a PathToStore of
                    // D:\data gives "D", which matches a driveInfo.Name of "D:\". A path starting
                    // with a backslash matches no drive, so the space check is skipped and saving
                    // goes ahead.
                    if (selectedDrive != driveInfo.Name.Substring(0, 1))
                    {
                        continue;
                    }

                    // Converting to double keeps the ratio from truncating to zero. For example,
                    // 10 GB free of 600 GB is about 1.67 percent, which is under 2, so nothing is
                    // saved.
                    if ((Convert.ToDouble(driveInfo.AvailableFreeSpace) / Convert.ToDouble(driveInfo.TotalSize) * 100) < 2)
                    {
                        Diagnostic.Send(new DiagnosticMsg(MsgType.Critical, "Local Store CSV, free space is under 2%. CSV Will not be generated."));
                        return; // Stop saving
                    }

                    // Only the first drive with a matching letter is checked.
                    break;
                }

                SaveCSV(f);
            }
            catch (Exception exception)
            {
                // Exceptions from the space check or from SaveCSV are caught and logged here as
                // critical, so RunWorkerCompleted sees no error for them.
                Diagnostic.Send(new DiagnosticMsg(MsgType.Critical, $"Local Store CSV, CSV was not generated: {exception.Message}", exception));
            }
        }

        private static void SaveCSV(CSVStorageFile file)
        {
            var dt = file.ContentToDataTable();

            DateTime frameTime;
            var frameCount = 1;
            (string, bool) result;

            switch (file.CSVStorageFileType)
            {
                // Event files take their time from TimeDetected and are the only type saved with
                // append set, so later calls with the same time and count add rows to one existing
                // zip.
                case CSVStorageFileTypeEnum.Event:
                    frameTime = Convert.ToDateTime(file.SummaryFrame["TimeDetected"]);
                    result = SaveCSVToDisk(file, frameTime, frameCount, dt, true);
                    break;
                // Heat files use TimeFinished and always write a new zip, replacing any file with
                // the same name.
                case CSVStorageFileTypeEnum.Heat:
                    frameTime = Convert.ToDateTime(file.SummaryFrame["TimeFinished"]);
                    result = SaveCSVToDisk(file, frameTime, frameCount, dt);
                    break;
                default:
                    {
                        // Other types use the first row's TimeLogged and the row count of
                        // file.Frames. When there are no rows or no TimeLogged column, the current
                        // time and a count of 1 are used.
                        if (dt != null && dt.Rows.Count > 0 && dt.Columns.Contains("TimeLogged"))
                        {
                            frameTime = Convert.ToDateTime(dt.Rows[0]["TimeLogged"]);
                            frameCount = file.Frames.Rows.Count;
                        }
                        else
                        {
                            frameTime = DateTime.Now;
                        }

                        result = SaveCSVToDisk(file, frameTime, frameCount, dt);
                        break;
                    }
            }

            // Item2 is true only when an existing zip was updated, and Item1 is the final path,
            // which may carry a retry suffix.
            Diagnostic.Send(new DiagnosticMsg(MsgType.Informative, $"{file.CSVStorageFileType} CSV {(result.Item2 ? "updated" : "generated")}: {result.Item1}"));
        }

        private static (string, bool) SaveCSVToDisk(CSVStorageFile file, DateTime frameDateTime, int frameCount, DataTable dt, bool append = false)
        {
            var result = false;
            // The flag passed to ToIsoSafeFormat is true only for Event files.
            var csvFrameDateTime = frameDateTime.ToIsoSafeFormat(file.CSVStorageFileType == CSVStorageFileTypeEnum.Event);
            // The name is the type, the formatted time, a dollar sign and the frame count, for
            // example "Heat-<time>$1.csv". The zip on disk gets a .zip extension, while the entry
            // inside keeps the .csv name.
            var fileName = $"{file.CSVStorageFileType}-{csvFrameDateTime}${frameCount}.csv";
            // Files are grouped into Year\MM\DD folders taken from the frame time, with month and
            // day padded to two digits.
            var path = $@"{file.PathToStore}\{frameDateTime.Year}\{frameDateTime.Month:00}\{frameDateTime.Day:00}\{Path.ChangeExtension(fileName, "zip")}";
            var dir = Path.GetDirectoryName(path);
            if (dir != null)
                Directory.CreateDirectory(dir);
            // A new zip is written when not appending or when no zip exists yet.
            if (append == false || File.Exists(path) == false)
            {
                // Store file in disk
                SaveZip(dt, fileName, path);
            }
            else
            {
                // Makes up to five attempts. After each IOException it waits one second and
                // inserts "-i" before the last dot, so x.zip becomes x-1.zip and then x-1-2.zip. A
                // renamed path usually does not exist, so the next attempt writes a fresh zip
                // there instead.
                for (var i = 1; i <= 5; i++)
                {
                    try
                    {
                        if (File.Exists(path))
                        {
                            UpdateZip(file, dt, path, fileName);

                            result = true;
                        }
                        else
                        {
                            // Store file in disk
                            SaveZip(dt, fileName, path);
                        }
                    }
                    catch (IOException)
                    {
                        Diagnostic.Send(new DiagnosticMsg(MsgType.Warning, $"Local Store CSV ({file.CSVStorageFileType}) file is opened, retrying."));

                        System.Threading.Thread.CurrentThread.Join(1000); // Wait for 1 second

                        var indexOf = path.LastIndexOf(".", StringComparison.InvariantCulture);
                        if (indexOf != -1)
                            path = $"{path.Substring(0, indexOf)}-{i}{path.Substring(indexOf, path.Length - indexOf)}";

                        continue;
                    }

                    // Leaves after the first attempt that raises no IOException; other exception
                    // types pass up to DoWork.
                    break;
                }
            }

            return (path, result);
        }

        /// <summary>
        /// Copies the first entry whose name starts with the file type into memory, adds a CRLF and
        /// the new rows, and writes the result to a .tmp file next to the zip. It then swaps that
        /// content in under fileName.
        /// </summary>
        private static void UpdateZip(CSVStorageFile file, DataTable dt, string path, string fileName)
        {
            using (var zipFileToUpdate = File.Open(path, FileMode.Open, FileAccess.ReadWrite))
            {
                using (var f = new ZipFile(zipFileToUpdate))
                {
                    var tmpFile = Path.ChangeExtension(path, "tmp");

                    foreach (ZipEntry entry in f)
                    {
                        if (entry.IsFile == false)
                        {
                            continue; // Ignore directories
                        }

                        // The break after the merge means only the first matching entry is used.
                        if (entry.Name.StartsWith(file.CSVStorageFileType.ToString()))
                        {
                            // Load file content to memory
                            using (var memStream = new MemoryStream())
                            {
                                var buffer = new byte[4096];
                                using (var s = f.GetInputStream(entry))
                                {
                                    StreamUtils.Copy(s, memStream, buffer);

                                    // Append the new information
                                    using (var mS = dt.ToCSV(false, SharedSettings.Instance.ActiveSettingsModel.OutputDelimiter))
                                    {
                                        var msData = mS.ToArray();
                                        // The CRLF starts the appended rows on a new line after
                                        // the stored content.
                                        var addedLineBreak = System.Text.Encoding.UTF8.GetBytes("\r\n");
                                        memStream.Write(addedLineBreak, 0, addedLineBreak.Length);
                                        memStream.Write(msData, 0, msData.Length);
                                    }

                                    // Store updated file into a temporary file
                                    using (var fileStream = new FileStream(tmpFile, FileMode.Create, FileAccess.Write))
                                    {
                                        memStream.Position = 0;
                                        memStream.CopyTo(fileStream);
                                    }
                                }
                                break;
                            }
                        }
                    }
                    // Delete removes the entry named exactly fileName, and Add stores the temp
                    // file under that same name. CommitUpdate then writes both changes into the
                    // open zip stream.
                    f.BeginUpdate();
                    f.Delete(fileName);
                    var dataSource = new StaticDiskDataSource(tmpFile);
                    f.Add(dataSource, fileName);
                    f.CommitUpdate();
                    // The temp file is removed only after the commit succeeds; an exception before
                    // this leaves it on disk.
                    File.Delete(tmpFile);
                }
            }
        }
        /// <summary>
        /// Builds the whole single-entry zip in memory, then copies it to path with
        /// FileMode.Create, replacing any file already there.
        /// </summary>
        private static void SaveZip(DataTable dt, string fileName, string path)
        {
            using (var outputMemStream = new MemoryStream())
            {
                using (var zipStream = new ZipOutputStream(outputMemStream))
                {
                    zipStream.SetLevel(9); // 9 highest, 1 fastest

                    using (var mS = dt.ToCSV(true, SharedSettings.Instance.ActiveSettingsModel.OutputDelimiter))
                    {
                        var data = mS.ToArray();

                        var newEntry = new ZipEntry(fileName)
                        {
                            DateTime = DateTime.Now,
                            Size = data.Length
                        };

                        zipStream.PutNextEntry(newEntry);

                        zipStream.Write(data, 0, data.Length);

                        zipStream.CloseEntry();
                        // Finish completes the zip in the memory stream, which must happen before
                        // that stream is copied to disk.
                        zipStream.Finish();
                    }

                    using (var fileStream = new FileStream(path, FileMode.Create, FileAccess.Write))
                    {
                        outputMemStream.Position = 0;
                        outputMemStream.CopyTo(fileStream);
                    }
                }
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Returns with a warning when both SummaryFrame and Frames are null or when the path is
        /// empty. Otherwise it blocks the caller, checking once a second for an idle worker.
        /// </summary>
        public void SendToCSV(CSVStorageFile file)
        {
            if (file.SummaryFrame == null && file.Frames == null)
            {
                Diagnostic.Send(new DiagnosticMsg(MsgType.Warning, $"Local Store CSV ({file.CSVStorageFileType}) is null, CSV not generated"));
                return;
            }

            if (string.IsNullOrEmpty(file.PathToStore))
            {
                Diagnostic.Send(new DiagnosticMsg(MsgType.Warning, $"Local Store CSV ({file.CSVStorageFileType}) path is empty, CSV will not be generated"));
                return;
            }

            var added = false;
            var debugCount = 0;
            // Add to background worker queue
            while (added == false)
            {
                if (_bgWorker.IsBusy == false)
                {
                    _bgWorker.RunWorkerAsync(file);
                    added = true;
                }
                else
                {
                    System.Threading.Thread.CurrentThread.Join(1000);

                    // The check is true on the 122nd wait (debugCount 121). The loop then ends
                    // without queuing, so the file is not written and no message is sent.
                    if (debugCount++ > 120)
                    {
                        added = true;
                    }
                }
            }
        }

        #endregion
    }
}
