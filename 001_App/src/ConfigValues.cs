namespace App
{
	/// <summary>
	/// Version string written to the log at startup.
	/// </summary>
	internal static class ConfigValues
	{
		public static string Value
		{
			get
			{
				return "6.4.3";
			}
		}
	}
}
