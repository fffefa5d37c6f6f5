/*
 * Turns configuration lines into Parameter objects. Each line is split on ';' into "key: value"
 * attributes. A "File" attribute creates the Parameter, and later known keys on the same line fill
 * in its Version, FileComparison, CommandArguments or SourceFileName. A line without a File
 * attribute adds nothing, and a recognised key with a missing value throws UpdaterException.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Jalmenex.Updater
{
    internal sealed class AnalyserConfigLines
    {
        private AnalyserConfigLines() { }

        /// <summary>
        /// Order inside a line matters: File must come before the other known keys, or p is still
        /// null and that key throws. If a line has two File entries, only the last Parameter is
        /// added. Example: "File: a.dll abc PostExecutable; CommandArguments: -x" gives Name a.dll,
        /// Hash abc, Flags PostExecutable and CommandArguments "-x".
        /// </summary>
        internal static void Analysis(IEnumerable<string> lines, IList<Parameter> parameters)
        {
            foreach (string line in lines)
            {
                Parameter p = null;
                var attributes = line.Split(';');
                foreach (string attr in attributes)
                {
                    // A count of 2 keeps any later colons inside the value, so "SourceFileName:
                    // C:\x" keeps "C:\x" whole. Keys are matched case-insensitively through
                    // ToLower.
                    var sub = attr.Trim().Split(new[] { ':' }, 2);
                    switch (sub[0].ToLower())//File, Version, FileComparison, CommandArguments, SourceFileName
                    {
                        case "file":
                            if (sub.Length < 2 || string.IsNullOrEmpty(sub[1]))
                                throw new UpdaterException(Properties.Resources.String7);
                            // The rest of the File value goes to Parameter's constructor, which
                            // splits it on spaces into name, hash and flags.
                            p = new Parameter(sub[1].Trim());
                            break;
                        case "version":
                            if (p == null || sub.Length < 2 || string.IsNullOrEmpty(sub[1]))
                                throw new UpdaterException(Properties.Resources.String8);
                            // Leading blanks are accepted. Text that is not a plain integer makes
                            // int.Parse throw FormatException, which is not wrapped here.
                            p.Version = int.Parse(sub[1], NumberStyles.AllowLeadingWhite);
                            break;
                        case "filecomparison":
                            if (p == null || sub.Length < 2)
                                throw new UpdaterException(Properties.Resources.String9);
                            p.FileComparison = sub[1].Trim();
                            break;
                        case "commandarguments":
                            if (p == null || sub.Length < 2)
                                throw new UpdaterException(Properties.Resources.String8);
                            // CommandArguments is accepted only when this line's File entry
                            // carried the PostExecutable flag.
                            if ((p.Flags & Flags.PostExecutable) == 0)
                                throw new UpdaterException(Properties.Resources.String10);
                            p.CommandArguments = sub[1].Trim();
                            break;
                        case "sourcefilename":
                            if (p == null || sub.Length < 2)
                                throw new UpdaterException(Properties.Resources.String9);
                            p.SourceFileName = sub[1].Trim();
                            break;
                        default:
                            // Unknown keys are skipped, and so is the empty key left by a trailing
                            // ';'.
                            continue;
                    }
                }
                if (p != null)
                    parameters.Add(p);
            }
        }
    }
}
