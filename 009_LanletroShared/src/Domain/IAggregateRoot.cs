namespace Lanletro.Shared.Domain;

/// <summary>保存の単位になる編集データ（集約ルート）の目印。</summary>
public interface IAggregateRoot
{
}
