/*
 * Bundles the editable master row with the rate card editor; LoadMaster replaces Master with a
 * fresh row built from the DTO, while Rates stays the same instance.
 */
using Lanletro.Shared.Domain;

namespace Lanletro.Domain.CMN.Services.KikinOrg
{
    /// <summary>基金団体マスタ画面の作業集約（NSO01041相当）。マスタ行と料率カード集合を束ねる。</summary>
    public sealed class KikinOrgEditWork : IAggregateRoot
    {
        public KikinOrgMasterEdit Master { get; set; } = new KikinOrgMasterEdit();

        public KikinOrgRateEdit Rates { get; } = new KikinOrgRateEdit();

        public void LoadMaster(KikinOrgDto d) => Master = KikinOrgMasterEdit.FromDto(d);
    }
}
