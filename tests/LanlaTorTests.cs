/*
 * Unit tests for helpers in LanlaTor. They cover DES key padding, comparing and cutting version
 * strings, joining paths, random strings and file names, overwriting text files and reading
 * assembly information. None of them needs a network or a window.
 */
using System;
using LanlaTor.Utilities;
using LanlaTor.VersionInfo;
using Xunit;

public class LanlaTorTests
{
    [Fact]
    public void CreateDesKeyRepeatsOrCutsTheKeyToEightCharacters()
    {
        // "abc" is repeated to fill eight characters, giving "abcabcab"; a longer key keeps only
        // its first eight.
        Assert.Equal("abcabcab", Utils.CreateDesKey("abc"));
        Assert.Equal("abcdefgh", Utils.CreateDesKey("abcdefghij"));
        // Assert.Throws requires exactly System.Exception, not a subclass, for an empty key.
        Assert.Throws<Exception>(() => Utils.CreateDesKey(""));
    }

    [Fact]
    public void CompareVersionsComparesPartsAsNumbersDownToTheShorterOrGivenDepth()
    {
        // Parts compare as numbers, so 10 beats 9 even though "10" sorts first as text.
        Assert.Equal(1, LatestVersion.CompareVersions("1.10", "1.9"));
        Assert.Equal(-1, LatestVersion.CompareVersions("0.0.0.2", "1.0.0.0"));
        // Only as many parts as the shorter string has are compared, so the extra ".3" is ignored.
        Assert.Equal(0, LatestVersion.CompareVersions("1.2.3", "1.2"));
        Assert.Equal(0, LatestVersion.CompareVersions("1.x", "1.2"));
        // With depth 1 only the first parts count: 1 against 2 gives -1. With depth 2, "1.9"
        // matches "1.9" and the third parts do not matter.
        Assert.Equal(-1, LatestVersion.CompareVersions("1.9.1", "2.0.2", 1));
        Assert.Equal(0, LatestVersion.CompareVersions("1.9.1", "1.9.7", 2));
    }

    [Fact]
    public void ChangeVersionDepthKeepsAtMostDepthParts()
    {
        Assert.Equal("1.0.0", LatestVersion.ChangeVersionDepth("1.0.0.0", 3));
        Assert.Equal("1.2", LatestVersion.ChangeVersionDepth("1.2", 3));
        Assert.Equal("", LatestVersion.ChangeVersionDepth("1.2", 0));
    }

    [Fact]
    public void CombinePathsJoinsPartsAndARootedPartStartsAgain()
    {
        // Backslashes are turned into slashes so the same expected strings hold on every
        // platform's path separator.
        Assert.Equal("a/b/c.txt", Utils.CombinePaths("a", "b", "c.txt").Replace('\\', '/'));
        // A rooted part drops everything joined before it, so "a" is lost and the result starts at
        // "/x".
        Assert.Equal("/x/y", Utils.CombinePaths("a", "/x", "y").Replace('\\', '/'));
        Assert.Equal("", Utils.CombinePaths());
    }

    [Fact]
    public void RandomStringsAndFileNamesHaveNoLeadingTrailingOrDoubleDash()
    {
        for (int i = 0; i < 20; i++)
        {
            string s = Utils.GetRandomString(12);
            Assert.Equal(12, s.Length);
            // The pattern allows only letters and digits with single dashes between them, never at
            // either end and never two in a row.
            Assert.Matches("^[A-Za-z0-9](-?[A-Za-z0-9])*$", s);
        }
        Assert.Equal("", Utils.GetRandomString(0));
        // The random file name is expected in an 8.3 shape: eight characters, a dot, then three.
        Assert.Matches(@"^[A-Za-z0-9-]{8}\.[A-Za-z0-9-]{3}$", CFC.GetRandomFileName());
    }

    [Fact]
    public void WriteAllTextOverwritesAndReadAllTextReadsItBack()
    {
        string path = System.IO.Path.GetTempFileName();
        CFC.WriteAllText(path, "first");
        // Writing shorter text over a longer file must leave none of the old content, and the
        // umlaut checks that non-ASCII text comes back unchanged.
        CFC.WriteAllText(path, "zweite Zeile ü");
        Assert.Equal("zweite Zeile ü", CFC.ReadAllText(path));
        System.IO.File.Delete(path);
    }

    [Fact]
    public void AssemblyAccessorsDescribeTheCallingAssembly()
    {
        // These accessors describe the calling assembly, so the test project's own name and
        // version are expected here.
        Assert.Equal("WM_Passwords.Tests", Utils.AssemblyProduct);
        Assert.Equal(typeof(LanlaTorTests).Assembly.GetName().Version.ToString(), Utils.AssemblyVersion);
        Assert.Equal("WM_Passwords.Tests", Utils.AssemblyTitle);
        // LanlaTor.dll is expected next to the test assembly, in the directory Utils.HomeDirecory
        // reports.
        Assert.True(System.IO.File.Exists(System.IO.Path.Combine(Utils.HomeDirecory, "LanlaTor.dll")));
    }
}
