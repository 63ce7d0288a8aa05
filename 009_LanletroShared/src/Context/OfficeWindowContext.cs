using Lanletro.Shared.ValueObjects;

namespace Lanletro.Shared.Context;

/// <summary> 처리대상창이 KU01290 또는 새창(UD01930)에서 지원받는 대상사무소 정보 </summary>
public sealed record OfficeWindowContext(GallenoSeq OfficeSeq, string OfficeName, string OfficeCode = "");
