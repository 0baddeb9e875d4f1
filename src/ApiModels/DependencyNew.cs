/*
 * Describes a new dependency upload: its type, descriptive metadata, version and file.
 * Data-annotation attributes check it before use.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Http;
using EVVIVIO.Master.Common.Enums;

namespace Master.ApiModels
{
    public record DependencyNew
    {
        /// <summary>
        /// The Display name makes validation messages say DependencyType instead of FileType.
        /// </summary>
        [Required] [Display(Name = "DependencyType")]
        public DependencyType FileType { get; set; }

        [Required]
        [MaxLength(450)]
        public string Name { get; set; }

        public string Description { get; set; }

        public string Tags { get; set; }

        /// <summary>
        /// Needs two to six dot-separated numeric parts, such as 1.2.3. An optional suffix such as
        /// -beta1 may follow, starting with letters.
        /// </summary>
        [RegularExpression(@"^\d{1,10}(\.\d{1,10}){1,5}(?:-(?:([a-zA-Z])+)[\d\.\w-]{1,20})?$")]
        [Required]
        public string Version { get; set; }

        public string License { get; set; }

        public string Authors { get; set; }

        [Required]
        public IFormFile File { get; set; }
    }
}
