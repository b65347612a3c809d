/*
 * Mirrors a local directory tree onto a per-store folder under a server path: it copies source
 * files that are new or newer and deletes source files whose copy is current once they pass an age
 * limit. The constructor reads the store id and both paths. Upload logs the attempt, skips all
 * work when the id is -1, and starts the recursive CopyFolder. CopyFolder matches files by name
 * and last write time and copies through TryCopyFile, which retries with a pause. Any exception
 * escaping the copy stops the run and is written to disk by Upload.
 */
using System;
using System.IO;
using System.Threading;
using IPosUpdater.Properties;

namespace IPosUpdater
{
    public class Uploader
    {
        #region Fields

        private string localPath;
        private string serverPath;
        private int storeId;

        #endregion Fields

        #region Ctor

        public Uploader()
        {
            storeId = Util.GetStoreId();

            localPath = Properties.Settings.Default.localDirectory;
            // For example, serverDirectory "\\srv\share" and store id 42 give "\\srv\share\42";
            // the path is built even when the id is -1, but is not used then.
            serverPath = string.Format("{0}\\{1}", Properties.Settings.Default.serverDirectory, storeId);
        }

        #endregion Ctor

        #region Public

        public void Upload()
        {
            try
            {
                Util.LogMessageToDisk("**************************");

                Util.LogMessageToDisk(string.Format("Trying to copy files from {0} to {1}", localPath, serverPath));

                if (storeId != -1)
                {
                    CopyFolder(localPath, serverPath);

                    Util.LogMessageToDisk("Copying files has been successfully completed");
                }
                else
                    Util.LogMessageToDisk("Copying files has been skipped(StoreId is missing from dbo.DBExtendedProp)");
            }
            catch (Exception ex)
            {
                Util.WriteExceptionToDisk(ex);
            }
        }

        public static void CopyFolder(string sourceFolder, string destFolder)
        {
            if (!Directory.Exists(destFolder))
                Directory.CreateDirectory(destFolder);

            string[] sourceFiles = Directory.GetFiles(sourceFolder);
            // Destination names are read once before the loop, so each source file is compared
            // against this snapshot only.
            string[] destFiles = Directory.GetFiles(destFolder);

            foreach (string file in sourceFiles)
            {
                bool found = false;
                string name = Path.GetFileName(file);
                DateTime sourceLastWrite = File.GetLastWriteTime(file);

                foreach (string destFile in destFiles)
                {
                    string destName = Path.GetFileName(destFile);
                    if (name == destName)
                    {
                        // Only a strictly newer source overwrites; equal times fall through to the
                        // age check.
                        if (File.GetLastWriteTime(destFile) < sourceLastWrite)
                        {
                            TryCopyFile(file, destFile, true);
                        }
                        else if (sourceLastWrite < DateTime.Now.AddMonths(-1 * Settings.Default.Month))
                        {
                            // With Month = 3, a source file whose copy is not older and which was
                            // last written over three months ago is deleted locally; a file just
                            // copied is never deleted in the same pass.
                            Util.LogMessageToDisk(string.Format("Deleting the file {0} older than {1}.", file, DateTime.Now.AddMonths(-1 * Settings.Default.Month)));
                            File.Delete(file);
                        }

                        // Set for every name match, so a matched file is never copied again below.
                        found = true;
                        break;
                    }
                }

                if (!found)
                    TryCopyFile(file, Path.Combine(destFolder, name));
            }

            string[] sourceFolders = Directory.GetDirectories(sourceFolder);

            foreach (string folder in sourceFolders)
            {
                string name = Path.GetFileName(folder);

                string dest = Path.Combine(destFolder, name);
                // Each subfolder maps to a same-named subfolder, which the recursive call creates
                // if absent.
                CopyFolder(folder, dest);
            }
        }

        #endregion Public

        #region Private

        private static void TryCopyFile(string sourceFile, string destFile, bool overwrite = false)
        {
            // RetryCount acts as total attempts: with 3, up to three tries and two 5-second
            // sleeps, then the last exception is rethrown; a value of 0 or less still gives one
            // try.
            int retry = Settings.Default.RetryCount;
            do
            {
                try
                {
                    // Copies without overwrite unless asked, so a new file that appears at the
                    // destination between listing and copying fails every attempt.
                    File.Copy(sourceFile, destFile, overwrite);
                    break;
                }
                catch (Exception ex)
                {
                    retry--;
                    Util.LogMessageToDisk(string.Format("Failed copying file {0}. Retries left {1}", sourceFile, retry));
                    if (retry > 0)
                        Thread.Sleep(5000);
                    else
                        throw ex;
                }
            } while (retry > 0);
        }

        #endregion Private
    }
}
