/*
 * Rewrites raw tag files in place so that each bracketed tag run such as "[A][B]" is split onto
 * separate lines. Main picks the folder, either raw/objects under the working directory or an
 * existing directory passed as the first argument. It then passes each file whose trimmed text
 * starts with its own name (without extension) to ProcessData. A file is written back only when
 * the result differs.
 */
using System;
using System.IO;
using System.Text;

namespace ExpandRawTags {
    class Program {

        static string ProcessData(string data) {
            StringBuilder sb = new StringBuilder();
            string[] lines = data.Split('\n');
            foreach (string line in lines) {
                StringBuilder indent = new StringBuilder();
                // Copies the line's leading tabs and spaces so that split-off tags keep the
                // indent. For example, "\t[A][B]" becomes "\t[A]", a CRLF, then "\t[B]".
                for(int i=0; i<line.Length && (line[i] == '\t' || line[i]==' '); i++){
                    indent.Append(line[i]);
                }
                // Splitting on '\n' alone leaves a trailing '\r' on CRLF lines, and TrimEnd strips
                // it along with any other trailing whitespace.
                sb.AppendLine(line.Replace("][", "]\r\n" + indent + "[").TrimEnd());
            }
            // Drops the final newline so the result can compare equal to the input, which Main has
            // already trimmed.
            return sb.ToString().TrimEnd();
        }

        static void Main(string[] args) {
            try {
                string dir = Path.Combine("raw","objects");

                if (args.Length>0) {
                    if (string.Compare(args[0], "help", StringComparison.OrdinalIgnoreCase)==0|| string.Compare(args[0], "-?", StringComparison.OrdinalIgnoreCase) == 0 || string.Compare(args[0], "-h", StringComparison.OrdinalIgnoreCase) == 0 || string.Compare(args[0], "--h", StringComparison.OrdinalIgnoreCase) == 0 || string.Compare(args[0],"--help", StringComparison.OrdinalIgnoreCase)== 0) {
                        Console.WriteLine("Corvels ExpandRawTags for Dwarf Fortress");
                        Console.WriteLine("Ensure all raws tags are on seperate lines, retaining existing indentation");
                        Console.WriteLine("Either run in root dwarf fortress folder or specifiy a path as an argument");
                        return;
                    }

                    // A first argument that is not an existing directory is silently ignored, and
                    // the default folder is used instead.
                    if (Directory.Exists(args[0])) {
                        dir = args[0];
                    }
                }

                if (!Directory.Exists(dir)) {
                    Console.WriteLine("Corvels ExpandRawTags for Dwarf Fortress");
                    Console.WriteLine("This application must be run from the root Dwarf Fortress Folder or a valid path speicifed as an argument");
                    return;
                }

                Console.WriteLine("Processing files in: " + dir);

                // Only files directly in the folder are visited; subfolders are not searched.
                foreach (string file in Directory.GetFiles(dir)) {
                    string text = File.ReadAllText(file);
                    string n = Path.GetFileNameWithoutExtension(file);
                    text = text.Trim();

                    if (n!=null && text.StartsWith(n, StringComparison.OrdinalIgnoreCase)) {
                        string expanded = ProcessData(text);
                        if (expanded != text) {
                            File.WriteAllText(file, expanded);
                            Console.WriteLine("Modified: "+ n);
                        }
                    }
                }
            }
            catch (Exception e) {
                // Any exception ends the whole run, so the remaining files are left unprocessed.
                Console.WriteLine("Error: " + e.Message);
            }
        }
    }
}
