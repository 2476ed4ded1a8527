/*
 * Text localizes a $ key through the game's Localization, and each test loads the plugin under a
 * game language and a Language setting and compares the resulting strings.
 */
using System.Linq;
using Xunit;

namespace VikingFoodPlus.Tests
{
    public class LanguageTests
    {
        private static string Text(string key) { return Localization.instance.Localize("$" + key); }

        [Fact]
        public void BuildCountsTranslatedStaleAndMissing()
        {
            // Ohne Getraenke beschreibt das Gaerfass sich anders: die russische Uebersetzung ist veraltet.
            Host.Load("Russian", "3 - Drinks|Enabled|false");
            // With drinks off, one Russian line is stale; stale and missing lines fall back to
            // English, as the checks below show.
            string line = Host.Log.Single(l => l.Contains("Sprache/Language Russian:"));
            Assert.Contains(" 1 veraltet", line);
            Assert.Equal("Рунический котёл", Text("vfp_station"));
            Assert.StartsWith("Runic Cauldron upgrade", Text("vfp_fermentbarrel_desc"));
            Assert.Equal("Boar herb roast", Text("vfp_boarherbroast"));
        }

        [Theory]
        [InlineData("Russian", "Auto", "Рунический котёл")]
        [InlineData("Portuguese_European", "Auto", "Caldeirão rúnico")]
        [InlineData("Swedish", "Auto", "Runic Cauldron")]
        [InlineData("Russian", "German", "Runenkessel")]
        public void GameLanguageMapsToATextSet(string game, string setting, string station)
        {
            // Auto follows the game language and gives English where no set matches, as for
            // Swedish; a named setting overrides the game language.
            Host.Load(game, "1 - General|Language|" + setting);
            Assert.Equal(station, Text("vfp_station"));
        }
    }
}
