/*
 * Tests LatestVersion and CacheHandler against an HttpListener that the test class runs on a
 * loopback port. The constructor picks a free port and starts Serve on a background thread. Serve
 * answers /text with a number that rises on every request, so a test can tell a cached answer from
 * a new download. Other paths return whatever a test has put in files. Dispose closes the
 * listener, which ends the serving loop.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using LanlaTor.Utilities;
using LanlaTor.VersionInfo;
using Xunit;

/// <summary>
/// LatestVersion and CacheHandler against the test's own HttpListener on 127.0.0.1: /text answers
/// "C++ a+b" and the number of the request, with no charset or the one in ?charset=; other paths
/// serve the text set in files.
/// </summary>
public class LanlaTorHttpTests : IDisposable
{
    private readonly HttpListener listener = new HttpListener();
    private readonly string url;
    /// <summary>
    /// Counts /text requests across tests; each request bumps it exactly once.
    /// </summary>
    private int requests;
    private readonly System.Collections.Generic.Dictionary<string, string> files = new System.Collections.Generic.Dictionary<string, string>();

    public LanlaTorHttpTests()
    {
        // Binding to port 0 lets the system choose a free port; the listener is stopped so
        // HttpListener can take that port.
        TcpListener free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        url = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/";
        free.Stop();
        listener.Prefixes.Add(url);
        listener.Start();
        new Thread(Serve) { IsBackground = true }.Start();
    }

    private void Serve()
    {
        try
        {
            while (true)
            {
                // After Dispose closes the listener, GetContext throws, the catch below ends the
                // loop, and the thread stops.
                HttpListenerContext context = listener.GetContext();
                string path = context.Request.Url.AbsolutePath.TrimStart('/');
                // The first /text request returns "C++ a+b 1", the next one "C++ a+b 2", and so
                // on; any other path is looked up in files.
                string text = path == "text" ? "C++ a+b " + Interlocked.Increment(ref requests) : files[path];
                byte[] body = Encoding.UTF8.GetBytes(text);
                // Without a charset query parameter no Content-Type is set, so the client gets a
                // body with no declared charset.
                if (context.Request.QueryString["charset"] != null)
                {
                    context.Response.ContentType = "text/plain; charset=" + context.Request.QueryString["charset"];
                }
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }
        catch (Exception)
        {
        }
    }

    public void Dispose()
    {
        listener.Close();
    }

    [Fact]
    public void LatestVersionIsReadBackFromAFileAndOverHttp()
    {
        LatestVersion written = new LatestVersion();
        written.Name = "WM_Passwords";
        written.Version = "1.2.3";
        written.Message = "Some info";
        string path = Path.GetTempFileName();
        written.Serialize(path);
        files["LatestVersion.xml"] = File.ReadAllText(path);
        files["bad.xml"] = "<LatestVersion><Version>1.2.3</Vers";

        // The same XML is read once from a local path and once over HTTP, so Deserialize must take
        // either form of location.
        foreach (string location in new[] { path, url + "LatestVersion.xml" })
        {
            LatestVersion read = LatestVersion.Deserialize(location);
            Assert.Equal("WM_Passwords", read.Name);
            Assert.Equal("1.2.3", read.Version);
            Assert.Equal("Some info", read.Message);
            // Filename was never set, and it is expected to come back as an empty string rather
            // than null.
            Assert.Equal(string.Empty, read.Filename);
        }
        File.Delete(path);
        // After the file is deleted, and for XML cut off mid-tag, Deserialize is expected to
        // return null rather than throw.
        Assert.Null(LatestVersion.Deserialize(path));
        Assert.Null(LatestVersion.Deserialize(url + "bad.xml"));
    }

    [Fact]
    public void CacheHandlerGetKeepsTheTextUntilItExpiresOrIsRemoved()
    {
        // A fresh GUID gives each test its own cache, so counts from other tests or earlier runs
        // cannot leak in.
        CacheHandler cache = new CacheHandler("wmp-tests-" + Guid.NewGuid().ToString("N"));
        string text = url + "text";
        Assert.Equal("C++ a+b 1", cache.Get(text));
        // Passing an expiry that has already passed still returns the stored "1", but the entry
        // then counts as expired: ExistsValid is null while Exists still finds it.
        Assert.Equal("C++ a+b 1", cache.Get(text, DateTime.Now.AddSeconds(-1)));
        Assert.Null(cache.ExistsValid(text));
        Assert.NotNull(cache.Exists(text));

        // Because that entry had expired, Get downloads again and the counter moves to 2.
        Assert.Equal("C++ a+b 2", cache.Get(text));
        Assert.True(cache.Remove(text));
        Assert.False(cache.Remove(text));
        Assert.Equal("C++ a+b 3", cache.Get(text));

        cache.Clean();
        Assert.Null(cache.Exists(text));
        // The query string makes a different URL, so this is a download (4) and it also covers a
        // declared charset.
        Assert.Equal("C++ a+b 4", cache.Get(text + "?charset=windows-1252"));
    }

    [Fact]
    public void CacheHandlerForcedDownloadsAgainAndGetThenKeepsThatText()
    {
        CacheHandler cache = new CacheHandler("wmp-tests-" + Guid.NewGuid().ToString("N"));
        string text = url + "text";
        Assert.Equal("C++ a+b 1", cache.Get(text));
        // Forced downloads even though a valid entry exists, and the new text (2) replaces the
        // cached one, as the next Get shows.
        Assert.Equal("C++ a+b 2", cache.Forced(text));
        Assert.Equal("C++ a+b 2", cache.Get(text));
        // A Forced call with a past expiry still downloads (3), and the entry it stores is already
        // stale, so the next Get fetches 4.
        Assert.Equal("C++ a+b 3", cache.Forced(text, DateTime.Now.AddSeconds(-1)));
        Assert.Equal("C++ a+b 4", cache.Get(text));
    }
}
