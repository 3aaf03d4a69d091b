/*
 * Postfix on Player.LateUpdate that, while the local player wields the SuperHorn, reads the
 * right-hand visual instance through a private VisEquipment field and rewrites the local position
 * and rotation of that instance and of its direct children every frame. With debug logging on, the
 * visual's transform tree is logged once, because the flag is never reset.
 */
using HarmonyLib;
using System.Reflection;
using UnityEngine;

namespace MyCoolMod
{
    [HarmonyPatch(typeof(Player), "LateUpdate")]
    public static class HornHandAdjust
    {
        /// <summary>
        /// Null if the field doesn't exist, in which case Postfix returns without touching
        /// anything.
        /// </summary>
        private static readonly FieldInfo RightItemInstanceField =
            AccessTools.Field(typeof(VisEquipment), "m_rightItemInstance");
        private static bool logged = false;

        static void Postfix(Player __instance)
        {
            if (__instance != Player.m_localPlayer) return;

            var weapon = __instance.GetCurrentWeapon();
            if (weapon == null || weapon.m_dropPrefab == null) return;
            if (weapon.m_dropPrefab.name != "SuperHorn") return;

            var visEquip = __instance.GetComponent<VisEquipment>();
            if (visEquip == null || RightItemInstanceField == null) return;

            var hornVisual = RightItemInstanceField.GetValue(visEquip) as GameObject;
            if (hornVisual == null) return;

            if (MyMod.DebugLogging != null && MyMod.DebugLogging.Value && !logged)
            {
                LogHierarchy(hornVisual.transform, "");
                logged = true;
            }

            hornVisual.transform.localPosition = new Vector3(0f, 0.05f, 0.05f);
            hornVisual.transform.localRotation = Quaternion.Euler(-10f, 0f, -100f);

            // Only direct children are reset; deeper transforms keep their own offsets.
            for (int i = 0; i < hornVisual.transform.childCount; i++)
            {
                Transform child = hornVisual.transform.GetChild(i);
                child.localPosition = Vector3.zero;
                child.localRotation = Quaternion.Euler(0f, 0f, 90f);
            }
        }

        /// <summary>
        /// Depth-first dump, indenting two spaces per level.
        /// </summary>
        private static void LogHierarchy(Transform t, string indent)
        {
            Debug.Log($"[Рог Хеймдалля] {indent}{t.name} " +
                      $"pos={t.localPosition} rot={t.localEulerAngles} scale={t.localScale}");
            for (int i = 0; i < t.childCount; i++)
                LogHierarchy(t.GetChild(i), indent + "  ");
        }
    }
}
