using SFB;

namespace OfficePlanner
{
    /// <summary>The system file choosers, through the file-browser plug-in: "" / no paths when cancelled.</summary>
    internal static class NativeFile
    {
        /// <summary>One file; extension without the dot, null or "" for any file.</summary>
        public static string Pick(string title, string extension)
        {
            string[] paths = StandaloneFileBrowser.OpenFilePanel(title ?? "", "", Filters(extension), false);
            return paths != null && paths.Length > 0 ? paths[0] : "";
        }

        public static string[] PickMany(string title, string extension)
        {
            return StandaloneFileBrowser.OpenFilePanel(title ?? "", "", Filters(extension), true) ?? new string[0];
        }

        /// <summary>A DICOM slice (or any file in the series folder; the caller takes its folder).</summary>
        public static string PickCt()
        {
            string[] paths = StandaloneFileBrowser.OpenFilePanel("DICOM", "", new[] { new ExtensionFilter("DICOM", "dcm", "dicom"), new ExtensionFilter("*", "*") }, false);
            return paths != null && paths.Length > 0 ? paths[0] : "";
        }

        static ExtensionFilter[] Filters(string extension)
        {
            return string.IsNullOrEmpty(extension) ? new ExtensionFilter[0] : new[] { new ExtensionFilter(extension, extension) };
        }
    }
}
