/*
 * Performs a compare-and-set on one column of an entity using raw SQL. The UPDATE matches only
 * while the row still holds the value the in-memory model has, so a change made elsewhere in
 * between leaves zero rows affected. The constructor reflects over TModel once, finds the [Key]
 * property and builds a positional format template for the configured SQL provider. TryChangeField
 * then fills that template per call with the table, column, new value, key and old value, and
 * reports failure through its return value and LastException.
 */
using System;
using System.Linq;
using System.Reflection;
using Master.Common;
using Master.Extensions;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using System.ComponentModel.DataAnnotations;

namespace Master.Services
{
    public class ConcurrentChangeService<TModel>
    {
        public ConcurrentChangeService(IConfiguration configuration)
        {
            var modelType = typeof(TModel);
            Properties = modelType.GetProperties();
            // First throws if TModel has no property marked [Key].
            IdField = Properties.First(p => p.GetCustomAttribute<KeyAttribute>() != null);
            var currentSql = configuration.GetCurrentSqlProvider();
            // Any provider other than MSSQL or PostgreSQL throws NotSupportedException.
            var queryTempate = currentSql switch
            {
                SqlProvider.MSSQL => MsSqlQueryTempate,
                SqlProvider.PostgreSQL => PostgreQueryTempate,
                _ => throw new NotSupportedException()
            };

            // fieldValue and idValue are replaced before field and id so they are not broken into
            // {1}Value or {3}Value; the MSSQL result is "UPDATE {0} SET {1} = {2} WHERE {3} = {4}
            // and {1} = {5}".
            QueryTemplate = queryTempate.Replace("fieldValue", "2").Replace("idValue", "4")
                .Replace("table", "0").Replace("field", "1").Replace("id", "3").Replace("oldFieldValue", "5");
        }
        public Exception LastException { get; private set; }
        private PropertyInfo[] Properties { get; }
        private PropertyInfo IdField { get; }
        private const string PostgreQueryTempate = @"UPDATE public.""{table}"" SET ""{field}"" = {fieldValue} WHERE ""{id}"" = {idValue} and ""{field}"" = {oldFieldValue}";
        private const string MsSqlQueryTempate = @"UPDATE {table} SET {field} = {fieldValue} WHERE {id} = {idValue} and {field} = {oldFieldValue}";
        private string QueryTemplate { get; }
        /// <summary>
        /// Атомарно проверить занятость и попытаться изменить поле
        /// </summary>
        public bool TryChangeField<TValue>(DbContext dbContext, TModel model, string fieldName, TValue value)
        {
            var id = GetId(model);
            var oldFieldValue = GetFieldValue<TValue>(model, fieldName);
            var tableName = GetTableNameByModel(dbContext, model);
            var query = GetQuery(tableName, fieldName, value, IdField.Name, id, oldFieldValue);
            try
            {
                // ExecuteSqlRaw returns the affected row count, so true means exactly one row
                // still held the old value and was changed.
                var result = dbContext.Database.ExecuteSqlRaw(query);
                LastException = null;
                return result == 1;
            }
            catch (Exception ex)
            {
                LastException = ex;
                return false;
            }
            
        }

        private string GetTableNameByModel(DbContext dbContext, TModel model)
        {
            // The lookup uses the runtime type's full name, so the model must be an entity type
            // registered in this context.
            var entityType = dbContext.Model.FindEntityType(model.GetType().FullName);
            var tableName = entityType.GetTableName();
            return tableName;
        }

        private string GetQuery<TValue>(string table, string field, TValue fieldValue, string idField, string idValue, TValue oldFieldValue)
        {
            // Bools are written as 1/0 and null as NULL for SQL.
            var template = oldFieldValue == null ? QueryTemplate.Replace("= {5}", "IS NULL") : QueryTemplate;
            // When the old value is null, "= {5}" becomes "IS NULL", because an equality test
            // never matches NULL in SQL. For example, table T, field IsBusy, new true, key Id 7
            // and old false give "UPDATE T SET IsBusy = 1 WHERE Id = 7 and IsBusy = 0".
            return string.Format(template, table, field, ToSqlValue(fieldValue), idField, idValue, ToSqlValue(oldFieldValue));
        }
        private static object ToSqlValue(object value)
        {
            if (value == null)
            {
                return "NULL";
            }
            return value is bool b ? (b ? "1" : "0") : value;
        }
        private string GetId(TModel model)
        {
            // The key value is inserted into the query as its ToString text.
            return IdField.GetValue(model).ToString();
        }
        private TValue GetFieldValue<TValue>(TModel model, string fieldName)
        {
            // An unknown field name makes First throw; this happens outside the try in
            // TryChangeField, so the exception reaches the caller.
            var field = Properties.First(p => p.Name == fieldName);
            object result = field.GetValue(model);
            // A value that is not a TValue, including null, yields default: null for reference
            // types, or false for bool, which the query then compares as 0.
            if (result is TValue value)
            {
                return value;
            }
            return default;
        }
    }
}
