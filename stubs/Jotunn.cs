// Stand-in for the Jotunn modding library, which cannot be had here: item configs, custom items and
// the item and prefab managers with their events. Not Jotunn's code; written from the plugin's calls.
using System;
using System.Collections.Generic;
using System.Linq;
using Jotunn.Configs;
using Jotunn.Entities;
using UnityEngine;

namespace Jotunn.Configs
{
    public static class CraftingStations
    {
        public const string Workbench = "piece_workbench";
    }

    public class RequirementConfig
    {
        public string Item;
        public int Amount;
        public int AmountPerLevel;
        public bool Recover;

        public RequirementConfig(string item, int amount, int amountPerLevel = 0, bool recover = false)
        {
            Item = item;
            Amount = amount;
            AmountPerLevel = amountPerLevel;
            Recover = recover;
        }
    }

    public class ItemConfig
    {
        private readonly List<RequirementConfig> requirements = new List<RequirementConfig>();

        public string Name { get; set; }
        public string Description { get; set; }
        public string CraftingStation { get; set; }
        public int MinStationLevel { get; set; } = 1;
        public Sprite[] Icons { get; set; }
        public RequirementConfig[] Requirements => requirements.ToArray();

        public void AddRequirement(RequirementConfig requirement) => requirements.Add(requirement);
    }
}

namespace Jotunn.Entities
{
    /// <summary>A renamed copy of one of the game's item prefabs, that drops as itself.</summary>
    public class CustomItem
    {
        public GameObject ItemPrefab { get; }
        public ItemDrop ItemDrop { get; }
        public ItemConfig ItemConfig { get; }

        public CustomItem(string name, string basePrefabName, ItemConfig itemConfig)
        {
            GameObject basePrefab = GameStartup.Prefabs.Find(p => p.name == basePrefabName);
            ItemPrefab = UnityEngine.Object.Instantiate(basePrefab, (Transform)null);
            ItemPrefab.name = name;
            ItemDrop = ItemPrefab.GetComponent<ItemDrop>();
            ItemDrop.m_itemData.m_dropPrefab = ItemPrefab;
            ItemConfig = itemConfig;
        }
    }
}

namespace Jotunn.Managers
{
    public class PrefabManager
    {
        public static event Action OnVanillaPrefabsAvailable;

        internal static void InvokeVanillaPrefabsAvailable() => OnVanillaPrefabsAvailable?.Invoke();
    }

    public class ItemManager
    {
        public static ItemManager Instance { get; } = new ItemManager();
        public static event Action OnItemsRegistered;
        private readonly List<CustomItem> items = new List<CustomItem>();

        /// <summary>
        /// This only records the item and writes a line. The config's name, description, icons and
        /// requirements are not put on the item's data, and no recipe is made, whereas Jotunn does
        /// both when the items are registered.
        /// </summary>
        public bool AddItem(CustomItem customItem)
        {
            var c = customItem.ItemConfig;
            var icon = c.Icons?.FirstOrDefault();
            Console.WriteLine($"[Jotunn] item {customItem.ItemPrefab.name} \"{c.Name}\" ({c.Description.Replace("\n", " / ")}), " +
                              $"{c.CraftingStation} level {c.MinStationLevel}: " +
                              string.Join(", ", c.Requirements.Select(r => $"{r.Item} {r.Amount} (+{r.AmountPerLevel})")) +
                              (icon == null ? ", no icon" : $", icon {icon.texture.width}x{icon.texture.height}"));
            items.Add(customItem);
            return true;
        }

        /// <summary>Puts the custom items into the item database once it wakes, then tells the plugins.</summary>
        internal void RegisterItems(ObjectDB objectDB)
        {
            foreach (var item in items) objectDB.m_items.Add(item.ItemPrefab);
            OnItemsRegistered?.Invoke();
        }
    }
}
