/*
 * Console cheat that gives the local player a stack of every registered strain's seed. An optional
 * first argument sets the stack size; anything that is not a positive integer stops the command
 * with an error. Otherwise each strain's seed is added once, and a message reports the pluralised
 * count and the number of strains.
 */
using Jotunn.Entities;
using Ragnaroll.Content;
using UnityEngine;

namespace Ragnaroll.Core
{
    /// <summary>
    /// The admin tool: once <c>devcommands</c> is on, gives the local player
    /// a pack of seeds of every registered strain.
    /// </summary>
    internal sealed class SeedsCommand : ConsoleCommand
    {
        /// <summary>
        /// Stack size used when the command gets no argument.
        /// </summary>
        private const int DefaultCount = 5;

        public override string Name { get { return "ragnaroll_seeds"; } }
        public override string Help { get { return Translations.Get("$ragnaroll_command_seeds_help"); } }
        public override bool IsCheat { get { return true; } }

        public override void Run(string[] args, Terminal context)
        {
            Player player = Player.m_localPlayer;
            // Does nothing when no local player exists, for example on a dedicated server console.
            if (player == null) return;

            int count = DefaultCount;
            if (args.Length > 0)
            {
                // A count of zero, a negative number or text that won't parse is rejected, and
                // nothing is given.
                if (!int.TryParse(args[0], out count) || count < 1)
                {
                    context.AddString(string.Format(Translations.Get("$ragnaroll_command_seeds_invalid"), args[0]));
                    return;
                }
            }

            Inventory inventory = player.GetInventory();

            foreach (Strain strain in StrainRegistry.All)
                inventory.AddItem(strain.SeedItemName, count, 1, 0, 0, "", true, false);

            // Picks the singular or plural key from count, e.g. 1 gives the "one" form.
            string pack = Translations.Count(count, "$ragnaroll_harvest_seeds_one", "$ragnaroll_harvest_seeds");
            context.AddString(string.Format(Translations.Get("$ragnaroll_command_seeds_done"),
                pack, StrainRegistry.All.Count));
        }
    }
}
