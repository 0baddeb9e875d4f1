/*
 * Summarises one dependency for listings, with its latest version and its tags.
 */
using System.Collections.Generic;

namespace Master.ApiModels
{
    public record DependencySummary
    {
        public int Id { get; set; }
        public string Title { get; set; }

        public string Description { get; set; }

        public string LastVersion { get; set; }

        /// <summary>
        /// Tags arrive as a single string in DependencyNew but are listed separately here.
        /// </summary>
        public List<string> Tags { get; set; }
    }
}
