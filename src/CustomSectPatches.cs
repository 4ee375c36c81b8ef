/*
 * Harmony patches that change how the game reads some HeroData values, based on switches and a
 * sect ID kept on Plugin. A postfix on GetForce swaps in a sect from Plugin for the hero with
 * heroID 0. Prefixes on the recruitAble, loveAble and speHero getters force a fixed value for
 * every other hero when the matching Plugin flag is on. Every patch catches its own exceptions and
 * logs them, so a failure leaves the game's value in place.
 */
using HarmonyLib;
using Il2Cpp;
using UnityEngine;

namespace CustomSectMod
{
    public class CustomSectPatches
    {
        /// <summary>
        /// Runs after the game's GetForce. Assigning __result replaces what the caller receives. A
        /// negative PlayerSectID or a null lookup leaves the game's own result untouched.
        /// </summary>
        [HarmonyPatch(typeof(Il2Cpp.HeroData), nameof(Il2Cpp.HeroData.GetForce), typeof(bool))]
        [HarmonyPostfix]
        public static void HeroData_GetForce_Postfix(Il2Cpp.HeroData __instance, bool includeServant, ref Il2Cpp.ForceData __result)
        {
            try
            {
                if (__instance.heroID != 0) return;

                if (Plugin.PlayerSectID >= 0)
                {
                    var customSect = Plugin.Instance?.GetSectByID(Plugin.PlayerSectID);

                    if (customSect != null)
                    {
                        __result = customSect;
                    }
                }
            }
            catch (System.Exception ex)
            {
                Plugin.LOG.Error($"[Harmony] GetForce补丁出错: {ex.Message}");
            }
        }

        /// <summary>
        /// Prefix pattern: returning false skips the original getter and hands back __result, while
        /// returning true lets the game compute the value. The hero with heroID 0 always falls
        /// through to the original.
        /// </summary>
        [HarmonyPatch(typeof(Il2Cpp.HeroData), nameof(Il2Cpp.HeroData.recruitAble), MethodType.Getter)]
        [HarmonyPrefix]
        public static bool HeroData_recruitAble_Prefix(Il2Cpp.HeroData __instance, ref bool __result)
        {
            try
            {
                if (Plugin.AllNPCRecruitable && __instance.heroID != 0)
                {
                    __result = true;
                    return false;
                }
            }
            catch (System.Exception ex)
            {
                Plugin.LOG.Error($"[Harmony] recruitAble补丁出错: {ex.Message}");
            }

            // Also reached after an exception, so a failing patch defers to the game's getter.
            return true;
        }

        [HarmonyPatch(typeof(Il2Cpp.HeroData), nameof(Il2Cpp.HeroData.loveAble), MethodType.Getter)]
        [HarmonyPrefix]
        public static bool HeroData_loveAble_Prefix(Il2Cpp.HeroData __instance, ref bool __result)
        {
            try
            {
                if (Plugin.AllNPCLovable && __instance.heroID != 0)
                {
                    __result = true;
                    return false;
                }
            }
            catch (System.Exception ex)
            {
                Plugin.LOG.Error($"[Harmony] loveAble补丁出错: {ex.Message}");
            }

            return true;
        }

        /// <summary>
        /// Unlike the other two prefixes, this one forces false rather than true when
        /// AllNPCKillable is set.
        /// </summary>
        [HarmonyPatch(typeof(Il2Cpp.HeroData), nameof(Il2Cpp.HeroData.speHero), MethodType.Getter)]
        [HarmonyPrefix]
        public static bool HeroData_speHero_Prefix(Il2Cpp.HeroData __instance, ref bool __result)
        {
            try
            {
                if (Plugin.AllNPCKillable && __instance.heroID != 0)
                {
                    __result = false;
                    return false;
                }
            }
            catch (System.Exception ex)
            {
                Plugin.LOG.Error($"[Harmony] speHero补丁出错: {ex.Message}");
            }

            return true;
        }
    }
}
