using System;
using System.Collections.Generic;
using Rentetor.MetalSlug.Characteristics;
using Rentetor.MetalSlug.Pathfinding;
using UnityEngine;

namespace Rentetor.MetalSlug.Weapons
{
    /// <summary>
    /// The area a weapon hits around its pivot: cells given as if the attack went UP, turned to the
    /// attack's direction, unless the area has a fixed direction (laid as given, such as a laser
    /// falling from above). While the override list is set, the area is that list instead, even
    /// empty; the nodes of the forbidden list are left out.
    /// </summary>
    [Serializable]
    public class AoEPatron
    {
        [SerializeField] private List<Vector2Int> _cells = new() { Vector2Int.zero };
        [SerializeField] private bool _fixedDirection;
        [SerializeField] private NodeListValue _override;
        [SerializeField] private NodeListValue _forbidden;

        public int GetNodesCount() => _cells.Count;

        /// <summary>
        /// Whether the node is one the area leaves out while the forbidden list holds it.
        /// </summary>
        public bool IsForbidden(Node node) => _forbidden != null && _forbidden.GetValue.Contains(node);

        public bool TryGetOverride(out List<Node> nodes)
        {
            nodes = _override != null && _override.GetValue.IsSet ? _override.GetValue : null;
            return nodes != null;
        }

        public void FillCells(Vector2Int pivot, EDirection direction, List<Vector2Int> cells)
        {
            foreach (var cell in _cells)
            {
                cells.Add(pivot + (_fixedDirection ? EDirection.UP : direction) switch
                {
                    EDirection.RIGHT => new Vector2Int(cell.y, -cell.x),
                    EDirection.DOWN => new Vector2Int(-cell.x, -cell.y),
                    EDirection.LEFT => new Vector2Int(-cell.y, cell.x),
                    _ => cell,
                });
            }
        }
    }

    /// <summary>
    /// What a weapon is: its area and its characteristics (damage...).
    /// </summary>
    [CreateAssetMenu(fileName = "WeaponSheet", menuName = "MetalSlug/WeaponSheet")]
    public class WeaponSheet : ScriptableObject
    {
        [SerializeField] private AoEPatron _aoe = new();
        [SerializeField] private List<SCharacteristicValue> _characteristics = new();
        [SerializeField] private WeaponSystem _system;

        public AoEPatron Aoe => _aoe;
        public string UniqueId => name;
        public WeaponSystem System => _system;

        public int GetValue(Characteristic characteristic) => _characteristics.GetValue(characteristic);
    }

    /// <summary>
    /// A weapon in a unit's hands.
    /// </summary>
    public class WeaponInstance
    {
        public WeaponInstance(WeaponSheet sheet) => Sheet = sheet;

        private readonly List<SCharacteristicValue> _modifiers = new();

        public WeaponSheet Sheet { get; }
        public int Ammo { get; private set; }
        public int Magazines { get; private set; }

        /// <summary>
        /// The sheet's value plus the modifiers the weapon carries.
        /// </summary>
        public int GetValue(Characteristic characteristic) => Sheet.GetValue(characteristic) + _modifiers.GetValue(characteristic);

        public void ClearCharacteristicModifiers() => _modifiers.Clear();

        public void AddMagazines(int count) => Magazines += count;

        /// <summary>
        /// Adds the rounds, up to max.
        /// </summary>
        public void Reload(int amount, int max) => Ammo = Mathf.Min(Ammo + amount, max);
    }
}
