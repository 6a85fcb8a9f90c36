/*
 * Removes an installed app using its recorded install data: copied files are deleted, empty
 * folders under the recorded root folders are pruned bottom-up, and registry keys the install
 * added are removed from the chosen hive. The data comes from an uninstall file via
 * InstallInfo.Load, from a folder lookup via LookupForInfo, or from a caller-built InstallInfo,
 * and UninstallApp does nothing unless Info is set. Failures are logged to CommonMemLog, and the
 * folder or registry step that fails stores its text in ErrorMessage and returns Failed. A static
 * helper separately prunes a tool's older version folders.
 */
using Ac.Dock.AppRemover.Model;
using ValtaLor.T4RDock.Services.Utils;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using Ac.Logging;
using Ac.Dock.AppRemover.Model.Install;

namespace ValtaLor.T4RDock.Services.Installation
{
    public class UninstallService
    {
        /// <summary>
        /// Install data read by every deletion step; it stays null after the parameterless
        /// constructor, and UninstallApp then returns Completed without touching anything.
        /// </summary>
        public InstallInfo Info;
        /// <summary>
        /// Text of the latest folder or registry failure; it is set only when a step returns Failed
        /// and is never cleared, so it can still hold an older message after a later success.
        /// </summary>
        public string ErrorMessage;

        /// <summary>
        /// Constructor without parameters - Info stays unset
        /// </summary>
        public UninstallService()
        {
        }

        /// <summary>
        /// Constructor with the parameters - uses InstallInfo.Load(...) or InstallInfo.LookupForInfo(...)
        /// </summary>
        /// <param name="pathToUninstallInfo">Path to the uninstall file</param>
        /// <param name="installedAppVersionFolder">Path to the installed version folder</param>
        public UninstallService(string pathToUninstallInfo, string installedAppVersionFolder)
        {
            string message = "";
            // The load message is not used; only a null result triggers the fallback below.
            this.Info = InstallInfo.Load(pathToUninstallInfo, true, out message);
            // The fallback needs a non-blank folder; otherwise Info can stay null.
            if (this.Info == null && !string.IsNullOrWhiteSpace(installedAppVersionFolder))
            {
                // ignore errors for reconstructing data 
                this.Info = InstallInfo.LookupForInfo(installedAppVersionFolder);
            }
        }

        /// <summary>
        /// Constructor if data are incomplete, input InstallInfo is constructed from DB or similar (not from xml)
        /// </summary>
        public UninstallService(InstallInfo installInfo)
        {
            this.Info = installInfo;
        }

        /// <summary>
        /// Runs the steps in order: files first so that folders can become empty, then folders,
        /// then registry. Registry cleanup runs even after a folder failure, but the folder result
        /// wins in the returned value; file failures are only logged and never change it.
        /// </summary>
        public InstallResult UninstallApp(List<string> foldersToDelete, bool localMachineMode)
        {
            InstallResult result = InstallResult.Completed;
            if (this.Info != null)
            {
                // Fixed at false, so the first folder or registry error stops that step with
                // Failed.
                bool ignoreErrors = false;

                // remove all copied files
                this.DeleteCopiedFiles();

                // remove the empty folders under the used root folders
                result = this.DeleteUsedRootFolders(ignoreErrors);

                // remove all installation registry keys
                InstallResult registryResult = this.DeleteRegistryInformation(ignoreErrors, localMachineMode, this.Info.AddedRegistryKeys, this.Info.UsedRootRegistryKeys);
                if (result == InstallResult.Completed)
                    result = registryResult;
                CommonMemLog.WriteLine(".UnInstall() completing.");
            }
            return result;
        }

        private void DeleteCopiedFiles()
        {
            // Missing files are skipped, and a file that cannot be deleted is logged while the
            // loop moves on to the next.
            foreach (string file in Info.CopiedFiles)
            {
                try
                {
                    if (System.IO.File.Exists(file))
                    {
                        File.Delete(file);
                        CommonMemLog.WriteLine(".DeleteCopiedFiles() deleted file '" + file + "'.");
                    }
                }
                catch (Exception ex)
                {
                    CommonMemLog.WriteLine(".DeleteCopiedFiles() failed to delete file '" + file + "'.");
                    CommonMemLog.WriteLine(".DeleteCopiedFiles() exception " + ex.ToString() + ".");
                }
            }
        }

