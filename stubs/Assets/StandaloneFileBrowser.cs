// Stand-in for the standalone file browser (SFB). The dialog is the console: it prints the title and
// the filters and reads one line, a path, several joined by ';' where many are allowed, or nothing to cancel.
using System;
using System.Linq;

namespace SFB
{
    public struct ExtensionFilter
    {
        public string Name;
        public string[] Extensions;

        public ExtensionFilter(string filterName, params string[] filterExtensions)
        {
            Name = filterName;
            Extensions = filterExtensions;
        }
    }

    public static class StandaloneFileBrowser
    {
        public static void OpenFilePanelAsync(string title, string directory, ExtensionFilter[] extensions, bool multiselect, Action<string[]> cb)
        {
            string answer = Ask(title, extensions);
            cb(answer == "" ? new string[0] : multiselect ? answer.Split(';') : new[] { answer });
        }

        public static void SaveFilePanelAsync(string title, string directory, string defaultName, ExtensionFilter[] extensions, Action<string> cb)
        {
            cb(Ask(title, extensions));
        }

        static string Ask(string title, ExtensionFilter[] extensions)
        {
            Console.WriteLine("{0} [{1}]", title, string.Join("; ", extensions.Select(f => f.Name + ": " + string.Join(", ", f.Extensions))));
            return Console.In.ReadLine() ?? "";
        }
    }
}
