namespace Lanletro.Domain.Home.Features.Notice;

/// <summary>
/// お知らせを開くために書き出す HTML の置き場所（一時フォルダ）。前日以前に書いたものを消す。
/// </summary>
public class NoticeFileCleaner
{
    public string Directory { get; } = Path.Combine(Path.GetTempPath(), "Lanletro", "Notices");

    public void DeleteExpired()
    {
        if (!System.IO.Directory.Exists(Directory))
        {
            return;
        }
        foreach (var file in System.IO.Directory.GetFiles(Directory, "*.html"))
        {
            // A file still open in the browser cannot be deleted; it goes on a later run.
            try
            {
                if (File.GetLastWriteTime(file) < DateTime.Today) File.Delete(file);
            }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }
        }
    }
}
