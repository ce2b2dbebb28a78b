/*
 * Chooses which copy of a named config file to use: the one beside the executing assembly or the
 * one in its parent folder. The constructor builds both paths. It copies the local file over the
 * parent copy when the parent copy is missing or older, and EffectivePath exposes the result.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;

namespace Nexus
{
    public class NexusConfigFile
    {
        private string _effectivePath;

        public NexusConfigFile(string fileName)
        {
            // Default to local config file
            string assemblyPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            StringBuilder localConfigPathBuilder = new StringBuilder();
            localConfigPathBuilder.Append(assemblyPath);
            // Paths are joined with a literal backslash separator.
            localConfigPathBuilder.Append("\\");
            localConfigPathBuilder.Append(fileName);
            string localConfigPath = localConfigPathBuilder.ToString();

            // Possibly read from config file in parent folder
            StringBuilder parentFilePathBuilder = new StringBuilder();
            parentFilePathBuilder.Append(assemblyPath);
            parentFilePathBuilder.Append("\\..\\");
            parentFilePathBuilder.Append(fileName);
            string parentFilePath = parentFilePathBuilder.ToString();

            try
            {
                // If this throws, a warning is sent and EffectivePath stays null.
                _effectivePath = CopyToParentDirectoryIfNewer(localConfigPath, parentFilePath);
            }
            catch (Exception ex)
            {
                Diagnostic.Send(new DiagnosticMsg(MsgType.Warning, "NexusConfigFile:", ex));
            }

        }

        public string EffectivePath
        {
            get { return _effectivePath; }
        }

        private string CopyToParentDirectoryIfNewer(string appPath, string parentPath)
        {
            // Returns the parent path even when the local file is missing or the parent copy is
            // already at least as new.
            string path = parentPath;

            if (File.Exists(appPath))
            {
                if (!File.Exists(parentPath) || File.GetLastWriteTime(appPath) > File.GetLastWriteTime(parentPath))
                {
                    try
                    {
                        File.Copy(appPath, parentPath, true);
                    }
                    catch
                    {
                        // If the copy fails, the local file is used instead.
                        path = appPath;
                    }
                }
            }
            return path;
        }
    }
}
