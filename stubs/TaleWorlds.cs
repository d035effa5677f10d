// Stand-in of the game's API (namespaces TaleWorlds.*), written from what src/ calls and what a
// host needs to set up a campaign and fire its events. It is not the game: a build for the game
// references the game's own assemblies in place of this one.
using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.Core;
using TaleWorlds.Library;

namespace TaleWorlds.Library
{
    /// <summary>
    /// A colour, as red, green and blue parts between 0 and 1.
    /// </summary>
    public struct Color
    {
        public readonly float Red;
        public readonly float Green;
        public readonly float Blue;

        public Color(float red, float green, float blue)
        {
            Red = red;
            Green = green;
            Blue = blue;
        }
    }

    public static class Colors
    {
        public static readonly Color Green = new Color(0f, 1f, 0f);
    }
}

namespace TaleWorlds.Core
{
    public class InformationMessage
    {
        public InformationMessage(string information, Color color)
        {
            Information = information;
            Color = color;
        }

        public string Information { get; }

        public Color Color { get; }
    }

    /// <summary>
    /// The game's message log; here each message is written to standard output.
    /// </summary>
    public static class InformationManager
    {
        public static void DisplayMessage(InformationMessage message)
        {
            Console.WriteLine(message.Information);
        }
    }

    public abstract class GameType
    {
    }

    public class Game
    {
        public Game(GameType gameType)
        {
            GameType = gameType;
        }

        public GameType GameType { get; }
    }

    public interface IGameStarter
    {
    }

    public static class MBRandom
    {
        /// <summary>
        /// The source of every roll; a host or a test may replace it.
        /// </summary>
        public static Random Random { get; set; } = new Random();
    }

    public enum Occupation
    {
        Lord,
        Merchant,
        Musician,
        Artisan,
        Townsman,
        Blacksmith,
        Armorer,
        WeaponSmith
    }

    public static class Extensions
    {
        public static bool IsEmpty<T>(this IEnumerable<T> source)
        {
            return !source.Any();
        }

        /// <summary>
        /// A uniformly random element drawn with MBRandom.Random, or the default (null) when there
        /// is none.
        /// </summary>
        public static T GetRandomElement<T>(this IEnumerable<T> source)
        {
            List<T> elements = source.ToList();
            return elements.Count == 0 ? default(T) : elements[MBRandom.Random.Next(0, elements.Count)];
        }
    }
}

namespace TaleWorlds.MountAndBlade
{
    /// <summary>
    /// Base of a module's submodule classes. The game calls these hooks; the base does nothing.
    /// </summary>
    public abstract class MBSubModuleBase
    {
        protected internal virtual void OnBeforeInitialModuleScreenSetAsRoot()
        {
        }

        protected internal virtual void OnGameStart(Game game, IGameStarter gameStarter)
        {
        }
    }
}

namespace TaleWorlds.CampaignSystem
{
    /// <summary>
    /// The campaign game type. Its world hangs on Current, so a new Campaign starts an empty one.
    /// </summary>
    public class Campaign : GameType
    {
        internal readonly List<Hero> Heroes = new List<Hero>();
        internal readonly List<Kingdom> Kingdoms = new List<Kingdom>();
        internal readonly MbEvent WeeklyTickEvent = new MbEvent();
        internal Hero MainHero;

        public Campaign()
        {
            Current = this;
        }

        public static Campaign Current { get; private set; }

        public GameModels Models { get; } = new GameModels();
    }

    public class GameModels
    {
        public MarriageModel MarriageModel { get; } = new MarriageModel();
    }

    /// <summary>
    /// The game's marriage rules, plain: a hero is suitable when alive, free and unmarried, and a
    /// couple when both are suitable and of opposite sexes.
    /// </summary>
    public class MarriageModel
    {
        public bool IsSuitableForMarriage(Hero hero)
        {
            return hero.IsAlive && !hero.IsPrisoner && hero.Spouse == null;
        }

        public bool IsCoupleSuitableForMarriage(Hero firstHero, Hero secondHero)
        {
            return IsSuitableForMarriage(firstHero) && IsSuitableForMarriage(secondHero) && firstHero.IsFemale != secondHero.IsFemale;
        }
    }

    public static class CampaignEvents
    {
        public static MbEvent WeeklyTickEvent => Campaign.Current.WeeklyTickEvent;
    }

    /// <summary>
    /// A campaign event: the host invokes it, and it calls each listener in the order added.
    /// </summary>
    public class MbEvent
    {
        private readonly List<Action> listeners = new List<Action>();

        public void AddNonSerializedListener(object owner, Action action)
        {
            listeners.Add(action);
        }

        public void Invoke()
        {
            foreach (Action listener in listeners)
            {
                listener();
            }
        }
    }

    public interface IDataStore
    {
    }

    public abstract class CampaignBehaviorBase
    {
        public abstract void RegisterEvents();

        public abstract void SyncData(IDataStore dataStore);
    }

