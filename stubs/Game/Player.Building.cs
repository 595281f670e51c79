// Stand-in for the game's building with a tool: the tool in the right hand, and placing a piece of its piece table.
using UnityEngine;

public partial class Humanoid
{
    protected ItemDrop.ItemData m_rightItem;

    /// <summary>A tool from the inventory goes to the right hand, the only hand used here.</summary>
    public bool EquipItem(ItemDrop.ItemData item, bool triggerEquipEffects = true)
    {
        if (item == null || !m_inventory.ContainsItem(item) || item.m_shared.m_itemType != ItemDrop.ItemData.ItemType.Tool) return false;
        if (m_rightItem != null) m_rightItem.m_equipped = false;
        m_rightItem = item;
        item.m_equipped = true;
        return true;
    }
}

public partial class Player
{
    public long GetPlayerID() => ZNet.instance != null ? ZNet.instance.GetUID() : 0L;

    /// <summary>
    /// Places a piece chosen from the piece table of the tool in hand: refused off cultivated ground
    /// when the piece needs it, or without its requirements in the inventory; otherwise the piece
    /// spawns in the world, records its creator, its requirements are taken and its place effect plays.
    /// </summary>
    public bool PlacePiece(Piece piece, Vector3 pos, Quaternion rot)
    {
        PieceTable table = m_rightItem == null ? null : m_rightItem.m_shared.m_buildPieces;
        if (piece == null || table == null || !table.m_pieces.Contains(piece.gameObject)) return false;
        if (piece.m_cultivatedGroundOnly && !Plant.s_standInGroundCultivated)
        {
            Message(MessageHud.MessageType.Center, "$msg_notcultivated");
            return false;
        }
        foreach (Piece.Requirement requirement in piece.m_resources)
        {
            if (m_inventory.CountItems(requirement.m_resItem.m_itemData.m_shared.m_name) < requirement.m_amount)
            {
                Message(MessageHud.MessageType.Center, "$msg_missingrequirement");
                return false;
            }
        }
        GameObject placed = Instantiate(piece.gameObject, pos, rot);
        placed.GetComponent<Piece>().SetCreator(GetPlayerID());
        foreach (Piece.Requirement requirement in piece.m_resources)
        {
            m_inventory.RemoveItem(requirement.m_resItem.m_itemData.m_shared.m_name, requirement.m_amount);
        }
        piece.m_placeEffect.Create(pos, rot, placed.transform);
        return true;
    }
}
