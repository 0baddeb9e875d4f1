/*
 * Checks that work days written to CSV read back unchanged, and that the reader keeps only the
 * rows of its configured year and honours the marks on single days.
 */
using System.Globalization;

namespace Master.Tests;

public class WorkCalendarCsvTests
{
    [Fact]
    public void WrittenCalendarReadsBackAsTheSameWorkDays()
    {
        var workDays = new[] { new DateTime(2030, 1, 9), new DateTime(2030, 1, 10), new DateTime(2030, 12, 31) };

        // The invariant culture gives English month names in the header, which the second
        // assertion relies on.
        var csv = new WorkCalendarCsvWriter(CultureInfo.InvariantCulture).Write(workDays, "Year");
        var read = new WorkCalendarCsvReader(2030).Read(csv);

        Assert.Equal(workDays, read);
        Assert.StartsWith("\"Year\",\"January\"", csv);
    }

    [Fact]
    public void ReaderDropsEarlierYearsAndKeepsShortenedAndTransferredDays()
    {
        // The 2030 row lists January days 3 to 31, with the 5th marked by an asterisk and the 6th
        // by a plus, while the 2029 row lists every day of the month.
        var csv = "Year,Jan\r\n" +
                  "2029,\"" + string.Join(",", Enumerable.Range(1, 31)) + "\"\r\n" +
                  "2030,\"" + string.Join(",", Enumerable.Range(3, 29).Select(d => d == 5 ? "5*" : d == 6 ? "6+" : d.ToString())) + "\"";

        var read = new WorkCalendarCsvReader(2030).Read(csv);

        // 2029 is before the configured year; in 2030 the days 1, 2 and the shortened 5th are work days, the 6th is not.
        Assert.Equal(new[] { 1, 2, 5 }, read.Select(d => d.Day));
        Assert.All(read, d => Assert.Equal(2030, d.Year));
    }
}
