/*
 * Checks that CronExpressions turns a step count into a six-field Quartz expression for minutes or
 * for seconds, and that both units reject 0 and 60 with ArgumentException.
 */
namespace Master.Tests;

public class CronExpressionsTests
{
    [Fact]
    public void EveryBuildsTheQuartzExpressionOfItsUnit()
    {
        Assert.Equal("0 */5 * ? * *", CronExpressions.Minutes.Every(5));
        Assert.Equal("0/10 * * * * *", CronExpressions.Seconds.Every(10));
    }

    [Theory]
    [InlineData(0)]
    [InlineData(60)]
    public void EveryRejectsUnitsOutsideOneToFiftyNine(int units)
    {
        Assert.Throws<ArgumentException>(() => CronExpressions.Minutes.Every(units));
        Assert.Throws<ArgumentException>(() => CronExpressions.Seconds.Every(units));
    }
}
