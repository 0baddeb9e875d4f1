using System.Globalization;

namespace Master;

/// <summary>
/// Writes dates in the layout that WorkCalendarCsvReader reads. The header row holds the given
/// label and the title-cased month names of the culture. It is followed by one row per year in
/// ascending order, and each month cell lists the days absent from the input. Rows are joined with
/// CRLF.
/// </summary>
public class WorkCalendarCsvWriter
{
    private readonly CultureInfo _cultureInfo;

    public WorkCalendarCsvWriter(CultureInfo cultureInfo)
    {
        _cultureInfo = cultureInfo;
    }

    public string Write(IEnumerable<DateTime> workDates, string header)
    {
        var rows = new List<List<string>>();
        var months = Enumerable.Range(1, 12).ToList();
        var dateFormat = _cultureInfo.DateTimeFormat;

        var monthColumns = new List<string> { $"\"{header}\"" };
        monthColumns.AddRange(months.Select(month =>
            $"\"{_cultureInfo.TextInfo.ToTitleCase(dateFormat.GetMonthName(month))}\""));

        rows.Add(monthColumns);

        // A year gets a row only if at least one input date falls in it.
        workDates.GroupBy(p => p.Year).OrderBy(p => p.Key).ToList().ForEach(rowYear =>
        {
            var year = new List<string> { rowYear.Key.ToString() };

            months.ForEach(currentMonth =>
            {
                var daysInCurrentMonth = rowYear.Where(p => p.Month == currentMonth).Select(p => p.Day).ToList();
                // Except removes duplicates, so if the 2025 input contains only January 1, the
                // January cell is "2,3,…,31" and every other month lists all of its days.
                var allDaysInMonth =
                    Enumerable.Range(1, DateTime.DaysInMonth(rowYear.Key, currentMonth))
                        .Except(daysInCurrentMonth).OrderBy(p => p).ToList();
                year.Add("\"" + string.Join(",", allDaysInMonth) + "\"");
            });

            rows.Add(year);
        });

        return string.Join("\r\n", rows.Select(row => string.Join(",", row)));
    }
}
