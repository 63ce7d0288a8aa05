namespace Lanletro.Domain.GALLENO.Services.Office;

/// <summary>
/// 还原操作的结果（含错误消息）。
/// </summary>
/// <param name="Value">结果值</param>
/// <param name="Error">错误消息</param>
public readonly record struct TaxOfficeRevertResult(string Value, string Error);
