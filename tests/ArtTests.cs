/*
 * Checks that the fermenter barrel and rune cauldron prefabs carry the child parts the code
 * expects, and that both drink sound prefabs exist; GetComponentInChildren with true also finds
 * inactive children.
 */
using UnityEngine;
using Xunit;

namespace VikingFoodPlus.Tests
{
    public class ArtTests
    {
        [Fact]
        public void ModelPartsAreWhatTheCodeFinds()
        {
            Host.Load();
            Fermenter barrel = Host.Prefab("VFP_FermentBarrel").GetComponent<Fermenter>();
            Assert.Equal("F_Top", barrel.m_topObject.name);
            Assert.True(barrel.m_fermentingObject.transform.childCount > 0);
            Assert.True(barrel.m_readyObject.transform.childCount > 0);
            CauldronFire fire = Host.Prefab("VFP_RuneCauldron").GetComponentInChildren<CauldronFire>(true);
            Assert.Contains(fire.BurningObjects, o => o.name == "F_Embers");
            Assert.NotNull(Host.Prefab("sfx_VFP_Drink1"));
            Assert.NotNull(Host.Prefab("sfx_VFP_Drink2"));
        }
    }
}
