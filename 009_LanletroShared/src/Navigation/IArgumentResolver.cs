using Lanletro.Shared.Models;

namespace Lanletro.Shared.Navigation;

/// <summary>
/// メニューの起動引数を解決する（ホストが実装する）。
/// </summary>
public interface IArgumentResolver
{
    /// <summary>メニュー項目の起動引数。</summary>
    string? Resolve(MenuItem menuItem);

    /// <summary>引数文字列のプレースホルダを解決する。</summary>
    string? Resolve(string? arguments);

    /// <summary>メニューIDに対して引数解決関数を登録する。</summary>
    void Register(string menuId, Func<MenuItem, string?> factory);
}
