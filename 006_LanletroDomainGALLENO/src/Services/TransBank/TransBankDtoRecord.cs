using System;
using Lanletro.Shared;
using Lanletro.Shared.Primitives;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.GALLENO.Services.TransBank;

/// <summary>
/// 取引銀行 Row DTO (tbl_取引銀行 の主要列 + コード名称行)。
/// 一覧取得時の戻り値に使用する。
/// </summary>
public sealed record TransBankDto(
    /// <summary>事業所SEQ (所属事業所)</summary>
    Jgy事業所SEQ? 事業所SEQ,

    /// <summary>取引銀行SEQ (PK)</summary>
    TransBankSeq 取引銀行SEQ,

    /// <summary>取引銀行コード</summary>
    string? 取引銀行コード,

    /// <summary>銀行コード (4桁)</summary>
    ZenginCode 全銀コード,

    /// <summary>支店コード (3桁)</summary>
    BranchCode 支店コード,

    /// <summary>預金種目 (1: 普通 / 2: 当座 / 9: その他)</summary>
    DepositType? 預金種目,

    /// <summary>口座番号</summary>
    string? 口座番号,

    /// <summary>口座名義</summary>
    string? 口座名義,

    /// <summary>口座名義カナ</summary>
    string? 口座名義カナ,

    /// <summary>旧コード (全銀が存在しない銀行のみ)</summary>
    string? 旧コード,

    /// <summary>事業者コード (FBレコード作成に使用)</summary>
    string? 事業者コード,

    /// <summary>作成日時</summary>
    DateTime? 作成日時);
