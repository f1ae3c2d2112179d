/*
 * Maps each achievement id to a fixed display category and a pair of name and description text
 * ids, held in one static table. GetFor looks entries up by id. The private constructor means the
 * table's initializer is the only place entries are made, so adding an achievement to the UI means
 * adding a row here. The text ids are only stored; turning them into shown text happens outside
 * this class.
 */
using System.Collections.Generic;

namespace RALRENOR.Achievement
{
    /// <summary>
    /// Instances are created only inside k_PresentationData and never change after that.
    /// </summary>
    class AchievementPresentationInfo
    {
        /// <summary>
        /// Groups achievements for display. Each table entry carries exactly one of these values.
        /// </summary>
        public enum ECategory
        {
            /// <summary>
            /// Values are numbered from 0 in order, so human is 0 and multiplayer is 5.
            /// </summary>
            human,
            undead,
            demon,
            misc,
            singlePlayer,
            multiplayer,
            /// <summary>
            /// With default numbering count equals 6, the number of real categories before it,
            /// which makes it usable as a size or loop bound.
            /// </summary>
            count // DO NOT USE (internal mgmt)
        }

        /// <summary>
        /// Throws KeyNotFoundException for an id that has no row in the table; there is no fallback
        /// entry.
        /// </summary>
        public static AchievementPresentationInfo GetFor(EAchievementId achievementId)
        {
            // Every caller shares the same instance for a given id, which is safe only because all
            // of its fields are readonly.
            return k_PresentationData[achievementId];
        }

        /// <summary>
        /// Private, so code outside this class cannot create entries that are missing from the
        /// table.
        /// </summary>
        private AchievementPresentationInfo(ECategory category, string nameLocId, string descLocId)
        {
            NameLocId = nameLocId;
            DescLocId = descLocId;
            Category = category;
        }

