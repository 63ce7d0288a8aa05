namespace Lanletro.Domain.GALLENO.Services.Office
{
    /// <summary>日付入力形式（事業所.日付入力形式）の値と判定の補助。</summary>
    /// <remarks>
    /// <para>列は 1 = 和暦、2 = 西暦で格納される。</para>
    ///
    /// <para>和暦（1）と西暦（2）以外の値は和暦側へ倒すフォールバック。
    /// UI からは和暦固定である（<c>OfficeDetailWorkMapper.FromOfficeDto</c> で日付入力形式 = "1" 固定）。</para>
    /// </remarks>
    public static class DateFormat
    {
        /// <summary>和暦。</summary>
        public const string Japanese = "1";

        /// <summary>西暦。</summary>
        public const string Western = "2";

        /// <summary>保存されている値（1/2）から和暦表示かどうかを返す。</summary>
        public static bool IsJapanese(string code) => code != Western;
    }
}
