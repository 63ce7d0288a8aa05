/*
 * Marks a page or dialog that can report unsaved changes.
 */
namespace Lanletro.Shared.Dirty;

/// <summary>未保存の変更を持ち得る画面・ダイアログ。</summary>
public interface IDirtyAware
{
    bool HasUnsavedChanges { get; }
}
