using Ragnaroll.Content;
using Ragnaroll.Core;
using UnityEngine;

namespace Ragnaroll.Cultivation
{
    /// <summary>
    /// Soins sur la pousse : un <see cref="Interactable"/> spécifique posé sur la plante. Il refuse
    /// l’interaction tant qu’aucun soin n’est dû.
    /// </summary>
    internal sealed class TendablePlant : MonoBehaviour, Interactable
    {
        public bool Interact(Humanoid user, bool hold, bool alt)
        {
            // Pas de maintien.
            if (hold) return false;

            ZNetView view = GetComponent<ZNetView>();
            Strain strain = StrainRegistry.FromZNetView(view);
            if (strain == null) return false;

            // Seule une plante en bonne santé reçoit des soins.
            Plant plant = GetComponent<Plant>();
            if (plant == null || plant.GetStatus() != Plant.Status.Healthy)
                return false;

            PlantState state = PlantState.From(view);
            // A null state yields None, so Apply below never receives null.
            CareAction action = PlantCare.Pending(state, strain);
            if (action == CareAction.None) return false;

            // Apply runs before effects and message. Announce treats anything not Water as
            // pruning, which holds because Pending only returns Water or Prune.
            PlantCare.Apply(state, strain, action);
            CareEffects.Play(action, plant, transform);
            Announce(user as Player, strain, action);
            return true;
        }

        public bool UseItem(Humanoid user, ItemDrop.ItemData item) => false;

        private static void Announce(Player player, Strain strain, CareAction action)
        {
            if (player == null) return;

            string key = action == CareAction.Water ? "$ragnaroll_care_watered" : "$ragnaroll_care_pruned";
            player.Message(MessageHud.MessageType.TopLeft,
                           string.Format(Translations.Get(key),
                                         Translations.Get(strain.NameToken)));
        }
    }
}
