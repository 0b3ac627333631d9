/*
 * Checks ConfigGenerator two ways: Weapon and Monster, compiled into this project, are read back
 * through ConfigLocator from the in-memory asset store, and the generator is run on small sources
 * to check its files and diagnostics.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Code.Infrastructure.Configs;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Xunit;

namespace Code.Tests
{
    [Config("Configs/Weapon")]
    public class Weapon
    {
        [ToConfig] public int Damage;
        [ToConfig] public List<string> Tags;
    }

    [Config("Configs/Monster", Multiple = true)]
    public class Monster
    {
        [ToConfig] public string Name;
    }

    public class ConfigTests
    {
        [Fact]
        public void TheLocatorReadsASingleConfigAndEveryConfigUnderALabel()
        {
            // Members are named after the config classes: an AssetReference for single Weapon, a
            // label for multiple Monster. AssetStore is static, so these entries last the whole
            // run.
            AssetStore.Add("SystemConfigsReferences", new SystemConfigsReferences { Weapon = new AssetReference("weapon"), Monster = "monsters" });
            AssetStore.Add("weapon", new WeaponConfig { Damage = 7, Tags = new List<string> { "sharp" } });
            AssetStore.Add("monsters", new MonsterConfig { Name = "Slime" });
            AssetStore.Add("monsters", new MonsterConfig { Name = "Orc" });

            var locator = new ConfigLocator();

            Assert.Equal(7, locator.GetConfig<WeaponConfig>().Damage);
            // Slime comes first because the list keeps the order the assets were added.
            Assert.Equal(new[] { "Slime", "Orc" }, locator.GetConfigs<MonsterConfig>().Select(m => m.Name));
        }

        [Fact]
        public void ANestedGenericFieldTypeIsWrittenAsDeclared()
        {
            var result = GeneratorRun.Run(new ConfigGenerator(), @"using System.Collections.Generic;
namespace Game
{
    [Config(""Configs/Bag"")] public class Bag { [ToConfig] public Dictionary<string, List<int>> Items; }
}");

            Assert.Contains("public Dictionary<string, List<int>> Items;", result.Generated("BagConfig.Generated.cs"));
        }

        [Fact]
        public void TheGeneratedFilesReachANestedConfigAndTheTypesInsideItsFields()
        {
            // Bag is nested in Shop, and its fields name Item only by the partial path Items.Item,
            // resolved through namespace Game.
            var result = GeneratorRun.Run(new ConfigGenerator(), @"using System.Collections.Generic;
namespace Game.Items { public class Item { } }
namespace Game
{
    public class Shop { [Config(""Configs/Bag"")] public class Bag { [ToConfig] public List<Items.Item> Goods; [ToConfig] public Items.Item[] Spares; } }
}");

            // The config file must import Item's namespace, and the locator must name BagConfig as
            // Game.BagConfig, not under Shop.
            Assert.Contains("using Game.Items;", result.Generated("BagConfig.Generated.cs"));
            Assert.Contains("typeof(Game.BagConfig)", result.Generated("ConfigLocator.Generated.cs"));
        }

        [Fact]
        public void APartialConfigWithAttributesOnTwoPartsIsWrittenOnce()
        {
            // Bag has two partial parts, each with an attribute; the run must not throw and must
            // write one Bag member.
            var result = GeneratorRun.Run(new ConfigGenerator(), @"
[Config(""Configs/Bag"")] public partial class Bag { [ToConfig] public int Size; }
[System.Serializable] public partial class Bag { }");

            Assert.Null(result.Exception);
            Assert.Single(Regex.Matches(result.Generated("SystemConfigsReferences.Generated.cs"), "Bag;"));
        }

        [Fact]
        public void WithoutToConfigTheGeneratorReportsCfg001AndWritesNothing()
        {
            // withAttributes: false drops the SceneIdEnum assembly, so the source defines its own
            // Config attribute; Bag has no [ToConfig] field, so exactly one CFG001 and no sources
            // are expected.
            var result = GeneratorRun.Run(new ConfigGenerator(), @"
public class Config : System.Attribute { public Config(string menuName) { } }
[Config(""Configs/Bag"")] public class Bag { }", withAttributes: false);

            Assert.Equal("CFG001", Assert.Single(result.Diagnostics).Id);
            Assert.Empty(result.GeneratedSources);
        }
    }
}
