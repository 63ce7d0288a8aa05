using Lanletro.Shared.Import;

namespace Lanletro.Shared.Models.Import
{
    /// <summary>
    /// 列間リンク 1 件。リンク元のグリッド列と、その値の扱い方を持つ。
    /// </summary>
    /// <param name="ColId">リンク元グリッド列の ColId（列識別子）</param>
    /// <param name="Method">リンク元の値の扱い方</param>
    public record ImportLink(
        string ColId,
        ImportLinkMethod Method);

    /// <summary>
    /// 確定イベントの引数。
    /// 「このファイルを、どの目的語に、どうして紐付けたか」を束ねる。
    /// ファイルの中身と、すべてのインポート目的語の紐付けを
    /// 1 つにまとめているので、呼び元はこれだけ受け取れば
    /// ファイル本体はもちろん紐付けの情報もすべて手にできる。
    ///
    /// 各辞書のキーはインポート元テーブル。
    /// </summary>
    /// <param name="FileData">取り込んだファイルそのもの</param>
    /// <param name="HeadMode">ヘッダー取扱い（有り / 無し）</param>
    /// <param name="BindPerTable">グリッド列 → インポート元テーブル別の目的語</param>
    /// <param name="LinkPerTable">同ファイル内の列間リンクを、
    /// インポート元テーブル別に持つ</param>
    /// <param name="ChoicesPerTable">選択肢値グリッドで「どの目的語のどの取込値を
    /// どういう対応先にするか」を、インポート元テーブル別に持つ</param>
    public record ImportConfirmedArgs(
        ImportFileData FileData,
        ImportHeadMode HeadMode,
        Dictionary<string, Dictionary<string, string>> BindPerTable,
        Dictionary<string, Dictionary<string, List<ImportLink>>> LinkPerTable,
        Dictionary<string, Dictionary<string, Dictionary<string, string>>> ChoicesPerTable)
    {
        // 確定時点で見つかった入力値の不整合。
        private readonly List<Lanletro.Shared.Import.ImportError> _validationErrors = new();
        /// <summary>
        /// Only ReportValidationFailed assigns this, and only to true, so no member here turns a
        /// failed record back into a passing one.
        /// </summary>
        public bool Failed { get; private set; }
        /// <summary>
        /// Read-only view over the same list, so callers see the latest reported errors but cannot
        /// change them.
        /// </summary>
        public IReadOnlyList<Lanletro.Shared.Import.ImportError> ValidationErrors => _validationErrors;
        /// <summary>
        /// Marks the record failed even when errors is empty.
        /// </summary>
        public void ReportValidationFailed(IEnumerable<Lanletro.Shared.Import.ImportError> errors)
        {
            Failed = true;
            // Cleared first so each call replaces the earlier errors instead of adding to them.
            _validationErrors.Clear();
            _validationErrors.AddRange(errors);
        }

        /// <summary>
        /// 開いているテーブル 1 つぶんのMap（グリッド列 → 目的語）。
        /// </summary>
        public Dictionary<string, string> Bind => BindPerTable.Count > 0 ? BindPerTable.Values.First() : new();

        /// <summary>
        /// 開いているテーブル 1 つぶんの列間リンク（目的語 → リンク元）。
        /// </summary>
        public Dictionary<string, List<ImportLink>> Link => LinkPerTable.Count > 0 ? LinkPerTable.Values.First() : new();

        /// <summary>
        /// 開いているテーブル 1 つぶんの選択肢値の対応付け（目的語 → 取込値 → 対応先）。
        /// </summary>
        public Dictionary<string, Dictionary<string, string>> Choices => ChoicesPerTable.Count > 0 ? ChoicesPerTable.Values.First() : new();
    }
}
