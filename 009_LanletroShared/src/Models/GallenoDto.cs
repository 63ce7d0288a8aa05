using Lanletro.Shared.ValueObjects;

namespace Lanletro.Shared.Models;

/// <summary>
/// USER データ転送オブジェクト（加盟店)
/// </summary>
public record GallenoDto(
    GallenoSeq Seq = default,
    GallenoCode Code = default,
    string Name = "",
    string Kana = "",
    bool 契約満期 = false);
