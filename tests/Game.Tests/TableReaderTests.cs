/*
 * Tests the CSV reader and writer. The one-argument load splits on every comma, turns "@@" into a
 * comma and skips blank lines; the load with false keeps quoted fields whole; a written file read
 * back keeps commas and quotes.
 */
using System.Globalization;
using System.IO;
using CSDataLibrary;
using Xunit;

public class TableReaderTests
{
    [Fact]
    public void NormalizedTableSplitsOnCommasAndReadsDoubleAtAsComma()
    {
        CSVReader reader = CSVReader.LoadCSV("id,name,rate,job\n7,Sword@@ Shield,1.5,Healer\n\n9,Bow,x,nojob");
        // Four data lines give three rows because the blank line is skipped.
        Assert.Equal(3, reader.ROWS);
        Assert.Equal("Sword, Shield", reader[0, "name"]);
        Assert.Equal(7, reader.GetDataInt(0, "id"));
        Assert.Equal(1.5f, reader.GetDataFloat(0, "rate"));
        CultureInfo culture = CultureInfo.CurrentCulture;
        // German culture reads "1.5" differently, so this checks that floats are not read by the
        // current culture.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try { Assert.Equal(1.5f, reader.GetDataFloat(0, "rate")); }
        finally { CultureInfo.CurrentCulture = culture; }
        Assert.Equal(JOB_TYPE.Healer, reader.GetDataEnum<JOB_TYPE>(0, "job"));
        // Row 2 is "9,Bow,x,nojob": the bad number gives 0 and the unknown job gives the enum
        // default.
        Assert.Equal(0f, reader.GetDataFloat(2, "rate"));
        Assert.Equal(default(JOB_TYPE), reader.GetDataEnum<JOB_TYPE>(2, "job"));
        // With CRLF line ends, no stray carriage return is left on the last field.
        Assert.Equal("Healer", CSVReader.LoadCSV("id,job\r\n7,Healer\r\n")[0, "job"]);

        CSVWriter writer = CSVWriter.CreateCSVWriter(new[] { "key", "text", "n" });
        writer[writer.MakeOneRow(), "text"] = "Hello, \"hero\"";
        writer[0, "n"] = "1";
        string path = Path.GetTempFileName();
        writer.Save(path);
        CSVReader saved = CSVReader.LoadCSV(File.ReadAllText(path), true);
        File.Delete(path);
        Assert.Equal("Hello, \"hero\"", saved[0, "text"]);
        Assert.Equal("1", saved[0, "n"]);
    }

    [Fact]
    public void ParsedTableKeepsCommasAndQuotesInsideQuotedFields()
    {
        // The quoted "2,3" stays one field.
        CSVReader reader = CSVReader.LoadCSV("key,text,n\r\na,\"Hello, \"\"hero\"\"\",1\r\n\r\nb,plain,\"2,3\"", false);
        Assert.Equal(2, reader.ROWS);
        Assert.Equal("Hello, \"hero\"", reader[0, "text"]);
        Assert.Equal("plain", reader[1, "text"]);
        Assert.Equal("2,3", reader[1, "n"]);
    }
}
