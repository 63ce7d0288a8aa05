using Lanletro.Shared.Services.EventBus;

namespace Lanletro.Domain.CMN.Internal;

/// <summary>CMN 마스터가 변경된 뒤 화면들이 갱신되도록 발행하는 이벤트.</summary>
public record CmnMasterChangedEvent(
    string Master,
    CmnMasterChangeKind Kind = CmnMasterChangeKind.Saved) : IAppEvent;
