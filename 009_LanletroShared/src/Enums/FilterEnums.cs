namespace Lanletro.Shared.Filtering;

/// <summary>キーワード検索で複数語をどう扱うか。</summary>
public enum NsKeywordMode
{
    /// <summary>すべての語を含む（AND。既定値）。</summary>
    All,
    /// <summary>いずれかの語を含む（OR）。</summary>
    Any,
}

/// <summary>比較演算子。</summary>
public enum NsCompareOp
{
    /// <summary>条件なし（既定値）。</summary>
    None,
    Equal,
    NotEqual,
    Less,
    LessOrEqual,
    Greater,
    GreaterOrEqual,
    /// <summary>V1 以上 V2 以下。</summary>
    Between,
}
