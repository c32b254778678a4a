namespace Norsavo.RapidSitemaps
{
	/// <summary>
	/// Summary description for ChangeFrequency.
	/// </summary>
	public enum ChangeFrequency
	{
		/// <summary>
		/// The first seven names match the sitemap changefreq values, and none is an extra member.
		/// </summary>
		always,
		hourly,
		daily,
		weekly,
		monthly,
		yearly,
		never,
		none
	}
}
