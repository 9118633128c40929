/*
 * Checks IniFile against a file in a fresh temporary folder: a value wrapped in quotes reads back
 * exactly as written, and ReadInt32 falls back to its default.
 */
using System.IO;
using Xunit;

namespace iTaxMinimumSumsUpdate.Tests;

public class IniFileTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own folder and file.
    /// </summary>
    private readonly IniFile ini = new(Path.Combine(Directory.CreateTempSubdirectory().FullName, "test.ini"));

    [Fact]
    public void Value_with_a_leading_and_a_trailing_quote_comes_back_as_written()
    {
        ini.WriteValue("Texts", "Quoted", "\"a \"b\" c\"");

        Assert.Equal("\"a \"b\" c\"", ini.ReadValue("Texts", "Quoted"));
    }

    [Fact]
    public void ReadInt32_gives_the_default_for_a_missing_or_non_numeric_value()
    {
        ini.WriteValue("Sums", "Text", "many");

        Assert.Equal(7, ini.ReadInt32("Sums", "Missing", 7));
        Assert.Equal(7, ini.ReadInt32("Sums", "Text", 7));
    }
}
