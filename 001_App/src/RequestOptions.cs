namespace App
{
	internal sealed class RequestOptions
	{
		public string Title = string.Empty;

		public string Category = string.Empty;

		public string[] Tags = new string[0];

		public string Description = string.Empty;

		public string[] Aliases = new string[0];

		public string Author = string.Empty;

		public string Source = string.Empty;

		public int Priority = 1;

		public string Url = string.Empty;

		public string Label = string.Empty;

		public long Size;

		private RequestOptions()
		{
		}

		/// <summary>
		/// Title, category, url and label are stored as given and may be null. The optional
		/// arguments fall back to empty values.
		/// </summary>
		public RequestOptions(string title, string category, string[] tags, string url, string label, long size, string description = null, string[] aliases = null, string author = null, string source = null)
		{
			Title = title;
			Category = category;
			Tags = tags ?? new string[0];
			Description = description ?? string.Empty;
			Aliases = aliases ?? new string[0];
			Author = author ?? string.Empty;
			Source = source ?? string.Empty;
			Size = size;
			Label = label;
			Url = url;
		}
	}
}
