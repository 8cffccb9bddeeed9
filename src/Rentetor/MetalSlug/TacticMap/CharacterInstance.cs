using System;
using System.Collections;
using System.Collections.Generic;
using Rentetor.MetalSlug.Abilities;
using Rentetor.MetalSlug.Characteristics;
using Rentetor.MetalSlug.Characters;
using Rentetor.MetalSlug.LevelBuilding;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.Weapons;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap
{
    /// <summary>
    /// A unit on the map: its sheet, health, node, facing, weapon and statuses. A dead unit stays
    /// on its node as a body.
    /// </summary>
    public class CharacterInstance : MonoBehaviour
    {
        [SerializeField] private CharacterSheet _sheet;
        [SerializeField] private Characteristic _health;
        [SerializeField] private CharacterInstanceView _view;
        [SerializeField] private Characteristic _movement;

        private readonly Dictionary<Status, int> _statuses = new();
        private Action _onUpdate;

        public CharacterSheet Sheet => _sheet;
        public EnemySheet EnemySheet => _sheet as EnemySheet;
        public CharacterInstanceView View => _view;
        public int HP { get; private set; }
        public int MaxHP => GetCharacterValueIgnoreVehicle(_health);
        public bool Alive => HP > 0;
        public Node CurrentNode { get; private set; }
        public EDirection CurrentDirection { get; private set; }
        public WeaponInstance EquippedWeapon { get; private set; }

        /// <summary>
        /// Puts the unit on the map at full health, facing the direction, with its sheet's weapon.
        /// </summary>
        public void Init(CharacterSheet sheet, Node node, EDirection direction)
        {
            _sheet = sheet;
            HP = MaxHP;
            CurrentDirection = direction;
            EquippedWeapon = sheet.Weapon != null ? new WeaponInstance(sheet.Weapon) : null;
            SetNode(node);
        }

        /// <summary>
        /// The sheet's value; there are no vehicles in this module to add theirs.
        /// </summary>
        public int GetCharacterValueIgnoreVehicle(Characteristic characteristic) => _sheet.GetValue(characteristic);

        public bool HasAbility(Ability ability) => _sheet.HasAbility(ability);

        /// <summary>
        /// Units act in the turn of their party; none in this module acts out of it.
        /// </summary>
        public bool IsDesynchronized() => false;

        public void SetWeapon(WeaponInstance weapon) => EquippedWeapon = weapon;

        public void SetNode(Node node)
        {
            CurrentNode = node;
            if (node != null)
            {
                transform.position = node.ElevatedPosition;
            }
        }

        public void SetDirection(EDirection direction) => CurrentDirection = direction;

        /// <summary>
        /// A unit of the players: one with a sheet that is no enemy's.
        /// </summary>
        public bool IsPlayer() => _sheet != null && EnemySheet == null;

        public void Hide() => _view.Hide();

        /// <summary>
        /// The vehicle the unit drives; none in this module.
        /// </summary>
        public CharacterInstance Vehicle => null;

        public int MovementPoints => _sheet.GetValue(_movement);

        public bool CanMoveSelf() => Alive && _movement != null;

        public bool CanAttack() => Alive && EquippedWeapon != null;

        public int Distance(Node node) => CurrentNode != null && node != null ? CurrentNode.Distance(node) : int.MaxValue;

        /// <summary>
        /// The weapon's value of the characteristic.
        /// </summary>
        public int GetWeaponValue(Characteristic characteristic, WeaponInstance weapon) => weapon.GetValue(characteristic);

        public PoolableList<WeaponInstance> PoolUnitUseableWeapons(out List<WeaponInstance> weapons)
        {
            var poolable = PoolableList<WeaponInstance>.Pool(out weapons);
            if (EquippedWeapon != null)
            {
                weapons.Add(EquippedWeapon);
            }
            return poolable;
        }

        /// <summary>
        /// Turns the unit into another character, keeping its node and health.
        /// </summary>
        public void SetSheet(CharacterSheet sheet) => _sheet = sheet;

        /// <summary>
        /// A new turn for the unit (nothing carries over in this module).
        /// </summary>
        public IEnumerator NewTurn()
        {
            yield break;
        }

        /// <summary>
        /// Walks the path: the unit ends on its last node.
        /// </summary>
        public IEnumerator SetPath(PathContext path)
        {
            SetNode(path.Target);
            yield break;
        }

        public void LoopAnim(string anim, EDirection direction)
        {
            CurrentDirection = direction;
            _view.PlayAnimRoutine(anim, direction).MoveNext();
        }

        /// <summary>
        /// Fades the unit in or out over the duration.
        /// </summary>
        public IEnumerator Show(float duration, bool show)
        {
            if (show)
            {
                _view.Show();
            }
            else
            {
                _view.Hide();
            }
            yield return new WaitForSeconds(duration);
        }

        public void ClearStatuses()
        {
            _statuses.Clear();
            CallUpdateCallback();
        }

        #region Health

        public void TakeDamage(int damage)
        {
            if (!Alive)
            {
                return;
            }
            HP = Mathf.Max(0, HP - damage);
            CallUpdateCallback();
        }

        public void Heal(int amount)
        {
            if (Alive)
            {
                HP = Mathf.Min(MaxHP, HP + amount);
                CallUpdateCallback();
            }
        }

        /// <summary>
        /// Brings a dead unit back with the health.
        /// </summary>
        public void Revive(int hp)
        {
            HP = Mathf.Clamp(hp, 1, MaxHP);
            CallUpdateCallback();
        }

        /// <summary>
        /// Kills the unit at once; its body stays on its node.
        /// </summary>
        public void KillImmediate(bool playAnim)
        {
            HP = 0;
            CallUpdateCallback();
        }

        #endregion

        #region Statuses

        /// <summary>
        /// Adds one stack of the status, or takes all of it off when add is false.
        /// </summary>
        public void AddStatus(object source, Status status, bool add = true)
        {
            if (status == null)
            {
                return;
            }
            if (add)
            {
                _statuses[status] = _statuses.TryGetValue(status, out var stack) ? stack + 1 : 1;
            }
            else
            {
                _statuses.Remove(status);
            }
            CallUpdateCallback();
        }

        public bool HasStatus(Status status) => _statuses.ContainsKey(status);

        public PoolableList<Status> PoolStatuses(out List<Status> statuses)
        {
            var poolable = PoolableList<Status>.Pool(out statuses);
            statuses.AddRange(_statuses.Keys);
            return poolable;
        }

        #endregion

        #region Callbacks

        public void RegisterUpdateCallback(Action callback, bool register)
        {
            if (register)
            {
                _onUpdate += callback;
            }
            else
            {
                _onUpdate -= callback;
            }
        }

        public void CallUpdateCallback() => _onUpdate?.Invoke();

        #endregion

        public IEnumerator PlayAnim(string anim, EDirection direction) => _view.PlayAnimRoutine(anim, direction);
    }

    /// <summary>
    /// The unit that stands for a boss when it uses weapons: it is in no party and is moved to where
    /// the boss attacks from.
    /// </summary>
    public class DummyCharacterInstance : CharacterInstance
    {
        /// <summary>
        /// Turns the dummy the way the boss faces, so its attacks are laid that way.
        /// </summary>
        public void BossSetDirection(EDirection direction) => SetDirection(direction);
    }

    /// <summary>
    /// A vehicle on the map, a unit of its own (the one a unit's Vehicle gives); none takes part
    /// in the boss fights of this module.
    /// </summary>
    public class VehicleInstance : CharacterInstance
    {
    }
}
