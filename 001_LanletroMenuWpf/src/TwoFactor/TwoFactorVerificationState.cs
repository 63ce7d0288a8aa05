/*
 * Persists a per-user record that two-factor verification succeeded. The record is JSON, encrypted
 * with Windows DPAPI for the current user account and kept in a single file under local
 * application data. MarkVerifiedAsync stamps it with the current UTC time and an expiry derived
 * from a configurable day count. IsVerifiedAsync decrypts it and accepts it only when the stored
 * user id matches exactly and the expiry is still in the future. ClearAsync deletes the file.
 * Every file access takes one semaphore, and failures are logged and end up as "not verified"
 * rather than thrown.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Menu.Wpf.TwoFactor;

/// <summary>
/// 検証完了マーカーをローカル DPAPI 暗号化ファイルへ保存する既定実装。
/// </summary>
/// <remarks>
/// 保存先:
/// <c>%LOCALAPPDATA%\rennolia\MsalCache\tfa_state.bin</c>（暗号化にアプリ固有の entropy を使用）
/// 有効期限は <c>TwoFactor:VerificationTtlDays</c>（既定 30 日）。
/// </remarks>
public sealed class TwoFactorVerificationState : ITwoFactorVerificationState
{
	/// <summary>
	/// Fallback used when the configuration key is absent or holds zero or a negative number.
	/// </summary>
	private const int DefaultTtlDays = 30;

	// キャッシュ系ファイルを既存ディレクトリへ収容
	private const string CacheDirName = "MsalCache";

	private const string FileName = "tfa_state.bin";

	/// <summary>
	/// Extra input to DPAPI: data protected with one value only decrypts with the same value, so
	/// changing it makes existing files fail to decrypt, and the next load deletes them as corrupt.
	/// </summary>
	private static readonly byte[] Entropy =
		Encoding.UTF8.GetBytes("Lanletro.Menu.TwoFactor.VerificationState.v1");

	private readonly TimeSpan _ttl;
	private readonly string _filePath;
	private readonly ILogger<TwoFactorVerificationState> _logger;
	/// <summary>
	/// A count of 1 makes this a mutual-exclusion lock, so load, save and delete never overlap
	/// within this instance.
	/// </summary>
	private readonly SemaphoreSlim _ioLock = new(1, 1);

	public TwoFactorVerificationState(
		IConfiguration configuration,
		ILogger<TwoFactorVerificationState> logger)
	{
		_logger = logger;

		// A missing key gives null and falls back to 30 days; a value such as 0 or -5 is logged
		// and also replaced by 30, so the TTL is always at least one day.
		var ttlDays = configuration.GetValue<int?>("TwoFactor:VerificationTtlDays") ?? DefaultTtlDays;
		if (ttlDays <= 0)
		{
			_logger.LogWarning(
				"TwoFactor:VerificationTtlDays が不正 ({Days}) のため既定 {Default} 日に補正します",
				ttlDays,
				DefaultTtlDays);
			ttlDays = DefaultTtlDays;
		}
		_ttl = TimeSpan.FromDays(ttlDays);

		var localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
		var cacheDir = Path.Combine(localAppData, "rennolia", CacheDirName);
		_filePath = Path.Combine(cacheDir, FileName);
	}

	/// <inheritdoc />
	public async Task<bool> IsVerifiedAsync(UserId userId)
	{
		if (string.IsNullOrWhiteSpace((string)userId))
		{
			return false;
		}

		var payload = await TryLoadAsync();
		if (payload is null)
		{
			_logger.LogDebug("2FA マーカー無し: UserId={UserId}", userId);
			return false;
		}

		// Ordinal comparison, so ids differing only in case do not match; a marker for another id
		// is rejected but left on disk.
		if (!string.Equals((string)payload.UserId, (string)userId, StringComparison.Ordinal))
		{
			_logger.LogInformation("2FA マーカーの UserId 不一致。無効として扱います");
			_logger.LogDebug(
				"2FA マーカーの UserId 不一致 (Saved={SavedUserId}, Current={UserId})。無効として扱います",
				payload.UserId,
				userId);
			return false;
		}

		// Compared in UTC; a marker whose ExpiresAt equals the current instant already counts as
		// expired.
		if (payload.ExpiresAt <= DateTimeOffset.UtcNow)
		{
			_logger.LogInformation("2FA マーカーの有効期限切れ: ExpiresAt={ExpiresAt}", payload.ExpiresAt);
			_logger.LogDebug(
				"2FA マーカーの有効期限切れ: UserId={UserId}, ExpiresAt={ExpiresAt}",
				userId,
				payload.ExpiresAt);
			return false;
		}

		return true;
	}

	/// <inheritdoc />
	public async Task MarkVerifiedAsync(UserId userId)
	{
		if (string.IsNullOrWhiteSpace((string)userId))
		{
			_logger.LogWarning("空の UserId でマーカー書き込み要求。無視します");
			return;
		}

		var now = DateTimeOffset.UtcNow;
		// With the default TTL, a marker written at 12:00 UTC expires at 12:00 UTC thirty days
		// later. There is one file for all users, so this overwrites any earlier marker.
		var payload = new MarkerPayload(userId, now, now + _ttl);
		await SaveAsync(payload);

		_logger.LogInformation(
			"2FA マーカーを書き込み: ExpiresAt={ExpiresAt} (TTL={TtlDays}日)",
			payload.ExpiresAt,
			_ttl.TotalDays);
		_logger.LogDebug(
			"2FA マーカーを書き込み: UserId={UserId}, ExpiresAt={ExpiresAt} (TTL={TtlDays}日)",
			userId,
			payload.ExpiresAt,
			_ttl.TotalDays);
	}

	/// <inheritdoc />
	public async Task ClearAsync()
	{
		// Taking the same lock as load and save keeps a concurrent write from interleaving with
		// the delete.
		await _ioLock.WaitAsync();
		try
		{
			if (File.Exists(_filePath))
			{
				File.Delete(_filePath);
				_logger.LogInformation("2FA マーカーを削除しました");
			}
		}
		catch (Exception ex)
		{
			_logger.LogWarning(ex, "2FA マーカーの削除に失敗");
		}
		finally
		{
			_ioLock.Release();
		}
	}

	private async Task<MarkerPayload?> TryLoadAsync()
	{
		await _ioLock.WaitAsync();
		try
		{
			if (!File.Exists(_filePath))
			{
				return null;
			}

			var protectedBytes = await File.ReadAllBytesAsync(_filePath);
			byte[] plain;
			try
			{
				// CurrentUser scope means only the same Windows account can decrypt; a file from
				// another account fails here and is removed.
				plain = ProtectedData.Unprotect(protectedBytes, Entropy, DataProtectionScope.CurrentUser);
			}
			catch (CryptographicException ex)
			{
				_logger.LogWarning(ex, "2FA マーカーの復号に失敗。破損とみなして削除します");
				TryDeleteFile();
				return null;
			}

			try
			{
				// A JSON literal null deserializes to null, which callers handle the same as a
				// missing file.
				return JsonSerializer.Deserialize<MarkerPayload>(plain);
			}
			catch (JsonException ex)
			{
				_logger.LogWarning(ex, "2FA マーカーの JSON 解析に失敗。破損とみなして削除します");
				TryDeleteFile();
				return null;
			}
		}
		catch (Exception ex)
		{
			// Other failures, such as I/O or access errors, return null without deleting the file.
			_logger.LogWarning(ex, "2FA マーカーの読み込みに失敗");
			return null;
		}
		finally
		{
			_ioLock.Release();
		}
	}

	private async Task SaveAsync(MarkerPayload payload)
	{
		await _ioLock.WaitAsync();
		try
		{
			// Created on every save so the first write succeeds; CreateDirectory does nothing when
			// the directory exists.
			var dir = Path.GetDirectoryName(_filePath);
			if (!string.IsNullOrEmpty(dir))
			{
				Directory.CreateDirectory(dir);
			}

			var plain = JsonSerializer.SerializeToUtf8Bytes(payload);
			var protectedBytes = ProtectedData.Protect(plain, Entropy, DataProtectionScope.CurrentUser);
			await File.WriteAllBytesAsync(_filePath, protectedBytes);
		}
		catch (Exception ex)
		{
			_logger.LogError(ex, "2FA マーカーの書き込みに失敗");
		}
		finally
		{
			_ioLock.Release();
		}
	}

	/// <summary>
	/// Runs only while TryLoadAsync holds _ioLock, so it does not take the lock itself;
	/// SemaphoreSlim is not reentrant and would block here.
	/// </summary>
	private void TryDeleteFile()
	{
		try
		{
			File.Delete(_filePath);
		}
		catch
		{
			// 後片付け失敗は無視する。
		}
	}

	/// <summary>
	/// Stored JSON shape; CompletedAt is written but never checked when loading.
	/// </summary>
	private sealed record MarkerPayload(
		UserId UserId,
		DateTimeOffset CompletedAt,
		DateTimeOffset ExpiresAt);
}
