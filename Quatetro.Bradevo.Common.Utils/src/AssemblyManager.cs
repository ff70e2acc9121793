/*
 * Reads and rewrites the version numbers in AssemblyInfo.cs files laid out as
 * <root>\Quatetro.Bradevo.<project>\Properties\AssemblyInfo.cs, and reads the version of the
 * running utility assembly. SetAssemblyVersionAllProjects applies SetVersionIntoAssemblyFile to a
 * fixed project list. GetVersionFormatted builds on GetVersionFromAssemblyFile to produce a
 * three-part version string.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace Quatetro.Bradevo.Common.Utils
{
    public static class AssemblyManager
    {
        public static void SetVersionIntoAssemblyFile(string rootFolder, string project, string numMajor, string numMinor, string numPatch)
        {
            string path_assemblyFileInfo = rootFolder + "\\Quatetro.Bradevo." + project + "\\Properties\\AssemblyInfo.cs";

            string assemblyFileContent = File.ReadAllText(path_assemblyFileInfo);

            // Each pattern matches only a quoted four-part numeric version, so a version with a
            // wildcard or fewer parts is left untouched. Across the three patterns, the first,
            // second and third numbers are each captured on their own.
            string pattern_assemblyVersion = "AssemblyVersion[(][\"]([0-9]+)([.][0-9]+[.][0-9]+[.][0-9]+)[\"][)]";
            string pattern_assemblyVersionNumpatch = "AssemblyVersion[(][\"]([0-9]+[.])([0-9]+)([.][0-9]+[.][0-9]+)[\"][)]";
            string pattern_assemblyVersionNumMinor1 = "AssemblyVersion[(][\"]([0-9]+[.][0-9]+[.])([0-9]+)([.][0-9]+)[\"][)]";

            string pattern_assemblyFileVersion = "AssemblyFileVersion[(][\"]([0-9]+)([.][0-9]+[.][0-9]+[.][0-9]+)[\"][)]";
            string pattern_assemblyFileVersionNumpatch = "AssemblyFileVersion[(][\"]([0-9]+[.])([0-9]+)([.][0-9]+[.][0-9]+)[\"][)]";
            string pattern_assemblyFileVersionNumMinor1 = "AssemblyFileVersion[(][\"]([0-9]+[.][0-9]+[.])([0-9]+)([.][0-9]+)[\"][)]";

            string newAssemblyFileContent = Regex.Replace(assemblyFileContent, pattern_assemblyVersion, "AssemblyVersion(\"" + numMajor + "${2}\")");
            // The braces in ${1} keep the group reference from running into the digits of the
            // number inserted right after it.
            newAssemblyFileContent = Regex.Replace(newAssemblyFileContent, pattern_assemblyVersionNumpatch, "AssemblyVersion(\"${1}" + numMinor + "${3}\")");
            newAssemblyFileContent = Regex.Replace(newAssemblyFileContent, pattern_assemblyVersionNumMinor1, "AssemblyVersion(\"${1}" + numPatch + "${3}\")");

            newAssemblyFileContent = Regex.Replace(newAssemblyFileContent, pattern_assemblyFileVersion, "AssemblyFileVersion(\"" + numMajor + "${2}\")");
            newAssemblyFileContent = Regex.Replace(newAssemblyFileContent, pattern_assemblyFileVersionNumpatch, "AssemblyFileVersion(\"${1}" + numMinor + "${3}\")");
            newAssemblyFileContent = Regex.Replace(newAssemblyFileContent, pattern_assemblyFileVersionNumMinor1, "AssemblyFileVersion(\"${1}" + numPatch + "${3}\")");

            File.Delete(path_assemblyFileInfo);
            File.WriteAllText(path_assemblyFileInfo, newAssemblyFileContent);
        }

        public static void SetAssemblyVersionAllProjects(string rootFolder, string numMajor, string numMinor, string numPatch)
        {
            // ReadAllText throws for a missing project file, which stops the loop and leaves the
            // projects before it already rewritten.
            string[] projects = { "Common", "Installer", "Packager", "Service", "Settings", "Tests", "XmlReader" };
            foreach(string project in projects)
            {
                SetVersionIntoAssemblyFile(rootFolder, project, numMajor, numMinor, numPatch);
            }
        }

        public static string GetVersionFromAssemblyLocation()
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            FileVersionInfo fileVersionInfo = FileVersionInfo.GetVersionInfo(assembly.Location);
            
            string[] versions = fileVersionInfo.FileVersion.Split('.');
            return string.Format(CultureInfo.InvariantCulture, "{0}.{1}.{2}", versions[0], versions[1], versions[2]);
        }

        public static string[] GetVersionFromAssemblyFile(string project, string rootFolder = "")
        {
            if (string.IsNullOrEmpty(rootFolder))
            {
                // Without a root, the folder three levels above the working directory is used,
                // e.g. C:\src\Repo\Quatetro.Bradevo.Tests\bin\Debug gives C:\src\Repo.
                string[] currentDirectory = Directory.GetCurrentDirectory().Split('\\');
                rootFolder = string.Join("\\", currentDirectory.Take(currentDirectory.Length - 3));
            }

            string path_assemblyFileInfo = rootFolder + "\\Quatetro.Bradevo." + project + "\\Properties\\AssemblyInfo.cs";

            string assemblyFileContent = File.ReadAllText(path_assemblyFileInfo);

            string pattern_assemblyVersion = "AssemblyVersion[(][\"]([0-9]+)([.][0-9]+[.][0-9]+[.][0-9]+)[\"][)]";
            // Only the first AssemblyVersion match counts. With no match the text is empty and the
            // split returns a single empty element, so GetVersionFormatted then fails on its
            // index.
            string assemblyVersion = Regex.Match(assemblyFileContent, pattern_assemblyVersion).ToString();
            
            string pattern_versions = "([0-9]+)([.][0-9]+[.][0-9]+[.][0-9]+)";
            string versions = Regex.Match(assemblyVersion, pattern_versions).ToString();
            return versions.Split('.');
        }

        public static string GetVersionFormatted(string project, string rootFolder = "")
        {
            string[] versions = GetVersionFromAssemblyFile(project, rootFolder);
            return string.Format(CultureInfo.InvariantCulture, "{0}.{1}.{2}", versions[0], versions[1], versions[2]);
        }

        public static string GetAgentFromAssemblyLocation()
        {
            // Unlike GetVersionFromAssemblyLocation, this reads the assembly version rather than
            // the file version and keeps all four parts.
            return Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }
    }
}
