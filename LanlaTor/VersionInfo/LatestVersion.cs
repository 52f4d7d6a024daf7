using System;
using System.Xml.Serialization;
using System.Xml;
using System.IO;
using System.Net;
using System.Windows.Forms;
using System.Threading;
using LanlaTor.Utilities;
using System.Diagnostics;


/// Class to check on internet for a new version of your software.
/// 
/// Use the XML file below as a template.
/// <?xml version="1.0"?>
/// <LatestVersion>
///   <Name>VersionInfo</Name>
///   <Version>1.2.3</Version>
///   <Filename>myfile.msi</Filename>
///   <Message>Version 1.2.3 - Some info.\nMore information</Message>
/// </LatestVersion>

namespace LanlaTor.VersionInfo
{
	/// <summary>
	/// Holds the online version file. Serialize and Deserialize build the same XmlSerializer, so
	/// written files read back.
	/// </summary>
	[Serializable]
	public class LatestVersion
	{
    /// <summary>
    /// CheckUpdate appends this name straight to its path, so that path must end with a separator
    /// such as '/'.
    /// </summary>
    static public string xmlFilename = "LatestVersion.xml";

		#region Variables
		/// <summary>
		/// Fields start empty, so an element missing from the file still reads as string.Empty,
		/// which CheckUpdate takes as "no message".
		/// </summary>
		private string name = string.Empty;
		private string version = string.Empty;
		private string fileName = string.Empty;
		private string message = string.Empty;
		#endregion

		#region Properties
		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		public string Version
		{
			get { return version; }
			set { version = value; }
		}

		public string Filename
		{
			get { return fileName; }
			set { fileName = value; }
		}

		public string Message
		{
			get { return message; }
			set { message = value; }
		} 
		#endregion

		#region Serializer/Deserializer
		public void Serialize(string filePath)
		{
			// File.Create overwrites an existing file.
			using (FileStream FS = File.Create(filePath))
			{
				XmlSerializer XS = new XmlSerializer(typeof(LatestVersion), "LatestVersion");
				XS.Serialize(FS, this);
			}
		}

		public static LatestVersion Deserialize(string filePath)
		{
			bool remove = false;
			try
			{
				// Any path starting with "http" is fetched into a temp file, which is deleted after
				// reading. A failed download returns "", which File.Exists rejects, giving null.
				if (filePath.StartsWith("http"))
				{
					filePath = Download(filePath);
					remove = true;
				}

				if (!File.Exists(filePath))
				{
					return null;
				}
				LatestVersion latest = null;
				using (FileStream FS = File.Open(filePath, FileMode.Open))
				{
					XmlReaderSettings settings = new XmlReaderSettings();
					// With DTDs ignored and no resolver, the file cannot pull in external entities
					// or other files.
					settings.DtdProcessing = DtdProcessing.Ignore;
					settings.XmlResolver = null;
					using (XmlReader reader = XmlReader.Create(FS, settings))
					{
						XmlSerializer XS = new XmlSerializer(typeof(LatestVersion), "LatestVersion");
						latest = (LatestVersion)XS.Deserialize(reader);
					}
				}
				if (remove)
				{
					File.Delete(filePath);
				}
				return latest;
			}
			catch
			{
				// Any failure, whether network, file or malformed XML, returns null, which callers
				// treat as "no version info". A downloaded file that did not read is deleted too.
				if (remove)
				{
					File.Delete(filePath);
				}
				return null;
			}
		}


		private static string Download(string Url)
		{
			try
			{
				HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(Url);
				// Sends the current Windows user's credentials to the server or proxy.
				request.Credentials = System.Net.CredentialCache.DefaultCredentials;
				HttpWebResponse response = (HttpWebResponse)request.GetResponse();

        string localFileName = Path.Combine(Path.GetTempPath(), CFC.GetRandomFileName());
        using (StreamReader sr = new StreamReader(response.GetResponseStream()))
        {
          using (StreamWriter sw = new StreamWriter(localFileName))
          {
            Char[] chars = new Char[1024];
            int count = 0;

            do
            {
              // Copies in 1024-char chunks. The last Read returns 0, the zero-length Write does
              // nothing, and the loop ends.
              count = sr.Read(chars, 0, chars.Length);
              sw.Write(chars, 0, count);
            } while (count > 0);
          }
        }
        return localFileName;
			}
			catch
			{
			}
			return string.Empty;
		}
		#endregion

