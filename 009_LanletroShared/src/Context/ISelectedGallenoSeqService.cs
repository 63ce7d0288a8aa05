using System.ComponentModel;

namespace Lanletro.Shared.Context;

/// <summary>
/// 選択中の事業所（seq・名称・コード）。変更は PropertyChanged で通知する。
/// </summary>
public interface ISelectedGallenoSeqService : INotifyPropertyChanged
{
    int? SelectedGallenoSeq { get; }

    string? SelectedGallenoName { get; }

    string? SelectedGallenoCode { get; }

    /// <summary>選択を設定する。seq が null なら名称・コードも消える。</summary>
    void SetSelectedGallenoSeq(int? seq, string? name = null, string? code = null);
}
