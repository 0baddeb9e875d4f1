/*
 * Adds a new version, with license and authors, to an existing dependency identified by id.
 */
using System.ComponentModel.DataAnnotations;

namespace Master.ApiModels
{
    public record DependencyVersionNew
    {
        /// <summary>
        /// A minimum of 1 rejects the default 0, so an omitted id reports as required.
        /// </summary>
        [Range(1, int.MaxValue, ErrorMessage = "The DependencyId field is required.")]
        public int DependencyId { get; set; }

        /// <summary>
        /// Uses the same version pattern as DependencyNew.
        /// </summary>
        [RegularExpression(@"^\d{1,10}(\.\d{1,10}){1,5}(?:-(?:([a-zA-Z])+)[\d\.\w-]{1,20})?$")]
        [Required]
        public string Version { get; set; }

        public string License { get; set; }

        public string Authors { get; set; }
    }
}
