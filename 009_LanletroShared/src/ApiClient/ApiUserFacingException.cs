namespace Lanletro.Shared.ApiClient;

/// <summary>
/// ユーザー向けメッセージを伝搬させる <see cref="Exception"/>
/// <para>
/// <see cref="ApiErrorReader.BuildImportFailureAsync"/> はログ済みの本例外を返す
/// （呼出側で throw する）。
/// </para>
/// </summary>
public sealed class ApiUserFacingException : Exception
{
    /// <summary>
    /// The message passed in is shown to the user as it is, so it must be user-readable text.
    /// </summary>
    public ApiUserFacingException(string userMessage) : base(userMessage) { }
}
