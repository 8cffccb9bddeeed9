/*
 * Holds, as a project asset, the shared services that boss logic needs and copies them into a
 * newly built boss context. GetContext creates the context with new() and stores the typed
 * instance, controller and main module. It then assigns each service reference, so all contexts
 * built from one asset share the same objects. The tilemap graph and AI controller are read at
 * call time, from the flow manager's current tactic map and from the controller.
 */
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Attack;
using Rentetor.MetalSlug.TacticMap.Damage;
using Rentetor.MetalSlug.TacticMap.Flow;
using Rentetor.MetalSlug.TacticMap.Narration;
using Rentetor.MetalSlug.TacticMap.Path;
using Rentetor.MetalSlug.TacticMap.Props;
using Rentetor.MetalSlug.LevelBuilding;
using UnityEngine;
using Rentetor.Tools.FSM;
using Rentetor.Tools.Audio;

namespace Rentetor.MetalSlug.Bosses
{
    [CreateAssetMenu(fileName = "BossContextProvider", menuName = "MetalSlug/Bosses/BossContextProvider")]
    public class BossContextProvider : RentetorScriptableObject
    {
        #region Serialized Memebers

        [SerializeField] private AttackFactory _attackFactory;
        [SerializeField] private AttackManager _attackManager;
        [SerializeField] private AttackPostProcess _attackPostProcess;
        [SerializeField] private DelayedHitsListValue _delayedHits;
        [SerializeField] private AudioPlayer _audioPlayer;
        [SerializeField] private TacticMapFactory _tacticMapFactory;
        [SerializeField] private PropModuleConfigTable _propModuleConfigTable;
        [SerializeField] private CharacterParty _playerParty;
        [SerializeField] private CharacterParty _enemyParty;
        [SerializeField] private TacticMapFlowManager _flow;
        [SerializeField] private FlowPostProcess _removeRoomPostProcess;
        [SerializeField] private CanReviveComputer _canRevive;
        [SerializeField] private CharacterNarrationFactory _narrationFactory;
        [SerializeField] private UnitsRangeCache _unitsRangeCache;
        [SerializeField] private PathFactory _pathFactory;

        #endregion

        #region Public Methods

        /// <summary>
        /// All four type arguments must be written out, because Context and Data appear in no
        /// parameter and cannot be inferred.
        /// </summary>
        public Context GetContext<Context, Instance, Controller, Data>(
            Instance instance,
            Controller controller,
            BossModuleSheet mainModule)
            where Context : BossContext<Instance, Controller, Data>, new()
            where Instance : BossInstance
            where Controller : BaseBossController
        {
            var context = new Context();
            context.instance = instance;
            context.mainModule = mainModule;
            context.controller = controller;
            // controller must be non-null, since its AIController is read right away.
            context.aiController = controller.AIController;
            context.flow = _flow;
            // Reads _flow.TacticMap now, so the context keeps whichever graph is current at this
            // call, and both _flow and its TacticMap must be non-null here.
            context.tilemapGraph = _flow.TacticMap.TilemapGraph;
            context.removeRoomPostProcess = _removeRoomPostProcess;
            context.attackFactory = _attackFactory;
            context.attackManager = _attackManager;
            context.attackPostProcess = _attackPostProcess;
            context.delayedHits = _delayedHits;
            context.tacticMapFactory = _tacticMapFactory;
            context.propModuleConfigTable = _propModuleConfigTable;
            context.canRevive = _canRevive;
            context.playerParty = _playerParty;
            context.enemyParty = _enemyParty;
            context.audioPlayer = _audioPlayer;
            context.narration = _narrationFactory;
            context.unitsRangeCache = _unitsRangeCache;
            context.pathFactory = _pathFactory;
            return context;
        }

        #endregion
    }
}
