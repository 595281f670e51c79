using System;
using UnityEngine;

namespace Ragnaroll.Gui
{
    /// <summary>
    /// Le geste se ferme quand le joueur meurt, quitte l'inventaire ou appuie sur Échap. Il se ferme aussi
    /// quand le joueur ouvre un panneau du jeu : les compétences, le texte, les trophées ou les succès.
    /// </summary>
    internal sealed class PanelWatcher : MonoBehaviour
    {
        /// <summary>
        /// Each panel has its own power of two, so several open panels combine into one int.
        /// </summary>
        private const int SkillsPanel = 1;
        private const int TextPanel = 2;
        private const int TrophiesPanel = 4;
        private const int AchievementsPanel = 8;

        internal Action Closed;

        private int _openBefore;

        private void Awake()
        {
            // Panels already open when the watcher starts do not close the gesture.
            _openBefore = OpenGamePanels();
        }

        private void Update()
        {
            Player player = Player.m_localPlayer;
            int open = OpenGamePanels();
            // Only panels that were not open before count. For example, before = 1 and open = 3
            // give a changed bit of 2.
            bool changed = (open & ~_openBefore) != 0;

            if (player == null || player.IsDead() || !InventoryGui.IsVisible() || Input.GetKeyDown(KeyCode.Escape) || changed)
            {
                // Nothing here disables the component, so Closed is raised again on every frame
                // while any of these conditions holds.
                Closed?.Invoke();
                return;
            }

            // Un panneau refermé sort de la référence : le rouvrir fermera le geste.
            _openBefore &= open;
        }

        private static int OpenGamePanels()
        {
            InventoryGui gui = InventoryGui.instance;
            if (gui == null)
            {
                // Without an InventoryGui instance, no panel counts as open.
                return 0;
            }

            int open = 0;

            if (gui.IsSkillsPanelOpen)
            {
                open |= SkillsPanel;
            }

            if (gui.IsTextPanelOpen)
            {
                open |= TextPanel;
            }

            if (gui.IsTrophisPanelOpen)
            {
                open |= TrophiesPanel;
            }

            if (gui.IsAchievementsPanelOpen)
            {
                open |= AchievementsPanel;
            }

            return open;
        }
    }
}
