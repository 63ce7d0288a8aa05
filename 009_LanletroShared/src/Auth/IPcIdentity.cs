using Lanletro.Shared.ValueObjects;

using System.Collections.Generic;

namespace Lanletro.Shared.Auth;

/// <summary>
/// 端末識別子取得の抽象化。
/// </summary>
public interface IPcIdentity
{
    /// <summary>
    /// 現在端末の PC 紐づけキー候補。
    /// </summary>
    IReadOnlyList<PcKey> GetPcKeys(CustomerId customerId);

    /// <summary>
    /// register 用に推奨するキー。
    /// </summary>
    PcKey GetPreferredRegistrationKey(CustomerId customerId);

    /// <summary>マシン名を返す。ユーザー/監査表示用。</summary>
    string GetMachineName();

    /// <summary>メッセージに用いる端末の表示名を返す</summary>
    string GetIdentityLabel();

    /// <summary>端末種別の表示名を返す</summary>
    string GetIdentityKind();

    /// <summary>
    /// 文字列正規化。
    /// </summary>
    string Normalize(string raw);
}
