// Stand-in for the RFMS core library's DbLogon: settings and connections from the program's config.
using System.Configuration;
using System.Data.SqlClient;

namespace Rfms.Core
{
	public static class DbLogon
	{
		public static bool IsInitialized { get; private set; }
		public static string ApplicationName { get; set; }
		public static string Username { get; set; }
		public static string RfmsDir { get; private set; }

		public static void Initialize(bool showDialog)
		{
			RfmsDir = ConfigurationManager.AppSettings["RfmsDir"];
			IsInitialized = true;
		}

		public static SqlCommand SqlCommand => Open("Rfms");

		public static SqlCommand InsightsDBConnection => Open("Insights");

		static SqlCommand Open(string name)
		{
			SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(ConfigurationManager.ConnectionStrings[name].ConnectionString);
			builder.ApplicationName = ApplicationName;
			SqlConnection connection = new SqlConnection(builder.ConnectionString);
			connection.Open();
			return connection.CreateCommand();
		}
	}
}
