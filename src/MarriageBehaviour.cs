using System;
using System.Collections.Generic;
using System.Linq;
using MCM.Abstractions.Settings.Base.Global;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.Core;

namespace AIMarriage
{
    /// <summary>
    /// Runs the weekly matchmaking. Nothing is saved, so all state is rebuilt from settings and
    /// live heroes each tick.
    /// </summary>
    internal class MarriageBehaviour : CampaignBehaviorBase
    {
        public override void RegisterEvents()
        {
            // The listener is non-serialized and is re-registered on every load rather than saved
            // with the game.
            CampaignEvents.WeeklyTickEvent.AddNonSerializedListener(this, OnWeeklyTick);
        }

        public void OnWeeklyTick()
        {
            // Settings are read fresh each week, so menu changes apply on the next tick without a
            // restart.
            MarriageSettings settings = GlobalSettings<MarriageSettings>.Instance;

            if (settings.AllowAIMarriages)
            {
                MarriageModel marriageModel = Campaign.Current.Models.MarriageModel;

                if (settings.AllowMajorFactionMarriages)
                {
                    // Major Faction Marriages.
                    MarryMajorHeroes(marriageModel, settings);
                }

                if (settings.AllowMinorFactionMarriages)
                {
                    // Minor Faction Marriages.
                    MarryMinorHeroes(marriageModel, settings);
                }
            }
        }

