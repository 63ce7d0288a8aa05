/*
 * Before an office detail opens, this gate makes the user either turn 部門使用有無 on or back out, if it
 * is set to "0". Each pass loads the detail, shows a warning panel and then a yes/no confirmation.
 * On yes, it saves a deep copy with the flag set to "1", normalized through the master cache
 * labels when every required code map is loaded. Declining the confirmation returns to the panel,
 * and a failed save shows an error and starts again from a fresh load.
 */
using System.Text.Json;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using Lanletro.Domain.GALLENO.Fields;
using Lanletro.Domain.GALLENO.Services.Location;
using Lanletro.Domain.GALLENO.Services.MasterCache;
using Lanletro.Shared.Enums;
using Lanletro.Shared.Models;
using Lanletro.Shared.Services.MessageBox;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.GALLENO.Services.Office;

/// <summary>
/// 部門使用有無が「0: 使用しない」のとき、明細を開く前にゲートする。
/// </summary>
public static class OfficeDeptUseGate
{
    public const string DeptUseCodeKey = "dept_use_flg";
    public const string NotUsedCode = "0";
    public const string UsedCode = "1";

    /// <summary>
    /// 部門使用有無が「0」のとき、パネル → Yes確認 → 保存。
    /// </summary>
    public static async Task<OfficeDeptUseGateOutcome> EnsureDepartmentUseEnabledAsync(
        GallenoSeq officeSeq,
        IOfficeService office,
        IStaticMasterCache masterCache,
        IMessageBoxService msgBox,
        ILogger logger)
    {
        // Each pass reloads the detail, so a retry after a declined confirmation or a failed save
        // works from the current stored state.
        while (true)
        {
            OfficeDetailWork baseline;
            try
            {
                baseline = await office.GetDetailAsync(officeSeq);
            }
            catch (Exception ex)
            {
                logger.LogWarning(ex, "部門使用有無の判定に必要な事業所詳細を取得できませんでした。ゲートを適用しません。");
                // When the detail cannot be loaded, the error is only logged and the caller is let
                // through instead of blocked.
                return OfficeDeptUseGateOutcome.Allowed;
            }

            // The comparison is ordinal, so only exactly "0" triggers the gate; null, "1" or any
            // other value is allowed through.
            if (!string.Equals(baseline.Setting.部門使用有無, NotUsedCode, StringComparison.Ordinal))
            {
                return OfficeDeptUseGateOutcome.Allowed;
            }

            var panel = await msgBox.ShowCustom(BuildPanelOptions());
            if (panel != MessageBoxResult.Yes)
            {
                return OfficeDeptUseGateOutcome.Declined;
            }

            var confirmed = await msgBox.Confirm(
                "部門使用有無を「使用する」に設定します。よろしいですか？",
                "確認");
            if (!confirmed)
            {
                // Declining the confirmation loops back to the panel instead of leaving the gate.
                continue;
            }

            try
            {
                await SaveDepartmentUseEnabledAsync(baseline, office, masterCache);
                return OfficeDeptUseGateOutcome.Configured;
            }
            catch (Exception ex)
            {
                logger.LogWarning(ex, "部門使用有無の保存に失敗しました。");
                // After the error message the loop repeats. Only a panel result other than Yes, a
                // successful save or a failed load ends it.
                await msgBox.Error("保存に失敗しました。", "エラー");
            }
        }
    }

    private static MessageBoxOptions BuildPanelOptions()
    {
        return new MessageBoxOptions
        {
            Type = MessageBoxType.Confirm,
            IconType = MessageBoxIconType.Warning,
            Title = "部門使用有無の設定が必要です",
            Message = new MarkupString("部門使用有無を「使用する」に設定する必要があります。"),
            YesButtonText = "設定",
            CancelButtonText = "キャンセル",
            DefaultFocusButton = MessageBoxResult.Yes,
            CloseOnEscapeKey = false,
            BackdropClick = false,
            CloseButton = false,
        };
    }

    /// <summary>
    /// The code map for each of these keys must be non-empty before the labels are used to
    /// normalize the save.
    /// </summary>
    private static readonly IReadOnlyList<string> LabelCodeKeys = new[]
    {
        "business_type_id",
        "ky_calc_flg",
        "galleno_konen_id",
        "konen_round_leagal_id",
        "konen_round_id",
    };

    private static async Task SaveDepartmentUseEnabledAsync(
        OfficeDetailWork baseline,
        IOfficeService office,
        IStaticMasterCache masterCache)
    {
        // Round-tripping through JSON gives a deep copy, so the baseline stays unchanged and is
        // passed to SaveDetailAsync next to the edited work.
        var work = JsonSerializer.Deserialize<OfficeDetailWork>(JsonSerializer.Serialize(baseline))
                   ?? throw new InvalidOperationException("事業所詳細ワークのクローンに失敗しました。");
        work.Setting.部門使用有無 = UsedCode;
        var wire = await BuildWireAsync(work, masterCache);
        await office.SaveDetailAsync(wire, baseline, Array.Empty<LocationDto>(), Array.Empty<LocationDto>(), Array.Empty<int>());
    }

    private static async Task<OfficeDetailWork> BuildWireAsync(OfficeDetailWork work, IStaticMasterCache masterCache)
    {
        // The cache is warmed first. If any required code map is still empty, the copy is saved
        // without normalization.
        await masterCache.EnsureWarmedAsync();
        if (!LabelsResolvable(masterCache))
        {
            return work;
        }

        return OfficeVisibilityNormalizer.NormalizeForSave(
            work,
            OfficeVisibilityLabels.FromCodeName(masterCache.CodeName),
            fillMissingRoundLegal: false);
    }

    private static bool LabelsResolvable(IStaticMasterCache masterCache)
    {
        foreach (var key in LabelCodeKeys)
        {
            // A single empty map is enough to skip normalization.
            if (masterCache.CodeMap(key).Count == 0)
            {
                return false;
            }
        }

        return true;
    }
}
