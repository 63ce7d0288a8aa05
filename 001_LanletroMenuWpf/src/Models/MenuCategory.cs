namespace Lanletro.Menu.Wpf.Models
{
    /// <summary>
    /// メニューカテゴリ情報を保持する record
    /// </summary>
    /// <param name="CategoryId">カテゴリを一意に識別するID</param>
    /// <param name="DisplayName">ユーザーに表示されるカテゴリ名</param>
    /// <param name="DomainId">カテゴリが属するドメインのID</param>
    public record MenuCategory(
        string CategoryId, string DisplayName, string DomainId)
    {
        /// <summary>
        /// Renders each field in double quotes after a leading space, e.g. ` "c1", "Food", "d1"`.
        /// </summary>
        public override string ToString() => $" \"{CategoryId}\", \"{DisplayName}\", \"{DomainId}\"";
    }
}
