/*
 * Builds a craftable horn item with a borrowed look. Init loads an icon PNG at once, then
 * subscribes two handlers that each unsubscribe after running: CreateHorn clones the Club prefab
 * as SuperHorn with a recipe, and ReplaceModel, once items are registered, swaps its model for a
 * copy of the TankardAnniversary model. HornIcon carries the sprite between the two steps; if the
 * file is missing it stays null and no icon is set.
 */
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace MyCoolMod
{
    public static class HornCreator
    {
        public static Sprite HornIcon;

        public static void Init()
        {
            LoadIcon();
            PrefabManager.OnVanillaPrefabsAvailable += CreateHorn;
            ItemManager.OnItemsRegistered += OnItemsRegistered;
        }

        private static void LoadIcon()
        {
            string path = System.IO.Path.Combine(MyMod.ModFolder, "horn_icon.png");
            if (!System.IO.File.Exists(path))
            {
                Debug.LogWarning("[Рог Хеймдалля] horn_icon.png не найден.");
                return;
            }

            byte[] fileData = System.IO.File.ReadAllBytes(path);
            // The 2x2 size is replaced: LoadImage resizes the texture to the decoded image, so the
            // Rect below spans the whole picture.
            Texture2D tex = new Texture2D(2, 2);
            tex.LoadImage(fileData);
            HornIcon = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height),
                new Vector2(0.5f, 0.5f), 100f);
            Debug.Log("[Рог Хеймдалля] Иконка загружена.");
        }

        private static void CreateHorn()
        {
            PrefabManager.OnVanillaPrefabsAvailable -= CreateHorn;

            ItemConfig itemConfig = new ItemConfig();
            itemConfig.Name = Loc.GetRaw("item_name");
            itemConfig.Description = Loc.GetRaw("item_description");
            itemConfig.CraftingStation = CraftingStations.Workbench;
            itemConfig.MinStationLevel = 2;
            // Arguments are the item, the amount for the first craft, the extra amount per upgrade
            // level, and recovery on deconstruction; leather scraps cost 2 to craft and 1 per
            // upgrade, while bronze costs nothing to craft and 3 per upgrade level.
            itemConfig.AddRequirement(new RequirementConfig("FineWood", 2, 0, true));
            itemConfig.AddRequirement(new RequirementConfig("TrophyEikthyr", 1, 0, true));
            itemConfig.AddRequirement(new RequirementConfig("LeatherScraps", 2, 1, true));
            itemConfig.AddRequirement(new RequirementConfig("Copper", 2, 0, true));
            itemConfig.AddRequirement(new RequirementConfig("Bronze", 0, 3, true));

            if (HornIcon != null)
                itemConfig.Icons = new Sprite[] { HornIcon };

            CustomItem customItem = new CustomItem("SuperHorn", "Club", itemConfig);
            ItemManager.Instance.AddItem(customItem);
            Debug.Log("[Рог Хеймдалля] Предмет зарегистрирован!");
        }

        private static void OnItemsRegistered()
        {
            ItemManager.OnItemsRegistered -= OnItemsRegistered;
            ReplaceModel();
        }

        private static void ReplaceModel()
        {
            GameObject hornPrefab = ObjectDB.instance.GetItemPrefab("SuperHorn");
            GameObject tankard = ObjectDB.instance.GetItemPrefab("TankardAnniversary");

            if (hornPrefab == null || tankard == null)
            {
                Debug.LogWarning("[Рог Хеймдалля] Замена модели не удалась — префабы не найдены.");
                return;
            }

            Transform hornAttach = hornPrefab.transform.Find("attach");
            Transform tankardAttach = tankard.transform.Find("attach");

            if (hornAttach == null || tankardAttach == null)
            {
                Debug.LogWarning("[Рог Хеймдалля] Transform 'attach' не найден.");
                return;
            }

            // Object.Destroy takes effect at the end of the frame, so the children stay in place
            // while this loop walks them.
            foreach (Transform child in hornAttach)
                Object.Destroy(child.gameObject);

            GameObject newModel = Object.Instantiate(
                tankardAttach.GetChild(0).gameObject,
                hornAttach
            );
            // Resetting the local transform puts the copy at the attach origin at unit scale,
            // whatever offsets it carried under the tankard.
            newModel.transform.localPosition = Vector3.zero;
            newModel.transform.localRotation = Quaternion.identity;
            newModel.transform.localScale = Vector3.one;

            Debug.Log("[Рог Хеймдалля] Модель заменена успешно.");
        }
    }
}
