// Stand-in for the RFMS core library's API: the company's parameters from the RFMS database.
namespace Rfms.Core.Api
{
	public class Parameters
	{
		public int CustomerNumber { get; set; }
	}

	public static class RfmsApi
	{
		public static Parameters GetParameters(string username)
		{
			using (System.Data.SqlClient.SqlCommand cmd = DbLogon.SqlCommand)
			{
				cmd.CommandText = "SELECT CustomerNumber FROM [dbo].[Parameters]";
				return new Parameters { CustomerNumber = SqlHelper.ExecuteScalar<int>(cmd, 0) };
			}
		}
	}
}
