using System.Text;

namespace Lanletro.Shared.Extensions
{
    /// <summary>
    /// バイト数での長さと切り出し。既定のエンコーディングは Shift_JIS（全角 2 バイト・半角 1 バイト）。
    /// </summary>
    public static class StringSliceExtensions
    {
        private static readonly Encoding ShiftJis = CreateShiftJis();

        private static Encoding CreateShiftJis()
        {
            // Shift_JIS is not built into .NET Core; the code-page provider must be registered first.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            return Encoding.GetEncoding("Shift_JIS");
        }

        /// <summary>バイト数。null は 0。</summary>
        public static int ByteLen(this string? value, Encoding? encoding = null) =>
            value is null ? 0 : (encoding ?? ShiftJis).GetByteCount(value);

        /// <summary>
        /// 先頭から maxBytes バイトに収まる分を返す。全角文字を途中で切らないので、1 バイト短くなることがある。
        /// </summary>
        public static string ByteLeft(this string? value, int maxBytes)
        {
            if (string.IsNullOrEmpty(value) || maxBytes <= 0) return "";
            int bytes = 0, length = 0;
            while (length < value.Length)
            {
                var charLength = char.IsSurrogatePair(value, length) ? 2 : 1;
                var charBytes = ShiftJis.GetByteCount(value.AsSpan(length, charLength));
                if (bytes + charBytes > maxBytes) break;
                bytes += charBytes;
                length += charLength;
            }
            return value[..length];
        }
    }
}
