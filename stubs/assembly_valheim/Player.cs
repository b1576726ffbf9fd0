// Stand-in for the game's characters: the local player, its right hand and its remove action.
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Humanoid : MonoBehaviour
{
    public ItemDrop.ItemData m_rightItem;

    public ItemDrop.ItemData GetRightItem()
    {
        return m_rightItem;
    }
}

public class Player : Humanoid
{
    private const float RemoveRayDistance = 50f;

    public Transform m_eye;
    public float m_maxPlaceDistance = 5f;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Awake()
    {
        if (m_eye == null)
        {
            m_eye = transform;
        }
    }

    /// <summary>
    /// The game's own check: a piece inside a ward can be removed only with access.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool CheckCanRemovePiece(Piece piece)
    {
        return PrivateArea.CheckAccess(piece.transform.position, 0f, true, false);
    }

    /// <summary>
    /// The game's own removal: when the right item's build table may remove pieces, the piece
    /// aimed at within place distance is refunded and destroyed, if it can be removed.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool RemovePiece()
    {
        PieceTable table = m_rightItem != null ? m_rightItem.m_shared.m_buildPieces : null;
        Transform aim = GameCamera.instance.transform;
        if (table == null || !table.m_canRemovePieces ||
            !Physics.Raycast(aim.position, aim.forward, out RaycastHit hit, RemoveRayDistance, LayerMask.GetMask("piece", "piece_nonsolid", "Default")) ||
            Vector3.Distance(hit.point, m_eye.position) > m_maxPlaceDistance)
        {
            return false;
        }

        Piece piece = hit.collider.GetComponentInParent<Piece>();
        if (piece == null || !piece.m_canBeRemoved || !CheckCanRemovePiece(piece))
        {
            return false;
        }

        piece.DropResources();
        ZNetScene.instance.Destroy(piece.gameObject);
        return true;
    }

    public void Message(MessageHud.MessageType type, string msg)
    {
        Console.WriteLine("[Message] " + msg);
    }
}
