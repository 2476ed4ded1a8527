/*
 * Runs the plugin load end to end through Host.Load. It then reads back the config file it wrote,
 * counts the content that ended up in ObjectDB and on prefabs, and scans the log. The second test
 * passes "section|key|value" overrides to Host.Load and checks that registration used exactly
 * those values.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace VikingFoodPlus.Tests
{
    public class LoadTests
    {
        [Fact]
        public void LoadingBindsSettingsAndRegistersContent()
        {
            Host.Load();
            string cfg = File.ReadAllText(Host.ConfigFile);
            Assert.Contains("[Dish - BoarHerbRoast]", cfg);
            Assert.Contains("## Kochzeit am Runenkessel in Sekunden.", cfg);
            ObjectDB db = ObjectDB.instance;
            // These counts are exact, so adding or disabling a default dish, recipe, status effect
            // or barrel conversion means updating the numbers here.
            Assert.Equal(96, db.m_items.Count(g => g.name.StartsWith("VFP_")));
            Assert.Equal(62, db.m_recipes.Count(r => r.m_item != null && r.m_item.name.StartsWith("VFP_")));
            Assert.Equal(34, db.m_StatusEffects.Count(s => s.name.Contains("VFP")));
            Assert.Equal(11, Host.Prefab("VFP_FermentBarrel").GetComponent<Fermenter>().m_conversion.Count(c => c.m_from.name.StartsWith("VFP_")));
            Assert.NotNull(Host.Prefab("Hen").GetComponent<AnimalFeed>());
            Assert.Contains(Host.Log, l => l.EndsWith("Viking Feast 2.0.0 registration complete."));
            // Any line starting with an error or warning tag fails the test, even when the
            // completion line is present.
            Assert.DoesNotContain(Host.Log, l => l.StartsWith("[Error") || l.StartsWith("[Warning"));
        }

        [Fact]
        public void ConfigFileValueIsWhatRegistrationUses()
        {
            // The first argument picks the language; each further string is one config override in
            // the form "section|key|value".
            Host.Load("English", "Dish - BoarHerbRoast|Health|77", "Dish - BoarHerbRoast|Ingredients|TrophyBoar:1, Dandelion:5, Honey:3",
                "Dish - BerryMash|Enabled|false");
            Assert.Equal(77f, Host.Prefab("VFP_BoarHerbRoast").GetComponent<ItemDrop>().m_itemData.m_shared.m_food);
            Recipe boar = ObjectDB.instance.m_recipes.Single(r => r.name == "Recipe_VFP_BoarHerbRoast");
            // The ingredients must come out in the order written in the config string, each
            // rebuilt as "name:amount" for the comparison.
            Assert.Equal(new[] { "TrophyBoar:1", "Dandelion:5", "Honey:3" }, boar.m_resources.Select(q => q.m_resItem.name + ":" + q.m_amount));
            // A dish with Enabled=false must leave no prefab at all, so the lookup has to return
            // null.
            Assert.Null(Host.Prefab("VFP_BerryMash"));
        }
    }
}
