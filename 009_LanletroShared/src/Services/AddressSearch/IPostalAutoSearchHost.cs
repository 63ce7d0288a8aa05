/*
 * Contract for a form that owns postal code and address fields. PostalAutoSearchController reads
 * and writes these fields and calls the default no-op hooks at each stage of a search.
 */
using System;

namespace Lanletro.Shared.Services.AddressSearch;

public interface IPostalAutoSearchHost
{
    string PostalCode { get; set; }
    string PrefectureCode { get; set; }
    string Address1 { get; set; }
    string Address2 { get; set; }
    Guid WindowId { get; }
    string BuildSubWindowTitle(params string[] tail);
    string AddressSearchKey => $"ns-address-search-{GetType().FullName}-{WindowId}";
    string? PrefectureName(string code) => null;
    void OnAutoSearchStarting() { }
    void OnAddressNotFound() { }
    void OnAddressApplied(AddressDto picked) { }
    void OnPostalCodeApplied() { }
    void OnSearchReturned(bool addressApplied) { }
}
