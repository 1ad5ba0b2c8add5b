// Stands in for the file-browser plug-in (system open-file dialogs) that the client calls
// through NativeFile. The plug-in cannot be had here, so a panel is answered on the console:
// it writes its title and the extensions it asks for to standard output, then reads the chosen
// path from standard input, one a line (with multiselect, until an empty line). An empty first
// line, or the end of input, cancels: no paths.
using System;
using System.Collections.Generic;
using System.Linq;

namespace SFB
{
    public struct ExtensionFilter
    {
        public string Name;
        public string[] Extensions;

        public ExtensionFilter(string name, params string[] extensions)
        {
            Name = name;
            Extensions = extensions;
        }
    }

    public static class StandaloneFileBrowser
    {
        /// <summary>The paths the user typed; none when the panel was cancelled.</summary>
        public static string[] OpenFilePanel(string title, string directory, ExtensionFilter[] extensions, bool multiselect)
        {
            string[] kinds = extensions.SelectMany(filter => filter.Extensions).ToArray();
            Console.WriteLine(title + (kinds.Length > 0 ? " (" + string.Join(", ", kinds) + ")" : "")
                + (multiselect ? ": one path a line, an empty line to end" : ": a path, an empty line to cancel"));
            var paths = new List<string>();
            for (string line; (line = Console.ReadLine()) != null && line.Length > 0; )
            {
                paths.Add(line);
                if (!multiselect) break;
            }
            return paths.ToArray();
        }
    }
}
