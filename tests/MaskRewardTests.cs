// Masks by unlock level and rank — the level-up reward and the best mask a level allows, prizes excluded —
// and the mask shop's tabs in the realm.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MaskRewardTests
{
    [Fact]
    public void LevelsUnlockTheirOwnMaskAndTheHighestRankedOneSkipsPrizes()
    {
        // Engine is reset before the mask data is created.
        Engine.Reset();
        MaskData masks = ScriptableObject.CreateInstance<MaskData>();
        masks.MaskList = new List<MaskData.MaskAndLevel>
        {
            new MaskData.MaskAndLevel { ID = 0, UnlockLevel = 1 },
            new MaskData.MaskAndLevel { ID = 1, UnlockLevel = 3 },
            new MaskData.MaskAndLevel { ID = 2, UnlockLevel = 4, PrizeItem = true },
            new MaskData.MaskAndLevel { ID = 3, UnlockLevel = 6 },
        };

        // Level 3 yields exactly mask 1, and level 5 unlocks no mask of its own, so the result is
        // null.
        Assert.Equal(1, masks.GetMaskForLevel(3).ID);
        Assert.Null(masks.GetMaskForLevel(5));
        // At level 5 the best mask is 1, because mask 2 at level 4 is a prize and is skipped. At
        // level 6 it is mask 3, and at level 0 nothing is unlocked yet.
        Assert.Equal(1, masks.GetHighestRankedMaskForLevel(5).ID);
        Assert.Equal(3, masks.GetHighestRankedMaskForLevel(6).ID);
        Assert.Null(masks.GetHighestRankedMaskForLevel(0));
    }

    [Fact]
    public void AShopTabShowsItsOwnTitleAndDescription()
    {
        using (new CleanBoot())
        {
            // This builds the scene and walks a first-time user into the realm, where the shop
            // stands.
            CleanBoot.FirstTimeUserToRealm(Scene.Build());
            var shop = Object.FindObjectOfType<RALRENOR.MaskSelecta>();
            // Clicking the tab through its Button should switch the shop's title and subtitle to
            // that tab's texts.
            shop.UnlockablesTab.GetComponent<Button>().onClick.Invoke();

            Assert.Equal("Unlockables", shop.PageTitle.text);
            Assert.Equal("The masks that levels unlock", shop.PageSubTitle.text);
        }
    }
}
