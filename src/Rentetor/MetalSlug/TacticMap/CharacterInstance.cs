using System;
using System.Collections;
using System.Collections.Generic;
using Rentetor.Helpers.Coroutines;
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
    public class CharacterInstance : MonoBehaviour, IEntity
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
            if (_view != null)
            {
                _view.ResetDirection(direction);
            }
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
        /// Slides the unit onto the node over the duration and stands it there.
        /// </summary>
        public IEnumerator LerpTo(Node node, float duration)
        {
            yield return Helpers.Coroutines.CoroutineHelper.LerpPosition(transform, duration, node.ElevatedPosition);
            SetNode(node);
        }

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
        /// A new turn for the unit: it may attack again.
        /// </summary>
        public IEnumerator NewTurn()
        {
            AttackPoints = 1;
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

        /// <summary>
        /// Loops the animation facing the direction; a value that is no grid direction keeps the
        /// facing.
        /// </summary>
        public void LoopAnim(string anim, EDirection view = EDirection.None)
        {
            if (view < EDirection.MAX)
            {
                CurrentDirection = view;
            }
            _view.PlayAnimRoutine(anim, view).MoveNext();
            _view.LoopAnim(anim, view);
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

        /// <summary>
        /// Takes the damage off the health, which stays within 0 and max HP: a negative damage heals.
        /// </summary>
        public void TakeDamage(int damage)
        {
            if (!Alive)
            {
                return;
            }
            HP = Mathf.Clamp(HP - damage, 0, MaxHP);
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
        /// Kills the unit at once; a player's body stays on its node.
        /// </summary>
        public void KillImmediate(bool playAnim)
        {
            HP = 0;
            // An enemy leaves no body: only the players' units can be revived.
            if (EnemySheet != null)
            {
                SetNode(null);
            }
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

        public void RegisterUpdateCallback(Action callback, bool register) => EntityExtensions.RegisterCallback(ref _onUpdate, callback, register);

        public void CallUpdateCallback() => _onUpdate?.Invoke();

        #endregion

        /// <summary>
        /// Starts the animation at once; the routine given back waits for its end.
        /// </summary>
        public IEnumerator PlayAnim(string anim, EDirection direction) => _view.PlayAnimRoutine(anim, direction).StartCoroutine();

        #region Level and turn

        /// <summary>
        /// The level the enemy was spawned at; 0 for units placed with the map.
        /// </summary>
        public int EnemyLevel { get; private set; }
        /// <summary>
        /// Attacks the unit may still make this turn; its turn start gives it one.
        /// </summary>
        public int AttackPoints { get; private set; }

        internal void SetEnemyLevel(int level) => EnemyLevel = level;

        #endregion

        #region Weapons and animations

        public void EquipWeapon(WeaponSheet weapon) => SetWeapon(weapon != null ? new WeaponInstance(weapon) : null);

        public void ShowShadow(bool show, bool implyConditions = true) => _view.ShowShadow(show);

        /// <summary>
        /// Starts the animation at once, the routine given back waiting for its end; a direction
        /// that is no grid direction keeps the facing.
        /// </summary>
        public IEnumerator PlayAnim(string anim) => _view.PlayAnimRoutine(anim, EDirection.None, string.Empty).StartCoroutine();

        public IEnumerator PlayAnimThenLoop(string anim, string loop, EDirection view = EDirection.None)
        {
            yield return _view.PlayAnimRoutine(anim, view, string.Empty);
            _view.LoopAnim(loop, view);
        }

        public IEnumerator PlayAnimThenIdle(string anim, EDirection view = EDirection.None) => PlayAnimThenLoop(anim, "idle", view);


        #endregion

        #region Death

        /// <summary>
        /// Hides the body left on the node.
        /// </summary>
        public IEnumerator HideDead()
        {
            _view.Hide();
            _view.ShowShadow(false);
            yield break;
        }

        /// <summary>
        /// The unit dies and leaves the fight: it plays its death, keeps no node and is removed.
        /// </summary>
        public IEnumerator Die()
        {
            HP = 0;
            yield return _view.Die(CurrentDirection, string.Empty);
            SetNode(null);
            CallUpdateCallback();
            Destroy(gameObject);
        }

        /// <summary>
        /// The health the unit has lost from its value of the characteristic.
        /// </summary>
        public int LostHP(Characteristic health) => GetCharacterValueIgnoreVehicle(health) - HP;

        #endregion

        #region Statuses and modifiers

        public void AddStatuses(List<Status> statuses, bool add)
        {
            foreach (var status in statuses)
            {
                AddStatus(null, status, add);
            }
        }

        public bool TryGetStatusStack(Status status, out int stack) => _statuses.TryGetValue(status, out stack);

        private readonly List<(Modifiers modifiers, EChargeType charge)> _modifiers = new();

        /// <summary>
        /// Adds the modifiers for good, or takes them all off when add is false.
        /// </summary>
        public void AddModifiers(Modifiers modifiers, bool add)
        {
            if (modifiers == null)
            {
                return;
            }
            if (add)
            {
                _modifiers.Add((modifiers, EChargeType.PERMANENT));
            }
            else
            {
                _modifiers.RemoveAll(entry => entry.modifiers == modifiers);
            }
            CallUpdateCallback();
        }

        public void AddModifiers(List<Modifiers> modifiers, bool add)
        {
            foreach (var modifier in modifiers)
            {
                AddModifiers(modifier, add);
            }
        }

        /// <summary>
        /// Adds the modifiers that many times, to last as the charge type says.
        /// </summary>
        public void AddModifiers(Modifiers modifiers, EChargeType charge, int count)
        {
            for (int i = 0; i < count && modifiers != null; i++)
            {
                _modifiers.Add((modifiers, charge));
            }
            CallUpdateCallback();
        }

        /// <summary>
        /// Takes off every modifier of that charge type.
        /// </summary>
        public void ConsumeModifiers(EChargeType charge)
        {
            _modifiers.RemoveAll(entry => entry.charge == charge);
            CallUpdateCallback();
        }

        /// <summary>
        /// What the unit's modifiers add to the characteristic.
        /// </summary>
        public int GetModifiersValue(Characteristic characteristic)
        {
            int value = 0;
            foreach (var entry in _modifiers)
            {
                value += entry.modifiers.values.GetValue(characteristic);
            }
            return value;
        }

        public PoolableList<Modifiers> PoolModifiers(out List<Modifiers> modifiers)
        {
            var poolable = PoolableList<Modifiers>.Pool(out modifiers);
            foreach (var entry in _modifiers)
            {
                modifiers.Add(entry.modifiers);
            }
            return poolable;
        }

        #endregion
    }
}
