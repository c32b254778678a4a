/*
 * Holds one sitemap entry: a page address, normalized to its absolute form through a Uri, with a
 * local file path, a priority that defaults to 0.5, a last-updated time and a change frequency.
 * ContentFile decides from the address's path extension whether the entry counts as web content.
 */
#region Using Directives

using System;

#endregion

namespace Norsavo.RapidSitemaps
{
	public class MapFile
	{
		#region Privates

		private string c_url;
		private string c_filepath;
		private float c_priority = 0.50F;
		private DateTime c_lastupdated;
		private ChangeFrequency c_changefrequency = ChangeFrequency.none;
		private Uri c_uri = null;

		#endregion

		#region Constructors

		public MapFile()
		{
		}

		public MapFile(string url)
		{
			// new Uri throws on a null, relative or malformed string, so these constructors only
			// accept absolute addresses.
			c_uri = new Uri(url);
			c_url = c_uri.AbsoluteUri;
		}

		public MapFile(string url, string filepath, float priority, DateTime lastupdated, ChangeFrequency frequency)
		{
			c_uri = new Uri(url);
			c_url = c_uri.AbsoluteUri;
			c_filepath = filepath;
			c_priority = priority;
			c_lastupdated = lastupdated;
			c_changefrequency = frequency;
		}

		#endregion

		#region Properties

		public string Url
		{
			get { return c_url; }
		}

		public Uri Uri
		{
			get { return c_uri; }
		}

		public string FilePath
		{
			get { return c_filepath; }
			set { c_filepath = value; }
		}

		public float Priority
		{
			get { return c_priority; }
			set { c_priority = value; }
		}

		public DateTime LastUpdated
		{
			get { return c_lastupdated; }
			set { c_lastupdated = value; }
		}

		public ChangeFrequency ChangeFrequency
		{
			get { return c_changefrequency; }
			set { c_changefrequency = value; }
		}

		public bool ContentFile
		{
			get
			{
				string fileext = System.IO.Path.GetExtension(c_uri.AbsolutePath);

				// A path with no extension, such as "/about" or "/docs/", always counts as
				// content; any other extension is decided by the options.
				if (fileext == "" || MainForm.Options.IsWebContent(fileext))
					return true;
				else
					return false;
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Replaces both the Uri and the normalized string together and returns the normalized
		/// form, so callers can store what was actually kept.
		/// </summary>
		public string UpdateUrl(string url)
		{
			c_uri = new Uri(url);
			c_url = c_uri.AbsoluteUri;
			return c_url;
		}

		#endregion
	}
}