        /// <summary>
        /// Stops at the first root whose pruning does not complete and returns that result; later
        /// roots are left untouched.
        /// </summary>
        private InstallResult DeleteUsedRootFolders(bool ignoreErrors)
        {
            CommonMemLog.WriteLine(".DeleteUsedRootFolders('" + ignoreErrors.ToString() + "').");
            foreach (string path in Info.UsedRootFolders)
            {
                InstallResult result = DeleteEmptyFolders(path, ignoreErrors);
                if (result != InstallResult.Completed)
                    return result;
            }
            return InstallResult.Completed;
        }

        /// <summary>
        /// Delete empty folders in all subfolders
        /// </summary>
        private InstallResult DeleteEmptyFolders(string path, bool ignoreErrors)
        {
            // Recursion enters every subfolder first, so a folder emptied by its children's
            // removal can be deleted on the way back up. Example: root\a\b with no files removes
            // b, then a, then root if root holds no files either.
            CommonMemLog.WriteLine(".DeleteEmptyFolders('" + path + "','" + ignoreErrors.ToString() + "').");
            try
            {
                if (System.IO.Directory.Exists(path))
                {
                    foreach (string dir in Directory.GetDirectories(path))
                    {
                        InstallResult result = DeleteEmptyFolders(dir, ignoreErrors);
                        if (result != InstallResult.Completed)
                            return result;
                    }
                }
            }
            catch (Exception ex)
            {
                // With ignoreErrors set, a listing error is swallowed and the code still tries to
                // delete this folder below.
                if (!ignoreErrors)
                {
                    ErrorMessage = string.Format("Error deleting file - {0} . Error message - {1}", path, ex.Message);
                    return InstallResult.Failed;
                }
                // else ignore errors 
            }

            // if the folder is empty, delete it
            try
            {
                // Only a folder with no files and no subfolders is removed, and the non-recursive
                // Delete keeps any content that appears in between.
                if (System.IO.Directory.Exists(path) && System.IO.Directory.GetFiles(path).Length == 0 &&
                    System.IO.Directory.GetDirectories(path).Length == 0)
                {
                    System.IO.Directory.Delete(path, false);
                    CommonMemLog.WriteLine(".DeleteEmptyFolders() deleted folder '" + path + "'.");
                }
            }
            catch (Exception ex)
            {
                CommonMemLog.WriteLine(".DeleteEmptyFolders() failed to delete folder '" + path + "'.");
                CommonMemLog.WriteLine(".DeleteEmptyFolders() exception " + ex.ToString() + ".");
                if (!ignoreErrors)
                {
                    ErrorMessage = string.Format("Error deleting file - {0} . Error message - {1}", path, ex.Message);
                    return InstallResult.Failed;
                }
                // else ignore errors 
            }
            return InstallResult.Completed;
        }

