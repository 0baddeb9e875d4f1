/*
 * Checks a data entry form. Its key must not belong to another entry, and its value must be filled
 * in unless the entry's type and edit state allow it to be empty.
 */
using System.Linq;
using FluentValidation;
using Master.Data;
using Master.Models.Enums;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Localization;

namespace Master.Models.InputModels
{
    public class DataInputModelValidator : AbstractValidator<DataInputModel>
    {
        private readonly RobotizationDbContextBase _db;

        public DataInputModelValidator(DbContextInstance dbInstance, IStringLocalizer<SharedResource> localizer)
        {
            _db = dbInstance.GetRobotizationDbContext();
            RuleFor(x => x.Data.Key)
                .Must((x, y) => UniqueKey(x.Data.Key, x.Data.Id))
                .WithMessage(localizer["DataKeyAlreadyExistsMessage"]);
            RuleFor(x => x.Data.Value)
                .Must((x, y) =>
                {
                    // An empty value passes only for a SecureData entry being edited or for a Text
                    // entry. Example: SecureData on create with an empty value fails, while Text
                    // with an empty value passes. Any other type passes only when the value is
                    // non-empty.
                    if (!string.IsNullOrEmpty(x.Data.Value))
                    {
                        return true;
                    }
                    if (x.Data.Type == DataType.SecureData && x.IsEdit)
                    {
                        return true;
                    }
                    if (x.Data.Type != DataType.Text)
                    {
                        return false;
                    }
                    return true;
                })
                .WithMessage(localizer["Data_Value_RequiredErrorMessage"]);
        }
        
        private bool UniqueKey(string key, int id)
        {
            // The whole Data table is read before filtering. The entry's own Id is excluded, so an
            // edit keeping its key passes.
            var results = _db.Data.AsNoTracking().ToList().Where(t => t.Key == key && t.Id != id);
            if (results.Count() > 0)
            {
                return false;
            }

            return true;
        }
    }
}
