namespace Lanletro.Domain.GALLENO.Services.Location;

/// <summary>事業場一覧の表示用データ構造（サーバー状態＋楽観作成の暫定行）。</summary>
public readonly record struct LocationDisplayEntry(LocationDto Location, bool Provisional);
