/*
 * Harmony patches that control how strain effects are taken and replaced. A joint of a strain that
 * is already active can still be consumed. A non-CBD strain effect, or puking, first strips the
 * replaceable strain effects. Consuming a joint is bracketed by Smoking calls, and the consume
 * sound is muted for joints.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using HarmonyLib;
using Ragnaroll.Content;
using Ragnaroll.Core;

namespace Ragnaroll.Patches
{
    internal static class EffectPatches
    {
        /// <summary>
        /// Goes through every replaceable hash, whether or not the player carries that effect.
        /// </summary>
        private static void RemoveStrainEffects(SEMan seman)
        {
            IReadOnlyList<int> hashes = StrainRegistry.ReplaceableEffectHashes;
            for (int i = 0; i < hashes.Count; i++)
            {
                seman.RemoveStatusEffect(hashes[i], true);
            }
        }

        /// <summary>
        /// The rewritten CanConsumeItem IL calls this in place of HaveStatusEffect(int), with the
        /// same stack layout (manager, then hash). A strain hash never blocks intake.
        /// </summary>
        private static bool BlocksIntake(SEMan seman, int nameHash)
        {
            return !StrainRegistry.IsEffectHash(nameHash) && seman.HaveStatusEffect(nameHash);
        }

        [HarmonyPatch(typeof(Player), "CanConsumeItem")]
        internal static class IntakeCheck
        {
            /// <summary>
            /// Only the first HaveStatusEffect(int) call is rewritten. If that call or the method
            /// is missing, the IL comes back unchanged and an error is logged.
            /// </summary>
            private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
            {
                MethodInfo haveStatusEffect = AccessTools.Method(typeof(SEMan), "HaveStatusEffect", new[] { typeof(int) });
                if (haveStatusEffect == null)
                {
                    ReportUnpatched();
                    return instructions;
                }
                CodeMatcher matcher = new CodeMatcher(instructions)
                    .MatchStartForward(new CodeMatch(ci => ci.Calls(haveStatusEffect)));
                if (matcher.IsInvalid)
                {
                    ReportUnpatched();
                    return matcher.InstructionEnumeration();
                }
                return matcher
                    .SetAndAdvance(OpCodes.Call, AccessTools.Method(typeof(EffectPatches), "BlocksIntake"))
                    .InstructionEnumeration();
            }

            private static void ReportUnpatched()
            {
                Log.Error("Player.CanConsumeItem a changé : reprendre un joint de la variété déjà active sera refusé.");
            }
        }

        [HarmonyPatch(typeof(SEMan), "AddStatusEffect", new[] { typeof(StatusEffect), typeof(bool), typeof(int), typeof(float), typeof(short) })]
        internal static class OneStrainAtATime
        {
            // CBD strain effects stack alongside others. A non-CBD strain effect, a strain effect
            // with no strain, or SE_Puke first clears every replaceable strain effect. All other
            // effects pass through untouched.
            private static void Prefix(SEMan __instance, StatusEffect statusEffect)
            {
                if (statusEffect is StrainEffect strainEffect)
                {
                    if (strainEffect.Strain != null && strainEffect.Strain.IsCbd)
                    {
                        return;
                    }
                }
                else if (!(statusEffect is SE_Puke))
                {
                    return;
                }
                RemoveStrainEffects(__instance);
            }
        }

        [HarmonyPatch(typeof(Player), "ConsumeItem")]
        internal static class IntakeDuration
        {
            /// <summary>
            /// A session starts only for a joint that has a consume effect. Otherwise __state stays
            /// default.
            /// </summary>
            private static void Prefix(Player __instance, ItemDrop.ItemData item, out Smoking.Intake __state)
            {
                __state = default(Smoking.Intake);
                Strain strain = StrainRegistry.FromJoint(item);
                StatusEffect effect = strain == null ? null : item.m_shared.m_consumeStatusEffect;
                if (effect == null)
                {
                    return;
                }
                __state = Smoking.Begin(__instance, strain, Tiers.Of(item), effect);
            }

            private static void Postfix(Player __instance, bool __result, Smoking.Intake __state)
            {
                if (__result)
                {
                    Smoking.Complete(__instance, __state);
                }
            }

            /// <summary>
            /// Harmony runs finalizers after every call, even on an exception or when no session
            /// began, so End always runs.
            /// </summary>
            private static void Finalizer()
            {
                Smoking.End();
            }
        }

        [HarmonyPatch(typeof(Humanoid), "UseItem")]
        internal static class SilentIntake
        {
            private static EffectList s_chewing;

            private static void Prefix(Humanoid __instance, ItemDrop.ItemData item)
            {
                if (StrainRegistry.FromJoint(item) == null)
                {
                    return;
                }
                // For joints only, the consume effects are swapped for an empty list while UseItem
                // runs.
                s_chewing = __instance.m_consumeItemEffects;
                __instance.m_consumeItemEffects = Silence;
            }

            /// <summary>
            /// Puts the saved list back even if UseItem threw. Clearing the field stops a later use
            /// from restoring stale effects.
            /// </summary>
            private static void Finalizer(Humanoid __instance)
            {
                if (s_chewing == null)
                {
                    return;
                }
                __instance.m_consumeItemEffects = s_chewing;
                s_chewing = null;
            }

            private static readonly EffectList Silence = new EffectList();
        }
    }
}
