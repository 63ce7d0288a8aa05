/*
 * Runs single-record file import for a detail entry screen in three calls. OpenFileAsync picks a
 * file and rejects unsupported extensions. LoadAsync then parses that file, binds its headers to
 * fields, drops columns whose code value is not allowed, maps the one row and asks for
 * confirmation if its code differs from the edited record. After the caller applies the row,
 * NotifyApplied reports the outcome using the match returned in the result. Problems are shown
 * through a snackbar or message box and returned as null; the only exception thrown is for an
 * unknown code key.
 */
using Microsoft.AspNetCore.Components;
using Lanletro.Shared.Import;
using Lanletro.Shared.Messages;
using Lanletro.Shared.Models;
using Lanletro.Shared.Models.Import;
using Lanletro.Shared.Services.MessageBox;
using Lanletro.Shared.Services.Snackbar;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Lanletro.Shared.Services.Import;

/// <summary>
/// データ入力画面(IE) の「ファイルの内容を開く」操作を担う共通コントローラ。
/// 各 IE で同一ロジックを使ってバラつきを防ぐ。
///
/// <para>共通化するのは、取込用ファイルのオープン→拡張子チェック[<see cref="OpenFileAsync"/>]と、
/// ファイル解析→列対応付け→不正区分除外→取込データ生成→コード不一致確認[<see cref="LoadAsync{TRow}"/>]の2箇所。
/// 取込結果の反映は呼出側に残し、反映後の通知は <see cref="NotifyApplied"/> で行う。</para>
/// </summary>
public sealed class DetailImportController
{
    private readonly IFileOpenService _fileOpen;
    private readonly ISnackbarService _snackbar;
    private readonly IMessageBoxService _msgBox;
    private readonly IImportBindingMapper _mapper;

    public DetailImportController(
        IFileOpenService fileOpen,
        ISnackbarService snackbar,
        IMessageBoxService msgBox,
        IImportBindingMapper mapper)
    {
        _fileOpen = fileOpen;
        _snackbar = snackbar;
        _msgBox = msgBox;
        _mapper = mapper;
    }

    /// <summary>
    /// 取込用ファイルを開く。キャンセル時は <c>null</c>（通知なしで中止)。
    /// 開けない場合は IOException をスローせず警告表示して <c>null</c>。
    /// 拡張子(.csv/.xlsx/.xls)以外は通知して <c>null</c>。
    /// </summary>
    public async Task<FileOpenResult?> OpenFileAsync()
    {
        FileOpenResult? result;
        try
        {
            // An IOException from the open service becomes a warning dialog and a null result; any
            // other exception propagates to the caller.
            result = await _fileOpen.OpenAsync();
        }
        catch (IOException)
        {
            await _msgBox.Warning(
                "ファイルを開けませんでした。\n"
                + "他のアプリで開かれている場合は閉じてから再度お試しください。",
                "警告");
            return null;
        }
        // A null result from the open service means the user cancelled, so the method stops
        // without any notice.
        if (result is null) return null;

        if (!ImportFileParser.IsSupportedFileName(result.FileName))
        {
            _snackbar.Error("CSV または Excel ファイル (.csv, .xlsx, .xls) を選択してください。");
            return null;
        }
        return result;
    }

