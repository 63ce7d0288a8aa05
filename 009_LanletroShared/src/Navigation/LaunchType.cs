namespace Lanletro.Shared.Navigation;

/// <summary>
/// ランチャーメニュー項目の起動種別を指定する列挙型
/// </summary>
public enum LaunchType
{
    /// <summary>
    /// NsLauncherWindow経由でPageコンポーネントを子画面として起動
    /// </summary>
    Page,

    /// <summary>
    /// 外部URLをブラウザで開く
    /// </summary>
    ExternalUrl,

    /// <summary>
    /// OSの規定アプリケーションで実行ファイルを起動
    /// </summary>
    ExternalApp,

    /// <summary>
    /// ファイルをOS規定ビューアーで開く
    /// </summary>
    File,
}