        /// <summary>
        /// Built once when the type is first used. A repeated key in the initializer would make
        /// Dictionary.Add throw during type initialization. The field is readonly, but the
        /// dictionary's contents can still be changed by code that holds it.
        /// </summary>
        public static readonly Dictionary<EAchievementId, AchievementPresentationInfo>
            k_PresentationData = new Dictionary<EAchievementId, AchievementPresentationInfo>
            {
                {
                    EAchievementId.SoldierOfTheKingdom,
                    new AchievementPresentationInfo(ECategory.human, "ACH_Name_1", "ACH_Description_1")
                },
                {
                    EAchievementId.CommanderOfTheKingdom,
                    new AchievementPresentationInfo(ECategory.human, "ACH_Name_3", "ACH_Description_3")
                },
                {
                    EAchievementId.MinionOfTheRestless,
                    new AchievementPresentationInfo(ECategory.undead, "ACH_Name_4", "ACH_Description_4")
                },
                {
                    EAchievementId.MasterOfTheRestless,
                    new AchievementPresentationInfo(ECategory.undead, "ACH_Name_6", "ACH_Description_6")
                },
                {
                    EAchievementId.GruntOfTheGovernance,
                    new AchievementPresentationInfo(ECategory.demon, "ACH_Name_7", "ACH_Description_7")
                },
                {
                    EAchievementId.WarlordOfTheGovernance,
                    new AchievementPresentationInfo(ECategory.demon, "ACH_Name_9", "ACH_Description_9")
                },
                {
                    EAchievementId.SerfOfTheWorld,
                    new AchievementPresentationInfo(ECategory.human, "ACH_Name_10", "ACH_Description_10")
                },
                {
                    EAchievementId.ProtectorOfTheWorld,
                    new AchievementPresentationInfo(ECategory.human, "ACH_Name_12", "ACH_Description_12")
                },
                {
                    EAchievementId.DwellerOfTheNetherrealm,
                    new AchievementPresentationInfo(ECategory.undead, "ACH_Name_13", "ACH_Description_13")
                },
                {
                    EAchievementId.DominatorOfTheNetherrealm,
                    new AchievementPresentationInfo(ECategory.undead, "ACH_Name_15", "ACH_Description_15")
                },
                {
                    EAchievementId.PeasantOfTheDomain,
                    new AchievementPresentationInfo(ECategory.demon, "ACH_Name_16", "ACH_Description_16")
                },
                {
                    EAchievementId.HighLordOfTheDomain,
                    new AchievementPresentationInfo(ECategory.demon, "ACH_Name_18", "ACH_Description_18")
                },
                {
                    EAchievementId.Rookie,
                    new AchievementPresentationInfo(ECategory.misc, "ACH_Name_19", "ACH_Description_19")
                },
                {
                    EAchievementId.Expert,
                    new AchievementPresentationInfo(ECategory.misc, "ACH_Name_21", "ACH_Description_21")
                },
                {
                    EAchievementId.Master,
                    new AchievementPresentationInfo(ECategory.misc, "ACH_Name_22", "ACH_Description_22")
                },
                {
                    EAchievementId.ChampionRising,
                    new AchievementPresentationInfo(ECategory.misc, "ACH_Name_23", "ACH_Description_23")
                },
                {
                    EAchievementId.ANewGod,
                    new AchievementPresentationInfo(ECategory.singlePlayer, "ACH_Name_24", "ACH_Description_24")
                },
                {
                    EAchievementId.LongLiveTheGodKing,
                    new AchievementPresentationInfo(ECategory.singlePlayer, "ACH_Name_25", "ACH_Description_25")
                },
                {
                    EAchievementId.FindHim,
                    new AchievementPresentationInfo(ECategory.singlePlayer, "ACH_Name_26", "ACH_Description_26")
                },
                {
                    EAchievementId.NoSpaceIsSafe,
                    new AchievementPresentationInfo(ECategory.singlePlayer, "ACH_Name_27", "ACH_Description_27")
                },
                {
                    EAchievementId.AllAccordingToPlan,
                    new AchievementPresentationInfo(ECategory.singlePlayer, "ACH_Name_28", "ACH_Description_28")
                },
                {
                    EAchievementId.EveryoneInALine,
                    new AchievementPresentationInfo(ECategory.singlePlayer, "ACH_Name_29", "ACH_Description_29")
                },
                {
                    EAchievementId.ThroughFireAndIce,
                    new AchievementPresentationInfo(ECategory.singlePlayer, "ACH_Name_30", "ACH_Description_30")
                },
                {
                    EAchievementId.TheGodKingIsEternal,
                    new AchievementPresentationInfo(ECategory.singlePlayer, "ACH_Name_31", "ACH_Description_31")

                },
                {
                    EAchievementId.HangingOutWithTheGuys,
                    new AchievementPresentationInfo(ECategory.multiplayer, "ACH_Name_32", "ACH_Description_32")
                },
                {
                    EAchievementId.GettingComfortable,
                    new AchievementPresentationInfo(ECategory.multiplayer, "ACH_Name_33", "ACH_Description_33")
                },
                {
                    EAchievementId.NowhereElseToGo,
                    new AchievementPresentationInfo(ECategory.multiplayer, "ACH_Name_34", "ACH_Description_34")
                },
                {
                    EAchievementId.PassThePopcorn,
                    new AchievementPresentationInfo(ECategory.multiplayer, "ACH_Name_35", "ACH_Description_35")
                },
                {
                    EAchievementId.NumberOneFanboi,
                    new AchievementPresentationInfo(ECategory.multiplayer, "ACH_Name_37", "ACH_Description_37")
                },
                {
                    EAchievementId.ChangeYourFace,
                    new AchievementPresentationInfo(ECategory.misc, "ACH_Name_38", "ACH_Description_38")
                },
                {
                    EAchievementId.LikeTheFistOfAnAngryGod,
                    new AchievementPresentationInfo(ECategory.multiplayer, "ACH_Name_39", "ACH_Description_39")
                },
                {
                    EAchievementId.SeeYourEnemiesDrivenBeforeYou,
                    new AchievementPresentationInfo(ECategory.multiplayer, "ACH_Name_41", "ACH_Description_41")
                },
                {
                    EAchievementId.OnTheEdgeOfAKnife,
                    new AchievementPresentationInfo(ECategory.multiplayer, "ACH_Name_43", "ACH_Description_43")
                },
                {
                    EAchievementId.HonoraryMemberOfTheBrotherhood,
                    new AchievementPresentationInfo(ECategory.misc, "ACH_Name_45", "ACH_Description_45")
                },
                {
                    EAchievementId.DeathByAThousandCuts,
                    new AchievementPresentationInfo(ECategory.misc, "ACH_Name_46", "ACH_Description_46")
                },
                {
                    EAchievementId.AnUndyingHorde,
                    new AchievementPresentationInfo(ECategory.misc, "ACH_Name_47", "ACH_Description_47")
                },
                {
                    EAchievementId.BearlyAProblem,
                    new AchievementPresentationInfo(ECategory.misc, "ACH_Name_48", "ACH_Description_48")
                },
                {
                    EAchievementId.VictoryFromAbove,
                    new AchievementPresentationInfo(ECategory.misc, "ACH_Name_49", "ACH_Description_49")
                },
                {
                    EAchievementId.Zap,
                    new AchievementPresentationInfo(ECategory.misc, "ACH_Name_50", "ACH_Description_50")
                },
                {
                    EAchievementId.MoreMana,
                    new AchievementPresentationInfo(ECategory.misc, "ACH_Name_51", "ACH_Description_51")
                },
                {
                    EAchievementId.Acupunctured,
                    new AchievementPresentationInfo(ECategory.misc, "ACH_Name_52", "ACH_Description_52")
                },
                {
                    EAchievementId.YouAreAlreadyDefeated,
                    new AchievementPresentationInfo(ECategory.misc, "ACH_Name_53", "ACH_Description_53")
                },
            };
        
        /// <summary>
        /// The text id for the achievement's name, stored exactly as given in the table.
        /// </summary>
        public readonly string NameLocId;
        /// <summary>
        /// The text id for the description, paired with NameLocId in each row.
        /// </summary>
        public readonly string DescLocId;
        /// <summary>
        /// Read by display code to group achievements; it holds one of the real ECategory values,
        /// never count.
        /// </summary>
        public readonly ECategory Category;
    }
}
