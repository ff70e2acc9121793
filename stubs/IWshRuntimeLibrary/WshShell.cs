/*
 * Stand-in for the Windows Script Host shell (a COM class of Windows), which this machine lacks.
 * CreateShortcut gives an IWshShortcut whose Save writes the shortcut as a small executable shell
 * script that starts the target with Mono, so that opening it through Process.Start works here.
 * Its second line is a comment, so the byte the installer sets at offset 0x15 falls inside it.
 */
using System.Diagnostics;
using System.IO;

namespace IWshRuntimeLibrary
{
    public class WshShell
    {
        public object CreateShortcut(string pathLink)
        {
            return new WshShortcut { FullName = pathLink };
        }
    }

    public class WshShortcut : IWshShortcut
    {
        public string FullName { get; set; }
        public string Description { get; set; }
        public string IconLocation { get; set; }
        public string TargetPath { get; set; }

        public void Save()
        {
            string target = (TargetPath ?? "").Replace('\\', '/');
            Directory.CreateDirectory(Path.GetDirectoryName(FullName));
            File.WriteAllText(FullName, "#!/bin/sh\n# shortcut flags: -------------------\n# " + Description + "\n" +
                                        "[ -f '" + target + "' ] && exec mono '" + target + "' \"$@\"\nexit 0\n");
            Process.Start("chmod", "+x \"" + FullName + "\"")?.WaitForExit();
        }
    }
}
