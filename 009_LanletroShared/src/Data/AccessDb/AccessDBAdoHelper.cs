/*
 * Wraps one Jet OLE DB connection to an Access file in a given folder, along with an optional
 * transaction that later commands join. Callers build it with the folder, then call Open with a
 * file name; when no password is given, one is looked up by that name. They then run SelectSql as
 * often as needed and finish with Close, which releases both connection and transaction. SelectSql
 * rebuilds the named parameters in the order they appear in the SQL, because OLE DB binds
 * parameters by position rather than by name.
 */
using System.Data;
using System.Data.OleDb;
using System.Runtime.Versioning ;

namespace Lanletro.Shared.Data.AccessDb;

[SupportedOSPlatform("windows")]
public class AccessDBAdoHelper
{
	private OleDbConnection _dbcon;
	private OleDbTransaction _dbtrans;
	private readonly string _dbfolder;
	private string _dbpath = "";

	public AccessDBAdoHelper(string dbFolder)
	{
		// Makes the folder end with a backslash so Open can append the file name directly, e.g.
		// "dir" becomes "dir\" while "dir\" is kept as is.
		_dbfolder = Right(dbFolder, 1) != @"\" ? dbFolder + @"\" : dbFolder;
	}

	public void Open(string dbName, string password = "")
	{
		if (string.IsNullOrEmpty(password))
		{
			// An empty or omitted password falls back to the name-based lookup, which gives an
			// empty string for file names it does not know.
			password = GetPassword(dbName);
		}
		_dbpath = _dbfolder + dbName;
		string communication = $"Provider=Microsoft.Jet.OLEDB.4.0;Data Source={_dbpath};Jet OLEDB:Database Password={password};";
		_dbcon = new OleDbConnection(communication);
		// Open must come before SelectSql; BeginTrans does nothing while no connection exists.
		_dbcon.Open();
	}
	public void Close()
	{
		if (_dbcon != null)
		{
			_dbcon.Close();
			_dbcon.Dispose();
			_dbcon = null;
		}
		// The transaction is disposed without a commit, so callers must call CommitTrans before
		// Close to keep their changes.
		if (_dbtrans != null)
		{
			_dbtrans.Dispose();
			_dbtrans = null;
		}
	}
	public async Task<DataTable> SelectSql(string sql, Dictionary<string, object>? parameters = null)
	{
		using var cmd = new OleDbCommand();
		var dt = new DataTable();

		cmd.Connection = _dbcon;
		// A command on a connection with a pending local transaction must carry that transaction,
		// or OLE DB refuses to execute it.
		if (_dbtrans != null)
		{
			cmd.Transaction = _dbtrans;
		}
		cmd.CommandText = ToStr(sql);
		cmd.CommandType = CommandType.Text;
		cmd.CommandTimeout = 60;

		// Parameters arrive in SQL order from GetParameter, which is the order OLE DB uses to bind
		// them.
		foreach (var param in GetParameter(sql, parameters))
		{
			cmd.Parameters.AddWithValue(param.Key, param.Value);
		}
	
		using var reader = await cmd.ExecuteReaderAsync();
		// DataTable.Load reads every row before returning, so the reader can be disposed as soon
		// as the method ends.
		dt.Load(reader);

		return dt;
	}
	public string GetPassword(string dbName)
	{
		string dataFileName = ToStr(dbName).ToUpper();
		// Matching uses the trimmed, upper-cased name, so "shmstr01.db " matches; any name
		// starting with SHUR053 shares one entry, and all other names get an empty string.
		string password = dataFileName switch
		{
			"SHMSTR00.DB" => "DB_PASSWORD_SHMSTR00",
			"SHMSTR01.DB" => "DB_PASSWORD_SHMSTR01",
			"SHMSTR02.DB" => "DB_PASSWORD_SHMSTR02",
			"SHMSTR03.DB" => "DB_PASSWORD_SHMSTR03",
			"SHMSTR04.DB" => "DB_PASSWORD_SHMSTR04",
			"SHMSTR05.DB" => "DB_PASSWORD_SHMSTR05",
			"SHMSTR06.DB" => "DB_PASSWORD_SHMSTR06",
			"SHMSTR07.DB" => "DB_PASSWORD_SHMSTR07",
			"SHMSTR08.DB" => "DB_PASSWORD_SHMSTR08",
			"SHMSTR09.DB" => "DB_PASSWORD_SHMSTR09",
			"SHMSTR10.DB" => "DB_PASSWORD_SHMSTR10",
			"SHMSTR11.DB" => "DB_PASSWORD_SHMSTR11",
			"SHMSTR12.DB" => "DB_PASSWORD_SHMSTR12",
			"SHMSTR13.DB" => "DB_PASSWORD_SHMSTR13",
			"SHMSTR15.DB" => "DB_PASSWORD_SHMSTR15",
			"SHMSTR20.DB" => "DB_PASSWORD_SHMSTR20",
			"SHMSTR91.DB" => "DB_PASSWORD_SHMSTR91",
			"SHMSTRAB.DB" => "DB_PASSWORD_SHMSTRAB",
			"SHLG0000.DB" => "DB_PASSWORD_SHLG0000",
			"KANCHOMSTR.DB" => "",
			_ when Left(dataFileName, 7) == "SHUR053" => "DB_PASSWORD_SHUR053",
			_ => ""
		};

		return password;
	}
	public void BeginTrans()
	{
		if (_dbcon == null)
		{
			return;
		}
		_dbtrans = _dbcon.BeginTransaction();
	}
	public void CommitTrans()
	{
		// Commit and rollback do nothing when BeginTrans was never called or found no open
		// connection.
		_dbtrans?.Commit();
	}
	public void RollbackTrans()
	{
		_dbtrans?.Rollback();
	}

