/*
 * Keeps downloaded web pages as files in a folder named after the constructor argument under the
 * system temp path, tracking each one with a CacheItem in an in-memory list keyed by URL. Get
 * returns a stored copy whose ValidUntil is still in the future, or else downloads into a new
 * randomly named file. Forced always downloads. Every insertion goes through Add, which first
 * removes any entry for the same URL and its file, so the list holds at most one item per URL.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Net;
using System.Windows.Forms;
using System.Xml.Serialization;


namespace LanlaTor.Utilities
{
	public class CacheHandler
	{
		private string tempPath;
		private List<CacheItem> cacheList = new List<CacheItem>();

    public CacheHandler(string name)
		{
			tempPath = Utils.CombinePaths(Path.GetTempPath(), name);
			if (!Directory.Exists(tempPath))
			{
				Directory.CreateDirectory(tempPath);
			}
		}

    public string Get(string url)
    {
      // DateTime.MaxValue means the copy never expires until it is removed or replaced.
      return Get(url, DateTime.MaxValue);
    }

    public string Get(string url, DateTime validUntil)
    {
      // Check exist and valids
      CacheItem cacheItem = ExistsValid(url);

      // if no valid, redownload
      if (cacheItem == null)
      {
        // An expired entry for this URL is still in the list; Add replaces it and deletes its old
        // file.
        cacheItem = new CacheItem();
        cacheItem.Url = url;
        cacheItem.CachePath = Utils.CombinePaths(tempPath, CFC.GetRandomFileName());
        Download(url, cacheItem.CachePath);
        cacheItem.Downloaded = DateTime.Now;
        Add(cacheItem);
        
      }
      // update valid date, so we can change the ttl without redownloading
      cacheItem.ValidUntil = validUntil;
      // The text is read from disk on every call, not kept in memory.
      return CFC.ReadAllText(cacheItem.CachePath);
    }

    public string Forced(string url)
    {
      return Forced(url, DateTime.MaxValue);
    }

    public string Forced(string url, DateTime validUntil)
    {
      // Any existing entry is ignored, even one that is still valid.
      CacheItem cacheItem = new CacheItem();
      cacheItem.Url = url;
      cacheItem.CachePath = Utils.CombinePaths(tempPath,CFC.GetRandomFileName());
      Download(url, cacheItem.CachePath);
      cacheItem.Downloaded = DateTime.Now;
      cacheItem.ValidUntil = validUntil;
      Add(cacheItem);
      return CFC.ReadAllText(cacheItem.CachePath);
    }

    private void Download(string url, string filePath)
		{
			HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(url);
			request.Credentials = System.Net.CredentialCache.DefaultCredentials;
			HttpWebResponse response = (HttpWebResponse)request.GetResponse();

      Encoding enc = Encoding.UTF8;
      // A charset containing "8859" is passed to GetEncoding as named; a charset matching no
      // branch, such as "windows-1252", keeps the UTF-8 default.
      if (response.CharacterSet.Contains("8859"))
      {
        enc = Encoding.GetEncoding(response.CharacterSet);
      }
      else if (response.CharacterSet.ToLower() == "utf-8")
      {
        enc = Encoding.UTF8;
      }
      else if (response.CharacterSet.ToLower() == "utf-7")
      {
        enc = Encoding.UTF7;
      }
      else if (response.CharacterSet.ToLower().Contains("unicode"))
      {
        enc = Encoding.Unicode;
      }
      else if (response.CharacterSet.ToLower().Contains("ascii"))
      {
        enc = Encoding.ASCII;
      }

      using (StreamReader sr = new StreamReader(response.GetResponseStream(), enc))
      {
        // The file is written with StreamWriter's default UTF-8, whatever the source encoding, so
        // CFC.ReadAllText can read it back without knowing the charset.
        using (StreamWriter sw = new StreamWriter(filePath))
        {
          Char[] chars = new Char[1024];
          int count = 0;

          do
          {
            // At end of stream Read returns 0; writing zero characters does nothing and the loop
            // then stops.
            count = sr.Read(chars, 0, chars.Length);
            sw.Write(chars, 0, count);
          } while (count > 0);
        }
      }
		}

		public void Clean()
		{
			try
			{
				cacheList.Clear();
				// The list is cleared first, so if the delete fails the exception is ignored and
				// files stay on disk that the list no longer tracks.
				Directory.Delete(tempPath, true);
				Directory.CreateDirectory(tempPath);
			}
			catch
			{
			}
		}

		public CacheItem Exists(string url)
		{
			foreach (CacheItem item in cacheList)
			{
				if (item.Url == url)
				{
					return item;
				}
			}
			return null;
		}

		public CacheItem ExistsValid(string url)
		{
			foreach (CacheItem item in cacheList)
			{
				// Expired items are not removed here; they stay until their URL is fetched again
				// or removed.
				if (item.Url == url && DateTime.Now < item.ValidUntil)
				{
					return item;
				}
			}
			return null;
		}

		public bool Remove(string url)
		{
			CacheItem item = Exists(url);
			if (item != null)
			{
				if (File.Exists(item.CachePath))
				{
					try
					{
						// If the file cannot be deleted, it stays on disk but the item is still
						// dropped from the list.
						File.Delete(item.CachePath);
					}
					catch
					{
					}
				}
				return cacheList.Remove(item);
			}
			return false;
		}

		public void Add(CacheItem item)
		{
      Remove(item.Url);
      cacheList.Add(item);
		}
	}

	/// <summary>
	/// Record of one cached URL; CacheHandler never sets Data.
	/// </summary>
	public class CacheItem
	{
    public string Url { set; get; }
    public DateTime Downloaded { set; get; }
    public DateTime ValidUntil { set; get; }
		public string CachePath { set; get; }
    public object Data { set; get; }

		public CacheItem()
		{
		}

    public CacheItem(string url)
    {
      Url = url;
    }

    public CacheItem(string url, DateTime validUntil)
    {
      Url = url;
      ValidUntil = validUntil;
    }

    public CacheItem(string url, DateTime validUntil, object data)
    {
      Url = url;
      ValidUntil = validUntil;
      Data = data;
    }

  }
}
