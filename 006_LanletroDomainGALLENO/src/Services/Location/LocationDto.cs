/*
 * Holds one location record as mutable properties, and every string starts empty. The prefecture
 * name is not stored: each read finds it by matching the prefecture code against the prefecture
 * list, and yields empty when nothing matches. The three address setters turn null into empty.
 * Clone makes a shallow member-wise copy.
 */
using Lanletro.Domain.GALLENO.Services.Geography;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.GALLENO.Services.Location
{
    /// <summary>
    /// 事業場情報の完全なデータ構造（19フィールド）
    /// </summary>
    public class LocationDto
    {
        // 識別子フィールド
        public LocationSeq 事業場SEQ { get; set; }
        /// <summary>
        /// The code is kept as assigned; display ordering canonicalizes it separately before
        /// comparing.
        /// </summary>
        public string 事業場コード { get; set; } = "";

        // 基本情報フィールド
        public string 事業場名称 { get; set; } = "";
        public string 事業場カナ名 { get; set; } = "";

        // 住所情報フィールド
        public string 郵便番号 { get; set; } = "";
        public string 都道府県コード { get; set; } = "";
        /// <summary>
        /// These start empty and their setters fold null to empty, so 住所1 to 住所3 never return null.
        /// </summary>
        private string _住所1 = "";
        private string _住所2 = "";
        private string _住所3 = "";

        // 派生データは保存しない（都道府県コードから求める）。
        public string 都道府県名 =>
            JapanPrefectures.All.Where(p => p.Code == 都道府県コード).Select(p => p.Name).FirstOrDefault() ?? "";

        // セッター側で正規化する（null を "" に畳む）。
        public string 住所1
        {
            get => _住所1;
            set => _住所1 = value ?? "";
        }

        public string 住所2
        {
            get => _住所2;
            set => _住所2 = value ?? "";
        }

        public string 住所3
        {
            get => _住所3;
            set => _住所3 = value ?? "";
        }
        public string 住所カナ1 { get; set; } = "";
        public string 住所カナ2 { get; set; } = "";
        public string 住所カナ3 { get; set; } = "";
        public string 電話番号 { get; set; } = "";

        /// <summary>浅い複製を返す。</summary>
        public LocationDto Clone() => (LocationDto)MemberwiseClone();
        /// <summary>
        /// Unlike 住所1 to 住所3, these auto-properties store whatever is assigned, including null.
        /// </summary>
        public string FAX番号 { get; set; } = "";
        public string 代表者氏名 { get; set; } = "";
        public string 代表者カナ氏名 { get; set; } = "";
        public string 代表者職名 { get; set; } = "";
    }
}