	/// <summary>
	/// SQL 中の出現順にパラメータを作り直して返す
	/// </summary>
	private Dictionary<string, object> GetParameter(string sql, Dictionary<string, object>? parameters)
	{
		var newParams = new Dictionary<string, object>();
		if (parameters == null)
		{
			return newParams;
		}

		var pairs = new List<(string Name, object Value, int Index)>();
		foreach (var param in parameters)
		{
			// Each key must be non-blank and start with @, otherwise the call throws before any
			// SQL runs.
			if (string.IsNullOrEmpty(ToStr(param.Key)))
			{
				throw new Exception("パラメータ名が指定されていません。");
			}
			if (Left(ToStr(param.Key), 1) != "@")
			{
				throw new Exception("パラメータ名が不正です。先頭に @ が必要です。パラメータ名=[" + param.Key + "]");
			}

			int idx = sql.IndexOf(param.Key, StringComparison.Ordinal);
			bool matched = false;
			while (idx >= 0)
			{
				int endIdx = idx + param.Key.Length;
				// Counts as a match only if followed by whitespace, a semicolon, a comma, ")" or
				// the end of the SQL, so "@a" inside "@ab" is skipped.
				if (endIdx >= sql.Length || char.IsWhiteSpace(sql[endIdx]) || ";,)".Contains(sql[endIdx]))
				{
					// Every whole-token occurrence is recorded with its position, so a parameter
					// used twice in the SQL adds two entries here.
					pairs.Add((param.Key, param.Value, idx));
					matched = true;
				}
				idx = endIdx < sql.Length ? sql.IndexOf(param.Key, endIdx, StringComparison.Ordinal) : -1;
			}

			// A supplied parameter that the SQL never uses is an error rather than being ignored.
			if (!matched)
			{
				throw new Exception("パラメータ名が SQL 中に見つかりません。パラメータ名=[" + param.Key + "]");
			}
		}

		foreach (var p in pairs.OrderBy(p => p.Index))
		{
			// Keys are parameter names, so a name that occurs more than once is stored only once.
			newParams[p.Name] = p.Value;
		}

		return newParams;
	}
	private static string ToStr(object value) => (value?.ToString()?.Trim() ?? "");
	/// <summary>
	/// Left and Right return "" for null or a negative length, and clamp when the string is
	/// shorter than asked.
	/// </summary>
	private static string Left(string str, int len) =>
		(len < 0 || str == null) ? "" : str.Length > len ? str[..len] : str;
	private static string Right(string str, int len) =>
		(len < 0 || str == null) ? "" : str.Length > len ? str[^len..] : str;
}
