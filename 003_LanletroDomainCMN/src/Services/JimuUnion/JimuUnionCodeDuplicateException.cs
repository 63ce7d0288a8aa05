/*
 * Exception whose message is the shared already-exists text for the 事務組合コード label; it holds no
 * state.
 */
using Lanletro.Shared.Messages;

namespace Lanletro.Domain.CMN.Services.JimuUnion;

/// <summary>作成モードで事務組合コードがマスタ上で既に存在していた場合に投げる。</summary>
public class JimuUnionCodeDuplicateException : Exception
{
    public JimuUnionCodeDuplicateException() : base(MsgText.AlreadyExists("事務組合コード"))
    {
    }
}
