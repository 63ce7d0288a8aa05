namespace Lanletro.Shared.Models;

/// <summary>お気に入りに登録されたメニュー項目。</summary>
public record FavoriteItem(string MenuId);
