/*
 * Holds one fund-organisation master record as mutable properties, which the in-memory service
 * copies field by field and matches by code.
 */
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.CMN.Services.KikinOrg;

public class KikinOrgDto
{
	public KikinOrgSeq 基金団体SEQ { get; set; }
	/// <summary>
	/// Declared non-null but starts as null! until it is assigned.
	/// </summary>
	public string 基金団体コード { get; set; } = null!;
	public string 基金団体名称 { get; set; } = null!;
	public string? 基金番号 { get; set; }
	public string? 都道府県コード { get; set; }
	public string? 郵便番号 { get; set; }
	public string? 住所1 { get; set; }
	public string? 住所2 { get; set; }
	public string? 住所3 { get; set; }
	public string? 電話番号 { get; set; }
	public string? FAX番号 { get; set; }
	public string? 厚年料率設定区分 { get; set; }
	public string? 六五歳以上設定区分 { get; set; }
	public string? 賞与設定区分 { get; set; }
	public string? 共済区分 { get; set; }
}
