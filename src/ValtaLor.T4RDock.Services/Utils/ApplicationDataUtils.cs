/*
 * Gives paths for data files under the roaming application data folder, in a TOOLS 4 BIM subfolder
 * for the current Revit version, which is created on demand. When the file already exists, the
 * chosen FileExistsAction decides whether it is deleted or a free numbered name is returned. Any
 * failure yields an empty string.
 */
using ValtaLor.MsiAppInstaller;
using System;
using System.IO;

namespace ValtaLor.T4RDock.Services.Utils
{
    public static class ApplicationDataUtils
    {
        public static string GetFileFullPath(string fileName, FileExistsAction fileExistsAction)
        {
            try
            {
                fileName = PrepareFileName(fileName);

                string folder = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), "TOOLS 4 BIM");
                folder = Path.Combine(folder, AppInstallConstants.CurrentRevitVersion);

                if (!Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }
                string fullName = Path.Combine(folder, fileName);

                // An action not handled below returns the existing path unchanged.
                if (File.Exists(fullName))
                {
                    switch (fileExistsAction)
                    {
                        case FileExistsAction.Delete:
                            {
                                // Deletion errors are ignored, so the returned path may still
                                // point at the old file.
                                DeleteFile(fullName);
                                break;
                            }
                        case FileExistsAction.DeleteOrAddIndex:
                            {
                                try
                                {
                                    File.Delete(fullName);
                                }
                                catch (Exception)
                                {
                                    // A numbered name is searched only when deletion fails; the
                                    // loop starts at 1 and stops at the first name not on disk.
                                    int index = 1;
                                    do
                                    {
                                        string editedName = Path.GetFileNameWithoutExtension(fileName) + index + Path.GetExtension(fileName);

                                        fullName = Path.Combine(folder, editedName);
                                        index++;
                                    } while (File.Exists(fullName));
                                }

                               
                                break;
                            }
                        case FileExistsAction.AddIndex:
                            {
                                // Always picks a new name; for example, report.txt becomes
                                // report1.txt, or report2.txt if report1.txt exists too.
                                int index = 1;
                                do
                                {
                                    string editedName = Path.GetFileNameWithoutExtension(fileName) + index + Path.GetExtension(fileName);

                                    fullName = Path.Combine(folder, editedName);
                                    index++;
                                } while (File.Exists(fullName));

                                break;
                            }
                    }
                }
                return fullName;
            }
            catch
            {
            }
            // Reached only after an exception, such as a failed folder creation.
            return string.Empty;
        }

        /// <summary>
        /// Strips only &lt; and &gt;; a null name throws, which GetFileFullPath turns into an empty
        /// result.
        /// </summary>
        public static string PrepareFileName(string fileName)
        {
            return fileName.Replace("<", "").Replace(">", ""); ;
        }

        public static void DeleteFile(string fullFileName)
        {
            try
            {                
                File.Delete(fullFileName);
            }
            catch (Exception)
            {                
            }
        }
    }
}
