using Jotunn.Entities;
using Ragnaroll.Cultivation;

namespace Ragnaroll.Core
{
    /// <summary>
    /// <c>ragnaroll_clearsaturation</c> — remet la saturation du joueur local à zéro.
    /// Réservé à l’administrateur ou à l’hôte du serveur.
    /// </summary>
    internal sealed class ClearSaturationCommand : ConsoleCommand
    {
        public override string Name => "ragnaroll_clearsaturation";
        public override string Help => Translations.Get("$ragnaroll_command_clearsaturation_help");

        public override void Run(string[] args, Terminal context)
        {
            // Acts on the local player only. With no local player, the command does nothing and
            // prints nothing.
            Player player = Player.m_localPlayer;
            if (player == null) return;

            // The rights check comes before any change, so non-admins only get the message.
            if (!ZNet.instance.LocalPlayerIsAdminOrHost())
            {
                context.AddString(Translations.Get("$ragnaroll_command_admin_only"));
                return;
            }

            SaturationEffect.Clear(player);
            context.AddString(Translations.Get("$ragnaroll_command_clearsaturation_done"));
        }
    }
}
