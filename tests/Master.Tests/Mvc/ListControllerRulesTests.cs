/*
 * Tests the rules of AbstractTableController without a server or database: Screen subclasses it
 * and exposes its protected helpers as public methods. Fake<T>, built on DispatchProxy, stands in
 * for IMasterUser and ISettingsService and answers only the methods named in its table. NewScreen
 * wires both fakes and a ControllerContext into a new Screen, so each test sets up just the calls
 * the helper it tests will make.
 */
using System.Reflection;
using System.Text;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Filters;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;
using Master.Controllers;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Routing;

namespace Master.Tests.Mvc;

/// <summary>
/// The rules of AbstractTableController that every list screen rests on.
/// </summary>
public class ListControllerRulesTests
{
    // Answers interface calls from a table of method name -> result; anything else is a test error.
    public class Fake<T> : DispatchProxy
    {
        /// <summary>
        /// Keyed by method name only, so overloads share one answer; a call whose name is missing
        /// throws KeyNotFoundException and fails the test.
        /// </summary>
        public Dictionary<string, Func<object[], object>> Answers = new();
        /// <summary>
        /// Each called method name is recorded in call order.
        /// </summary>
        public List<string> Calls = new();

        public static (T, Fake<T>) Create(Dictionary<string, Func<object[], object>> answers)
        {
            // Create returns the proxy typed as T; casting it through object gives the same
            // instance as a Fake<T>, so its table can be set.
            var proxy = DispatchProxy.Create<T, Fake<T>>();
            var fake = (Fake<T>)(object)proxy;
            fake.Answers = answers;
            return (proxy, fake);
        }

        protected override object Invoke(MethodInfo method, object[] args)
        {
            Calls.Add(method.Name);
            // The answer's object must fit the interface method's return type, e.g. a Task<bool>
            // for an async method returning bool.
            return Answers[method.Name](args);
        }
    }

    private class Screen(IMasterUser user, ISettingsService settings) : AbstractTableController(user, settings)
    {
        protected override string ControllerName => "Screen";
        /// <summary>
        /// These two display names become the CSV header "Name;Size" in the export test.
        /// </summary>
        protected override List<FilterTypeDescription> FilterFields =>
            [new() { DisplayName = "Name" }, new() { DisplayName = "Size" }];

        /// <summary>
        /// The request is passed on by ref from Sort's own parameter, so a caller sees a change
        /// only through the object both share.
        /// </summary>
        public void Sort(RequestSettings request, string column) => SetDefaultSorting(ref request, column, SortType.Descending);
        public Task<int?> Limit() => GetEffectiveCsvExportLimitAsync();
        /// <summary>
        /// Each item is written as itself and its length, e.g. "bb" gives the row "bb;2".
        /// </summary>
        public void Csv(Stream stream, IEnumerable<string> items, int? max) => PrepareCsvString(stream, items, max, s => s, s => s.Length.ToString());
        public Task<bool> Disabled(long? group) => IsDisableEditViewModelAsync(group, PermissionEnum.AgentsUpdate);
        public Task<List<Microsoft.AspNetCore.Mvc.Rendering.SelectListItem>> Groups() => GetAvailableAccessGroupsAsync(PermissionEnum.AgentsUpdate, 2);
    }

    private static Screen NewScreen(Dictionary<string, Func<object[], object>> user = null, Dictionary<string, Func<object[], object>> settings = null)
    {
        var screen = new Screen(Fake<IMasterUser>.Create(user ?? new()).Item1, Fake<ISettingsService>.Create(settings ?? new()).Item1);
        // Gives the controller a context with empty route data.
        screen.ControllerContext = new ControllerContext { RouteData = new RouteData() };
        return screen;
    }

    [Fact]
    public void DefaultSortingFillsOnlyAnEmptySortColumn()
    {
        var empty = new RequestSettings();
        // The column is empty, so the default column and Descending are filled in.
        NewScreen().Sort(empty, "Name");
        Assert.Equal(("Name", SortType.Descending), (empty.SortColumnName, empty.SortType));

        var chosen = new RequestSettings { SortColumnName = "Size", SortType = SortType.Ascending };
        // A column the user has chosen is kept with its own sort direction.
        NewScreen().Sort(chosen, "Name");
        Assert.Equal(("Size", SortType.Ascending), (chosen.SortColumnName, chosen.SortType));
    }

    [Theory]
    [InlineData(null, 50)]
    [InlineData("true", 50)]
    [InlineData("yes", 50)]
    [InlineData("false", null)]
    public async Task CsvRecordLimitIsOnUnlessTheSettingSaysFalse(string value, int? expected)
    {
        var screen = NewScreen(settings: new()
        {
            ["GetSettingAsync"] = _ => Task.FromResult(value == null ? null : new Setting { SettingType = SettingType.UseCsvExportRecordsLimit, Value = value }),
            ["GetCsvExportLimitAsync"] = _ => Task.FromResult(50),
        });
        // Only the text "false" turns the limit off; no setting, "true" or "yes" keep the
        // configured 50.
        Assert.Equal(expected, await screen.Limit());
    }

    [Fact]
    public void CsvExportWritesTheHeaderAndAtMostTheLimitOfRows()
    {
        string Export(int? max)
        {
            using var stream = new MemoryStream();
            NewScreen().Csv(stream, ["a", "bb", "ccc"], max);
            // A leading byte order mark, if the writer adds one, is stripped before comparing.
            return Encoding.UTF8.GetString(stream.ToArray()).TrimStart('\uFEFF');
        }

        // A limit of 2 gives the header and the first two rows; 0 gives only the header; null
        // gives the header and all three rows, four lines in all.
        Assert.Equal("Name;Size\r\na;1\r\nbb;2\r\n".ReplaceLineEndings(), Export(2).ReplaceLineEndings());
        Assert.Equal("Name;Size\r\n".ReplaceLineEndings(), Export(0).ReplaceLineEndings());
        Assert.Equal(4, Export(null).ReplaceLineEndings().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries).Length);
    }

    [Fact]
    public async Task EditIsDisabledByTheGroupRightWhenTheRecordHasAGroupElseByTheUserRight()
    {
        var screen = NewScreen(user: new()
        {
            ["CheckAccessGroupAsync"] = a => Task.FromResult((long?)a[0] == 7),
            ["HasPermissionAsync"] = _ => Task.FromResult(false),
        });

        Assert.False(await screen.Disabled(7));
        Assert.True(await screen.Disabled(8));
        Assert.True(await screen.Disabled(null));
    }

    [Fact]
    public async Task AccessGroupChoicesAreOfferedOnlyToUsersWhoMaySetThem()
    {
        Dictionary<string, Func<object[], object>> User(bool may) => new()
        {
            ["CanSetAccessGroupsAsync"] = _ => Task.FromResult(may),
            ["ListAvailableGroupsAsync"] = _ => Task.FromResult(new Dictionary<long, string> { [1] = "One", [2] = "Two" }),
        };

        // Without the right to set access groups the list is empty; with it both groups are
        // offered, and group 2, the id the helper is given, is selected.
        Assert.Empty(await NewScreen(User(false)).Groups());
        var groups = await NewScreen(User(true)).Groups();
        Assert.Equal(["One", "Two"], groups.Select(g => g.Text));
        Assert.Equal("Two", groups.Single(g => g.Selected).Text);
    }
}
