using System;
using System.Text;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Threading;

namespace LanlaTor.Utilities
{
	/// <summary>
	/// Some additional helper methods.
	/// </summary>
	public class Utils
	{
		/// <summary>
		/// Get home directory
		/// </summary>
		public static string HomeDirecory
		{
			// CodeBase is a URI string, so it is turned into a local path before the directory is
			// cut from it. It is taken from this library's own assembly, not from the caller's as in
			// the Assembly* properties below.
			get
			{
				return Path.GetDirectoryName(new Uri(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath);
			}
		}

		/// <summary>
		/// Combines paths and returns the path.
		/// </summary>
		/// <param name="paths">Paths to combine.</param>
		/// <returns>The combined path.</returns>
		public static string CombinePaths(params string[] paths)
		{
			// Path.Combine("", p) returns p, so the first part stays as given. No parts gives an
			// empty string, and a rooted later part replaces everything before it.
			string path = string.Empty;
			foreach (string p in paths)
			{
				path = Path.Combine(path, p);
			}
			return path;
		}

    /// <summary>
    /// Returns a string built from the allowed characters. It never starts or ends with '-' and
    /// never contains "--". Each digit appears twice in the set and each letter once, so of 76
    /// entries a digit has 2/76 odds and a dash 4/76. Length 0 gives "".
    /// </summary>
    public static string GetRandomString(int length)
    {
      string allowed = "ABCDEFGHIJKLMNOPQRSTUVWXYZ-abcdefghijklmnopqrstuvwxyz-1234567890-1234567890-";
      // The seed comes from the clock and the thread then sleeps 1 ms, so calls made back to back,
      // as in GetRandomFileName, are less likely to share a seed.
      Random random = new Random((int)DateTime.Now.Ticks);
      Thread.Sleep(1);
      int Length;
      string ret;
      do
      {
        // The inner loop counts the copy down to zero, so it is reset on every retry.
        Length = length;
        StringBuilder newRandom = new StringBuilder();
        while (Length-- != 0)
        {
          // NextDouble is in [0,1), so the index stays within 0..allowed.Length-1.
          newRandom.Append(allowed[(int)(random.NextDouble() * allowed.Length)]);
        }
        ret = newRandom.ToString();
      }
      while (ret.StartsWith("-") || ret.EndsWith("-") || ret.Contains("--"));
      return ret;
    }
    

		/// <summary>
		/// Creates an 8-bytes key to be used in encrypting.
		/// </summary>
		/// <param name="key">String key to take 8 characters of a an return string.</param>
		/// <returns>The key</returns>
		public static string CreateDesKey(string key)
		{
			// An empty key would never lengthen myKey and the loop below would never end.
			if (string.IsNullOrEmpty(key))
			{
				throw new Exception("Parameter can not be null or empty!");
			}
			string myKey = string.Empty;
			// Repeats the key up to at least 8 characters and keeps the first 8: "abc" becomes
			// "abcabcab" and "abcdefghij" becomes "abcdefgh".
			while (myKey.Length < 8)
				myKey += key;
			return myKey.Substring(0, 8);
		}

		#region Assembly Attribute Accessors

		/// <summary>
		/// Gets the AssemblyTitle attribute from the executing assembly.
		/// </summary>
		/// <returns>The assembly title in String format, if present; otherwise, the string, "'Assembly Title' could not be determined."</returns>
		public static string AssemblyTitle
		{
			get
			{
				// GetCallingAssembly makes these properties describe the assembly whose code reads
				// them, not this library.
				object[] attributes = Assembly.GetCallingAssembly().GetCustomAttributes(typeof(AssemblyTitleAttribute), false);
				if (attributes.Length > 0)
				{
					AssemblyTitleAttribute titleAttribute = (AssemblyTitleAttribute)attributes[0];
					// A missing or empty title falls back to the caller's file name without
					// extension.
					if (titleAttribute.Title != "")
					{
						return titleAttribute.Title;
					}
				}
				return System.IO.Path.GetFileNameWithoutExtension(Assembly.GetCallingAssembly().CodeBase);
			}
		}

		/// <summary>
		/// Get the AssemblyVersion attribute from the executing assembly.
		/// </summary>
		/// <returns>The assembly version in String format.</returns>
		public static string AssemblyVersion
		{
			get
			{
				return Assembly.GetCallingAssembly().GetName().Version.ToString();
			}
		}

		/// <summary>
		/// Get the AssemblyDescription attribute from the executing assembly.
		/// </summary>
		/// <returns>The assembly description in String format, if present; otherwise, String.Empty.</returns>
		public static string AssemblyDescription
		{
			get
			{
				object[] attributes = Assembly.GetCallingAssembly().GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false);
				if (attributes.Length == 0)
				{
					return "";
				}
				return ((AssemblyDescriptionAttribute)attributes[0]).Description;
			}
		}

		/// <summary>
		/// Get the AssemblyProduct attribute from the executing assembly.
		/// </summary>
		/// <returns>The assembly product name in String format, if present; otherwise, String.Empty.</returns>
		public static string AssemblyProduct
		{
			get
			{
				object[] attributes = Assembly.GetCallingAssembly().GetCustomAttributes(typeof(AssemblyProductAttribute), false);
				if (attributes.Length == 0)
				{
					return "";
				}
				return ((AssemblyProductAttribute)attributes[0]).Product;
			}
		}

		/// <summary>
		/// Get the AssemblyCopyright attribute from the executing assembly.
		/// </summary>
		/// <returns>The assembly copyright in String format, if present; otherwise, String.Empty.</returns>
		public static string AssemblyCopyright
		{
			get
			{
				object[] attributes = Assembly.GetCallingAssembly().GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
				if (attributes.Length == 0)
				{
					return "";
				}
				return ((AssemblyCopyrightAttribute)attributes[0]).Copyright;
			}
		}

		/// <summary>
		/// Get the AssemblyCompany attribute from the executing assembly.
		/// </summary>
		/// <returns>The assembly company name in String format, if present; otherwise, String.Empty.</returns>
		public static string AssemblyCompany
		{
			get
			{
				object[] attributes = Assembly.GetCallingAssembly().GetCustomAttributes(typeof(AssemblyCompanyAttribute), false);
				if (attributes.Length == 0)
				{
					return "";
				}
				return ((AssemblyCompanyAttribute)attributes[0]).Company;
			}
		}

		/// <summary>
		/// Get the GuidAttribute from the executing assembly.
		/// </summary>
		/// <returns>The Guid, if present; otherwise String.Empty.</returns>
		public static string AssemblyGuid
		{
			get
			{
				object[] attributes = Assembly.GetCallingAssembly().GetCustomAttributes(typeof(GuidAttribute), false);
				if (attributes.Length == 0)
				{
					return "";
				}
				return ((GuidAttribute)attributes[0]).Value;
			}
		}
		#endregion
	}
}
