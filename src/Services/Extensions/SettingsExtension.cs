/*
 * Reads a Setting's value as an int and falls back to 0 for a null setting or a non-digit value:
 * "12" gives 12, while "-3" and "1.5" give 0.
 */
using Master.Models;
using EVVIVIO.Master.Common.Models.Entities;

namespace Master.Services.Extensions
{
    public static class SettingsExtension
    {
        public static int ToInt(this Setting setting)
        {
            if (setting == null)
            {
                return 0;
            }

            if (setting.Value.IsNumeric())
            {
                return int.Parse(setting.Value);
            }

            return 0;
        }
    }
}
