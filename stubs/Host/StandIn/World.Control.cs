/*
 * Stand-in for the loaded worlds of the games that CCMod and Main run in: a local player alive
 * and not in a cutscene, a few creatures, the clock at noon, the item database, the creature
 * prefabs, the networking singletons, the terminal and the objects Main captures.
 */
using UnityEngine;

namespace StandIn
{
    public static partial class World
    {
        private static readonly string[] s_prefabs =
        [
            "Skeleton", "Skeleton_Poison", "Abomination", "Bat", "Boar", "Deer", "Draugr", "Draugr_Elite", "Greydwarf",
            "Greydwarf_Elite", "Greydwarf_Shaman", "Greyling", "Hare", "Lox", "StoneGolem", "Surtling", "Troll", "Wolf",
            "Fish1", "Fish2", "Fish3", "Fish4_cave", "Fish5", "Fish6", "Fish7", "Fish8", "Fish9",
        ];

        private static void LoadControl()
        {
            Character.s_characters.Clear();
            Player.s_players.Clear();
            Game.m_paused = false;
            Terminal.Lines.Clear();
            Sons.Gui.PauseMenu.IsActive = false;
            new GameObject("Game").AddComponent<Game>();
            new GameObject("_NetworkManager").AddComponent<ZNet>().m_players.Add(new ZNet.PlayerInfo { m_name = "Player" });
            ZNet.instance.m_netTime = 600;
            new GameObject("_EnvMan").AddComponent<EnvMan>();
            var scene = new GameObject("_ZNetScene").AddComponent<ZNetScene>();
            foreach (string prefab in s_prefabs) scene.m_namedPrefabs[prefab] = new GameObject(prefab);
            var db = new GameObject("_ObjectDB").AddComponent<ObjectDB>();
            foreach (string food in new[] { "Bread", "Honey", "Carrot" })
            {
                var item = new GameObject(food).AddComponent<ItemDrop>();
                item.name = food;
                item.m_itemData.m_shared = new ItemDrop.ItemData.SharedData { m_name = food, m_itemType = ItemDrop.ItemData.ItemType.Consumable, m_food = 20, m_foodStamina = 10, m_foodBurnTime = 600 };
                db.m_items.Add(item);
            }

            var player = new GameObject("Player").AddComponent<Player>();
            player.name = "Player";
            Player.m_localPlayer = player;
            player.m_currentWeapon = new ItemDrop.ItemData { m_shared = { m_name = "AxeStone", m_itemType = ItemDrop.ItemData.ItemType.OneHandedWeapon } };
            player.m_inventory.m_inventory.Add(player.m_currentWeapon);
            foreach (Skills.SkillType skill in new[] { Skills.SkillType.Swords, Skills.SkillType.Axes, Skills.SkillType.Run, Skills.SkillType.Jump })
                player.m_skills.m_skills[skill] = 25f;
            player.gameObject.AddComponent<PlayerMovement>();
            foreach ((string name, Character.Faction faction) in new[] { ("greydwarf", Character.Faction.ForestMonsters), ("troll", Character.Faction.ForestMonsters), ("deer", Character.Faction.AnimalsVeg) })
                new GameObject(name).AddComponent<Character>().m_faction = faction;
            foreach (Character c in Character.s_characters) c.name = c.gameObject.name;

            new GameObject("Terminal").AddComponent<Terminal>();
            new GameObject("DebugConsole").AddComponent<TheForest.DebugConsole>();
            var local = new GameObject("LocalPlayer");
            local.AddComponent<camFollowHead>();
            local.AddComponent<FirstPersonCharacter>();
            local.AddComponent<TheForest.Items.Inventory.PlayerInventory>();
            local.AddComponent<TheForest.Items.Core.PlayerStats>();
            local.AddComponent<Camera>();
            new GameObject("HudGui").AddComponent<TheForest.Utils.HudGui>();
            new GameObject("FovManager").AddComponent<Sons.FieldOfView.FovManager>();
        }
    }
}
