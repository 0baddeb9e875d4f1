using Master.Models.Workflows.Diagrams;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using System;

namespace Master.Services.WorkflowsUI.Dropdowns
{
    /// <summary>
    /// Represents a generic dropdown entry with an associated title.
    /// Subclasses extend this with type-specific identification (long, string, Guid).
    /// </summary>
    public abstract record DropdownEntry(string Title) 
    {
        /// <summary>
        /// Dropdown entry with numeric identifier.
        /// </summary>
        public sealed record IdTitle(long Id, string Title) : DropdownEntry(Title)
        {
            /// <summary>
            /// Maps a null pair title to an empty string so every entry has a non-null Title for
            /// display; the pair's Id is carried over unchanged, and a null pair itself is not
            /// guarded here and fails on member access.
            /// </summary>
            public IdTitle(IdTitlePair pair) : this(pair.Id, pair.Title ?? "") { }

        }

        /// <summary>
        /// Dropdown entry with GUID identifier.
        /// </summary>
        public sealed record GuidTitle(Guid Id, string Title) : DropdownEntry(Title);

        /// <summary>
        /// Dropdown entry with GUID identifier and qualified name.
        /// </summary>
        public sealed record GuidQualifiedTitle(Guid ActivityId, IQualifiedName QualifiedTitle) : DropdownEntry(QualifiedTitle.ShortName);

        /// <summary>
        /// Dropdown entry with string identifier.
        /// </summary>
        public sealed record StringIdTitle(string Id, string Title) : DropdownEntry(Title);
    }
}
