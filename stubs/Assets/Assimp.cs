// Runs Debian's assimp command (assimp-utils) for the model loader's and the mesh batcher's stand-ins.
using System;
using System.Diagnostics;
using System.IO;

static class Assimp
{
    /// <summary>
    /// Converts a model file; a failure throws with assimp's own message.
    /// </summary>
    public static void Export(string from, string to, string format)
    {
        var start = new ProcessStartInfo("assimp") { RedirectStandardOutput = true, RedirectStandardError = true };
        foreach (string argument in new[] { "export", from, to, format })
            start.ArgumentList.Add(argument);
        using (Process process = Process.Start(start))
        {
            string output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
            process.WaitForExit();
            if (process.ExitCode != 0 || !File.Exists(to))
                throw new Exception(output.Trim());
        }
    }
}
