/*
 * Checks memo input before saving and reports only the first failing rule, with the title checked
 * first.
 */
namespace Lanletro.Domain.Home.Features.Memo;

/// <summary>メモ入力の検証結果。</summary>
public sealed record MemoValidationResult(bool IsValid, string ErrorMessage);

/// <summary>メモ保存前の入力検証（タイトル必須、終了日は開始日以降）。</summary>
public static class MemoInputValidator
{
    public static MemoValidationResult Validate(string? title, string? body, DateTime startDate, DateTime endDate)
    {
        if (string.IsNullOrWhiteSpace(title))
            return new(false, "タイトルを入力してください。");
        // Only the dates are compared, so an end at 09:00 on the start day passes even when the
        // start is 10:00.
        if (endDate.Date < startDate.Date)
            return new(false, "終了日は開始日以降の日付を入力してください。");
        return new(true, "");
    }
}
