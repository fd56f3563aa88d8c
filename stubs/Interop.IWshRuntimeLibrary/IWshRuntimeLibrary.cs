// Stand-in for the Windows Script Host COM interop assembly (IWshRuntimeLibrary), which no
// registry serves and which needs COM. It holds only the members PEMSCommon uses: a shortcut is
// kept as a plain text file of its four values, one a line, in place of a Windows .lnk file.

namespace IWshRuntimeLibrary
{
    public interface IDriveCollection { }

    public interface Drives { }

    public interface IFile { }

    public interface File { }

    public interface TextStream { }

    public enum IOMode
    {
        ForReading = 1,
    }

    public enum Tristate
    {
        TristateFalse = 0,
    }

    public interface IWshShortcut
    {
        string TargetPath { get; set; }
        string Arguments { get; set; }
        string Description { get; set; }
        string IconLocation { get; set; }
        void Save();
    }

    public class WshShell
    {
        /// <summary>
        /// Gives a shortcut for that path, with the values read back from the file when it exists.
        /// </summary>
        public IWshShortcut CreateShortcut(string PathLink)
        {
            return new WshShortcut(PathLink);
        }
    }

    internal class WshShortcut : IWshShortcut
    {
        private readonly string _path;

        public string TargetPath { get; set; }
        public string Arguments { get; set; }
        public string Description { get; set; }
        public string IconLocation { get; set; }

        public WshShortcut(string path)
        {
            _path = path;
            string[] values = System.IO.File.Exists(path) ? System.IO.File.ReadAllLines(path) : new string[0];
            TargetPath = values.Length > 0 ? values[0] : "";
            Arguments = values.Length > 1 ? values[1] : "";
            Description = values.Length > 2 ? values[2] : "";
            IconLocation = values.Length > 3 ? values[3] : "";
        }

        public void Save()
        {
            System.IO.File.WriteAllLines(_path, new[] { TargetPath ?? "", Arguments ?? "", Description ?? "", IconLocation ?? "" });
        }
    }
}
