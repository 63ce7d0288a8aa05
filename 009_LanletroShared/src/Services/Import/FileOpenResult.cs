/*
 * Keeps a chosen file's name and bytes; each OpenStream call wraps the same byte array in a fresh
 * MemoryStream.
 */
using System.IO;

namespace Lanletro.Shared.Services.Import;

/// <summary>ファイル選択結果。Stream は都度生成する(繰り返し取込で読み尽くされないように)。</summary>
public sealed class FileOpenResult
{
    public FileOpenResult(string fileName, byte[] bytes)
    {
        FileName = fileName;
        Bytes = bytes;
    }

    public string FileName { get; }
    public byte[] Bytes { get; }

    public MemoryStream OpenStream() => new(Bytes);
}
