using System;
using System.IO;
using Xunit;

namespace Norsavo.RapidSitemaps.Tests
{
	public class StartTests
	{
		/// <summary>
		/// P1: Main starts the window in trial mode, and a .rsf argument loads its filters.
		/// </summary>
		[Fact]
		public void MainStartsInTrialAndLoadsTheFilterFileGiven()
		{
			string rsf = Path.Combine(Ui.TempDir(), "start.rsf");
			File.WriteAllText(rsf, "/private/\n");
			Ui.Run(delegate
			{
				string title = null;
				bool kept = true;
				Ui.On<MainForm>(delegate(MainForm main)
				{
					title = main.Text;
					kept = MainForm.Filters.ApplyFilters("http://site.example/private/a.htm");
					main.Close();
				});
				Ui.Call(typeof(MainForm), "Main", new object[] { new string[] { rsf } });
				Assert.Equal("Rapid Sitemaps (Trial Version)", title);
				Assert.False(kept);
				Assert.True(MainForm.InTrial);
			});
		}
	}
}
