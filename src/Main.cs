/*
 * Shows a green load notice the first time the initial module screen becomes root, and adds a
 * MarriageBehaviour to each game that starts as a campaign; other game types get no behaviour.
 */
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.MountAndBlade;

namespace AIMarriage
{
    public class Main : MBSubModuleBase
    {
        private bool isLoaded = false;

        protected override void OnBeforeInitialModuleScreenSetAsRoot()
        {
            if (!isLoaded)
            {
                InformationManager.DisplayMessage(new InformationMessage("AI Marriage Loaded", Colors.Green));     
                isLoaded = true;
            }

            
        }

        protected override void OnGameStart(Game game, IGameStarter gameStarter)
        {
            if (game.GameType is TaleWorlds.CampaignSystem.Campaign)
            {
                // This cast is reached only for Campaign games; a starter of any other type here
                // would throw InvalidCastException.
                TaleWorlds.CampaignSystem.CampaignGameStarter campaignGameStarter = (TaleWorlds.CampaignSystem.CampaignGameStarter)gameStarter;
                campaignGameStarter.AddBehavior(new MarriageBehaviour());
            }
        }
    }
}
