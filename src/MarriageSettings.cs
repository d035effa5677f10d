/*
 * Holds the user-editable options for AI marriages as an MCM global settings class, shown in four
 * ordered groups and saved as JSON. MarriageBehaviour reads the shared instance at the start of
 * every weekly tick, so edits are picked up on the next tick. The master toggle gates both faction
 * toggles.
 */
using MCM.Abstractions.Attributes;
using MCM.Abstractions.Attributes.v2;
using MCM.Abstractions.Settings.Base.Global;

namespace AIMarriage
{
    internal class MarriageSettings : AttributeGlobalSettings<MarriageSettings>
    {
        public override string Id => "AIMarriageSettings";

        public override string DisplayName => "AI Marriage";

        public override string FolderName => "AIMarriage";

        public override string Format => "json";


        // General
        [SettingPropertyBool("Allow AI Marriages", HintText = "Allow AI heroes to marry each other", RequireRestart = false, Order = 0)]
        [SettingPropertyGroup("General Settings", GroupOrder = 0)]
        public bool AllowAIMarriages { get; set; } = true;

        /// <summary>
        /// Read only when AllowAIMarriages is on; candidates are drawn from each kingdom in
        /// Kingdom.All, and men are paired only with women of the same kingdom.
        /// </summary>
        [SettingPropertyBool("Allow Major Faction Marriages", HintText = "Allow AI heroes within major factions to marry each other", RequireRestart = false, Order = 1)]
        [SettingPropertyGroup("General Settings", GroupOrder = 0)]
        public bool AllowMajorFactionMarriages { get; set; } = true;

        /// <summary>
        /// Minor-faction candidates come from all heroes flagged IsMinorFactionHero, pooled
        /// together whichever minor faction they belong to.
        /// </summary>
        [SettingPropertyBool("Allow Minor Faction Marriages", HintText = "Allow AI heroes of minor factions to marry each other", RequireRestart = false, Order = 2)]
        [SettingPropertyGroup("General Settings", GroupOrder = 0)]
        public bool AllowMinorFactionMarriages { get; set; } = true;


        // Major Faction settings
        [SettingPropertyInteger("Weekly Marriage Chance", 0, 100, "0", HintText = "Weekly percentage chance for a given eligible major faction hero to be considered for marriage", Order = 0, RequireRestart = false)]
        [SettingPropertyGroup("Major Faction Settings", GroupOrder = 1)]
        public int WeeklyMarriageChanceMajor { get; set; } = 10;

        /// <summary>
        /// Used only after a man passes the weekly roll, no suitable partner is found, and he is
        /// older than MinimumSpouseCreationAge; off by default for major factions.
        /// </summary>
        [SettingPropertyBool("Allow Spouse Creation", HintText = "Allow spouse creation for major faction heroes with no eligible partner", RequireRestart = false, Order = 1)]
        [SettingPropertyGroup("Major Faction Settings", GroupOrder = 1)]
        public bool AllowSpouseCreationMajor { get; set; } = false;



        // Minor Faction settings
        [SettingPropertyInteger("Weekly Marriage Chance", 0, 100, "0", HintText = "Weekly percentage chance for a given eligible minor faction hero to be considered for marriage", Order = 0, RequireRestart = false)]
        [SettingPropertyGroup("Minor Faction Settings", GroupOrder = 2)]
        public int WeeklyMarriageChanceMinor { get; set; } = 5;

        /// <summary>
        /// Same rule for minor-faction men, but on by default; unless the man is noble, the created
        /// spouse is marked IsMinorFactionHero.
        /// </summary>
        [SettingPropertyBool("Allow Spouse Creation", HintText = "Allow spouse creation for minor faction heroes with no eligible partner", RequireRestart = false, Order = 1)]
        [SettingPropertyGroup("Minor Faction Settings", GroupOrder = 2)]
        public bool AllowSpouseCreationMinor { get; set; } = true;


        // Marriage Eligibility settings
        [SettingPropertyInteger("Minimum Clan Relation", -100, 100, "0", HintText = "Minimum relation between clans to be considered eligible for marriage", Order = 0, RequireRestart = false)]
        [SettingPropertyGroup("Marriage Eligibility Settings", GroupOrder = 3)]
        public int MinimumClanRelation { get; set; } = 0;

        /// <summary>
        /// Both male limits are inclusive: with the defaults of 25 and 45, men aged 25 or 45 are
        /// eligible; if the minimum exceeds the maximum, no man qualifies.
        /// </summary>
        [SettingPropertyInteger("Minimum Male Age", 18, 128, "0", HintText = "Minimum age for a given male hero to be considered eligible for marriage", Order = 1, RequireRestart = false)]
        [SettingPropertyGroup("Marriage Eligibility Settings", GroupOrder = 3)]
        public int MinimumMaleAge { get; set; } = 25;

        [SettingPropertyInteger("Maximum Male Age", 18, 128, "0", HintText = "Maximum age for a given male hero to be considered eligible for marriage", Order = 2, RequireRestart = false)]
        [SettingPropertyGroup("Marriage Eligibility Settings", GroupOrder = 3)]
        public int MaximumMaleAge { get; set; } = 45;

        /// <summary>
        /// Besides filtering existing women, the female limits set a created spouse's age, drawn
        /// from minimum to maximum inclusive, so 25 to 45 by default.
        /// </summary>
        [SettingPropertyInteger("Minimum Female Age", 18, 128, "0", HintText = "Minimum age for a given female hero to be considered eligible for marriage", Order = 3, RequireRestart = false)]
        [SettingPropertyGroup("Marriage Eligibility Settings", GroupOrder = 3)]
        public int MinimumFemaleAge { get; set; } = 25;

        [SettingPropertyInteger("Maximum Female Age", 18, 128, "0", HintText = "Maximum age for a given female hero to be considered eligible for marriage", Order = 4, RequireRestart = false)]
        [SettingPropertyGroup("Marriage Eligibility Settings", GroupOrder = 3)]
        public int MaximumFemaleAge { get; set; } = 45;

        /// <summary>
        /// Compared with a strict greater-than, and the man must also be within the male limits, so
        /// by default only men over 35 and up to 45 can get a created spouse.
        /// </summary>
        [SettingPropertyInteger("Minimum Spouse Creation Age", 18, 128, "0", HintText = "Minimum age to allow spouse creation for heroes with no eligible partner", Order = 5, RequireRestart = false)]
        [SettingPropertyGroup("Marriage Eligibility Settings", GroupOrder = 3)]
        public int MinimumSpouseCreationAge { get; set; } = 35;

    }
}
