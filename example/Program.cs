using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;
using TaleWorlds.MountAndBlade;

namespace Example
{
    /// <summary>
    /// Plays the game's part: loads the submodule that SubModule.xml names, starts a small campaign
    /// with it, fires the weekly tick and prints who is married at the end.
    /// </summary>
    internal static class Program
    {
        private static void Main(string[] args)
        {
            int weeks = args.Length > 0 ? int.Parse(args[0]) : 52;

            // The game finds the submodule class through the module's SubModule.xml.
            XElement subModule = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "SubModule.xml")).Descendants("SubModule").First();
            string assemblyName = Path.GetFileNameWithoutExtension(subModule.Element("DLLName").Attribute("value").Value);
            Type classType = Type.GetType(subModule.Element("SubModuleClassType").Attribute("value").Value + ", " + assemblyName, true);
            MBSubModuleBase module = (MBSubModuleBase)Activator.CreateInstance(classType);

            // The game calls this on every return to the main menu.
            module.OnBeforeInitialModuleScreenSetAsRoot();
            module.OnBeforeInitialModuleScreenSetAsRoot();

            Campaign campaign = new Campaign();
            CultureObject northern = new CultureObject();
            CultureObject southern = new CultureObject();
            Settlement northwatch = new Settlement("Northwatch");
            Settlement southport = new Settlement("Southport");

            Hero.MainHero = AddHero("Player", false, northern, new Clan("Player's clan", null), northwatch, 30);

            Kingdom north = new Kingdom();
            Clan aldmere = new Clan("Aldmere", north);
            AddHero("Aldric", false, northern, aldmere, northwatch, 30);
            AddHero("Bram", false, northern, aldmere, northwatch, 52);
            AddHero("Cara", true, northern, aldmere, northwatch, 19);
            Clan brightwater = new Clan("Brightwater", north);
            Hero edwin = AddHero("Edwin", false, northern, brightwater, northwatch, 40);
            Hero fiona = AddHero("Fiona", true, northern, brightwater, northwatch, 38);
            edwin.Spouse = fiona;
            fiona.Spouse = edwin;
            AddHero("Gwen", true, northern, brightwater, northwatch, 33);

            Kingdom south = new Kingdom();
            Clan corran = new Clan("Corran", south);
            AddHero("Hal", false, southern, corran, southport, 28);
            AddHero("Ivo", false, southern, corran, southport, 36);
            AddHero("Kira", true, southern, corran, southport, 44);
            Clan dunmore = new Clan("Dunmore", south);
            AddHero("Mira", true, southern, dunmore, southport, 31);
            AddHero("Nell", true, southern, dunmore, southport, 50);
            // A feud: men of Corran and women of Dunmore are below the minimum clan relation.
            corran.SetRelationWithClan(dunmore, -20);

            Clan redHand = new Clan("Red Hand", null);
            AddHero("Osric", false, northern, redHand, northwatch, 38).IsMinorFactionHero = true;
            AddHero("Piet", false, northern, redHand, northwatch, 41).IsMinorFactionHero = true;
            Clan seaWolves = new Clan("Sea Wolves", null);
            AddHero("Rurik", false, southern, seaWolves, southport, 37).IsMinorFactionHero = true;
            AddHero("Sela", true, southern, seaWolves, southport, 26).IsMinorFactionHero = true;

            // Templates for created spouses: women of each culture in no clan and no town trade.
            AddHero("Northern lady", true, northern, null, northwatch, 30).IsTemplate = true;
            AddHero("Southern lady", true, southern, null, southport, 30).IsTemplate = true;

            // The game starts a campaign by handing the starter to each submodule, then registers
            // the events of each behaviour added.
            CampaignGameStarter starter = new CampaignGameStarter();
            module.OnGameStart(new Game(campaign), starter);
            foreach (CampaignBehaviorBase behavior in starter.Behaviors)
            {
                behavior.RegisterEvents();
            }

            for (int week = 0; week < weeks; week++)
            {
                CampaignEvents.WeeklyTickEvent.Invoke();
            }

            Console.WriteLine("After " + weeks + " weeks:");
            foreach (Hero hero in Hero.All.Where(hero => hero.Spouse != null))
            {
                Console.WriteLine(hero.Name + " is married to " + hero.Spouse.Name + ", of clan " + hero.Clan.Name + ", in " + hero.CurrentSettlement?.Name);
            }
        }

        private static Hero AddHero(string name, bool isFemale, CultureObject culture, Clan clan, Settlement home, float age)
        {
            // Heroes of a minor faction are not nobles.
            return new Hero(name, new CharacterObject(isFemale, culture, Occupation.Lord))
            {
                Clan = clan,
                Age = age,
                HomeSettlement = home,
                BornSettlement = home,
                CurrentSettlement = home,
                IsNoble = clan != null && clan.Kingdom != null
            };
        }
    }
}
