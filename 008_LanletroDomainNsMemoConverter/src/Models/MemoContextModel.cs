/*
 * Holds one memo's title and body, both empty strings until set.
 */
namespace Lanletro.Domain.NsMemoConverter.Models;

/// <summary>
/// ini のメモ本文から作るメモの件名と本文。
/// </summary>
public sealed class MemoContextModel
{
    public string Title { get; set; } = "";
    public string Body { get; set; } = "";
}
