/*
 * Clears values that the rules in JimuUnionVisibility.Table mark as hidden, either on the DTO sent
 * at save time or on a bulk-import row. Each entry point builds a JimuUnionVisibilitySource from
 * its input and passes the table, that state, the target and a clearer map to
 * VisibilityNormalizer.Apply. The save path passes no gate. The import paths pass BoundGate, so a
 * rule runs only when every one of its input fields counts as bound.
 */
using Lanletro.Domain.CMN.Fields;
using Lanletro.Domain.CMN.Services;
using Lanletro.Domain.CMN.Services.Import;
using Lanletro.Shared.Components.Forms;
using Lanletro.Shared.ValueObjects;
using Lanletro.Shared.Visibility;

namespace Lanletro.Domain.CMN.Services.JimuUnion;

public static class JimuUnionVisibilityNormalizer
{
  /// <summary>
  /// 送信前正規化（非表示値の空化ルール＝JimuUnionVisibility.Table に委譲）。
  /// </summary>
  public static JimuUnionDto NormalizeForSave(JimuUnionEditWork work)
  {
    JimuUnionVisibilitySource state = JimuUnionVisibilitySource.For(work);
    JimuUnionDto dto = work.Master.ToDto();
    // The corporate number fields are overwritten from work.Houjin after ToDto, so the normalizer
    // sees the combined number and can clear it through SendClearers.
    dto.法人番号登録有無 = work.Houjin.RegisteredCode;
    dto.法人番号 = work.Houjin.Combined();
    VisibilityNormalizer.Apply<JimuUnionVisibilitySource, JimuUnionDto>(JimuUnionVisibility.Table, state, dto, SendClearers, null, true);
    return dto;
  }

  /// <summary>
  /// 単票経路の取込行の正規化（非表示値の空化ルール＝JimuUnionVisibility.Table に委譲）。
  /// 行に値のある欄のみをバインド済みとして扱う。
  /// </summary>
  public static IReadOnlyList<string> ApplyImportDetail(JimuUnionImportRowDto row)
  {
    JimuUnionVisibilitySource state = JimuUnionVisibilitySource.For(row);
    return VisibilityNormalizer.Apply<JimuUnionVisibilitySource, JimuUnionImportRowDto>(JimuUnionVisibility.Table, state, row, ImportClearers, JimuUnionVisibilityNormalizer.BoundGate(JimuUnionVisibilityNormalizer.BoundFieldsOf(row)), false);
  }

  /// <summary>
  /// 一覧(EditableAll)経路の取込行の正規化。判定に使う欄がすべてバインド済みのときだけ空化ルールを適用する。
  /// </summary>
  public static IReadOnlyList<string> ApplyImportList(JimuUnionImportRowDto row, IReadOnlySet<string> bound)
  {
    JimuUnionVisibilitySource state = JimuUnionVisibilitySource.For(row);
    return VisibilityNormalizer.Apply<JimuUnionVisibilitySource, JimuUnionImportRowDto>(JimuUnionVisibility.Table, state, row, ImportClearers, JimuUnionVisibilityNormalizer.BoundGate(bound), false);
  }

  /// <summary>
  /// ゲートの入力欄がすべてバインド済みのときに真となるガード。
  /// </summary>
  internal static Func<VisibilityGate<JimuUnionVisibilitySource>, bool> BoundGate(IReadOnlySet<string> bound)
  {
    // Enumerable.All is true over an empty sequence, so a gate with no inputs passes whatever the
    // bound set contains.
    return (VisibilityGate<JimuUnionVisibilitySource> gate) => gate.Inputs.All<string>(bound.Contains);
  }

  /// <summary>
  /// 取込行でバインド済みとみなす欄(法人番号登録有無に値があるときのみ)。
  /// </summary>
  internal static IReadOnlySet<string> BoundFieldsOf(JimuUnionImportRowDto row)
  {
    HashSet<string> boundFieldsOf = new HashSet<string>(StringComparer.Ordinal);
    // A null flag leaves the set empty, so in ApplyImportDetail only gates without inputs can
    // fire.
    if (row.法人番号登録有無 != null)
      boundFieldsOf.Add("法人番号登録有無");
    return boundFieldsOf;
  }

  /// <summary>
  /// 送信前正規化のクリア処理（非表示になり得る項目のみ）。
  /// </summary>
  public static IReadOnlyDictionary<string, Action<JimuUnionDto>> SendClearers { get; } = new Dictionary<string, Action<JimuUnionDto>>(StringComparer.Ordinal)
  {
    ["法人番号"] = d => d.法人番号 = null
  };

  /// <summary>
  /// 取込行正規化のクリア処理（フィールド名→取込行プロパティの空化）。
  /// </summary>
  public static IReadOnlyDictionary<string, Action<JimuUnionImportRowDto>> ImportClearers { get; } = new Dictionary<string, Action<JimuUnionImportRowDto>>(StringComparer.Ordinal)
  {
    ["法人番号"] = r => r.法人番号 = null
  };
}