    /// <summary>
    /// 取込用ファイルを解析し、1 件の行データを生成して返す。
    /// <paramref name="fileCodeSelector"/> は行データからコードキー項目の値を取り出す関数で、
    /// 編集中コードとの不一致ガードに使う。
    ///
    /// <para><paramref name="isNew"/> が true（新規）の場合はコード不一致ガードを行わない。
    /// <paramref name="codeKey"/>／<paramref name="codeFieldLabel"/> は各 IE で固定の値
    /// (受付: AccountCode／「アカウントコード」)。
    /// <paramref name="codeKey"/> が <paramref name="fields"/> に無い場合は <see cref="ArgumentException"/>。</para>
    /// </summary>
    public async Task<DetailImportResult<TRow>?> LoadAsync<TRow>(
        FileOpenResult file,
        IReadOnlyList<ImportMasterField> fields,
        Func<TRow, string?> fileCodeSelector,
        string codeKey,
        string codeFieldLabel,
        bool isNew,
        string? currentCode)
        where TRow : new()
    {
        // This check runs before parsing, so a wrong codeKey from the caller fails at once, even
        // when the file itself is valid.
        if (!fields.Any(f => f.Id == codeKey))
            throw new ArgumentException(
                $"コード列キー '{codeKey}' は取込項目に存在しません。", nameof(codeKey));
        ImportFileData fileData;
        try
        {
            // The stream is disposed when the block ends. OpenStream builds a new stream on every
            // call, so the same FileOpenResult can be loaded again.
            using var stream = file.OpenStream();
            fileData = ImportFileParser.Parse(stream, file.FileName, ImportHeadMode.AsName);
        }
        catch (ImportFileFormatException ex)
        {
            _snackbar.Error(ex.Message);
            return null;
        }

        // データ行がなければ中止する。
        if (fileData.Rows.Count == 0)
        {
            _snackbar.Warning("ファイルにデータ行がありません。");
            return null;
        }

        // 1件をデータ入力画面へ入れるため、複数行あるファイルを
        // 1行目の内容で取り込むとならないようにここでチェックする
        if (fileData.Rows.Count > 1)
        {
            _snackbar.Error(MsgText.ImportMultipleRowsNotSupported(fileData.Rows.Count));
            return null;
        }

        // Headers are matched by name because the file is parsed with ImportHeadMode.AsName; with
        // no match at all there is nothing to import.
        var match = ImportBindingMapper.MatchColumnsDetailed(fields, fileData);
        if (match.Bind.Count == 0)
        {
            _snackbar.Error("ファイルの見出しが取込項目と1つも一致しませんでした。見出し行を確認してください。");
            return null;
        }

        // Only the filtered bind is used for mapping. match keeps its original Bind and gains only
        // the skipped labels, which NotifyApplied later warns about.
        var (bind, skippedFieldLabels) = ExcludeDisallowedCodes(fields, match, fileData);
        if (skippedFieldLabels.Count > 0)
            match = match with { SkippedFieldLabels = skippedFieldLabels };

        // 取込対象コードの取得: 取込ファイルの先頭行のコードと編集元のコードが異なったら
        //     確認ダイアログを表示する。
        var rows = _mapper.Map<TRow>(fileData, bind);
        // The checks above leave exactly one data row, so the first mapped row is the record to
        // return.
        var row = rows[0];
        var fileCode = fileCodeSelector(row);
        // The check uses the original match.Bind, so a code column counts as bound even if it was
        // excluded for a disallowed value. Example: currentCode "A001" and file code "A002" shows
        // the dialog. An empty file code, a new record or an unbound code column skips it.
        if (!isNew && match.Bind.ContainsKey(codeKey)
            && !string.IsNullOrEmpty(fileCode) && fileCode != currentCode)
        {
            var proceed = await _msgBox.ConfirmWarning(
                "選択したファイルのコードが、編集中のデータと異なります。\n"
                + "このまま取り込むと編集中の内容が上書きされます。よろしいですか？\n"
                + "※取り込んだ内容は、保存するまで登録されません。",
                "警告",
                new MessageBoxOptions
                {
                    DefaultFocusButton = Enums.MessageBoxResult.No,
                    Detail = new MarkupString(MsgText.ImportCodeMismatchDetail(codeFieldLabel, fileCode, currentCode ?? ""))
                });
            // No is the default focus button. Declining shows an info notice and returns null, so
            // nothing is applied.
            if (!proceed)
            {
                _snackbar.Info("取込を中止しました。");
                return null;
            }
        }

        // The result carries the mapped row and the match, including any skipped labels, for the
        // caller to apply and then pass to NotifyApplied.
        return new DetailImportResult<TRow>(row, match);
    }

    /// <summary>
    /// 区分の値検証: allowedCodes に含まれないファイル値は
    /// マスタ上ありえないアイテムコードのため取り込まない。
    /// 不正な列は bind から外し、対応したマスタ項目名(除外された区分名)を返す。
    /// </summary>
    private static (Dictionary<string, string> Bind, List<string> SkippedFieldLabels)
        ExcludeDisallowedCodes(IReadOnlyList<ImportMasterField> fields, ImportColumnMatchResult match, ImportFileData fileData)
    {
        // Works on a copy so the Bind of the caller's match stays unchanged.
        var bind = new Dictionary<string, string>(match.Bind);
        var skipped = new List<string>();
        // Callers reach this only after exactly one data row has been confirmed, so Rows[0] is
        // that row.
        var firstRow = fileData.Rows[0];
        // Only fields with a non-empty allowed-code list are validated; the other bound fields are
        // kept as they are.
        foreach (var f in fields.Where(f => f.AllowedCodes.Count > 0))
        {
            if (!bind.TryGetValue(f.Id, out var colId)) continue;
            int idx = fileData.Columns.FindIndex(c => c.Id == colId);
            // If the column is not found or the row is shorter than the column index, the value is
            // treated as empty.
            var fileValue = idx >= 0 && idx < firstRow.Length ? firstRow[idx] : string.Empty;
            // Empty values are kept, and the comparison is ordinal and case-sensitive. Example:
            // allowed {"1","2"} with file value "3" removes the binding and records the field's
            // label.
            if (string.IsNullOrEmpty(fileValue)
                || f.AllowedCodes.Contains(fileValue, StringComparer.Ordinal))
                continue;
            bind.Remove(f.Id);
            skipped.Add(f.Label);
        }
        return (bind, skipped);
    }

    /// <summary>
    /// 取込完了後の通知（未対応の見出しや除外した区分があれば警告、なければ完了通知）。
    /// 呼出側で取込をキャンセルした場合は呼ばない。
    /// </summary>
    public void NotifyApplied(ImportColumnMatchResult match)
    {
        // Both warnings can appear together; the success message appears only when neither list
        // has entries.
        if (match.UnmatchedColumnHeaders.Count > 0)
            _snackbar.Warning(MsgText.ImportUnmatchedColumns(match.UnmatchedColumnHeaders));
        if (match.SkippedFieldLabels.Count > 0)
            _snackbar.Warning(MsgText.ImportSkippedKubunValues(match.SkippedFieldLabels));
        if (match.UnmatchedColumnHeaders.Count == 0 && match.SkippedFieldLabels.Count == 0)
            _snackbar.Success("ファイルの内容を反映しました。");
    }
}
