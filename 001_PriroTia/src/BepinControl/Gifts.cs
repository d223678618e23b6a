using System.Collections.Generic;

namespace BepinControl
{
    /// <summary>
    /// The item sets of the give_ codes: (item name, amount) pairs put into the local player's
    /// inventory.
    /// </summary>
    public static class Gifts
    {
        public static readonly Dictionary<string, (string, int)[]> Sets = new Dictionary<string, (string, int)[]>()
        {
            {"give_wood", new[] { ("Wood", 20), ("FineWood", 10) }},
            {"give_stone", new[] { ("Stone", 20) }},
            {"give_ore", new[] { ("CopperOre", 10), ("TinOre", 10) }},
            {"give_food", new[] { ("CookedMeat", 5), ("Bread", 3) }},
            {"give_mead", new[] { ("HealthMead", 2), ("StaminaMead", 2) }},
            {"give_supplies", new[] { ("Resin", 10), ("LeatherScraps", 10) }},
            {"give_metal", new[] { ("Copper", 5), ("Bronze", 5) }},
            {"give_seeds", new[] { ("CarrotSeeds", 10), ("TurnipSeeds", 10) }},
            {"give_arrows", new[] { ("ArrowWood", 20) }},
            {"give_valuables", new[] { ("Coins", 50), ("Ruby", 2) }},
            {"give_hides", new[] { ("DeerHide", 5), ("TrollHide", 2) }},
            {"give_potions", new[] { ("HealthPotion", 2), ("StaminaPotion", 2) }},
            {"give_crafting", new[] { ("Flint", 10), ("Feathers", 10) }},
        };

        /// <summary>
        /// Puts every item of the set into the local player's inventory; true when all of it fit.
        /// </summary>
        public static bool Drop(string viewer, (string, int)[] items)
        {
            bool all = true;
            foreach ((string name, int amount) in items)
                all &= Player.m_localPlayer.GetInventory().AddItem(name, amount);
            return all;
        }
    }
}
