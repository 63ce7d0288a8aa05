/*
 * Defines the data shapes of the qualification master: the row exchanged with the service, the
 * import row whose text columns are bound by ImportColumn attributes, and the grid row copied from
 * a service row.
 */
using System.ComponentModel.DataAnnotations;
using Lanletro.Shared.Import;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.GALLENO.Services.Qualification;

public class QualificationDto {
    public QualificationSeq 資格SEQ { get; set; }
    public string 資格コード { get; set; } = "";
    public string 資格名称 { get; set; } = "";
    public int 資格手当 { get; set; }

    /// <summary>
    /// A shallow copy, which the in-memory service uses to hand out rows that callers can edit
    /// without touching its store.
    /// </summary>
    public QualificationDto Clone() => (QualificationDto)MemberwiseClone();
}

public class QualificationImportRowDto {
    [ImportColumn("資格コード", Required = true)]
    public string? 資格コード { get; set; }

    [ImportColumn("資格名称", Required = true)]
    public string? 資格名称 { get; set; }

    /// <summary>
    /// Kept as text. Blank input passes validation, and the in-memory import parses it with
    /// int.TryParse.
    /// </summary>
    [ImportColumn("資格手当")]
    public string? 資格手当 { get; set; }
}

/// <summary>資格グリッド行。</summary>
public sealed class QualificationListRow {
    public QualificationSeq 資格SEQ { get; set; }
    public string 資格コード { get; set; } = "";
    public string 資格名称 { get; set; } = "";
    public int 資格手当 { get; set; }

    public static QualificationListRow FromDto(QualificationDto d) => new() {
        資格SEQ = d.資格SEQ,
        資格コード = d.資格コード,
        資格名称 = d.資格名称,
        資格手当 = d.資格手当
    };

    public QualificationListRow Clone() => (QualificationListRow)MemberwiseClone();
}
