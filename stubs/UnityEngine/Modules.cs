// Stand-in for the Unity engine (UnityEngine.Playables, UnityEngine.Tilemaps, UnityEngine.Rendering):
// a timeline director that plays as "done" at once, tilemaps as a dictionary of cells, sorting groups.
using System;
using System.Collections.Generic;

namespace UnityEngine.Playables
{
    public enum PlayState
    {
        Paused,
        Playing,
    }

    /// <summary>Placeholder timeline: after Play it is playing for the rest of the frame, stopped from the next one.</summary>
    public class PlayableDirector : Behaviour
    {
        private PlayState m_State = PlayState.Paused;
        private int m_PlayFrame = -1;

        public double time { get; set; }

        /// <summary>
        /// state turns to Paused on the first frame after Play, so a timeline counts as finished
        /// almost at once; Unity keeps it Playing until the timeline reaches its end or is stopped.
        /// </summary>
        public PlayState state => m_State == PlayState.Playing && PlayerLoop.Frame > m_PlayFrame ? PlayState.Paused : m_State;
        public void Play() => (m_State, m_PlayFrame) = (PlayState.Playing, PlayerLoop.Frame);
    }
}

namespace UnityEngine.Tilemaps
{
    [Flags]
    public enum TileAnimationFlags
    {
        None = 0,
        LoopOnce = 1,
        PauseAnimations = 2,
        UpdatePhysics = 4,
    }

    public abstract class TileBase : ScriptableObject;

    /// <summary>Cells of size 1: cell (x, y, z) sits at world transform.position + (x, y, z).</summary>
    public class Tilemap : Behaviour, ISerializationCallbackReceiver
    {
        /// <summary>JSON: "m_Tiles": [{"position": {"x":0,"y":0,"z":0}, "tile": "TileAssetName"}, ...].</summary>
        [Serializable]
        public class TileEntry
        {
            public Vector3Int position;
            public TileBase tile;
        }

        [SerializeField] private List<TileEntry> m_Tiles = new List<TileEntry>();
        [SerializeField] private Color m_Color = Color.white;
        private readonly Dictionary<Vector3Int, TileBase> m_Cells = new Dictionary<Vector3Int, TileBase>();
        private readonly Dictionary<Vector3Int, Color> m_CellColors = new Dictionary<Vector3Int, Color>();

        public Color color { get => m_Color; set => m_Color = value; }

        /// <summary>The smallest box holding every tile (always compressed).</summary>
        public BoundsInt cellBounds
        {
            get
            {
                if (m_Cells.Count == 0)
                {
                    return new BoundsInt(Vector3Int.zero, Vector3Int.zero);
                }

                var min = new Vector3Int(int.MaxValue, int.MaxValue, int.MaxValue);
                var max = new Vector3Int(int.MinValue, int.MinValue, int.MinValue);
                foreach (Vector3Int p in m_Cells.Keys)
                {
                    min = new Vector3Int(Math.Min(min.x, p.x), Math.Min(min.y, p.y), Math.Min(min.z, p.z));
                    max = new Vector3Int(Math.Max(max.x, p.x), Math.Max(max.y, p.y), Math.Max(max.z, p.z));
                }

                return new BoundsInt(min, max - min + Vector3Int.one);
            }
        }

        public TileBase GetTile(Vector3Int position) => m_Cells.TryGetValue(position, out TileBase tile) ? tile : null;
        public bool HasTile(Vector3Int position) => m_Cells.ContainsKey(position);
        public Color GetColor(Vector3Int position) => m_CellColors.TryGetValue(position, out Color c) ? c : Color.white;
        public void SetColor(Vector3Int position, Color color) => m_CellColors[position] = color;
        public Vector3 CellToWorld(Vector3Int position) => transform.position + (Vector3)position;

        /// <summary>
        /// Does nothing in this stub, while Unity's Tilemap applies the flags to its animated
        /// tiles.
        /// </summary>
        public void SetAnimationFlags(TileAnimationFlags flags)
        {
        }

        /// <summary>
        /// Ignored here, while Unity's Tilemap sets the frame its animated tiles show.
        /// </summary>
        public void SetAnimationFrame(int frame)
        {
        }

        public void SetTile(Vector3Int position, TileBase tile)
        {
            if (tile is null)
            {
                m_Cells.Remove(position);
            }
            else
            {
                m_Cells[position] = tile;
            }
        }

        void ISerializationCallbackReceiver.OnBeforeSerialize() =>
            m_Tiles = new List<KeyValuePair<Vector3Int, TileBase>>(m_Cells).ConvertAll(c => new TileEntry { position = c.Key, tile = c.Value });

        void ISerializationCallbackReceiver.OnAfterDeserialize()
        {
            m_Cells.Clear();
            foreach (TileEntry entry in (m_Tiles ?? new List<TileEntry>()).FindAll(e => e?.tile is not null))
            {
                m_Cells[entry.position] = entry.tile;
            }
        }
    }
}

namespace UnityEngine.Rendering
{
    public sealed class SortingGroup : Behaviour
    {
        [SerializeField] internal int m_SortingOrder;

        public int sortingOrder { get => m_SortingOrder; set => m_SortingOrder = value; }
    }
}
