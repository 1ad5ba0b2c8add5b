// Stands in for the file-browser plug-in (system open-file dialogs) that the client calls
// through NativeFile. The plug-in cannot be had here and there is no one to answer a dialog,
// so every panel reports that no file was chosen: the callers' cancel path runs.
namespace DynamicUnity.StandaloneFileBrowser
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
        /// <summary>The chosen paths; none, as the dialog was cancelled.</summary>
        public static string[] OpenFilePanel(string title, string directory, ExtensionFilter[] extensions, bool multiselect)
        {
            return new string[0];
        }
    }
}
