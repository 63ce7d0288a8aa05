/*
 * Plain data holder for one table's verification outcome, serialized to JSON under the fixed names
 * in its JsonPropertyName attributes. It computes nothing, so whoever fills it must keep Missing,
 * Extra and Ok consistent.
 */
using System.Text.Json.Serialization;

namespace Lanletro.Domain.DataMigration.Services.Api.Dtos;

public sealed class TableVerifyResult
{
    [JsonPropertyName("handled")] public bool Handled { get; set; }
    [JsonPropertyName("logicalTable")] public string LogicalTable { get; set; } = "";
    [JsonPropertyName("physicalTable")] public string PhysicalTable { get; set; } = "";
    [JsonPropertyName("expectedRows")] public int ExpectedRows { get; set; }
    [JsonPropertyName("actualRows")] public int ActualRows { get; set; }
    [JsonPropertyName("missing")] public int Missing { get; set; }
    [JsonPropertyName("extra")] public int Extra { get; set; }
    [JsonPropertyName("comparedColumns")] public int ComparedColumns { get; set; }
    /// <summary>
    /// Unlike the other strings, Note has no initializer, so it stays null unless set.
    /// </summary>
    [JsonPropertyName("note")] public string Note { get; set; }
    [JsonPropertyName("ok")] public bool Ok { get; set; }
}
