/*
 * Builds cron strings that fire every N minutes or every N seconds. Each unit class supplies a
 * format template and an upper bound, and the shared base class supplies the lower bound and the
 * formatting. One shared instance per unit is exposed through the static properties. Each instance
 * holds no state, so callers can reuse it freely.
 */
namespace Master
{
    using System;

    public static class CronExpressions
    {
        /// <summary>
        /// Created once when the type initialises and shared by every caller of the properties
        /// below.
        /// </summary>
        private static readonly CronExpressions.MinuteExpression _minutes = new CronExpressions.MinuteExpression();
        private static readonly CronExpressions.SecondExpression _seconds = new CronExpressions.SecondExpression();

        public static CronExpressions.MinuteExpression Minutes
        {
            get => CronExpressions._minutes;
        }

        public static CronExpressions.SecondExpression Seconds
        {
            get => CronExpressions._seconds;
        }
        
        public class MinuteExpression : CronExpressions.CronExpressionUnitBase
        {
            protected override string Template
            {
                get => "0 */{0} * ? * *";
            }
            protected override void Validate(int units)
            {
                base.Validate(units);
                // Together with the base check, the accepted range is 1 to 59, so 60 throws here.
                if (units > 59)
                    throw new ArgumentException(
                        "Значение должно быть меньше 60",
                        nameof(units));
            }
        }
        
        public class SecondExpression : CronExpressions.CronExpressionUnitBase
        {
            protected override string Template
            {
                // Seconds.Every(15) yields "0/15 * * * * *", which fires at seconds 0, 15, 30 and
                // 45.
                get => "0/{0} * * * * *";
            }
            protected override void Validate(int units)
            {
                base.Validate(units);
                if (units > 59)
                    throw new ArgumentException(
                        "Значение должно быть меньше 60",
                        nameof(units));
            }
        }
        
        public abstract class CronExpressionUnitBase
        {
            protected virtual string Template { get; }

            protected virtual void Validate(int units)
            {
                if (units < 1)
                    throw new ArgumentException(
                        "Значение должно быть больше 0",
                        nameof(units));
            }

            /// <summary>
            /// Validate is virtual, so the subclass override runs and chains to the base check
            /// before formatting: Every(0) fails in the base and Every(60) fails in the subclass.
            /// </summary>
            public string Every(int units)
            {
                this.Validate(units);
                return string.Format(this.Template, units);
            }
        }
    }
}