    public class CampaignGameStarter : IGameStarter
    {
        public List<CampaignBehaviorBase> Behaviors { get; } = new List<CampaignBehaviorBase>();

        public void AddBehavior(CampaignBehaviorBase behavior)
        {
            Behaviors.Add(behavior);
        }
    }

    public class CultureObject
    {
    }

    public class Settlement
    {
        public Settlement(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public class Kingdom
    {
        public Kingdom()
        {
            Campaign.Current.Kingdoms.Add(this);
        }

        public static IReadOnlyList<Kingdom> All => Campaign.Current.Kingdoms;

        /// <summary>
        /// The heroes whose clan is in this kingdom.
        /// </summary>
        public IEnumerable<Hero> Heroes => Hero.All.Where(hero => hero.Clan != null && hero.Clan.Kingdom == this);
    }

    public class Clan
    {
        private readonly Dictionary<Clan, int> relations = new Dictionary<Clan, int>();

        /// <summary>
        /// A minor faction's clan is in no kingdom, so its kingdom is null.
        /// </summary>
        public Clan(string name, Kingdom kingdom)
        {
            Name = name;
            Kingdom = kingdom;
        }

        public string Name { get; }

        public Kingdom Kingdom { get; }

        /// <summary>
        /// What was set for the two clans, either way round, else 0.
        /// </summary>
        public int GetRelationWithClan(Clan other)
        {
            return relations.TryGetValue(other, out int relation) ? relation : 0;
        }

        public void SetRelationWithClan(Clan other, int relation)
        {
            relations[other] = relation;
            other.relations[this] = relation;
        }
    }

    public class CharacterObject
    {
        public CharacterObject(bool isFemale, CultureObject culture, Occupation occupation)
        {
            IsFemale = isFemale;
            Culture = culture;
            Occupation = occupation;
        }

        public bool IsFemale { get; }

        public CultureObject Culture { get; }

        public Occupation Occupation { get; }

        /// <summary>
        /// A new character copied from the template; the flag changes nothing here.
        /// </summary>
        public static CharacterObject CreateFrom(CharacterObject template, bool copyFlag)
        {
            return new CharacterObject(template.IsFemale, template.Culture, template.Occupation);
        }
    }

    /// <summary>
    /// A hero of the campaign. A new hero joins Hero.All; sex and culture come from its character.
    /// </summary>
    public class Hero
    {
        public Hero(string name, CharacterObject characterObject)
        {
            Name = name;
            CharacterObject = characterObject;
            Campaign.Current.Heroes.Add(this);
        }

        public static IReadOnlyList<Hero> All => Campaign.Current.Heroes;

        /// <summary>
        /// The player's hero.
        /// </summary>
        public static Hero MainHero
        {
            get => Campaign.Current.MainHero;
            set => Campaign.Current.MainHero = value;
        }

        public string Name { get; }

        public CharacterObject CharacterObject { get; }

        public bool IsFemale => CharacterObject.IsFemale;

        public CultureObject Culture => CharacterObject.Culture;

        public float Age { get; set; }

        public Clan Clan { get; set; }

        public Settlement HomeSettlement { get; set; }

        public Settlement BornSettlement { get; set; }

        public Settlement CurrentSettlement { get; set; }

        public Hero Spouse { get; set; }

        public bool IsAlive { get; set; } = true;

        public bool IsPrisoner { get; set; }

        public bool IsNoble { get; set; }

        public bool IsMinorFactionHero { get; set; }

        public bool IsNotable { get; set; }

        public bool IsTemplate { get; set; }

        public bool IsPartyLeader { get; set; }

        public bool IsFactionLeader { get; set; }
    }

    public static class HeroCreator
    {
        /// <summary>
        /// A new living hero of the character's sex and culture, born in the settlement, of the
        /// clan and age given.
        /// </summary>
        public static Hero CreateSpecialHero(CharacterObject character, Settlement bornSettlement, Clan clan, Clan supporterOfClan, int age)
        {
            return new Hero("Created hero " + (Hero.All.Count + 1), character)
            {
                BornSettlement = bornSettlement,
                Clan = clan,
                Age = age
            };
        }
    }
}

namespace TaleWorlds.CampaignSystem.Actions
{
    public static class MarriageAction
    {
        /// <summary>
        /// Each becomes the other's spouse and the second joins the first's clan.
        /// </summary>
        public static void Apply(Hero firstHero, Hero secondHero, bool showNotification)
        {
            firstHero.Spouse = secondHero;
            secondHero.Spouse = firstHero;
            secondHero.Clan = firstHero.Clan;

            if (showNotification)
            {
                InformationManager.DisplayMessage(new InformationMessage(firstHero.Name + " married " + secondHero.Name, Colors.Green));
            }
        }
    }

    public static class EnterSettlementAction
    {
        public static void ApplyForCharacterOnly(Hero hero, Settlement settlement)
        {
            hero.CurrentSettlement = settlement;
        }
    }
}
