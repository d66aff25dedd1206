using BelbeTia.Controls.WPF;
using Xunit;

namespace Comrade.Tests
{
    public class ControlsWpfTests
    {
        /// <summary>
        /// The player-stats page builds its URL so: each parameter set is filled in, in any case
        /// and escaped, and a placeholder with no parameter stays.
        /// </summary>
        [Fact]
        public void ParameterStringFillsTheStatsUrl()
        {
            ParameterString ps = new ParameterString();
            ps.SetParam("PLAYERID", "42");
            ps.SetParam("LOGINTICKET", "a b&c");

            string url = ps.Execute("http://127.0.0.1:18080/stats?p={PlayerId}&t={LOGINTICKET}&s={SKINNAME}");

            Assert.Equal("http://127.0.0.1:18080/stats?p=42&t=a%20b%26c&s={SKINNAME}", url);
        }
    }
}
