/*
 * Helps relaunch the app. CreateRestartInfo builds shell-launch start info for the current
 * executable with the current process id in its arguments. WaitForParentExit waits up to 30
 * seconds for a process whose id is given as the second of exactly two arguments, and silently
 * returns on any other input.
 */
using System;
using System.Diagnostics;
using System.Globalization;
namespace App
{
  internal static class ProcessRestarter
  {
    public static ProcessStartInfo CreateRestartInfo()
    {
      return new ProcessStartInfo(Environment.ProcessPath)
      {
        Arguments = StringTable.cak(18786) + Process.GetCurrentProcess().Id.ToString(CultureInfo.InvariantCulture),
        UseShellExecute = true
      };
    }

    public static void WaitForParentExit(string[] args)
    {
      int processId;
      if (args == null || args.Length != 2 || StringTable.cak(18691) != args[0])
        return;
      // NumberStyles.None rejects signs, whitespace and separators, so only plain digits parse.
      if (!int.TryParse(args[1], NumberStyles.None, CultureInfo.InvariantCulture, out processId) || processId <= 0)
        return;
      try
      {
        // GetProcessById throws ArgumentException when no process with that id exists, for example
        // if it has already exited. That case is ignored so startup continues. WaitForExit returns
        // after 30 seconds even if the process is still running.
        using (Process processById = Process.GetProcessById(processId))
          processById.WaitForExit(30000);
      }
      catch (ArgumentException)
      {
      }
    }
  }
}
