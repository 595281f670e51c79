using Ragnaroll.Content;
using UnityEngine;

namespace Ragnaroll.Cultivation
{
    /// <summary>
    /// Etat de culture qui vit sur le ZDO de la plante (synchronisé, persistant, multi-joueurs).
    /// Les donnees propres au mod sont stockees sous des cles <c>rgn_*</c> ; la cle du jeu
    /// reutilisee pour la croissance est <see cref="ZDOVars.s_plantTime"/>.
    /// </summary>
    internal sealed class PlantState
    {
        /// <summary>
        /// These keys live on saved ZDOs; renaming one loses that value on existing plants.
        /// </summary>
        private const string KeyStrain = "rgn_strain";
        private const string KeyNpk = "rgn_npk";
        private const string KeyWaterings = "rgn_water";
        private const string KeyPruned = "rgn_pruned";
        private const string KeyLastWatered = "rgn_lastwater";
        private const string KeyPlantedAt = "rgn_planted";
        private const string KeyPollen = "rgn_pollen";

        private readonly ZNetView _nview;
        private PlantState(ZNetView nview) { _nview = nview; }

        /// <summary>Etat de la plante ; <c>null</c> si la vue n’est pas encore initialisee.</summary>
        internal static PlantState From(ZNetView nview)
        {
            return nview == null || !nview.IsValid() ? null : new PlantState(nview);
        }

        internal static PlantState From(GameObject go) => go == null ? null : From(go.GetComponent<ZNetView>());

        /// <summary>ZDO de la plante, ou <c>null</c> si la vue n’est pas initialisee.</summary>
        private ZDO Zdo => _nview != null && _nview.IsValid() ? _nview.GetZDO() : null;

        /// <summary>Prend la propriété sur l’objet réseau avant toute écriture de ses données.</summary>
        private bool ClaimOwnership()
        {
            if (_nview == null || !_nview.IsValid()) return false;
            // Setters only write after this returns true, so nothing is written through an invalid
            // view.
            if (!_nview.IsOwner()) _nview.ClaimOwnership();
            return true;
        }

        /// <summary>Cepage de la plante, ou chaine vide si ce n’est pas une pousse suivie.</summary>
        internal string StrainId { get => Zdo?.GetString(KeyStrain, string.Empty) ?? string.Empty;
                                    set { if (ClaimOwnership()) Zdo.Set(KeyStrain, value ?? string.Empty); } }

        /// <summary>Rapport N-P-K d’engrais fixe à la plantation.</summary>
        internal NpkRatio Npk
        {
            // A missing or unparsable value reads as Neutral.
            get => NpkRatio.TryParse(Zdo?.GetString(KeyNpk), out NpkRatio ratio) ? ratio : NpkRatio.Neutral;
            set { if (ClaimOwnership()) Zdo.Set(KeyNpk, value.ToString()); }
        }

        /// <summary>Instant de début de croissance ; <c>0</c> tant que la plante est en terre.</summary>
        internal long GrowthStartTicks { get => Zdo?.GetLong(ZDOVars.s_plantTime, 0L) ?? 0L;
                                          // This is the game's own growth key, so moving it back
                                          // is what shortens the actual grow time.
                                          set { if (ClaimOwnership()) Zdo.Set(ZDOVars.s_plantTime, value); } }

        /// <summary>Instant de la plantation : base du calcul de soif qui, contrairement à
        /// <see cref="GrowthStartTicks"/>, n’est pas décalé par les soins. A défaut, l’origine
        /// de croissance.</summary>
        internal long PlantedAtTicks
        {
            get
            {
                long planted = Zdo?.GetLong(KeyPlantedAt, 0L) ?? 0L;
                // Plants with no recorded planting time use the growth origin instead.
                return planted == 0 ? GrowthStartTicks : planted;
            }
            set { if (ClaimOwnership()) Zdo.Set(KeyPlantedAt, value); }
        }

        /// <summary>Dernier arrosage, ou la plantation si la plante n’a jamais été arrosée.</summary>
        internal long LastWateredTicks { get => Zdo?.GetLong(KeyLastWatered, 0L) is long t && t != 0 ? t : PlantedAtTicks;
                                          set { if (ClaimOwnership()) Zdo.Set(KeyLastWatered, value); } }

        /// <summary>
        /// Without a ZNet instance every time reads as 0.
        /// </summary>
        internal static long NowTicks => ZNet.instance != null ? ZNet.instance.GetTime().Ticks : 0L;

        /// <summary>Fait remonter l’origine de croissance en fonction du temps de croissance à rattraper.</summary>
        internal void SetGrowthAdvance(float seconds)
        {
            long planted = Zdo?.GetLong(KeyPlantedAt, 0L) ?? 0L;
            // Without a recorded planting time there is no fixed base, so no advance is applied.
            if (planted == 0) return;
            // Example: planted at T with a 540 s gain, the origin becomes T minus 540 s of ticks.
            // A negative gain counts as 0.
            GrowthStartTicks = planted - (long)(Mathf.Max(0f, seconds) * System.TimeSpan.TicksPerSecond);
        }

        internal int Waterings { get => Zdo?.GetInt(KeyWaterings, 0) ?? 0;
                                  set { if (ClaimOwnership()) Zdo.Set(KeyWaterings, value); } }
        internal bool Pruned { get => (Zdo?.GetInt(KeyPruned, 0) ?? 0) != 0;
                                set { if (ClaimOwnership()) Zdo.Set(KeyPruned, value ? 1 : 0); } }

        /// <summary>Cépage apporté par la pollinisation, ou chaîne vide si aucun.</summary>
        internal string PollenStrainId
        {
            get => Zdo?.GetString(KeyPollen, string.Empty) ?? string.Empty;
            set { if (ClaimOwnership()) Zdo.Set(KeyPollen, value ?? string.Empty); }
        }

        /// <summary>L’origine génétique d’une pousse : son cépage et son rapport N-P-K,
        /// de quoi reproduire le cépage.</summary>
        internal readonly struct Snapshot
        {
            internal string StrainId { get; }
            internal NpkRatio Npk { get; }

            internal bool IsCultivated => !string.IsNullOrEmpty(StrainId);

            internal Snapshot(string strainId, NpkRatio npk)
            {
                StrainId = strainId;
                Npk = npk;
            }
        }

        /// <summary>La génétique de la plante, pour la transmettre à la passe suivante.</summary>
        internal Snapshot Capture() => new(StrainId, Npk);

        /// <summary>Réinscrit la génétique conservée et le cépage de pollen donné sur la pousse.
        /// No-op si la prise de propriété échoue.</summary>
        internal void Restore(Snapshot snapshot, string pollenStrainId)
        {
            // Ownership is claimed once here, so the three writes below either all run or none do.
            if (!ClaimOwnership()) return;
            StrainId = snapshot.StrainId;
            Npk = snapshot.Npk;
            PollenStrainId = pollenStrainId;
        }

        /// <summary>Fixe un cepage et un etat de croissance initial sur une nouvelle pousse.</summary>
        internal void Plant(string strainId, NpkRatio npk)
        {
            StrainId = strainId;
            Npk = npk;
            // Copies the growth origin as it stands before any care shifts it. If that origin is
            // still 0, then 0 is stored and SetGrowthAdvance stays a no-op.
            PlantedAtTicks = GrowthStartTicks;
        }
    }
}