        /// <summary>
        /// Remove root registry keys, ignore the exceptions if ignoreErrors is set
        /// </summary>
        public InstallResult DeleteRegistryInformation(bool ignoreErrors, bool localMachineMode, List<string> deleteKeys, List<string> usedRootRegistryKeys)
        {
            CommonMemLog.WriteLine(".DeleteRegistryInformation('" + ignoreErrors.ToString() + "').");
            // LocalMachine in machine mode, CurrentUser otherwise.
            RegistryKey BaseRootKey = RegistryUtils.GetBaseRegisterKey(
                 localMachineMode ? RegistryHive.LocalMachine : RegistryHive.CurrentUser);

            if (deleteKeys != null && deleteKeys.Count > 0)
            {
                // Remove all specific subkeys (can be missing!)
                foreach (string key in deleteKeys)
                {
                    // Each listed key is relative to RegistyConstants.PathToKeys, so key App1
                    // becomes PathToKeys\App1.
                    string subKey = RegistyConstants.PathToKeys + "\\" + key;
                    try
                    {
                        using RegistryKey existingKey = BaseRootKey.OpenSubKey(subKey);
                        // A key that is already missing is skipped without error.
                        if (existingKey != null)
                        {
                            BaseRootKey.DeleteSubKeyTree(subKey);
                            CommonMemLog.WriteLine(".DeleteRegistryInformation() deleted key '" + subKey + "'.");
                        }
                    }
                    catch (Exception ex)
                    {
                        if (!ignoreErrors)
                        {
                            CommonMemLog.WriteLine(".DeleteRegistryInformation() failed to delete registry key '" + subKey + "'.");
                            CommonMemLog.WriteLine(".DeleteRegistryInformation() exception " + ex.ToString() + ".");
                            this.ErrorMessage = string.Format("Error deleting registry key - {0} . Error message - {1}", subKey, ex.Message);
                            return InstallResult.Failed;
                        }
                        // else IGNORE error
                    }
                }
            }

            if (usedRootRegistryKeys != null && usedRootRegistryKeys.Count > 0)
            {
                // delete more in hierarchy till empty folders and CLEAN
                string path = "";
                // Repeated passes: each walks usedRootRegistryKeys as a growing path and deletes
                // the first level that has no subkeys, resetting path so that another pass runs; a
                // pass that deletes nothing leaves path non-empty and ends the loop. Example: keys
                // A, B, C with C empty removes A\B\C, then A\B on the next pass, then A if it has
                // no other subkeys.
                while(string.IsNullOrEmpty(path))
                {
                    foreach (string key in usedRootRegistryKeys)
                    {
                        path = Path.Combine(path, key);
                        using RegistryKey registeryPathKey = BaseRootKey.OpenSubKey(path, RegistryKeyPermissionCheck.ReadSubTree);
                        // SubKeyCount counts only subkeys, so a level that holds values but no
                        // subkeys is still deleted together with its values.
                        if (registeryPathKey != null && registeryPathKey.SubKeyCount == 0)
                        {
                            // if the last root is empty remove IT from the used folders
                            try
                            {
                                BaseRootKey.DeleteSubKeyTree(path);
                                path = "";
                                break;
                            }
                            catch (Exception ex)
                            {
                                // When errors are ignored, path keeps its value, so the pass goes
                                // on to the next deeper level.
                                if (!ignoreErrors)
                                {
                                    CommonMemLog.WriteLine(".DeleteRegistryInformation() failed to delete registry key '" + path + "'.");
                                    CommonMemLog.WriteLine(".DeleteRegistryInformation() exception " + ex.ToString() + ".");
                                    this.ErrorMessage = string.Format("Error deleting registry key - {0} . Error message - {1}", path, ex.Message);
                                    return InstallResult.Failed;
                                }
                                // else IGNORE error
                            }
                        }
                    }
                }
            }

            return InstallResult.Completed;
        }

        /// <summary>
        /// Remove all old tools folders
        /// </summary>
        public static void GetOlderVersionFoldersAndRemove(string rootFolder, string toolsFolder, string revitVersion, string appName, string productVersion, string toolFolderAlternative)
        {
            try
            {
                // Version folders sit under root\tools\revitVersion\appName, one subfolder per
                // product version.
                string path = Path.Combine(rootFolder, toolsFolder, revitVersion, appName);
                if (System.IO.Directory.Exists(path))
                {
                    string[] names = System.IO.Directory.GetDirectories(path);
                    // Cleanup happens only when there is more than one version folder. Example:
                    // 1.0, 1.1 and 1.2 with productVersion 1.2 deletes 1.0 and 1.1 with their
                    // contents; a lone folder is kept even if its name differs.
                    if(names != null && names.Length > 1 )
                    {
                        foreach (string name in names)
                        {
                            try
                            {
                                System.IO.DirectoryInfo info = new DirectoryInfo(name);
                                // remove OLDER versions
                                if (info != null && info.Name != productVersion && System.IO.Directory.Exists(name))
                                {
                                    // Recursive delete; a failure on one folder is swallowed and
                                    // the remaining folders are still tried.
                                    System.IO.Directory.Delete(name, true);
                                }
                            }
                            catch
                            { }
                        }
                    }

                    // The alternative folder is handled only when the main app folder exists.
                    if (!string.IsNullOrWhiteSpace(toolFolderAlternative))
                    {
                        // remove alternative tools folder
                        try
                        {
                            string altDir = Path.Combine(rootFolder, toolFolderAlternative);
                            if (System.IO.Directory.Exists(altDir))
                            {
                                string[] altDirs = System.IO.Directory.GetDirectories(altDir);
                                // If the alternative folder has subfolders, only this app's
                                // revitVersion\appName subfolder is removed, and the non-recursive
                                // Delete fails silently when it is not empty; otherwise the
                                // alternative folder itself is removed under the same rule.
                                if (altDirs.Length > 0)
                                {
                                    // just remove the revit version sub-folder
                                    string versDir = Path.Combine(altDir, revitVersion, appName);
                                    if (System.IO.Directory.Exists(versDir))
                                        System.IO.Directory.Delete(versDir);
                                }
                                else
                                {
                                    // just remove the whole directory
                                    System.IO.Directory.Delete(altDir);
                                }
                            }
                        }
                        catch
                        { }
                    }
                }
            }
            catch
            { }
        }
    }
}
