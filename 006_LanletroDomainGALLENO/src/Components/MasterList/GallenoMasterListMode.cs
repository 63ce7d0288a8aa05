/*
 * Three modes for the master list: none, import or export.
 */
namespace Lanletro.Domain.GALLENO.Components.MasterList {
public enum GallenoMasterListMode { None, Import, Export }
}
