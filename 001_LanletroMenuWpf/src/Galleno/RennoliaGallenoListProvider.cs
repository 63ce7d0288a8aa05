/*
 * Loads the office list from the SHMSTR01.DB Access database in the legacy system's data directory
 * and turns each row into a GallenoDto. GetGallenoListAsync gets a DataTable from
 * AccessDBController.GetGallenoList. If that call throws for any reason, the error is logged as a
 * warning and an empty list is returned instead. Rows whose 事業所コード value GallenoCode.TryCreate
 * rejects are logged and dropped, so the result can hold fewer items than the table. Every DTO has
 * an unset sequence number and a 契約満期 value of false.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Lanletro.Shared.Data.AccessDb;
using Lanletro.Shared.Galleno;
using Lanletro.Shared.Models;
using Lanletro.Shared.Settings;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Menu.Wpf.Galleno;

/// <summary>
/// 事業所一覧プロバイダー実装
/// SHMSTR01.DBから直接事業所一覧を取得
/// 
/// 責務:
/// - SHMSTR01.DBへの直接アクセス(AccessDBController使用)
/// - 事業所一覧の取得
/// 
/// 呼ばれ方:
/// - DomainServiceRegistration.AddWpfDomainServices()でシングルトン登録される
/// 
/// AccessDBController.GetGallenoList との使い分け:
/// - AccessDBController.GetGallenoList: 静的メソッド、DataTableを返す
/// - RennoliaGallenoListProvider: インスタンスメソッド、GallenoDtoのリストを返す
/// </summary>
public class RennoliaGallenoListProvider : IGallenoListProvider
{
    /// <summary>
    /// Supplies DataDirectory as the connection path, along with the other directory values that
    /// are only logged.
    /// </summary>
    private readonly ILegacySystemService _legacySystem;
    private readonly ILogger<RennoliaGallenoListProvider> _logger;
    
    public RennoliaGallenoListProvider(
        ILegacySystemService legacySystem,
        ILogger<RennoliaGallenoListProvider> logger)
    {
        _legacySystem = legacySystem;
        _logger = logger;
    }
    
    /// <summary>
    /// 事業所一覧を取得
    /// </summary>
    public async Task<IReadOnlyList<GallenoDto>> GetGallenoListAsync()
    {
        _logger.LogInformation("事業所選択(現行型)-- 開始 --");
        
        // AccessDB接続情報の構築
        var accessDbModel = new AccessDBModel
        {
            DbName = "SHMSTR01.DB"
        };
        
        // データディレクトリを接続先パスとして使用
        var dataPath = _legacySystem.DataDirectory;
        _logger.LogDebug(
            "AccessDB 接続パス解決: AspFlg={AspFlg}, IsAsp={IsAsp}, ApliDirectory={ApliDir}, SettingDirectory={SettingDir}, DataDirectory={DataDir}",
            _legacySystem.AspFlg, _legacySystem.IsAsp,
            _legacySystem.ApliDirectory, _legacySystem.SettingDirectory, _legacySystem.DataDirectory);
        
        // SHMSTR01.DBから事業所一覧を取得
        // ドライバ未インストール等で接続に失敗した場合は一覧取得失敗として扱い
        // 空リストを返す(例外処理)
        DataTable dt;
        try
        {
            dt = await AccessDBController.GetGallenoList(accessDbModel, dataPath);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "AccessDB への接続に失敗したため事業所一覧を空で返します。ドライバ未インストールの可能性があります。");
            // Callers get zero items both here and for an empty table, so they cannot tell a
            // failed connection from no data.
            return Array.Empty<GallenoDto>();
        }
        
        // DataTableからJgyDtoリストに変換
        // 事業所コードを値オブジェクトに変換し、
        // 数値変換不可・範囲外は一覧から除外する
        var gallenoList = new List<GallenoDto>();
        foreach (DataRow row in dt.Rows)
        {
            // The ?. only catches a null cell value. A database NULL arrives as DBNull, whose
            // ToString gives an empty string, and that string then goes to TryCreate.
            var rawCode = row["事業所コード"]?.ToString();
            if (!GallenoCode.TryCreate(rawCode, out var code))
            {
                _logger.LogWarning(
                    "事業所コード '{Code}' が不正 (数値変換不可または範囲外 0～999999) のため一覧から除外します。",
                    rawCode);
                // One bad row is skipped and the loop goes on, so a single invalid code does not
                // empty the whole list.
                continue;
            }
            gallenoList.Add(new GallenoDto(
                Seq: GallenoSeq.Unset, // 事業所連番は未設定
                Code: code,
                Name: row["事業所名称"]?.ToString() ?? "",
                Kana: row["名称フリガナ"]?.ToString() ?? "",
                契約満期: false // 現行型の一覧は契約満期を持たない
            ));
        }
        
        _logger.LogInformation("事業所選択(現行型)-- 取得完了:{Count}件 --", gallenoList.Count);
        
        // AsReadOnly wraps the list rather than copying it, so callers get a view they cannot add
        // to.
        return gallenoList.AsReadOnly();
    }
}
