/*
 * Parses a CSV whose first row is a header and whose later rows hold a year followed by twelve
 * month cells. Each month cell is a quoted, comma-separated list of day numbers. For every year at
 * or after a cutoff, it returns each calendar day that is not listed in its month's cell.
 */
using System.IO;
using System.Linq;
using Microsoft.VisualBasic.FileIO;

namespace Master;

public class WorkCalendarCsvReader
{
    /// <summary>
    /// Rows whose year is below this value are skipped entirely; it defaults to the current UTC
    /// year.
    /// </summary>
    private readonly int _currentYear;

    public WorkCalendarCsvReader(int? year = null)
    {
        _currentYear = year ?? DateTime.UtcNow.Year;
    }


    public List<DateTime> Read(string csvData)
    {
        var workCalendarDates = new List<DateTime>();

        // Используем StringReader для работы со строками как с потоком
        using var stringReader = new StringReader(csvData);
        var parser = new TextFieldParser(stringReader)
        {
            HasFieldsEnclosedInQuotes = true
        };
        parser.SetDelimiters(",");

        // Пропускаем заголовок
        parser.ReadFields();

        while (!parser.EndOfData)
        {
            var fields = parser.ReadFields();
            // int.Parse throws FormatException if the first column is not a number.
            var currentYear = int.Parse(fields[0]);
            if (currentYear >= _currentYear)
            {
                // Columns 1 to 12 are taken as January to December in order, and a "+" suffix is
                // stripped, so "5+" counts as day 5.
                var allMonthDaysString = fields.Skip(1).Take(12).Select(s => s.Replace("+", "")).ToArray();
                var monthIndex = 1;
                foreach (var monthDaysString in allMonthDaysString)
                {
                    // Entries containing "*" are dropped from the list, so those days are included
                    // in the result.
                    var workDays = monthDaysString.Split(",", StringSplitOptions.RemoveEmptyEntries)
                        .Where(w => !w.Contains("*")).Select(s => int.Parse(s)).ToArray();

                    var daysInMonth = DateTime.DaysInMonth(currentYear, monthIndex);
                    for (var i = 1; i <= daysInMonth; i++)
                    {
                        // For example, a January cell of "1,2,3" yields January 4 to 31 of that
                        // year.
                        if (!workDays.Contains(i))
                        {
                            workCalendarDates.Add(new DateTime(currentYear, monthIndex, i));
                        }
                    }

                    monthIndex++;
                }
            }
        }

        parser.Close();

        return workCalendarDates;
    }
}
