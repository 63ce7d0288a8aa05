/*
 * Normalizes preset names by trimming and cutting them to MaxBytes with ByteLeft, and compares
 * names with an ordinal match after that normalization. Copy names are built by adding a suffix
 * and numbering it upward until no normalized existing name matches. Subject text and error
 * messages for the settings dialog are derived from the same constants.
 */
using Lanletro.Shared.Extensions;
using Lanletro.Shared.Messages;

namespace Lanletro.Shared.Components.Display;

/// <summary>
/// スプレッド設定ダイアログのプリセット名（件名）仕様：最大 20 バイト。
/// 件名に使う際は末尾に半角スペースを 1 つ付与する。
/// </summary>
internal static class SpreadItemPresetName
{
    public const int MaxBytes = 20;
    public const string Label = "名称";
    public const string StandardName = "初期設定";
    public const string StandardReadOnlyNote = "初期設定は編集できません";
    public const string UnnamedSubject = "（名称未入力）";

    /// <summary>件名用：名称の末尾に半角スペースを付与する。</summary>
    public static string AsSubject(string? name)
    {
        // Null, empty or whitespace-only names fall back to the placeholder, so the result is
        // never blank.
        string n = string.IsNullOrWhiteSpace(name) ? UnnamedSubject : name.Trim();
        return n + " ";
    }

    public static string EmptyNameError => MsgText.RequiredFor(Label);
    public static string DuplicateNameError => MsgText.AlreadyExists(Label);

    /// <summary>
    /// 名称をトリムし、バイト数のみで切り詰める。
    /// </summary>
    public static string Normalize(string? name)
    {
        string s = (name ?? string.Empty).Trim();
        return s.ByteLeft(MaxBytes);
    }

    /// <summary>同名判定（トリム・切り詰め後に完全一致）。</summary>
    public static bool AreSameName(string? left, string? right)
    {
        string a = Normalize(left);
        string b = Normalize(right);
        // The comparison is ordinal, so names that differ only in case or character width count as
        // different.
        return string.Equals(a, b, StringComparison.Ordinal);
    }

    /// <summary>
    /// The preset passed as except is excluded by reference, so a preset being renamed does not
    /// clash with its own entry.
    /// </summary>
    public static bool IsDuplicate(IEnumerable<SpreadItemSettingDialog.PresetItem> presets, string name, SpreadItemSettingDialog.PresetItem except)
        => presets.Any(p => !ReferenceEquals(p, except) && AreSameName(p.Name, name));

    /// <summary>
    /// 複写直後の保存用。既存名と重複しない名称を 20 バイト以内に収める
    /// （既存名と被れば「 のコピー(2)」…のように番号付加）。
    /// </summary>
    public static string BuildDuplicateName(string? sourceName, IEnumerable<string>? existingNames)
    {
        // Existing names are normalized the same way as the candidate, so a long stored name still
        // matches its truncated form.
        HashSet<string> taken = new((existingNames ?? Enumerable.Empty<string>()).Select(Normalize), StringComparer.Ordinal);
        string candidate = BuildCopyCandidate(sourceName, null);
        int n = 2;
        // The loop ends only when a free name is found. Numbering starts at 2 after the unnumbered
        // suffix: for source "A" with "A のコピー" taken, the next try is "A のコピー(2)".
        while (taken.Contains(Normalize(candidate)))
        {
            candidate = BuildCopyCandidate(sourceName, n);
            n++;
        }

        return candidate;
    }

    private static string BuildCopyCandidate(string? sourceName, int? number)
    {
        string suffix = number is null
            ? " のコピー"
            : $" のコピー({number.Value})";
        // The source is cut to leave room for the suffix, so the result stays within MaxBytes.
        // Longer numbered suffixes cut more of the source name.
        string baseName = (sourceName ?? string.Empty).ByteLeft(MaxBytes - suffix.ByteLen());
        return baseName + suffix;
    }

    /// <summary>
    /// The standard preset is never reported as unnamed, even if its Name is blank.
    /// </summary>
    public static bool IsUnnamed(SpreadItemSettingDialog.PresetItem p) =>
        !p.IsStandard && string.IsNullOrWhiteSpace(p.Name);
}
