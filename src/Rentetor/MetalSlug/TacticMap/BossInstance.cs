using System;
using System.Collections;
using System.Collections.Generic;
using Rentetor.MetalSlug.Abilities;
using Rentetor.MetalSlug.Characteristics;
using Rentetor.MetalSlug.LevelBuilding;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.Weapons;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap
{
    /// <summary>
    /// The boss on the map: its sheet, health, node and footprint, its view, and the dummy unit that
    /// uses its weapons.
    /// </summary>
    public abstract class BossInstance : MonoBehaviour, IEntity
    {
        [SerializeField] protected Characteristic _health;
        [SerializeField] protected BossInstanceView _view;
        [SerializeField] private SpriteRenderer _renderer;
        [SerializeField] private DummyCharacterInstance _dummy;
        [SerializeField] protected Rentetor.Tools.Audio.AudioPlayer _audioPlayer;
        [SerializeField] protected Rentetor.Tools.Audio.AudioEvent _sfxDeath;

        private readonly List<Node> _nodes = new();
        private readonly Dictionary<WeaponSheet, WeaponInstance> _weapons = new();
        private Node _currentNode;
        private TacticMapGraph _graph;
        private int _healthPoints;
        private Action _onUpdate;

        public BossSheet Sheet { get; protected set; }
        public SpriteRenderer Renderer => _renderer;
        public CharacterInstance DummyCharacter => _dummy;

        public virtual Node CurrentNode => _currentNode;
        /// <summary>
        /// While set, the footprint is not taken (the boss is off the grid).
        /// </summary>
        public bool BlockNodesComputing { get; set; }
        public virtual EDirection CurrentDirection => _view.CurrentDirection;
        public virtual bool Alive => HealthPoints > 0;
        public virtual int HealthPoints => _healthPoints;
        public virtual int MaxHealthPoints => Sheet.GetValue(_health);

        /// <summary>
        /// Places the boss on its node at full health and takes its footprint.
        /// </summary>
        public virtual IEnumerator Init(BossSheet sheet, TacticMapGraph graph, Node node)
        {
            Sheet = sheet;
            _healthPoints = MaxHealthPoints;
            SetNode(graph, node);
            yield break;
        }

        public virtual void Show() => _view.Show();

        public virtual void Hide() => _view.Hide();

        /// <summary>
        /// Turns the boss, and lays its footprint again for the new facing, as a move does.
        /// </summary>
        public virtual void SetDirection(EDirection direction)
        {
            _view.BossLoopAnim(false, direction);
            SetupNodes(_graph);
        }

        #region Nodes

        /// <summary>
        /// The footprint: Size.y tiles from the boss's node backwards, Size.x tiles across.
        /// </summary>
        public virtual void SetupNodes(TacticMapGraph graph)
        {
            _nodes.Clear();
            if (BlockNodesComputing || _currentNode == null)
            {
                return;
            }
            var size = Sheet.GetPatron().Size;
            var back = CurrentDirection.Reverse().ToOffset();
            var across = new Vector2Int(back.y, -back.x);
            for (int length = 0; length < size.y; length++)
            {
                for (int width = 0; width < size.x; width++)
                {
                    var node = graph.TilemapGraph.GetNode(_currentNode.Cell + back * length + across * width);
                    if (node != null)
                    {
                        _nodes.Add(node);
                    }
                }
            }
        }

        public void ClearNodes(TacticMapGraph graph) => _nodes.Clear();

        public void FillNodes(TacticMapGraph graph, List<Node> nodes) => nodes.AddRange(_nodes);

        /// <summary>
        /// Forgets the footprint, which SetupNodes lays again from the current node.
        /// </summary>
        public void ClearNodesCache() => _nodes.Clear();

        /// <summary>
        /// Lays the footprint again from the current node and facing.
        /// </summary>
        public void ResetNodes(TacticMapGraph graph)
        {
            ClearNodes(graph);
            SetupNodes(graph);
            CallUpdateCallback();
        }

        public PoolableHashSet<Node> PoolNodesHash(TacticMapGraph graph, out HashSet<Node> nodes)
        {
            var poolable = PoolableHashSet<Node>.Pool(out nodes);
            nodes.UnionWith(_nodes);
            return poolable;
        }

        public virtual NodeList GetNodes(TacticMapGraph graph)
        {
            var nodes = NodeList.Get();
            nodes.AddRange(_nodes);
            return nodes;
        }

        public PoolableList<Node> PoolNodes(TacticMapGraph graph, out List<Node> nodes)
        {
            using var footprint = GetNodes(graph);
            return footprint.Pool(out nodes);
        }

        /// <summary>
        /// Places the boss on the node of its map, footprint included; null takes it off the map.
        /// </summary>
        public virtual void SetNode(Node node) => StandOn(node);

        /// <summary>
        /// What SetNode does before a boss adds its own: the view stands the boss through it, so a
        /// boss's SetNode may set the view's node without coming back to itself.
        /// </summary>
        internal void StandOn(Node node)
        {
            if (node != null)
            {
                SetNode(_graph, node);
                return;
            }
            _currentNode = null;
            _dummy.SetNode(null);
            ClearNodes(_graph);
        }

        public void SetPosition(Vector3 position) => transform.position = position;

        /// <summary>
        /// Puts the dummy that attacks for the boss on the node, as if the boss stood there.
        /// </summary>
        public void Simulate(Node node) => _dummy.SetNode(node);

        /// <summary>
        /// Slides the boss onto the node over the duration and stands it there.
        /// </summary>
        public IEnumerator LerpTo(Node node, float duration)
        {
            yield return Helpers.Coroutines.CoroutineHelper.LerpPosition(transform, duration, node.ElevatedPosition);
            SetNode(_graph, node);
        }

        /// <summary>
        /// A boss with a second footprint uses it while this answers true.
        /// </summary>
        protected virtual bool UseAlternativePatron() => false;

        private void SetNode(TacticMapGraph graph, Node node)
        {
            _graph = graph;
            _currentNode = node;
            transform.position = node.ElevatedPosition;
            _dummy.SetNode(node);
            ClearNodes(graph);
            SetupNodes(graph);
        }

        #endregion

        #region Abilities

        public virtual bool HasAbility(Ability ability) => Sheet.HasAbility(ability);

        /// <summary>
        /// A boss acts in the enemy turn unless a part of it acts out of it.
        /// </summary>
        public virtual bool IsDesync() => false;

        #endregion

        #region Health

        public IEnumerator TakeDamage(int damage, EDirection direction, string weapon)
        {
            _healthPoints = Mathf.Max(0, _healthPoints - damage);
            CallUpdateCallback();
            yield return _view.TakeDamage(direction, weapon);
        }

        public void RegisterUpdateCallback(Action callback, bool register) => EntityExtensions.RegisterCallback(ref _onUpdate, callback, register);

        public void CallUpdateCallback() => _onUpdate?.Invoke();

        #endregion

        #region Weapons

        /// <summary>
        /// Puts the weapon in the dummy's hands and returns the dummy.
        /// </summary>
        public CharacterInstance Equip(BossModuleSheet module, WeaponSheet weapon)
        {
            if (weapon != null && !_weapons.ContainsKey(weapon))
            {
                _weapons[weapon] = new WeaponInstance(weapon);
            }
            _dummy.SetWeapon(weapon != null ? _weapons[weapon] : null);
            return _dummy;
        }

        #endregion

        #region Moves and animations

        /// <summary>
        /// Moves in a straight line to the node at speed tiles per second; the boss is on the node
        /// once the move ends.
        /// </summary>
        public IEnumerator Move(TacticMapGraph graph, Node target, float speed)
        {
            LoopMove(target);
            float duration = Vector3.Distance(transform.position, target.ElevatedPosition) / speed;
            yield return Helpers.Coroutines.CoroutineHelper.LerpPosition(transform, duration, target.ElevatedPosition);
            SetNode(graph, target);
            StopMove();
        }

        protected virtual void LoopMove(Node pivotTarget) => _view.BossLoopAnim(true, CurrentDirection);

        protected virtual void StopMove() => _view.BossLoopAnim(false, CurrentDirection);

        public virtual IEnumerator PlayDeath() => _view.PlayAnimRoutine("Death", CurrentDirection);

        public virtual IEnumerator PlayHit() => _view.TakeDamage(CurrentDirection, null);

        public IEnumerator PerformMove(TacticMapGraph graph, Node target, float speed) => Move(graph, target, speed);

        /// <summary>
        /// Moves to the position at speed units per second, leaving the nodes as they are.
        /// </summary>
        public IEnumerator PerformMove(Vector3 target, float speed)
        {
            float duration = Vector3.Distance(transform.position, target) / Mathf.Max(0.01f, speed);
            yield return Helpers.Coroutines.CoroutineHelper.LerpPosition(transform, duration, target);
        }

        /// <summary>
        /// Changes the boss's sheet, keeping its health, facing the direction.
        /// </summary>
        public IEnumerator SetSheet(BossSheet sheet, EDirection direction, bool resetHealth)
        {
            Sheet = sheet;
            if (resetHealth)
            {
                _healthPoints = MaxHealthPoints;
            }
            SetDirection(direction);
            yield break;
        }

        public void TryCallUpdateCallbackOrDelay() => CallUpdateCallback();

        public IEnumerator PlayAnim(string anim, string loop = null)
        {
            yield return _view.PlayAnimRoutine(anim, CurrentDirection);
            if (loop != null)
            {
                LoopAnim(loop);
            }
        }

        public void LoopAnim(string loop) => _view.LoopAnim(loop);

        /// <summary>
        /// Plays the death sound.
        /// </summary>
        protected void DeathSfx() => _audioPlayer.SafePlay(_sfxDeath);

        public void CancelLoop() => _view.CancelLoop();

        #endregion

        #region Save

        /// <summary>
        /// Puts back the health, node and facing that the data saved.
        /// </summary>
        public IEnumerator Restore(BossData data, TacticMapGraph graph)
        {
            _healthPoints = data.healthPoints;
            var node = data.position.GetNode(graph);
            if (node != null)
            {
                _view.BossLoopAnim(false, data.direction);
                SetNode(graph, node);
            }
            yield return OnRestore(data, graph);
        }

        /// <summary>
        /// What a boss puts back of its own once its health, node and facing are back.
        /// </summary>
        protected virtual IEnumerator OnRestore(BossData data, TacticMapGraph graph)
        {
            yield break;
        }

        #endregion
    }
}
