/*
 * Tests a console program by loading its assembly and calling its non-public static Main through
 * reflection, with console output captured and the working directory switched for each run. Each
 * test writes sample raw files into a fresh temporary folder, runs the program, then checks the
 * printed text and the rewritten files.
 */
using System;
using System.IO;
using System.Reflection;
using Xunit;

public class ExpandRawTagsTests {

    static string Run(string folder, params string[] args) {
        // Main is looked up by name on ExpandRawTags.Program, and its string array of arguments is
        // passed as the single element of the object array.
        MethodInfo main = Assembly.Load("ExpandRawTags").GetType("ExpandRawTags.Program").GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
        StringWriter output = new StringWriter();
        TextWriter oldOut = Console.Out;
        string oldDir = Directory.GetCurrentDirectory();
        Console.SetOut(output);
        // Relative paths such as raw/objects are resolved against this directory, so it must be
        // set before Main runs.
        Directory.SetCurrentDirectory(folder);
        try {
            main.Invoke(null, new object[] { args });
        } finally {
            // Restoring in finally means a Main that throws does not leave other tests writing to
            // the captured writer or running in the temporary folder.
            Console.SetOut(oldOut);
            Directory.SetCurrentDirectory(oldDir);
        }
        return output.ToString();
    }

    static string NewFolder() {
        // Each call makes a new, uniquely named folder, so tests never see each other's files.
        return Directory.CreateTempSubdirectory().FullName;
    }

    [Fact]
    public void HelpPrintsThreeLines() {
        string help = "Corvels ExpandRawTags for Dwarf Fortress\n"
            + "Ensure all raws tags are on seperate lines, retaining existing indentation\n"
            + "Either run in root dwarf fortress folder or specifiy a path as an argument\n";
        Assert.Equal(help, Run(NewFolder(), "--help"));
        Assert.Equal(help, Run(NewFolder(), "HELP"));
    }

    [Fact]
    public void ExpandsRawObjectsFromRootFolder() {
        string root = NewFolder();
        string objects = Path.Combine(root, "raw", "objects");
        Directory.CreateDirectory(objects);
        string file = Path.Combine(objects, "creature_x.txt");
        File.WriteAllText(file, "creature_x\n\n[CREATURE:DOG][NAME:dog:dogs:dog]\n\t[BODY:QUADRUPED][CASTE:FEMALE]\n");

        Assert.Equal("Processing files in: raw/objects\nModified: creature_x\n", Run(root));
        // Adjacent tags are split with "\r\n", and the tab before BODY is repeated before CASTE.
        // Existing "\n" breaks and blank lines stay, but the final newline is dropped.
        Assert.Equal("creature_x\n\n[CREATURE:DOG]\r\n[NAME:dog:dogs:dog]\n\t[BODY:QUADRUPED]\r\n\t[CASTE:FEMALE]", File.ReadAllText(file));
    }

    [Fact]
    public void ExpandsOnlyNamedFilesThatChangeInGivenFolder() {
        string folder = NewFolder();
        File.WriteAllText(Path.Combine(folder, "item_a.txt"), "item_a\n  [A][B]");
        File.WriteAllText(Path.Combine(folder, "item_s.txt"), "item_s  \n[A][B]");
        File.WriteAllText(Path.Combine(folder, "other.txt"), "item_a\n[A][B]\n");
        File.WriteAllText(Path.Combine(folder, "plain.txt"), "plain\n[A]");
        // The old timestamp shows that a file with no adjacent tags is never rewritten.
        File.SetLastWriteTimeUtc(Path.Combine(folder, "plain.txt"), new DateTime(2000, 1, 1));

        string output = Run(NewFolder(), folder);
        Assert.Contains("Modified: item_a\n", output);
        Assert.Contains("Modified: item_s\n", output);
        // Four parts means three printed lines plus the empty string after the last "\n".
        Assert.Equal(4, output.Split('\n').Length);
        Assert.Equal("item_a\n  [A]\r\n  [B]", File.ReadAllText(Path.Combine(folder, "item_a.txt")));
        Assert.Equal("item_s\n[A]\r\n[B]", File.ReadAllText(Path.Combine(folder, "item_s.txt")));
        // The first line names item_a rather than "other", so this file is left unchanged.
        Assert.Equal("item_a\n[A][B]\n", File.ReadAllText(Path.Combine(folder, "other.txt")));
        Assert.Equal(new DateTime(2000, 1, 1), File.GetLastWriteTimeUtc(Path.Combine(folder, "plain.txt")));
    }

    [Fact]
    public void NoFolderPrintsRunFromRootMessage() {
        Assert.Contains("must be run from the root Dwarf Fortress Folder", Run(NewFolder(), "no_such_folder"));
    }
}