        /// <summary>
        /// Pairs only within one kingdom. Candidates are filtered by gender and eligibility before
        /// any dice are rolled.
        /// </summary>
        private void MarryMajorHeroes(MarriageModel marriageModel, MarriageSettings settings)
        {
            // Major factions are kingdoms, so get those available.
            foreach (Kingdom kingdom in Kingdom.All)
            {
                // Gather the male and female heroes into a list to iterate through
                List<Hero> maleHeroes = new List<Hero>(kingdom.Heroes.Where(hero => !hero.IsFemale && IsSuitableForMarriage(marriageModel, hero, settings)));
                // Each kingdom gets its own lists, so heroes in different kingdoms are never
                // paired together.
                List<Hero> femaleHeroes = new List<Hero>(kingdom.Heroes.Where(hero => hero.IsFemale && IsSuitableForMarriage(marriageModel, hero, settings)));

                // For each hero in the male list, attempt to find a female match.
                foreach (Hero maleHero in maleHeroes)
                {
                    // Just a straight chance, between 1 and 100.
                    int marriageChance = MBRandom.Random.Next(1, 100 + 1);
                    // The roll is 1 to 100 inclusive, 100 values. A setting of 10 matches rolls 1
                    // to 10, 10 in 100. A setting of 0 never matches, and 100 always does.
                    if (marriageChance <= settings.WeeklyMarriageChanceMajor)
                    {
                        // Found a match, so marry them.
                        if (FoundMarriagePartner(marriageModel, maleHero, femaleHeroes, out Hero femaleHero, settings))
                        {
                            // A paired woman has already been taken out of the shared list, so she
                            // cannot be picked again this tick.
                            Marry(maleHero, femaleHero);
                            femaleHeroes.Remove(femaleHero);
                        }
                        else
                        {
                            // Didn't find a match, see if we can create a spouse for him.
                            if (settings.AllowSpouseCreationMajor && maleHero.Age > settings.MinimumSpouseCreationAge)
                            {
                                // When the search fails, femaleHero is always null, so
                                // CreateSpouse falls back to a culture-based template, and
                                // without one he stays unmarried.
                                Hero createdSpouse = CreateSpouse(maleHero, femaleHero, settings);
                                if (createdSpouse != null)
                                {
                                    Marry(maleHero, createdSpouse);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same flow as the major pass, but with one pool across all minor-faction heroes,
        /// regardless of which faction they belong to.
        /// </summary>
        private void MarryMinorHeroes(MarriageModel marriageModel, MarriageSettings settings)
        {
            // Minor factions have no clans (real ones, at least) so we need to manually list and filter them.
            List<Hero> maleHeroes = new List<Hero>(Hero.All.Where(hero => hero.IsMinorFactionHero && !hero.IsFemale && IsSuitableForMarriage(marriageModel, hero, settings)));
            // Hero.All is walked twice, once for men and once for women, with the same eligibility
            // filter.
            List<Hero> femaleHeroes = new List<Hero>(Hero.All.Where(hero => hero.IsMinorFactionHero && hero.IsFemale && IsSuitableForMarriage(marriageModel, hero, settings)));

            foreach (Hero maleHero in maleHeroes)
            {
                // Just a straight chance, between 1 and 100.
                int marriageChance = MBRandom.Random.Next(1, 100 + 1);
                // The roll works as in the major pass but uses the minor chance setting.
                if (marriageChance <= settings.WeeklyMarriageChanceMinor)
                {
                    // Found a match, so marry them.
                    if (FoundMarriagePartner(marriageModel, maleHero, femaleHeroes, out Hero femaleHero, settings))
                    {
                        Marry(maleHero, femaleHero);
                        femaleHeroes.Remove(femaleHero);
                    }
                    else
                    {
                        // Didn't find a match, see if we can create a spouse for him.
                        if (settings.AllowSpouseCreationMinor && maleHero.Age > settings.MinimumSpouseCreationAge)
                        {
                            // femaleHero is null here, so the template comes from the man's
                            // culture, and without one he stays unmarried.
                            Hero createdSpouse = CreateSpouse(maleHero, femaleHero, settings);
                            if (createdSpouse != null)
                            {
                                Marry(maleHero, createdSpouse);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Picks random candidates until one passes the couple check. It removes the chosen woman
        /// from the caller's list. On failure femaleHero ends null, because the deepest call always
        /// hits the empty list. Recursion goes one level per rejected candidate and copies the list
        /// each time, so cost grows with the square of the list size.
        /// </summary>
        private bool FoundMarriagePartner(MarriageModel marriageModel, Hero maleHero, List<Hero> femaleHeroes, out Hero femaleHero, MarriageSettings settings)
        {
            // List is empty, fail out.
            if (femaleHeroes.IsEmpty())
            {
                femaleHero = null;
                return false;
            }

            // List isn't empty - get wife 
            femaleHero = femaleHeroes.GetRandomElement();
            if (IsCoupleSuitableForMarriage(marriageModel, maleHero, femaleHero, settings))
            {
                // Removing her here is what keeps a married woman out of later men's searches.
                femaleHeroes.Remove(femaleHero);
                return true;
            }

            // Try another one
            List<Hero> otherHeroes = new List<Hero>(femaleHeroes);
            // The rejected candidate is only dropped from the copy, so she stays available for the
            // next man.
            otherHeroes.Remove(femaleHero);
            if (FoundMarriagePartner(marriageModel, maleHero, otherHeroes, out femaleHero, settings))
            {
                // The inner call removed her from its copy only, so she is removed from this
                // level's list as well.
                femaleHeroes.Remove(femaleHero);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Copies a template character, places the new hero in the man's clan, and gives her a
        /// random age within the female limits. Returns null when no template can be found.
        /// </summary>
        private Hero CreateSpouse(Hero maleHero, Hero femaleHero, MarriageSettings settings)
        {
            // Use HeroCreator to create an instance based on a template hero Character Object.

            if (femaleHero == null)
            {
                // If no female hero of that culture qualifies, the template can come back null.
                femaleHero = GetValidTemplateHero(maleHero.Culture);
                if (femaleHero == null)
                {
                    return null;
                }
            }

            // The copy is made so that the template hero's own character object is left untouched.
            CharacterObject characterObject = CharacterObject.CreateFrom(femaleHero.CharacterObject, false);
            Settlement settlement = femaleHero.HomeSettlement;
            Clan clan = maleHero.Clan;

            // The upper bound is exclusive, hence +1. With 25 and 45, ages range from 25 to 45.
            // MinimumFemaleAge must not exceed MaximumFemaleAge.
            int age = MBRandom.Random.Next(settings.MinimumFemaleAge, settings.MaximumFemaleAge + 1);

            Hero createdSpouse = HeroCreator.CreateSpecialHero(characterObject, settlement, clan, clan, age);

            // The new spouse takes the man's status so that later eligibility checks treat her the
            // same way he is treated.
            if (maleHero.IsNoble)
            {
                createdSpouse.IsNoble = true;
            }
            else if (maleHero.IsMinorFactionHero)
            {
                createdSpouse.IsMinorFactionHero = true;
            }

            return createdSpouse;
        }

        private void Marry(Hero firstHero, Hero secondHero)
        {
            // secondHero is the one moved, so the order of the arguments matters.
            MarriageAction.Apply(firstHero, secondHero, true);

            // Marry will keep the wife anywhere and not keep her with the husband. Do that here if
            // the wife is not the party leader of a clan and not the faction leader. Also prioritize
            // firstHero's home settlement over secondHero.
            if (!secondHero.IsPartyLeader && !secondHero.IsFactionLeader)
            {
                // Falls back to her own home settlement and then her birthplace when the man has
                // no home settlement.
                Settlement settlement = firstHero.HomeSettlement ?? secondHero.HomeSettlement ?? secondHero.BornSettlement;
                EnterSettlementAction.ApplyForCharacterOnly(secondHero, settlement);
            }
        }

        /// <summary>
        /// The clan relation is compared against the setting, inclusive. With the default of 0,
        /// neutral clans still qualify.
        /// </summary>
        private bool IsCoupleSuitableForMarriage(MarriageModel marriageModel, Hero firstHero, Hero secondHero, MarriageSettings settings)
        {
            // Following Native guidlines, but also requiring that they don't have a bad relation wtih each other.
            return marriageModel.IsCoupleSuitableForMarriage(firstHero, secondHero) && firstHero.Clan.GetRelationWithClan(secondHero.Clan) >= settings.MinimumClanRelation;
        }

        /// <summary>
        /// Nobles defer to the game's marriage model. Everyone else gets alive, unmarried,
        /// not-notable and not-template checks. Heroes in the player's clan and prisoners are
        /// always excluded.
        /// </summary>
        private bool IsSuitableForMarriage(MarriageModel marriageModel, Hero hero, MarriageSettings settings)
        {
            // Based on Native code for IsSuitableForMarriage, but ignoring the player and making exceptions for minor factions.
            // Also checking for valid ages, not already having a spouse.

            bool meetsRequirements = hero.Clan != Hero.MainHero.Clan && 
                !hero.IsPrisoner &&
                (hero.IsFemale ?
                    (hero.Age >= settings.MinimumFemaleAge && hero.Age <= settings.MaximumFemaleAge) :
                    (hero.Age >= settings.MinimumMaleAge && hero.Age <= settings.MaximumMaleAge));

            if (hero.IsNoble)
            {
                // Age limits are applied on top of the model's own rules, so both must pass.
                return meetsRequirements && marriageModel.IsSuitableForMarriage(hero);
            }
            else
            {
                return meetsRequirements && hero.IsAlive && hero.Spouse == null && !hero.IsNotable && !hero.IsTemplate;
            }
        }

        /// <summary>
        /// Excludes town trades so that created spouses are not modelled on merchants, craftsmen or
        /// townsfolk.
        /// </summary>
        private Hero GetValidTemplateHero(CultureObject culture)
        {
            return Hero.All
                .Where(hero =>
                    hero.IsFemale &&
                    (hero.Culture == culture) &&
                    (hero.CharacterObject.Occupation != Occupation.Merchant) && 
                    (hero.CharacterObject.Occupation != Occupation.Musician) &&
                    (hero.CharacterObject.Occupation != Occupation.Artisan) && 
                    (hero.CharacterObject.Occupation != Occupation.Townsman) &&
                    (hero.CharacterObject.Occupation != Occupation.Blacksmith) && 
                    (hero.CharacterObject.Occupation != Occupation.Armorer) &&
                    (hero.CharacterObject.Occupation != Occupation.WeaponSmith))
                .GetRandomElement();
        }

        public override void SyncData(IDataStore dataStore)
        {
        }
    }
}
