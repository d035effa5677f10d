/*
 * Tests the marriage module in a fresh campaign world per test. The constructor resets the shared
 * settings to their defaults, pins every roll low, adds the player and starts the module so that
 * its behaviour is registered before any tick. Each test then adds heroes in a chosen order,
 * invokes the weekly tick one or more times and checks who got which spouse. Campaign.Current,
 * MBRandom.Random and the settings instance are static, so every test relies on the constructor
 * overwriting all three before its body runs.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using MCM.Abstractions.Settings.Base.Global;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;
using Xunit;

namespace AIMarriage.Tests
{
    /// <summary>
    /// Runs the module as the game joins it: a new Campaign world for each test, Main.OnGameStart,
    /// the events of each behaviour registered, then the weekly tick. The world and the settings
    /// are shared state, and the tests of one class run one at a time.
    /// </summary>
    public class MarriageTests
    {
        /// <summary>
        /// Field initializers run before the constructor body, so this Campaign is Campaign.Current
        /// before the kingdom, the heroes and Main are made; Kingdom and Hero add themselves to
        /// Campaign.Current's lists.
        /// </summary>
        private readonly Campaign campaign = new Campaign();
        private readonly CampaignGameStarter starter = new CampaignGameStarter();
        /// <summary>
        /// GlobalSettings keeps one instance per type, so every test gets this same object; that is
        /// why the constructor copies the defaults onto it instead of making a new one.
        /// </summary>
        private readonly MarriageSettings settings = GlobalSettings<MarriageSettings>.Instance;
        private readonly CultureObject culture = new CultureObject();
        private readonly Settlement town = new Settlement("Town");
        private readonly Kingdom kingdom = new Kingdom();

        public MarriageTests()
        {
            // The defaults, then certain outcomes: every chance at 100 and the lowest roll pinned.
            MarriageSettings defaults = new MarriageSettings();
            // Copies each writable property from a fresh MarriageSettings onto the shared
            // instance, so a switch or chance changed by an earlier test does not carry into the
            // next one.
            foreach (PropertyInfo property in typeof(MarriageSettings).GetProperties().Where(property => property.CanWrite))
            {
                property.SetValue(settings, property.GetValue(defaults));
            }
            settings.WeeklyMarriageChanceMajor = 100;
            settings.WeeklyMarriageChanceMinor = 100;
            // With PinnedRandom(false), Next returns its lower bound, so GetRandomElement always
            // takes the first candidate, in the order the heroes were added; the tests place
            // decoys first for this reason.
            MBRandom.Random = new PinnedRandom(false);

            // The player is an eligible man of the kingdom but for his clan, so a lapse of that
            // rule shows in every test.
            Hero.MainHero = AddHero("Player", false, new Clan("Player's clan", kingdom), 30);

            // The Game's type is this Campaign, and OnGameStartAddsTheBehaviourOnlyInACampaign
            // expects exactly one MarriageBehaviour in the starter. Without the RegisterEvents
            // loop the behaviour gets no chance to listen, and the weekly tick would call nothing.
            new Main().OnGameStart(new Game(campaign), starter);
            foreach (CampaignBehaviorBase behavior in starter.Behaviors)
            {
                behavior.RegisterEvents();
            }
        }

        [Fact]
        public void LoadMessageShowsOnceHoweverOftenTheHookRuns()
        {
            // DisplayMessage and any direct console writes go to Console.Out, so redirecting it to
            // a StringWriter captures what the hook prints; finally restores the real console even
            // if a hook throws.
            StringWriter output = new StringWriter();
            TextWriter standardOutput = Console.Out;
            Console.SetOut(output);
            try
            {
                Main main = new Main();
                main.OnBeforeInitialModuleScreenSetAsRoot();
                main.OnBeforeInitialModuleScreenSetAsRoot();
            }
            finally
            {
                Console.SetOut(standardOutput);
            }

            // One line after two calls: the message must not be shown again when the hook runs a
            // second time.
            Assert.Equal("AI Marriage Loaded" + Environment.NewLine, output.ToString());
        }

        [Fact]
        public void OnGameStartAddsTheBehaviourOnlyInACampaign()
        {
            CampaignGameStarter otherStarter = new CampaignGameStarter();
            // A Game of a type other than Campaign must leave its starter empty.
            new Main().OnGameStart(new Game(new OtherGameType()), otherStarter);

            Assert.Empty(otherStarter.Behaviors);
            Assert.IsType<MarriageBehaviour>(Assert.Single(starter.Behaviors));
        }

        [Fact]
        public void HeroesOfOneKingdomMarryAndTheWifeMovesToHisHome()
        {
            Settlement castle = new Settlement("Castle");
            Hero husband = AddHero("Husband", false, new Clan("His", kingdom), 30);
            husband.HomeSettlement = castle;
            Hero wife = AddHero("Wife", true, new Clan("Hers", kingdom), 30);
            Hero foreigner = AddHero("Foreigner", false, new Clan("Foreign", new Kingdom()), 30);
            Hero leftOver = AddHero("Left over", true, new Clan("Other", kingdom), 30);

            // Husband and wife share the kingdom and are the first eligible pair; the player,
            // added earlier, is skipped because of his clan.
            CampaignEvents.WeeklyTickEvent.Invoke();

            Assert.Same(wife, husband.Spouse);
            // She moves to the husband's HomeSettlement, the castle, not the town her own
            // HomeSettlement names.
            Assert.Same(castle, wife.CurrentSettlement);
            // Foreigner and Left over are an unmarried man and woman, so their staying single
            // shows that heroes of different kingdoms are not paired.
            Assert.Null(foreigner.Spouse);
            Assert.Null(leftOver.Spouse);
        }

        [Fact]
        public void MinorFactionHeroesMarryAcrossFactionsOrGetACreatedSpouse()
        {
            // Town trades are never templates, though this one would be drawn first.
            AddHero("Merchant", true, null, 30, Occupation.Merchant);
            Hero bandit = AddHero("Bandit", false, new Clan("Bandits", null), 30);
            Clan outlaws = new Clan("Outlaws", null);
            Hero outlaw = AddHero("Outlaw", false, outlaws, 40);
            Hero woman = AddHero("Woman", true, outlaws, 30);

            CampaignEvents.WeeklyTickEvent.Invoke();

            // Bandit and Woman are in different minor clans, yet they marry; Outlaw, in her own
            // clan, is left to get a created spouse.
            Assert.Same(woman, bandit.Spouse);
            Hero created = outlaw.Spouse;
            Assert.NotNull(created);
            Assert.NotSame(woman, created);
            Assert.Same(outlaws, created.Clan);
            Assert.True(created.IsMinorFactionHero);
            Assert.Equal(Occupation.Lord, created.CharacterObject.Occupation);
            // The created spouse's age falls within the female age limits from the settings.
            Assert.InRange(created.Age, settings.MinimumFemaleAge, settings.MaximumFemaleAge);
        }

        [Fact]
        public void SettingsAreReadEachTick()
        {
            Hero husband = AddHero("Husband", false, new Clan("His", kingdom), 30);
            Hero wife = AddHero("Wife", true, new Clan("Hers", kingdom), 30);
            Hero outlaw = AddHero("Outlaw", false, new Clan("Outlaws", null), 40);

            // The behaviour was registered in the constructor, so these outcomes show each switch
            // is read at tick time, not at registration.
            settings.AllowAIMarriages = false;
            CampaignEvents.WeeklyTickEvent.Invoke();
            Assert.Null(husband.Spouse);
            Assert.Null(outlaw.Spouse);

            settings.AllowAIMarriages = true;
            settings.AllowMajorFactionMarriages = false;
            settings.AllowMinorFactionMarriages = false;
            CampaignEvents.WeeklyTickEvent.Invoke();
            Assert.Null(husband.Spouse);
            Assert.Null(outlaw.Spouse);

            settings.AllowMajorFactionMarriages = true;
            CampaignEvents.WeeklyTickEvent.Invoke();
            Assert.Same(wife, husband.Spouse);
            Assert.Null(outlaw.Spouse);

            settings.AllowMinorFactionMarriages = true;
            CampaignEvents.WeeklyTickEvent.Invoke();
            Assert.NotNull(outlaw.Spouse);
        }

        [Fact]
        public void WeeklyChanceOfZeroNeverMatchesAndOfHundredAlwaysDoes()
        {
            Hero husband = AddHero("Husband", false, new Clan("His", kingdom), 30);
            Hero wife = AddHero("Wife", true, new Clan("Hers", kingdom), 30);
            Hero outlaw = AddHero("Outlaw", false, new Clan("Outlaws", null), 40);

            settings.WeeklyMarriageChanceMajor = 0;
            settings.WeeklyMarriageChanceMinor = 0;
            CampaignEvents.WeeklyTickEvent.Invoke();
            Assert.Null(husband.Spouse);
            Assert.Null(outlaw.Spouse);

            settings.WeeklyMarriageChanceMajor = 100;
            settings.WeeklyMarriageChanceMinor = 100;
            // With every roll at its highest, Next(min, max) returns max - 1, so a chance of 100
            // must still match; with chance 0 the lowest roll must still fail.
            MBRandom.Random = new PinnedRandom(true);
            CampaignEvents.WeeklyTickEvent.Invoke();
            Assert.Same(wife, husband.Spouse);
            Assert.NotNull(outlaw.Spouse);
        }

        [Fact]
        public void OnlyEligibleHeroesAreMatched()
        {
            // Each of these comes before the couple, so a lapse of its rule would take a partner.
            Clan clan = new Clan("Clan", kingdom);
            AddHero("Young man", false, clan, 24);
            AddHero("Old man", false, clan, 46);
            // Her clan is the player's, which is excluded just as the player is.
            AddHero("Player's sister", true, Hero.MainHero.Clan, 30);
            AddHero("Young woman", true, clan, 24);
            AddHero("Old woman", true, clan, 46);
            Hero husband = AddHero("Husband", false, clan, 30);
            Hero wife = AddHero("Wife", true, clan, 30);

            // Heroes of minor factions are not nobles, so their own checks apply.
            Clan outlaws = new Clan("Outlaws", null);
            // At 30 he is below the age for a created spouse (the creation test shows 35 gets none
            // and 36 gets one), so only a real partner could marry him, and the notable and the
            // template must not be that partner.
            Hero outlaw = AddHero("Outlaw", false, outlaws, 30);
            AddHero("Notable", true, outlaws, 30).IsNotable = true;
            AddHero("Template", true, outlaws, 30).IsTemplate = true;

            CampaignEvents.WeeklyTickEvent.Invoke();

            Assert.Same(wife, husband.Spouse);
            Assert.Null(outlaw.Spouse);
        }

        [Fact]
        public void CoupleNeedsTheMinimumClanRelation()
        {
            Clan his = new Clan("His", kingdom);
            Clan hers = new Clan("Hers", kingdom);
            Hero husband = AddHero("Husband", false, his, 30);
            Hero wife = AddHero("Wife", true, hers, 30);

            // SetRelationWithClan stores the value both ways, so the order of the two clans does
            // not matter; -1 blocks the match and 0 allows it.
            hers.SetRelationWithClan(his, -1);
            CampaignEvents.WeeklyTickEvent.Invoke();
            Assert.Null(husband.Spouse);

            hers.SetRelationWithClan(his, 0);
            CampaignEvents.WeeklyTickEvent.Invoke();
            Assert.Same(wife, husband.Spouse);
        }

        [Fact]
        public void SpouseIsCreatedOnlyAboveTheMinimumAgeAndWhereItsSwitchIsOn()
        {
            // A woman of the test culture in no clan with the Lord occupation, so she can serve as
            // the template for every created spouse here.
            Hero template = AddHero("Template", true, null, 30);
            Clan clan = new Clan("Clan", kingdom);
            Hero lord = AddHero("Lord", false, clan, 40);
            // A created spouse skips the couple check, so these rest on the eligibility rules alone:
            // the model's for a noble, the module's own for the others.
            AddHero("Dead lord", false, clan, 40).IsAlive = false;
            Clan bandits = new Clan("Bandits", null);
            AddHero("Prisoner", false, bandits, 40).IsPrisoner = true;
            AddHero("Dead", false, bandits, 40).IsAlive = false;
            Hero married = AddHero("Married", false, bandits, 40);
            // Being married makes him ineligible, and the final assert checks that his spouse
            // stays this template.
            married.Spouse = template;
            Hero atMinimum = AddHero("At minimum", false, bandits, 35);
            // No woman of his culture can be the template, so he stays single and the tick goes on.
            Hero stranger = new Hero("Stranger", new CharacterObject(false, new CultureObject(), Occupation.Lord)) { Clan = bandits, Age = 40, IsMinorFactionHero = true };
            Hero outlaw = AddHero("Outlaw", false, new Clan("Outlaws", null), 36);

            // Spouse creation for major factions is off by default, as the first tick shows; minor
            // creation, on by default, is turned off here.
            settings.AllowSpouseCreationMinor = false;
            CampaignEvents.WeeklyTickEvent.Invoke();
            Assert.Null(lord.Spouse);
            Assert.Null(outlaw.Spouse);

            settings.AllowSpouseCreationMajor = true;
            settings.AllowSpouseCreationMinor = true;
            CampaignEvents.WeeklyTickEvent.Invoke();
            Assert.Same(lord.Clan, lord.Spouse.Clan);
            Assert.True(lord.Spouse.IsNoble);
            Assert.NotNull(outlaw.Spouse);
            Assert.Null(atMinimum.Spouse);
            Assert.Null(stranger.Spouse);
            // Only Lord and Outlaw get a created spouse; HeroCreator names each created hero with
            // a "Created" prefix, so the count catches any extra.
            Assert.Equal(2, Hero.All.Count(hero => hero.Name.StartsWith("Created")));
            Assert.Same(template, married.Spouse);
        }

        /// <summary>
        /// Heroes of a clan in a kingdom are nobles; those of a clan in none are minor-faction
        /// heroes.
        /// </summary>
        private Hero AddHero(string name, bool isFemale, Clan clan, float age, Occupation occupation = Occupation.Lord)
        {
            // CurrentSettlement is left null here, so any settlement a hero has after a tick was
            // set by the module.
            return new Hero(name, new CharacterObject(isFemale, culture, occupation))
            {
                Clan = clan,
                Age = age,
                HomeSettlement = town,
                IsNoble = clan?.Kingdom != null,
                IsMinorFactionHero = clan != null && clan.Kingdom == null
            };
        }

        /// <summary>
        /// A game type other than Campaign, used to check that OnGameStart adds nothing outside a
        /// campaign.
        /// </summary>
        private class OtherGameType : GameType
        {
        }

        /// <summary>
        /// Always rolls the lowest value, or the highest.
        /// </summary>
        private class PinnedRandom : Random
        {
            private readonly bool highest;

            public PinnedRandom(bool highest)
            {
                this.highest = highest;
            }

            public override int Next(int minValue, int maxValue)
            {
                // Next excludes maxValue, so the highest value it can return is maxValue - 1; for
                // example Next(0, 100) gives 99 when highest and 0 otherwise. Only this
                // two-argument overload is overridden, and GetRandomElement calls exactly this
                // overload.
                return highest ? maxValue - 1 : minValue;
            }
        }
    }
}
