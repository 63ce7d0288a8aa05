using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.CMN.Services.KenpoUnion
{
    /// <summary>
    /// 健康保険組合マスタのデータ転送オブジェクト
    /// </summary>
    public class KenpoUnionDto
    {
        /// <summary>
        /// 健保組合SEQ
        /// </summary>
        public KenpoUnionSeq 健保組合SEQ { get; set; }

        /// <summary>
        /// 健保組合コード
        /// </summary>
        public string 健保組合コード { get; set; }

        /// <summary>
        /// 健保組合名称
        /// </summary>
        public string 健保組合名称 { get; set; }

        /// <summary>
        /// 保険者番号
        /// </summary>
        public string 保険者番号 { get; set; }

        /// <summary>
        /// 都道府県コード
        /// </summary>
        public string 都道府県コード { get; set; }

        /// <summary>
        /// 郵便番号
        /// </summary>
        public string 郵便番号 { get; set; }

        /// <summary>
        /// 住所1
        /// </summary>
        public string 住所1 { get; set; }

        /// <summary>
        /// 住所2
        /// </summary>
        public string 住所2 { get; set; }

        /// <summary>
        /// 電話番号
        /// </summary>
        public string 電話番号 { get; set; }

        /// <summary>
        /// FAX番号
        /// </summary>
        public string FAX番号 { get; set; }

        /// <summary>
        /// 健組介護保険料調整方法
        /// </summary>
        public string 健組介護保険料調整方法 { get; set; }

        /// <summary>
        /// 健組調整保険料調整方法
        /// </summary>
        public string 健組調整保険料調整方法 { get; set; }

        /// <summary>
        /// メモ
        /// </summary>
        public string メモ { get; set; }

        /// <summary>
        /// 資格取得届名称
        /// </summary>
        public string 資格取得届名称 { get; set; }

        /// <summary>
        /// 資格喪失届名称
        /// </summary>
        public string 資格喪失届名称 { get; set; }

        /// <summary>
        /// 算定基礎届名称
        /// </summary>
        public string 算定基礎届名称 { get; set; }

        /// <summary>
        /// 月額変更届名称
        /// </summary>
        public string 月額変更届名称 { get; set; }

        /// <summary>
        /// 賞与支払届名称
        /// </summary>
        public string 賞与支払届名称 { get; set; }

        /// <summary>
        /// 被扶養者異動届名称
        /// </summary>
        public string 被扶養者異動届名称 { get; set; }
    }
}
