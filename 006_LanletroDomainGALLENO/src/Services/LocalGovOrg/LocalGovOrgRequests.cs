/*
 * Immutable request records carry 団体コード and 徴収義務者番号 strings for create, single-field update and
 * bulk items, with factories that turn possibly-null input into trimmed strings.
 */
using System;
using System.Collections.Generic;

namespace Lanletro.Domain.GALLENO.Services.LocalGovOrg
{
    public sealed record CreateLocalGovOrgRequest
    {
        public string 団体コード { get; init; }
        public string 徴収義務者番号 { get; init; }

        /// <summary>
        /// Null becomes an empty string and outer whitespace is removed, so " 123 " yields "123"
        /// and null yields "".
        /// </summary>
        public static CreateLocalGovOrgRequest FromInput(
            string? 団体コード, string? 徴収義務者番号)
            => new()
            {
                団体コード = (団体コード ?? "").Trim(),
                徴収義務者番号 = (徴収義務者番号 ?? "").Trim(),
            };
    }

    public sealed record UpdateLocalGovOrgRequest
    {
        /// <summary>
        /// Defaults to an empty list, so an update built without the factory names no changed
        /// fields.
        /// </summary>
        public IReadOnlyList<string> ChangedFields { get; init; } = Array.Empty<string>();

        public string 徴収義務者番号 { get; init; } = "";

        /// <summary>
        /// Marks only "徴収義務者番号" as changed, the same name as the property it sets.
        /// </summary>
        public static UpdateLocalGovOrgRequest ForCollectionAgentNo(string? 徴収義務者番号)
            => new()
            {
                ChangedFields = new[] { "徴収義務者番号" },
                徴収義務者番号 = (徴収義務者番号 ?? "").Trim(),
            };
    }

    /// <summary>
    /// Both values default to "" but are not trimmed here, unlike values built through the
    /// factories.
    /// </summary>
    public sealed record BulkLocalGovOrgItem
    {
        public string 団体コード { get; init; } = "";
        public string 徴収義務者番号 { get; init; } = "";
    }
}
