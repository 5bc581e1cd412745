/*
 * Copies or deletes files across two folder trees according to command-line switches, and logs
 * each outcome to an optional log file. Main reads the switches through GetArgument, opens the log
 * writer that every method shares, and passes the folders and mode to UpdateFiles. Each file under
 * the source tree is matched by file name alone against files anywhere under the destination tree.
 * WriteLog drops messages while the writer is null, so messages written before the log opens, or
 * when it cannot open, are lost.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DecorationFilesUpdater
{
    class Program
    {
        static StreamWriter logWriter;

        static void Main(string[] args)
        {
            try
            {
                // A missing -logFile switch gives an empty path, CreateText throws, and logging
                // stays off.
                logWriter = File.CreateText(GetArgument(logFileArgument, args));
            }
            catch
            {
                logWriter = null;
            }

            string sourceFolder = GetArgument(sourceArgument, args);
            string destinationFolder = GetArgument(destinationArgument, args);

            // Any mode value other than "remove", including a missing switch, selects Update.
            UpdateMode mode = GetArgument(modeArgument, args) == "remove" ? UpdateMode.Remove : UpdateMode.Update;

            try
            {
                UpdateFiles(sourceFolder, destinationFolder, mode);
            }
            finally
            {
                // Flush and Close are needed because buffered log lines would otherwise be lost when
                // the process exits, also when the folder scan throws.
                if (logWriter != null)
                {
                    logWriter.Flush();
                    logWriter.Close();
                }
            }
        }

        private static string GetArgument(string argument, string[] args)
        {
            try
            {
                // Contains matches the switch anywhere in an argument, and the first match wins;
                // for example "-srcPath=C:\in" yields "C:\in". With no match, First throws and the
                // catch returns an empty string.
                string found = args.Where(x => x.Contains(argument)).First();
                return found.Replace(argument, string.Empty);
            }
            catch(Exception)
            {
                WriteLog("Exception getting the parameter: " + argument);
                return string.Empty;
            }
        }

        static string sourceArgument = "-srcPath=";
        static string destinationArgument = "-destPath=";
        static string modeArgument = "-mode=";
        static string logFileArgument = "-logFile=";

        private static void UpdateFiles(string sourceFolder, string destinationFolder, UpdateMode mode)
        {
            if (!Directory.Exists(sourceFolder))
            {
                WriteLog("Source directory not found: " + sourceFolder);
                return;
            }

            if (!Directory.Exists(destinationFolder))
            {
                WriteLog("Destination directory not found: " + destinationFolder);
                return;
            }

            foreach (string sourceFullPath in Directory.EnumerateFiles(sourceFolder, "*", SearchOption.AllDirectories))
            {
                // Matching is by name only, so one source file can overwrite or delete several
                // destination files in different subfolders.
                foreach (string destinationFullPath in Directory.GetFiles(destinationFolder, Path.GetFileName(sourceFullPath), SearchOption.AllDirectories))
                {
                    // The per-file catch logs the failure and lets the scan continue with the next
                    // match.
                    try
                    {
                        if (mode == UpdateMode.Update)
                        {
                            File.Copy(sourceFullPath, destinationFullPath, true);
                            WriteLog("Updated: " + destinationFullPath);
                        }
                        else if (mode == UpdateMode.Remove)
                        {
                            File.Delete(destinationFullPath);
                            WriteLog("Deleted: " + destinationFullPath);
                        }
                                
                    }
                    catch (Exception ex)
                    {
                        WriteLog("Failed: " + destinationFullPath + ", " + ex.ToString());
                    }
                }
            }
        }

        private static void WriteLog(string message)
        {
            if (logWriter != null)
            {
                logWriter.WriteLine(message);
            }
        }

        private enum UpdateMode
        {
            Remove,
            Update
        }
    }
}
