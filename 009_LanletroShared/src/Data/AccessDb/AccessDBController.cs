/*
 * Runs fixed read-only SELECTs against the Access file named in the model. Each call opens its own
 * helper connection and closes it in finally, so the connection is released even when the query
 * throws. Each method returns every row of one table as a DataTable.
 */
using System.Data;
using System.Text;
using System.Runtime.Versioning;

namespace Lanletro.Shared.Data.AccessDb;

[SupportedOSPlatform("windows")]
public class AccessDBController
{
	/// <summary>
	/// 事業所一覧取得
	/// </summary>
	public static async Task<DataTable> GetGallenoList(AccessDBModel model, string dbFolder)
	{
		var sb = new StringBuilder();
		sb.AppendLine(@"SELECT *")
			.AppendLine(@"FROM 事業所基本")
			.AppendLine(@"ORDER BY 事業所コード");

		var dbCon = new AccessDBAdoHelper(dbFolder);
		dbCon.Open(model.DbName);
		try
		{
			return await dbCon.SelectSql(sb.ToString(), null);
		}
		finally
		{
			dbCon.Close();
		}
	}
	/// <summary>
	/// 社労士マスター取得
	/// </summary>
	public static async Task<DataTable> GetSrMst(AccessDBModel model, string dbFolder)
	{
		var sb = new StringBuilder();
			sb.AppendLine(@"SELECT * FROM 社労士マスター");

		var dbCon = new AccessDBAdoHelper(dbFolder);
		dbCon.Open(model.DbName);

		try
		{
			return await dbCon.SelectSql(sb.ToString(), null);
		}
		finally
		{
			dbCon.Close();
		}
	}
}
