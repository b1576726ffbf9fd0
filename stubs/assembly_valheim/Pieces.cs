// Stand-in for the game's building pieces, items, damage and wards.
using System.Runtime.CompilerServices;
using UnityEngine;

public class Piece : MonoBehaviour
{
    public string m_name = "";
    public string m_description = "";
    public Sprite m_icon;
    public bool m_groundOnly;
    public bool m_canBeRemoved = true;
    public EffectList m_placeEffect = new EffectList();
    public Requirement[] m_resources = new Requirement[0];
    public long m_creator;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetCreator(long uid)
    {
        m_creator = uid;
    }

    /// <summary>
    /// The game's refund: each recoverable requirement spawns its amount of items at the piece.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DropResources()
    {
        foreach (Requirement resource in m_resources)
        {
            if (!resource.m_recover || resource.m_resItem == null)
            {
                continue;
            }

            for (int i = 0; i < resource.m_amount; i++)
            {
                Object.Instantiate(resource.m_resItem.gameObject, transform.position + Vector3.up, Quaternion.identity);
            }
        }
    }

    public class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount = 1;
        public bool m_recover = true;
    }
}

public class PieceTable : MonoBehaviour
{
    public bool m_canRemovePieces;
}

public class EffectList
{
    public EffectData[] m_effectPrefabs = new EffectData[0];

    public class EffectData
    {
        public GameObject m_prefab;
        public bool m_enabled = true;
    }
}

public class HitData
{
    public float m_damage;
}

public class WearNTear : MonoBehaviour
{
    public float m_health = 100f;
    public bool m_noRoofWear;
    public EffectList m_destroyedEffect = new EffectList();

    /// <summary>
    /// Lowers the health by the hit; at zero or below the piece is destroyed as the game does:
    /// its resources are dropped, then the object is removed.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RPC_Damage(long sender, HitData hit)
    {
        if (m_health <= 0f)
        {
            return;
        }

        m_health -= hit.m_damage;
        if (m_health > 0f)
        {
            return;
        }

        Piece piece = GetComponent<Piece>();
        if (piece != null)
        {
            piece.DropResources();
        }

        ZNetScene.instance.Destroy(gameObject);
    }
}

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    public class ItemData
    {
        public SharedData m_shared = new SharedData();
        public GameObject m_dropPrefab;

        public class SharedData
        {
            public string m_name = "";
            public PieceTable m_buildPieces;
        }
    }
}

public class Pickable : MonoBehaviour
{
}

public class PrivateArea : MonoBehaviour
{
    public float m_radius = 10f;
    public bool m_enabled = true;

    /// <summary>
    /// Whether the local player is on this ward's permitted list.
    /// </summary>
    public bool m_localPlayerPermitted;

    /// <summary>
    /// False when an enabled ward covering the point denies the local player.
    /// </summary>
    public static bool CheckAccess(Vector3 point, float radius = 0f, bool flash = true, bool wardCheck = false)
    {
        foreach (PrivateArea area in Object.FindObjectsOfType<PrivateArea>())
        {
            if (area.m_enabled && !area.m_localPlayerPermitted && Vector3.Distance(area.transform.position, point) <= area.m_radius + radius)
            {
                return false;
            }
        }

        return true;
    }
}
