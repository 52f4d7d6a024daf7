using System;
using System.IO;

namespace LanlaTor.Utilities
{
  public class CFC
  {
    /// <summary>
    /// Opens a file, returns it as a string and closes the file.
    /// </summary>
    /// <param name="path">The file path to open for read.</param>
    /// <returns>String content of the file.</returns>
    public static string ReadAllText(string path)
    {
      // StreamReader detects a byte-order mark and otherwise reads as UTF-8.
      using (System.IO.StreamReader reader = new System.IO.StreamReader(path))
      {
        return reader.ReadToEnd();
      }
    }

    /// <summary>
    /// Creates a file opens it, writes a string and then closes it.
    /// </summary>
    /// <param name="path">File path to write to.</param>
    /// <param name="content">String content to write in file.</param>
    public static void WriteAllText(string path, string content)
    {
      // Overwrites an existing file and writes UTF-8 without a byte-order mark.
      using (System.IO.StreamWriter writer = new System.IO.StreamWriter(path))
      {
        writer.Write(content);
      }
    }

    /// <summary>
    /// Gets a new random filename
    /// </summary>
    /// <returns>New filename as abcdefgh.123 where both parts are random letters, numbers and dashes</returns>
    public static string GetRandomFileName()
    {
      // Both parts follow GetRandomString's dash rules. The name is not checked against existing
      // files.
      return Utils.GetRandomString(8) + "." + Utils.GetRandomString(3);
    }
  }
}
