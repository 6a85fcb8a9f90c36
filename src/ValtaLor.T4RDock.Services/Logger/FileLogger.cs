/*
 * Appends one line per message to DockLog.xml in the temporary folder, creating the folder and the
 * file when they are missing. Any IO error is swallowed, so logging never throws to the caller.
 */
using ValtaLor.Utilities;
using System;
using System.IO;

namespace ValtaLor.T4RDock.Services
{
    public static class FileLogger
    {
        /// <summary>
        /// Computed once when the class is first used, so later changes to the temporary path are
        /// not followed.
        /// </summary>
        private static string filePath = InputOutputUtils.GetTemporaryPath() + "DockLog.xml";

        public static void Log(string message)
        {
            try
            {
                Directory.CreateDirectory(InputOutputUtils.GetTemporaryPath());

                if (!File.Exists(filePath))
                {
                    using (StreamWriter w = File.CreateText(filePath))
                    {
                        w.WriteLine(message);
                        w.Close();
                    }
                }
                else
                {
                    using (StreamWriter w = File.AppendText(filePath))
                    {
                        w.WriteLine(message);
                        w.Close();
                    }
                }
            }
            catch (Exception)
            {
            }         
        }
    }
}
