/*
 * Carries an optional name filter and optional paging bounds for listing dependencies.
 */
using System.ComponentModel.DataAnnotations;

namespace Master.ApiModels
{
    public record DependenciesListRequest
    {
        public string NameFilter { get; set; }

        /// <summary>
        /// A null value passes the Range check and leaves paging unset, while a negative value
        /// fails validation.
        /// </summary>
        [Range(0, int.MaxValue)]
        public int? Skip { get; set; }

        [Range(0, int.MaxValue)]
        public int? Take { get; set; }
    }
}
