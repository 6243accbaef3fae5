/*
 * Opens a command, normally a URL, in Chrome and returns whether that succeeded. By default it
 * starts chrome.exe through the shell and, if that throws, starts the command itself with its
 * default handler. With openWithCmd it escapes cmd metacharacters and starts Chrome from a fixed
 * install path through "cmd /c", waiting for cmd to finish. Any exception that escapes, including
 * from the fallback, is logged and gives false.
 */
using System;
using System.Diagnostics;
using DradaTra.Helpers;

namespace DradaTra
{
    class ProcessStarter
    {
        public static bool Start(string command, bool isHidden = false, bool openWithCmd = false)
        {
            try
            {
                if (!openWithCmd)
                {
                    try
                    {
                        Process.Start("chrome.exe", command);
                    }
                    catch (Exception ex)
                    {

                        // If this fallback throws, the log below is skipped and the outer catch
                        // returns false.
                        Process.Start(command);
                        MilelixLogger.LOGGER.Error("Error in ProcessStarter: Failed open chrome" + ex);
                    }
                }
                else
                {
                    // Double quotes become %22, the URL encoding, instead of a cmd escape.
                    command = command.Replace("\"", "%22");
                    // Carets are doubled before the other escapes add new ones; done later, it
                    // would double those added carets too. For example, a&b becomes a^&b, not
                    // a^^&b.
                    command = command.Replace("^", "^^");
                    command = command.Replace("&", "^&");
                    command = command.Replace("|", "^|");
                    command = command.Replace("<", "^<");
                    command = command.Replace(">", "^>");
                    // All spaces are removed, so "a b" becomes "ab".
                    command = command.Replace(" ", "");

                    var startInfo = new ProcessStartInfo
                    {
                        FileName = "cmd.exe",
                        RedirectStandardInput = true,
                        RedirectStandardOutput = true,
                        UseShellExecute = false,
                        CreateNoWindow = true,
                        Arguments = "/c \"" + "\"C:\\Program Files (x86)\\Google\\Chrome\\Application\\chrome.exe\" \"" + command
                    };

                    var process = new Process
                    {
                        StartInfo = startInfo
                    };

                    process.Start();

                    // "exit" on standard input ends cmd if it is still waiting, so WaitForExit
                    // does not block on it.
                    process.StandardInput.WriteLine("exit");
                    process.WaitForExit();
                    process.Dispose();
                }
                return true;
            }
            catch (Exception ex)
            {
                MilelixLogger.LOGGER.Error("SOFTLOG Error in ProcessStarter-> Start", ex);
                return false;
            }
        }
    }
}