		#region Check for update
    /// <summary>
    /// Checks the latest version on the location given in the path and also showa a downloadaddress if
    /// that is present.
    /// </summary>
    /// <param name="path">paht to download version info xml</param>
    /// <param name="currentVersion">Your current verion of the application</param>
    /// <param name="downloadLocation">Address of a location where a newer version can be found</param>
    /// <param name="alwaysShowAnswer">true, will show a messagebox when you have the latest version</param>
    public static void CheckUpdate(string path, string currentVersion, string downloadLocation, bool alwaysShowAnswer)
    {
      try
      {
        // The result is path + "LatestVersion.xml".
        LatestVersion latestVersion = LatestVersion.Deserialize(path + LatestVersion.xmlFilename);

        if (latestVersion == null)
        {
          return;
        }
        string latest = latestVersion.version;

        // Both versions are cut to the shorter part count: "1.2.3" against "1.2" compares as "1.2"
        // against "1.2", equal, so no update is offered. currentVersion is cut too, so the message
        // below shows the shortened form.
        FixVersionLengths(ref latest, ref currentVersion);

        if (latestVersion != null)
        {
          if (CompareVersions(latest, currentVersion) > 0)
          {
            Thread.Sleep(500); // little pause...
            string addText;

            if (latestVersion.Message != string.Empty)
            {
              // This shows the full Version from the file, while the "no update" message shows the
              // shortened one.
              addText = string.Format("New version available: {0}\n\nInfo:\n{1}\n\nOpen download web page?", latestVersion.Version, latestVersion.Message);
            }
            else
            {
              addText = string.Format("New version available: {0}\n\nOpen download web page?", latestVersion.Version);
            }
            if (DialogResult.Yes == MessageBox.Show(addText, "New version available", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1))
            {
              // Process.Start opens the location with the shell's default handler, a browser for a
              // web address.
              Process.Start(downloadLocation, "");
            }
          }
          else if (alwaysShowAnswer)
          {
            string msg = string.Format("No newer version available!\n\nAvailable version: {0}\nYour version: {1}", latest, currentVersion);
            MessageBox.Show(msg, "No update available", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
          }
        }
      }
      catch (Exception ex)
      {
        // Errors reach the user as a message box and are not rethrown.
        MessageBox.Show("Exception: " + ex.Message);
      }
    }

    /// <summary>
    /// Cuts both versions to the same number of parts, this is used so we can compare "1.10" and "1.2.3.5"
    /// </summary>
    /// <param name="version1"></param>
    /// <param name="version2"></param>
    private static void FixVersionLengths(ref string version1, ref string version2)
    {
      string[] v1Splits = version1.Split('.');
      string[] v2Splits = version2.Split('.');
      int subCount = v1Splits.Length;
      if (v2Splits.Length < v1Splits.Length)
      {
        subCount = v2Splits.Length;
      }

      // Change string to a equal number of splits in order to compare
      string newVersion1 = string.Empty;
      string newVersion2 = string.Empty;
      for (int i = 0; i < subCount; i++)
      {
        newVersion1 = newVersion1 + v1Splits[i] + ".";
        newVersion2 = newVersion2 + v2Splits[i] + ".";
      }

      version1 = newVersion1.Trim(new char[] { '.' });
      version2 = newVersion2.Trim(new char[] { '.' });
    }

		/// <summary>
    /// Compares two versions of format as "1.2.3.4" or "4" and returns 1 if version1 is higher, -1 if version2 is higher, otherwise 0
		/// </summary>
		/// <param name="version1"></param>
		/// <param name="version2"></param>
		/// <returns></returns>
		public static int CompareVersions(string version1, string version2)
		{
      // fix version length
      FixVersionLengths(ref version1, ref version2);
      string[] v1Splits = version1.Split('.');
      string[] v2Splits = version2.Split('.');

			int ret = 0; // equals

			try
			{
				// After FixVersionLengths both arrays are the same length, so v2Splits[i] exists.
				// Parts compare as numbers, so "1.10" > "1.9".
				for (int i = 0; i < v1Splits.Length; i++)
				{
					if (int.Parse(v1Splits[i]) < int.Parse(v2Splits[i]))
					{
						ret = -1; // version2 is higher (0.0.0.2 vs. 1.0.0.0) 
            break;
					}
					if (int.Parse(v1Splits[i]) > int.Parse(v2Splits[i]))
					{
						ret = 1; // version1 is higher (0.0.1.0 vs. 0.0.0.1) 
            break;
					}
				}
			}
			catch
			{
        // a subversion is not a valid integer
				ret = 0;
			}

			return ret;
		}

		/// <summary>
		/// Compares two version down to specified section (depth = 1 => "1.9.1" VS. "2.0.2" means that 1.9 is less than 2 so 2.0.2 is a later version)
		/// </summary>
		/// <param name="version1"></param>
		/// <param name="version2"></param>
		/// <param name="depth"></param>
		/// <returns></returns>
		public static int CompareVersions(string version1, string version2, int depth)
		{
			// Example with depth 1: "1.9.1" against "2.0.2" becomes "1" against "2", giving -1.
			version1 = ChangeVersionDepth(version1, depth);
			version2 = ChangeVersionDepth(version2, depth);
			return CompareVersions(version1, version2);
		}

		// Change version depth (1.0.0.0 == 1.0) (1.0.0.0 != 1.0.0)
		public static string ChangeVersionDepth(string version, int depth)
		{
			string[] v1Splits = version.Split('.');

			// Change string to a equal number of splits in order to compare
			string newVersion = string.Empty;
			// Depth is capped at the part count. Depth 0 or less returns "", and comparing "" with
			// "" gives 0 because int.Parse("") throws.
			if (v1Splits.Length < depth)
			{
				depth = v1Splits.Length;
			}
			for (int i = 0; i < depth; i++)
			{
				newVersion = newVersion + v1Splits[i] + ".";
			}

			return newVersion.Trim(new char[] { '.' });
		}
		#endregion
	}

}
