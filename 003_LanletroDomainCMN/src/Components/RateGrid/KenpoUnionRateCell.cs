namespace Lanletro.Domain.CMN.Components.RateGrid
{
    /// <summary>
    /// 協会けんぽ（組合）の保険料率グリッドのセルを表す構造体。
    /// </summary>
    public readonly record struct KenpoUnionRateCell(
        KenpoUnionRateItem Item,
        KenpoUnionRateRow Row
    );
}
