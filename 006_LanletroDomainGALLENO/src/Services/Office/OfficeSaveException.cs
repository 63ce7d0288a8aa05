/*
 * Result and error types for saving an office detail. The save result carries the office SEQ and
 * per-list entries with a label and a count. Failures are raised as OfficeSaveException subtypes
 * for duplicate list codes, concurrency conflicts or a duplicate office code, so callers can catch
 * the base type or one specific case.
 */
namespace Lanletro.Domain.GALLENO.Services.Office;

public sealed class OfficeSaveDetailResult
{
    public Lanletro.Shared.ValueObjects.GallenoSeq 事業所SEQ { get; set; }
    public IReadOnlyList<OfficeRestoredEntry> Restored { get; set; } = Array.Empty<OfficeRestoredEntry>();
}

public sealed class OfficeRestoredEntry
{
    public string List { get; set; } = "";
    public string Label { get; set; } = "";
    public int Count { get; set; }
}

public class OfficeSaveException : Exception
{
    public OfficeSaveException(string message) : base(message) { }
}

public sealed class OfficeSaveDuplicateCodesException : OfficeSaveException
{
    public IReadOnlyDictionary<string, IReadOnlyList<string>> DuplicateCodesByList { get; }

    public OfficeSaveDuplicateCodesException(
        string message,
        IReadOnlyDictionary<string, IReadOnlyList<string>> duplicateCodesByList) : base(message)
    {
        DuplicateCodesByList = duplicateCodesByList;
    }

    /// <summary>
    /// A missing list key yields an empty list, never null. For example, a dictionary holding only
    /// "Rouho" gives an empty LocationCodes.
    /// </summary>
    public IReadOnlyList<string> RouhoCodes => Of("Rouho");
    public IReadOnlyList<string> LocationCodes => Of("Location");

    private IReadOnlyList<string> Of(string list) =>
        DuplicateCodesByList.TryGetValue(list, out var codes) ? codes : Array.Empty<string>();
}

public sealed class OfficeSaveConcurrencyException : OfficeSaveException
{
    public OfficeSaveConcurrencyException(string message) : base(message) { }
}

public sealed class OfficeSaveOfficeCodeDuplicateException : OfficeSaveException
{
    public OfficeSaveOfficeCodeDuplicateException(string message) : base(message) { }
}
