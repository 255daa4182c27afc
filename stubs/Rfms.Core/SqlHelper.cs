// Stand-in for the RFMS core library's SqlHelper.
using System;
using System.Data.SqlClient;

namespace Rfms.Core
{
	public static class SqlHelper
	{
		public static T ExecuteScalar<T>(SqlCommand command, T defaultValue)
		{
			object value = command.ExecuteScalar();
			return value == null || value is DBNull ? defaultValue : (T)Convert.ChangeType(value, typeof(T));
		}
	}
}
