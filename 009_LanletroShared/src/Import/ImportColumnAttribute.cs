/*
 * Marks a model property with the file header that ImportBindingMapper uses as its schema key, and
 * with the type its cell is converted by.
 */
using System;

namespace Lanletro.Shared.Import;

/// <summary>
/// 取込モデルプロパティにファイル側の見出し名を付ける。ImportBindingMapper 用。
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public sealed class ImportColumnAttribute : Attribute
{
    public ImportColumnAttribute(string header) => Header = header;

    public string Header { get; }

    public ImportColumnType Type { get; init; } = ImportColumnType.Text;

    public bool Required { get; init; }
}
