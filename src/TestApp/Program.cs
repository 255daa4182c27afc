/*
 * Runs a console smoke test of an RFMS Connect install. It sets up the database logon if needed,
 * prints the company id and any InsightsCompanyId lines from the RFMSConnect config file, then
 * runs count queries against the Insights and RFMS databases. On the RFMS database it checks for
 * the delete table and four delete triggers, then creates and drops a scratch table with a delete
 * trigger. The steps run in order, the first exception skips the rest and is printed by type, and
 * the window stays open 15 seconds either way.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.Threading;
using Rfms.Core;
using Rfms.Core.Api;

namespace TestApp
{
	class Program
	{
		static void Main(string[] args)
		{
			int companyId = 0;

			try
			{
				Console.Write("**************************************************\n" +
				              "  RFMS Connect Test App \n" +
				              "**************************************************\n");
				Console.WriteLine("Starting tests...");
				// Name and user are set only on first initialization, so an already initialized
				// logon keeps its own settings.
				if (!DbLogon.IsInitialized)
				{
					DbLogon.Initialize(false);
					DbLogon.ApplicationName = "RFMSConnectTestApp";
					DbLogon.Username = "RFMSConnect";
				}

				companyId = RfmsApi.GetParameters(DbLogon.Username).CustomerNumber;
				Console.WriteLine($@">>> RFMS Company Id: {companyId}");

				using (StreamReader reader = new StreamReader(DbLogon.RfmsDir + "\\RFMSConnect.exe.config"))
				{
					string line;
					// Reads the config line by line and echoes each trimmed line containing the
					// key, so nothing prints if it is absent; a missing file throws an IOException
					// caught below.
					while ((line = reader.ReadLine()) != null)
					{

						if (line.Contains("InsightsCompanyId"))
						{
							Console.WriteLine($@">>> Config File Settings  {line.Trim()}");
						}
					}
				}

				// check Insights DB connection
				using (SqlCommand insightDB = DbLogon.InsightsDBConnection)
				{
					insightDB.CommandText = "SELECT COUNT(*) FROM [dbo].[UploadHistory]";

					Console.WriteLine($"\n>>> Value Read From Azure Database [{SqlHelper.ExecuteScalar<int>(insightDB, -1)}]");
				}

				// check RFMS DB
				using (SqlCommand cmd = DbLogon.SqlCommand)
				{
					cmd.CommandText = "SELECT COUNT(*) FROM [dbo].[Header];";
					Console.WriteLine($@">>> Value Read From RFMS  Database [{SqlHelper.ExecuteScalar<int>(cmd, -1)}]");

					// Clearing before each new query stops the previous query's parameters from
					// being sent with the next one.
					cmd.Parameters.Clear();
					cmd.CommandText = "SELECT CASE WHEN EXISTS (SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_SCHEMA = @TableSchema AND  TABLE_NAME = @TableName) THEN 1 Else 0 END AS [Table_Exists]";
					cmd.Parameters.AddWithValue("@TableSchema", "RFMSConnect");
					cmd.Parameters.AddWithValue("@TableName", "Insight_DeleteTable");
					Console.WriteLine($"\n>>> FM Delete Table          [{SqlHelper.ExecuteScalar<int>(cmd, -1)}]");

					cmd.Parameters.Clear();
					cmd.CommandText = "SELECT CASE WHEN EXISTS(SELECT * FROM sys.objects WHERE [type]=@Type AND [name]=@Name) THEN 1 ELSE 0 END AS [Trigger_Exists];";
					// @Name is added once and only its value changes, so one command checks all
					// four trigger names in turn.
					cmd.Parameters.Add("@Name", System.Data.SqlDbType.VarChar);
					cmd.Parameters.AddWithValue("@Type", "TR");
					cmd.Parameters["@Name"].Value = "RFMSConnect_Delete_Header";
					Console.WriteLine($@">>> RFMSConnect Header Trigger        [{SqlHelper.ExecuteScalar<int>(cmd, -1)}]");
					cmd.Parameters["@Name"].Value = "RFMSConnect_Delete_Estimate";
					Console.WriteLine($@">>> RFMSConnect Estimage Trigger      [{SqlHelper.ExecuteScalar<int>(cmd, -1)}]");
					cmd.Parameters["@Name"].Value = "RFMSConnect_Delete_CustLine";
					Console.WriteLine($@">>> RFMSConnect Header Line Trigger   [{SqlHelper.ExecuteScalar<int>(cmd, -1)}]");
					cmd.Parameters["@Name"].Value = "RFMSConnect_Delete_Estline";
					Console.WriteLine($@">>> RFMSConnect Estimate Line Trigger [{SqlHelper.ExecuteScalar<int>(cmd, -1)}]");
					cmd.Parameters.Clear();

					// A TIMESTAMP column gets a new value on every row write, so it can serve as
					// the primary key without being supplied.
					cmd.CommandText = "CREATE TABLE insights_test_table ( " +
											"RowVer TIMESTAMP, " +
											"FileCode INT NOT NULL DEFAULT(0), " +
											"InvoiceNum VARCHAR(9) NOT NULL DEFAULT(''), " +
											"LineNum INT NOT NULL DEFAULT(0), " +
											"ActionFlag INT NOT NULL DEFAULT(0)); " +
											"ALTER TABLE insights_test_table ADD PRIMARY KEY (RowVer);";
					cmd.ExecuteNonQuery();
					Console.WriteLine("\n>>> Test Table Created");

					cmd.Parameters.Clear();
					// EXEC runs CREATE TRIGGER as its own batch, where SQL Server requires it to
					// be the first statement.
					cmd.CommandText = "EXEC('CREATE TRIGGER dbo.test_trigger ON dbo.insights_test_table " +
						   "FOR Delete " +
						   "AS " +
						   "INSERT Insight_DeleteTable (FileCode,InvoiceNum,LineNum,ActionFlag) (SELECT 0, 0, 0, 0 FROM deleted)')";
					cmd.ExecuteNonQuery();
					Console.WriteLine(">>> Test Trigger Created");

					cmd.Parameters.Clear();
					// The trigger is dropped first, then the table it is attached to, leaving no
					// test objects behind.
					cmd.CommandText = "DROP TRIGGER [dbo].[test_trigger]";
					cmd.ExecuteNonQuery();
					Console.WriteLine(">>> Test Trigger Deleted");

					cmd.CommandText = "DROP TABLE [dbo].[insights_test_table]";
					cmd.ExecuteNonQuery();
					Console.WriteLine(">>> Test Table Deleted");
				}

			}
			catch (IOException t)
			{
				Console.WriteLine("\n******** [ERROR] IO EXCEPTION HAS OCCURRED!!! ********");
				Console.WriteLine($"\n{t}");
			}
			catch (SqlException s)
			{
				Console.WriteLine("\n******** [ERROR] SQL EXCEPTION HAS OCCURRED!!! ********");
				Console.WriteLine($"\n{s}");
			}
			catch (Exception e)
			{
				Console.WriteLine("\n******** [ERROR] EXCEPTION HAS OCCURRED!!! ********");
				Console.WriteLine($"\n{e}");
			}
			finally
			{
				Console.WriteLine("\n Testing is complete. This window will close in 15 seconds.");
				// This runs even after an error, keeping the console open long enough to read the
				// output.
				Thread.Sleep(15000);
			}


		}
	}
}
