/*
 * Adds FluentValidation rules for string properties, each as an extension method that callers
 * chain after RuleFor. Every rule hands the value to one predicate through Must, passing true as
 * its extra argument. The date check names that argument requireSeparators. The postal code rule
 * calls PostalCode.IsValid; the others call string extension methods. Date, postal code, email,
 * URL and telephone failures take their message from MsgText.ValidValueRequired with a Japanese
 * field label, while the other rules use a fixed Japanese sentence. Each method returns
 * IRuleBuilderOptions, so callers can keep chaining options such as WithName or When.
 */
using FluentValidation;
using Lanletro.Shared.Extensions;
using Lanletro.Shared.Messages;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Shared.Validators;

/// <summary>
/// This class must stay static and non-generic, because C# only allows extension methods there. For
/// example, RuleFor(x =&gt; x.Zip).MustBePostalCode() adds a check that fails when
/// PostalCode.IsValid(value, true) returns false.
/// </summary>
public static class NsValidationRules
{
    /// <summary>日付（区切り文字必須）</summary>
    public static IRuleBuilderOptions<T, string> MustBeValidDate<T>(this IRuleBuilder<T, string> ruleBuilder)
        => ruleBuilder.Must(value => value.IsValidDate(requireSeparators: true))
                       .WithMessage(MsgText.ValidValueRequired("日付"));

    /// <summary>数値</summary>
    public static IRuleBuilderOptions<T, string> MustBeNumeric<T>(this IRuleBuilder<T, string> ruleBuilder)
        => ruleBuilder.Must(value => value.IsNumericValue(true))
                       .WithMessage("数値を入力してください。");

    /// <summary>英字のみ</summary>
    public static IRuleBuilderOptions<T, string> MustBeAlpha<T>(this IRuleBuilder<T, string> ruleBuilder)
        => ruleBuilder.Must(value => value.IsAlpha(true))
                       .WithMessage("英字のみ入力してください。");

    /// <summary>英数字のみ</summary>
    public static IRuleBuilderOptions<T, string> MustBeAlphaNumeric<T>(this IRuleBuilder<T, string> ruleBuilder)
        => ruleBuilder.Must(value => value.IsAlphaNumeric(true))
                       .WithMessage("英数字のみ入力してください。");

    /// <summary>郵便番号</summary>
    public static IRuleBuilderOptions<T, string> MustBePostalCode<T>(this IRuleBuilder<T, string> ruleBuilder)
        => ruleBuilder.Must(value => PostalCode.IsValid(value, true))
                       .WithMessage(MsgText.ValidValueRequired("郵便番号"));

    /// <summary>メールアドレス</summary>
    public static IRuleBuilderOptions<T, string> MustBeEmail<T>(this IRuleBuilder<T, string> ruleBuilder)
        => ruleBuilder.Must(value => value.IsMail(true))
                       .WithMessage(MsgText.ValidValueRequired("メールアドレス"));

    /// <summary>URL</summary>
    public static IRuleBuilderOptions<T, string> MustBeUrl<T>(this IRuleBuilder<T, string> ruleBuilder)
        => ruleBuilder.Must(value => value.IsUrl(true))
                       .WithMessage(MsgText.ValidValueRequired("URL"));

    /// <summary>電話番号</summary>
    public static IRuleBuilderOptions<T, string> MustBeTelNo<T>(this IRuleBuilder<T, string> ruleBuilder)
        => ruleBuilder.Must(value => value.IsTelNo(true))
                       .WithMessage(MsgText.ValidValueRequired("電話番号"));

    /// <summary>半角文字</summary>
    public static IRuleBuilderOptions<T, string> MustBeHalfWidth<T>(this IRuleBuilder<T, string> ruleBuilder)
        => ruleBuilder.Must(value => value.IsHalfWidth(true))
                       .WithMessage("半角文字で入力してください。");

    /// <summary>全角カタカナ</summary>
    public static IRuleBuilderOptions<T, string> MustBeFullWidthKana<T>(this IRuleBuilder<T, string> ruleBuilder)
        => ruleBuilder.Must(value => value.IsFullWidthKana(true))
                       .WithMessage("全角カタカナで入力してください。");

    /// <summary>ひらがな</summary>
    public static IRuleBuilderOptions<T, string> MustBeHiragana<T>(this IRuleBuilder<T, string> ruleBuilder)
        => ruleBuilder.Must(value => value.IsHiragana(true))
                       .WithMessage("ひらがなで入力してください。");
}
